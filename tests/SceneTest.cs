/*
 * Builds the Main scene fresh for each test and passes it a prefs file at a new temp path through
 * the PLAYERPREFS_FILE variable. Helpers run text commands, capture the show output, and find
 * objects, components and private fields by name. Engine, console and environment are shared by
 * the whole process, so test parallelization is turned off for the assembly. The constructor seeds
 * the prefs and starts the scene, Restart reloads it over the same file, and Dispose resets the
 * engine and deletes the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's Main scene, started as Program.Main starts it, with a prefs file of its own.
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// With prologueSeen the prefs file starts with the entry that marks the prologue viewed;
    /// without it no file is written before the scene starts.
    /// </summary>
    protected SceneTest(bool prologueSeen = true)
    {
        // Invariant culture makes culture-sensitive number parsing and formatting use a dot, so
        // "0.1" means the same on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsPath);
        if (prologueSeen)
        {
            // Prefs lines read type|key|value; i marks an int entry.
            File.WriteAllText(PrefsPath, "i|LastEmber.PrologueViewed.v1|1\n");
        }

        Start();
    }

    protected string PrefsPath { get; }

    /// <summary>
    /// Each accessor searches anew on every call, so after Restart it reaches the rebuilt scene.
    /// </summary>
    protected static GameManager Manager => Get<GameManager>("GameManager");
    protected static FlameMeter Meter => Get<FlameMeter>("FlameMeter");
    protected static WindController Wind => Get<WindController>("WindController");
    protected static PlayerController Player => Get<PlayerController>("Player");
    protected static AudioSource Effects => Field<AudioSource>(Get<AudioManager>("AudioManager"), "effectsSource");

    protected void Restart()
    {
        Engine.Reset();
        // The variable is set again after Engine.Reset so the reloaded scene reads this test's
        // file, with whatever the test appended to it.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsPath);
        Start();
    }

    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(Program.Run(line), line);
        }
    }

    // Clicks Play and waits out the start flash (0.72 s).
    protected static void StartRound() => Do("click PlayButton", "wait 1");

    // Frame by frame, as "wait" runs them, until done; returns the seconds waited.
    protected static float WaitUntil(Func<bool> done, float limit)
    {
        float waited = 0f;
        // done is checked before each frame, so a condition already met returns 0 without
        // stepping.
        while (!done())
        {
            Assert.True(waited < limit, "not reached within " + limit + " s");
            Engine.Frame();
            waited += Engine.FrameSeconds;
        }

        return waited;
    }

    protected static string Show()
    {
        TextWriter previous = Console.Out;
        var captured = new StringWriter();
        // finally restores the old writer even when the assert fails.
        Console.SetOut(captured);
        try
        {
            Assert.True(Program.Run("show"));
        }
        finally
        {
            Console.SetOut(previous);
        }

        return captured.ToString();
    }

    protected static T Get<T>(string objectName) where T : Component
    {
        T component = Object(objectName).GetComponent<T>();
        Assert.True(component != null, objectName + " has no " + typeof(T).Name);
        return component;
    }

    // The first object of that name, parents first; "Parent/Child" names a child of a parent.
    protected static GameObject Object(string objectName)
    {
        foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            GameObject found = Find(root.transform, root.name, objectName);
            if (found != null)
            {
                return found;
            }
        }

        throw new Xunit.Sdk.XunitException("No object " + objectName);
    }

    protected static T Field<T>(object target, string name)
    {
        // Base types are walked because GetField on a derived type does not return private fields
        // declared in a base class.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
        }

        throw new Xunit.Sdk.XunitException("No field " + name + " on " + target.GetType().Name);
    }

    protected static void Teleport(string objectName, float x, float y)
    {
        Transform transform = Object(objectName).transform;
        transform.position = new Vector3(x, y, transform.position.z);
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(PrefsPath);
    }

    private static void Start()
    {
        Engine.RegisterScene(MainScene.Name, MainScene.Build);
        Engine.LoadScene(MainScene.Name);
        Engine.Frame();
    }

    private static GameObject Find(Transform transform, string path, string objectName)
    {
        // Matches the object's own name, a path ending in "/" plus the name, or a root's full
        // path; e.g. "Beacon1/Lit" matches a Lit whose parent is Beacon1.
        if (transform.name == objectName || path.EndsWith("/" + objectName, StringComparison.Ordinal) || path == objectName)
        {
            return transform.gameObject;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            GameObject found = Find(child, path + "/" + child.name, objectName);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
