/*
 * Chooses an example program from the first argument and supplies the helpers the scene files
 * import with using static. Main takes --seed out of the remaining arguments, resets EngineHost
 * and seeds UnityEngine.Random before dispatching, so every program starts from a fresh host and a
 * known seed. RunSteps turns step strings into frames with keys held, and Make, Add and F build
 * objects and format numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The example host: it does Unity's part for each program of src/. Steps after a program's name are
/// KEY[+KEY...][*N] (hold those keys for N frames) or a bare N (run N frames with no key held).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: example motion [--seconds S] [--min N...] | maze [--seed N] STEPS... | platformer [--seed N] STEPS... | tools OUTDIR | tiles OUTDIR");
            // With no arguments the usage line is printed and 1 returned; an unknown program name
            // also returns 1.
            return 1;
        }
        var rest = args.Skip(1).ToList();
        // The seed is read as a float and cast, so --seed 7 gives 7, and the default is 1; the
        // pair is removed before the rest reaches the program.
        int seed = (int)Option(rest, "--seed", 1);
        EngineHost.Reset();
        UnityEngine.Random.InitState(seed);
        switch (args[0])
        {
            case "motion": MotionScene.Run(rest); break;
            case "maze": MazeScenes.Run(rest); break;
            case "platformer": PlatformerScene.Run(rest); break;
            // tools and tiles take the first remaining argument as their output folder.
            case "tools": ToolsRun.Run(rest.FirstOrDefault() ?? "tools-out"); break;
            case "tiles": TilesRun.Run(rest.FirstOrDefault() ?? "tiles-out"); break;
            default: Console.WriteLine("unknown program: " + args[0]); return 1;
        }
        return 0;
    }

    /// <summary>Takes "--name value" out of the arguments.</summary>
    public static float Option(List<string> args, string name, float fallback)
    {
        int i = args.IndexOf(name);
        // The fallback is used when the name is absent or is the last argument with no value. Only
        // the first occurrence is read and removed, so later options do not see it.
        if (i < 0 || i + 1 >= args.Count) return fallback;
        float value = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
        args.RemoveRange(i, 2);
        return value;
    }

    /// <summary>Runs the steps; after each frame, perFrame is called.</summary>
    public static void RunSteps(IEnumerable<string> steps, Action perFrame = null)
    {
        foreach (string step in steps)
        {
            // "A+Space*5" splits into keys A and Space held for 5 frames; "10" runs ten frames
            // with no key; "Space" alone runs one frame.
            string[] parts = step.Split('*');
            KeyCode[] keys;
            int count;
            if (parts.Length == 1 && int.TryParse(parts[0], out count)) keys = new KeyCode[0];
            else
            {
                // Key names are matched ignoring case.
                keys = parts[0].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
                count = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            }
            // A count of zero or less runs no frames.
            for (int i = 0; i < count; i++)
            {
                EngineHost.Frame(keys);
                perFrame?.Invoke();
            }
        }
    }

    public static GameObject Make(string name, Vector3 position, Vector3 scale, Transform parent = null)
    {
        var go = new GameObject(name);
        // Position and scale are set before the parent is attached.
        go.transform.position = position;
        go.transform.localScale = scale;
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        // set runs on the new component before it is returned, so callers configure and keep it in
        // one expression.
        set?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Values under 0.005 in size print as 0, so -0.003 gives "0" rather than "-0"; otherwise up to
    /// two decimals are kept: 1.234 gives "1.23", 2.5 gives "2.5".
    /// </summary>
    public static string F(float f) => (Math.Abs(f) < 0.005f ? 0 : f).ToString("0.##", CultureInfo.InvariantCulture);
    public static string F(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
    public static string F(Vector2 v) => "(" + F(v.x) + ", " + F(v.y) + ")";
}
