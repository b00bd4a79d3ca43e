/*
 * Puts every motion component into one scene, configured in code, then steps it for a fixed time
 * and prints where things are. Build makes the 3D movers first, then a 2D part: a platform grid, a
 * hero carrying both BounceMovement and GravityBounceMovement, and a camera given the hero and the
 * grid. Run either tests MathHelper.ListMin on command-line numbers and stops, or loads the scene
 * and prints every 30th frame. Print finds objects by name, so the names in Build and Print must
 * match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using static Program;

/// <summary>The motion components, each set up as its inspector would be, in one scene.</summary>
public static class MotionScene
{
    public static void Register() => EngineHost.AddScene(0, "Motion", Build);

    static void Build()
    {
        Add<BounceMovement>(Make("Bounce", new Vector3(0, 0, 0), new Vector3(10, 10, 10)), b =>
        {
            b.SpeedDirections = new Vector2(60, 40);
            b.SquareSize = new Vector4(0, 0, 100, 60);
            b.IncludeObjectSize = true;
        });
        // Circle is kept in a variable because the Follower below targets it.
        GameObject circle = Make("Circle", Vector3.zero, Vector3.one);
        Add<CircularMovement>(circle, c =>
        {
            c.CircleRadius = new Vector2(50, 30);
            c.CenterPoint = new Vector3(200, 0, 0);
            c.Speed = 1;
        });
        Add<GravityBounceMovement>(Make("Ball", new Vector3(400, 0, 0), new Vector3(10, 10, 10)), g =>
        {
            g.Speed = 100; g.StartSpeed = 100; g.Gravity = 200; g.SpeedDec = 25;
            g.JumpContinuously = true; g.TimeToJumpAgain = 0.5f;
        });
        Add<SquareMovement>(Make("Square", new Vector3(0, 0, 200), Vector3.one), s =>
        {
            s.SquareSize = new Vector2(80, 40);
            s.Speed = 40;
        });
        // The four child points form a 100-unit square at y 0, in the order (300, 300), (400,
        // 300), (400, 200), (300, 200); ObjByObjMovement gets only their parent.
        GameObject holder = Make("PathPoints", Vector3.zero, Vector3.one);
        Make("P0", new Vector3(300, 0, 300), Vector3.one, holder.transform);
        Make("P1", new Vector3(400, 0, 300), Vector3.one, holder.transform);
        Make("P2", new Vector3(400, 0, 200), Vector3.one, holder.transform);
        Make("P3", new Vector3(300, 0, 200), Vector3.one, holder.transform);
        Add<ObjByObjMovement>(Make("Path", Vector3.zero, Vector3.one), o =>
        {
            o.ParentHolder = holder.transform;
            o.Speed = 50;
        });
        Add<TowardsMovement>(Make("Follower", new Vector3(100, 0, 100), Vector3.one), t =>
        {
            t.Target = circle.transform;
            t.Speed = 2; t.MinDistance = 20; t.Aceleration = 1; t.LookAtTarget = true;
        });
        GameObject scroll = Make("Scroll", Vector3.zero, Vector3.one);
        Add<MeshRenderer>(scroll);
        // Scroll and Turner both carry ChangeOffset, but only Turner sets rotate; Print reads
        // Scroll's texture offset and Turner's y angle.
        Add<ChangeOffset>(scroll, c => c.Speed = new Vector2(0.25f, -0.5f));
        GameObject turner = Make("Turner", Vector3.zero, Vector3.one);
        Add<MeshRenderer>(turner);
        Add<ChangeOffset>(turner, c => { c.Speed = new Vector2(90, 0); c.rotate = true; });

        // The grid is kept for the camera. A 2048 by 1536 stage in 256-unit quads is eight quads
        // by six.
        var grid = Add<PlatformControler2D>(Make("Platforms2D", Vector3.zero, Vector3.one), p =>
        {
            p.StageSize = new Vector2(2048, 1536);
            p.QuadSize = new Vector2(256, 256);
            p.QuadBorderSize = 16;
            p.PlatformList = new List<Platform>
            {
                new Platform(new Vector3(1024, 32, 0), new Vector3(1024, 32, 1), 0, 0),
                new Platform(new Vector3(300, 400, 0), new Vector3(100, 16, 1), 0, 0),
                new Platform(new Vector3(1500, 700, 0), new Vector3(60, 16, 1), 0, 0),
            };
        });
        // The hero carries two movers on one transform; the camera comes after it so it can take
        // the hero as Target.
        GameObject hero = Make("Hero2D", new Vector3(600, 400, 0), new Vector3(32, 32, 32));
        Add<BounceMovement>(hero, b => { b.SpeedDirections = new Vector2(400, 0); b.SquareSize = new Vector4(1024, 0, 2000, 0); });
        Add<GravityBounceMovement>(hero, g =>
        {
            g.Speed = 600; g.StartSpeed = 600; g.FloorPosition = 400; g.Gravity = 600; g.SpeedDec = 100;
            g.JumpContinuously = true; g.TimeToJumpAgain = 0.25f;
        });
        GameObject camera = Make("Camera2D", Vector3.zero, Vector3.one);
        Add<Camera>(camera);
        Add<Camera2D>(camera, c => { c.Target = hero.transform; c.PCRef = grid; c.TranslateSpeed = 300; c.StartAtTarget = true; });
    }

    public static void Run(List<string> args)
    {
        // Option takes --seconds and its value out of args first, so they are not read as numbers
        // after --min; the default is 3 seconds.
        float seconds = Program.Option(args, "--seconds", 3);
        int m = args.IndexOf("--min");
        if (m >= 0)
        {
            // Every argument after --min is treated as a number. ints keeps only those
            // int.TryParse accepts, while floats parses all of them and throws on anything else:
            // "--min 3 2.5 7" gives ints 3 7 and floats 3 2.5 7.
            List<string> numbers = args.Skip(m + 1).ToList();
            int[] ints = numbers.Where(n => int.TryParse(n, out _)).Select(int.Parse).ToArray();
            float[] floats = numbers.Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            Console.WriteLine("ListMin of the ints " + string.Join(" ", ints) + ": " + MathHelper.ListMin(ints));
            Console.WriteLine("ListMin of the floats " + string.Join(" ", floats.Select(F)) + ": " + F(MathHelper.ListMin(floats)));
            // The --min mode returns without registering or loading a scene.
            return;
        }
        Register();
        EngineHost.LoadScene(0);
        // Adding 0.5 before truncating rounds to the nearest frame: with a DeltaTime of 0.02, 3
        // seconds give 150 frames.
        int frames = (int)(seconds / EngineHost.DeltaTime + 0.5f);
        for (int i = 1; i <= frames; i++)
        {
            EngineHost.Frame();
            // Printing only on every 30th frame means a run shorter than 30 frames prints nothing.
            if (i % 30 == 0) Print();
        }
    }

    /// <summary>
    /// Assumes the named object exists.
    /// </summary>
    static Transform Find(string name) => GameObject.Find(name).transform;

    public static void Print()
    {
        Console.WriteLine("t=" + F(Time.time) + "s");
        foreach (string name in new[] { "Bounce", "Circle", "Ball", "Square", "Path", "Follower" })
            Console.WriteLine("  " + name.PadRight(9) + F(Find(name).position) + (name == "Follower" ? " facing " + F(Find(name).eulerAngles.y) : ""));
        Console.WriteLine("  Scroll   offset " + F(Find("Scroll").GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTexture")));
        Console.WriteLine("  Turner   turn " + F(Find("Turner").eulerAngles.y));
        Transform cam = Find("Camera2D");
        Console.WriteLine("  Hero2D   " + F(Find("Hero2D").position) + "  Camera2D " + F(cam.position) + " size " + F(cam.GetComponent<Camera>().orthographicSize));
        List<Platform>[][] quads = Find("Platforms2D").GetComponent<PlatformControler2D>().PlatformQuads;
        // The first total counts grid cells holding at least one platform, the second all entries,
        // so the second is larger whenever a cell holds more than one.
        Console.WriteLine("  2D grid  " + quads.Sum(col => col.Count(cell => cell.Count > 0)) + " cells hold platforms, "
            + quads.Sum(col => col.Sum(cell => cell.Count)) + " entries");
    }
}
