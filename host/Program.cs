using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

    private static readonly Type[] Drawn =
    {
        typeof(Text), typeof(TextMesh), typeof(Image), typeof(Slider), typeof(Button), typeof(CanvasGroup),
        typeof(SpriteRenderer), typeof(Light2D), typeof(ParticleSystem)
    };

    public static int Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.OutputEncoding = new UTF8Encoding(false);
        Engine.RegisterScene(MainScene.Name, MainScene.Build);
        Engine.LoadScene(MainScene.Name);
        // Input reaches a window only once it shows its first frame, after every Start has run.
        Engine.Frame();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Run(line))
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

    // One command line; false when it can't be done. Blank lines do nothing.
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }

        var keys = new List<Key>();
        for (int i = 1; i < words.Length && Keys.TryGetValue(words[i], out Key key); i++)
        {
            keys.Add(key);
        }

        switch (words[0])
        {
            case "wait" when words.Length == 2 && TryNumber(words[1], out float seconds):
                Engine.Run(seconds);
                return true;
            case "hold" when keys.Count > 0 && keys.Count == words.Length - 1:
            case "press" when keys.Count > 0 && keys.Count == words.Length - 1:
                keys.ForEach(held => Engine.SetKey(held, true));
                if (words[0] == "press")
                {
                    Engine.Frame();
                    keys.ForEach(held => Engine.SetKey(held, false));
                }

                return true;
            case "release" when keys.Count == words.Length - 1:
                (keys.Count > 0 ? keys : new List<Key>(Keys.Values)).ForEach(held => Engine.SetKey(held, false));
                return true;
            case "click" when words.Length <= 2:
                GameObject target = words.Length == 2 ? Find<Button>(words[1]) : null;
                if (words.Length == 2 && target == null)
                {
                    return false;
                }

                // On empty screen Engine.Click reaches nothing; the left button counts as pressed either way.
                Engine.PointAt(target);
                Engine.Click();
                Engine.SetMouseButton(true);
                Engine.Frame();
                Engine.SetMouseButton(false);
                return true;
            case "slide" when words.Length == 3 && Find<Slider>(words[1]) != null && TryNumber(words[2], out float value):
                Find<Slider>(words[1]).GetComponent<Slider>().value = value;
                Engine.Frame();
                return true;
            case "show" when words.Length == 1:
                foreach ((GameObject shown, string path) in Active(true))
                {
                    string[] parts = Drawn.Select(type => Describe(shown.GetComponent(type))).Where(part => part != null).ToArray();
                    if (parts.Length > 0)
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

    // Every object active in the hierarchy, parents first, with its path; when drawn, none under a canvas group at
    // alpha 0, since those draw nothing.
    private static List<(GameObject, string)> Active(bool drawn)
    {
        var found = new List<(GameObject, string)>();
        Array.ForEach(SceneManager.GetActiveScene().GetRootGameObjects(), root => Collect(root.transform, root.name, drawn, found));
        return found;
    }

    private static void Collect(Transform transform, string path, bool drawn, List<(GameObject, string)> found)
    {
        if (!transform.gameObject.activeInHierarchy)
        {
            return;
        }

        found.Add((transform.gameObject, path));
        CanvasGroup group = transform.GetComponent<CanvasGroup>();
        for (int i = 0; i < transform.childCount && !(drawn && group != null && group.enabled && group.alpha <= 0f); i++)
        {
            Collect(transform.GetChild(i), path + "/" + transform.GetChild(i).name, drawn, found);
        }
    }

    private static GameObject Find<T>(string name) =>
        Active(false).Find(item => item.Item1.name == name && item.Item1.GetComponent<T>() != null).Item1;
}
