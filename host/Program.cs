using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The game's window, keyboard, mouse and screen: loads the Main scene and plays commands read from standard input.
public static class Program
{
    private static readonly Dictionary<string, Key> Keys = new Dictionary<string, Key>
    {
        ["w"] = Key.W, ["a"] = Key.A, ["s"] = Key.S, ["d"] = Key.D,
        ["up"] = Key.UpArrow, ["down"] = Key.DownArrow, ["left"] = Key.LeftArrow, ["right"] = Key.RightArrow,
        ["space"] = Key.Space, ["escape"] = Key.Escape
    };

    public static int Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.OutputEncoding = new UTF8Encoding(false);
        Engine.RegisterScene(MainScene.Name, MainScene.Build);
        Engine.LoadScene(MainScene.Name);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && !Run(words))
            {
                Console.Error.WriteLine("host: cannot do \"" + line.Trim() + "\"");
            }
        }

        // The end of input counts as closing the window.
        if (!Engine.QuitRequested)
        {
            Engine.Quit();
        }

        return 0;
    }

    private static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "wait" when words.Length == 2 && TryNumber(words[1], out float seconds):
                Engine.Run(seconds);
                return true;
            case "hold":
            case "release":
            case "press":
                var keys = new List<Key>();
                for (int i = 1; i < words.Length; i++)
                {
                    if (!Keys.TryGetValue(words[i], out Key key))
                    {
                        return false;
                    }

                    keys.Add(key);
                }

                if (words[0] == "release" && keys.Count == 0)
                {
                    keys.AddRange(Keys.Values);
                }

                keys.ForEach(key => Engine.SetKey(key, words[0] != "release"));
                if (words[0] == "press")
                {
                    Engine.Frame();
                    keys.ForEach(key => Engine.SetKey(key, false));
                }

                return keys.Count > 0;
            case "click" when words.Length <= 2:
                GameObject target = words.Length == 2 ? Find<Button>(words[1]) : null;
                if (words.Length == 2 && target == null)
                {
                    return false;
                }

                Engine.PointAt(target);
                if (target != null)
                {
                    Engine.Click();
                }

                Engine.SetMouseButton(true);
                Engine.Frame();
                Engine.SetMouseButton(false);
                return true;
            case "slide" when words.Length == 3 && TryNumber(words[2], out float value):
                GameObject slider = Find<Slider>(words[1]);
                if (slider == null)
                {
                    return false;
                }

                slider.GetComponent<Slider>().value = value;
                Engine.Frame();
                return true;
            case "show" when words.Length == 1:
                foreach ((GameObject shown, string path) in Active())
                {
                    var parts = new List<string>();
                    foreach (Component component in shown.GetComponents<Component>())
                    {
                        string part = Describe(component);
                        if (part != null)
                        {
                            parts.Add(part);
                        }
                    }

                    if (parts.Count > 0)
                    {
                        Console.WriteLine(path + ": " + string.Join(", ", parts));
                    }
                }

                return true;
            case "quit" when words.Length == 1:
                Engine.Quit();
                return true;
            default:
                return false;
        }
    }

    private static bool TryNumber(string text, out float number) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

    private static string N(float number) => number.ToString("0.00", CultureInfo.InvariantCulture);

    private static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

    // What an enabled component draws; null for the rest.
    private static string Describe(Component component)
    {
        if ((component is Behaviour behaviour && !behaviour.enabled) || (component is Renderer renderer && !renderer.enabled))
        {
            return null;
        }

        switch (component)
        {
            case Text text: return "Text " + Quote(text.text) + " a=" + N(text.color.a);
            case TextMesh mesh: return "TextMesh " + Quote(mesh.text);
            case Image image: return "Image a=" + N(image.color.a);
            case Slider slider: return "Slider " + N(slider.value);
            case Button button: return button.interactable ? "Button" : "Button (not interactable)";
            case CanvasGroup group: return "CanvasGroup a=" + N(group.alpha);
            case Light2D light: return "Light2D " + N(light.intensity);
            case ParticleSystem particles:
                return "ParticleSystem rate " + N(particles.emission.rateOverTime.constant) + " particles " + particles.particleCount;
            case SpriteRenderer sprite:
                Vector3 p = sprite.transform.position, s = sprite.transform.lossyScale;
                Color c = sprite.color;
                return "SpriteRenderer at (" + N(p.x) + ", " + N(p.y) + ") scale (" + N(s.x) + ", " + N(s.y) + ") colour ("
                    + N(c.r) + ", " + N(c.g) + ", " + N(c.b) + ", " + N(c.a) + ")";
            default: return null;
        }
    }

    // Every object active in the hierarchy, parents first, with its path.
    private static IEnumerable<(GameObject, string)> Active()
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach ((GameObject, string) item in Active(root.transform, root.name))
            {
                yield return item;
            }
        }
    }

    private static IEnumerable<(GameObject, string)> Active(Transform transform, string path)
    {
        if (!transform.gameObject.activeInHierarchy)
        {
            yield break;
        }

        yield return (transform.gameObject, path);
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            foreach ((GameObject, string) item in Active(child, path + "/" + child.name))
            {
                yield return item;
            }
        }
    }

    private static GameObject Find<T>(string name)
    {
        foreach ((GameObject candidate, string _) in Active())
        {
            if (candidate.name == name && candidate.GetComponent<T>() != null)
            {
                return candidate;
            }
        }

        return null;
    }
}
