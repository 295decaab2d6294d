// Stand-in for Unity's UI, events and pointer handling: keeps the values set and calls the listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        // A copy, so a listener may add or remove listeners while the event runs.
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        internal PointerEventData()
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    internal static class PointerInput
    {
        private static GameObject hovered;

        internal static void PointAt(GameObject target)
        {
            if (ReferenceEquals(hovered, target))
            {
                return;
            }

            GameObject left = hovered;
            hovered = target;
            Send<IPointerExitHandler>(left, h => h.OnPointerExit(new PointerEventData()));
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(new PointerEventData()));
        }

        internal static void Click()
        {
            GameObject target = hovered;
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(new PointerEventData()));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(new PointerEventData()));
            UI.Button button = target != null ? target.GetComponent<UI.Button>() : null;
            if (button != null && button.IsInteractable())
            {
                button.onClick.Invoke();
            }
        }

        internal static void Reset() => hovered = null;

        // As Unity's event system: only to behaviours that are active and enabled.
        private static void Send<T>(GameObject target, System.Action<T> call) where T : class
        {
            if (target == null)
            {
                return;
            }

            foreach (Component component in target.components.ToArray())
            {
                if (component is T handler && component is Behaviour behaviour && !behaviour.destroyed &&
                    behaviour.isActiveAndEnabled)
                {
                    call(handler);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>
        /// Parent CanvasGroup interactable flags are not checked here, unlike Unity, where a group
        /// set not interactable makes its selectables report false.
        /// </summary>
        public virtual bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            // The value is always clamped to 0..1, while Unity clamps to the slider's minValue and
            // maxValue, which only default to those bounds.
            float clamped = Mathf.Clamp01(input);
            if (clamped == current)
            {
                return;
            }

            current = clamped;
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}
