/*
 * Builds one platformer level in code and prints its state while key steps play. Static platforms
 * sit under one holder, each with a PlatformInfo giving its Type (0 to 10) and Index. Four moving
 * platforms of MovingPlatform and its subclasses sit under a second holder, and PlatformControl
 * receives both holders plus a MovingPlatformGroup template. The player, camera, a pool of three
 * shots, a following PhysicObject and a SceneControl with fade and loading UI are wired to that
 * PlatformControl and to each other. Run prints every 30th frame and at the end; Under estimates
 * which platform a PhysicObject stands on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Program;

/// <summary>The platformer's level, build index 0: a ground and one platform of each Type 0 to 10.</summary>
public static class PlatformerScene
{
    public static void Register() => EngineHost.AddScene(0, "Platformer", Build);

    /// <summary>
    /// Index holds a per-type value: 2 for the conveyor, 1 for the disc and 0 elsewhere. Print
    /// reports the Type 10 entry's Index from PlatformControl's list under the label breakable
    /// landings.
    /// </summary>
    static GameObject Platform(Transform holder, string name, int type, int index, Vector3 position, Vector3 scale)
    {
        GameObject go = Make(name, position, scale, holder);
        Add<PlatformInfo>(go, i => { i.Type = type; i.Index = index; });
        return go;
    }

    /// <summary>
    /// Every mover is a 100 x 20 x 100 box with a renderer; the component type comes from T, and
    /// set configures it right after it is added.
    /// </summary>
    static T Mover<T>(Transform holder, string name, Vector3 position, Action<T> set) where T : MovingPlatform
    {
        GameObject go = Make(name, position, new Vector3(100, 20, 100), holder);
        Add<MeshRenderer>(go);
        return Add(go, set);
    }

    static void Build()
    {
        // PlatformControl receives the two holders, not the platforms themselves.
        Transform holder = Make("PlatformHolder", Vector3.zero, Vector3.one).transform;
        Platform(holder, "Ground", 0, 0, new Vector3(1000, 25, 1000), new Vector3(2000, 50, 2000));
        Platform(holder, "Block", 0, 0, new Vector3(600, 100, 300), new Vector3(100, 100, 100));
        Platform(holder, "Sphere", 1, 0, new Vector3(300, 50, 700), new Vector3(100, 100, 100));
        Platform(holder, "Ice", 2, 0, new Vector3(700, 60, 700), new Vector3(200, 20, 200));
        Platform(holder, "SlowZone", 3, 0, new Vector3(1100, 150, 300), new Vector3(200, 200, 200));
        Platform(holder, "Conveyor", 4, 2, new Vector3(1100, 60, 700), new Vector3(200, 20, 200));
        Platform(holder, "Cylinder", 5, 0, new Vector3(1500, 100, 300), new Vector3(100, 100, 100));
        Platform(holder, "Slope", 6, 0, new Vector3(1500, 100, 700), new Vector3(200, 100, 200));
        // Type 7 is the one group area, and Under skips Type 7 when looking for the floor.
        Platform(holder, "GroupArea", 7, 0, new Vector3(600, 250, 1400), new Vector3(600, 400, 400));
        Platform(holder, "Disc", 8, 1, new Vector3(1500, 60, 1100), new Vector3(200, 20, 200));
        Platform(holder, "BouncePad", 9, 0, new Vector3(1100, 60, 1100), new Vector3(100, 20, 100));
        Platform(holder, "Breakable", 10, 0, new Vector3(1700, 150, 1700), new Vector3(100, 20, 100));

        Transform movers = Make("MovingPlatformHolder", Vector3.zero, Vector3.one).transform;
        Mover<MovingPlatform>(movers, "Mover", new Vector3(450, 100, 1300), m => { m.NormalSpeedDirections = new Vector3(50, 0, 0); m.Distance = new Vector3(100, 0, 0); });
        Mover<MPFall>(movers, "Faller", new Vector3(700, 150, 1300), m => { m.TimeToMove = 0.05f; m.TimeToFall = 1; m.NormalSpeedDirections = new Vector3(0, 10, 0); });
        Mover<MPFloat>(movers, "Floater", new Vector3(500, 100, 1500), m => { m.TimeToMove = 0.05f; m.NormalSpeedDirections = new Vector3(0, -1, 0); });
        Mover<MPRotate>(movers, "Rotator", new Vector3(800, 250, 1500), m => { m.CenterPoint = new Vector3(750, 250, 1500); m.Radius = new Vector2(50, 50); });

        // The stage is 3000 x 1200 x 3000 in 500 x 400 x 500 quads, so six quads wide, three high
        // and six deep.
        var control = Add<PlatformControl>(Make("PlatformControl", Vector3.zero, Vector3.one), c =>
        {
            c.StageSize = new Vector3(3000, 1200, 3000);
            c.QuadSize = new Vector3(500, 400, 500);
            c.QuadBorderSize = 60;
            c.PlatformHolder = holder;
            c.MovingPlatformHolder = movers;
            // The group template is an object of its own, under neither holder.
            c.MPGroupRef = Add<MovingPlatformGroup>(Make("MPGroupTemplate", Vector3.zero, Vector3.one));
        });

        // Player and camera objects are made before their components, since CameraControl needs
        // the player's transform and the Player needs the CameraControl and the shot pool; the
        // Player component is added last.
        GameObject player = Make("Player", new Vector3(300, 100, 300), new Vector3(50, 100, 50));
        GameObject camera = Make("Camera", new Vector3(300, 300, 0), Vector3.one);
        Add<Camera>(camera);
        var follow = Add<CameraControl>(camera, c => { c.Target = player.transform; c.Speed = 5; c.RotationSpeed = 5; });
        GameObject pool = Make("ShotPool", Vector3.zero, Vector3.one);
        // Three shots are children of the pool and inactive from the start. The ObjectPool is
        // added only after them, with GetChildren set, and Print counts those with activeSelf true
        // as in flight.
        for (int i = 0; i < 3; i++)
        {
            GameObject shot = Make("Shot" + i, Vector3.zero, new Vector3(25, 25, 25), pool.transform);
            Add<Shot>(shot, s => { s.PlatControlRef = control; s.Speed = 400; });
            shot.SetActive(false);
        }
        var shots = Add<ObjectPool>(pool, p => p.GetChildren = true);
        Add<MeshRenderer>(player);
        Add<Player>(player, p =>
        {
            p.PlatControlRef = control; p.CameraControlRef = follow; p.ShotPool = shots;
            p.Speed = 300; p.NormalSpeed = 300; p.MaxSpeed = 300; p.JumpSpeed = 600; p.RotationSpeed = 90;
            p.SliperFactor = 5; p.GravityDec = 1000;
        });
        // The follower chases the player's transform through the same PlatformControl.
        Add<PhysicObject>(Make("Follower", new Vector3(200, 100, 200), new Vector3(40, 40, 40)), f =>
        {
            f.PlatControlRef = control; f.target = player.transform; f.Speed = 150; f.GravityDec = 1000;
        });

        GameObject loader = Make("SceneControl", Vector3.zero, Vector3.one);
        // The fade image starts black with FadeIn 2, and FadeControl is added before SceneControl
        // so it can be handed over as FCREf.
        var fade = Add<FadeControl>(loader, f => { f.FadeImage = Add<Image>(Make("FadeImage", Vector3.zero, Vector3.one), i => i.color = Color.black); f.FadeIn = 2; });
        Add<SceneControl>(loader, s =>
        {
            s.FCREf = fade;
            s.LoadDelay = 0.5f;
            s.CanvasTransform = Make("Canvas", Vector3.zero, Vector3.one);
            s.FadeCanvasTransform = Make("FadeCanvas", Vector3.zero, Vector3.one);
            // The progress and loading texts and both bars are children of the canvas object.
            s.ProgressText = Add<Text>(Make("ProgressText", Vector3.zero, Vector3.one, s.CanvasTransform.transform));
            s.LoadingText = Add<Text>(Make("LoadingText", Vector3.zero, Vector3.one, s.CanvasTransform.transform), t => t.text = "Loading");
            s.ProgressImageBar = Add<Image>(Make("ProgressBar", Vector3.zero, Vector3.one, s.CanvasTransform.transform));
            s.FullImageBar = Add<Image>(Make("FullBar", Vector3.zero, Vector3.one, s.CanvasTransform.transform), i => i.rectTransform.sizeDelta = new Vector2(400, 20));
            // ActivateUI(false) runs last in the setup, once every UI field above is assigned.
            s.ActivateUI(false);
        });
    }

    public static void Run(List<string> steps)
    {
        Register();
        EngineHost.LoadScene(0);
        // The callback prints whenever the frame count is a multiple of 30; the next line prints
        // the end state unless that frame was just printed.
        RunSteps(steps, () => { if (EngineHost.FrameCount % 30 == 0) Print(); });
        if (EngineHost.FrameCount % 30 != 0) Print();
    }

    /// <summary>The platform under the player: its moving platform's kind, or the highest static one below its feet.</summary>
    public static string Under(PhysicObject po)
    {
        // A moving platform under the object wins, reported by its runtime class name such as
        // MPFall.
        if (po.CurrentMPlatform) return po.CurrentMPlatform.GetType().Name;
        // Keeps platforms other than Type 7 whose x and z centres lie within the summed sizes of
        // platform and object, and whose lower edge (Position.y minus Size.y) is at most one unit
        // above the object's; the highest top (Position.y plus Size.y) wins. A platform at y 100
        // with Size.y 20 spans 80 to 120; an object at y 170 with Scale.y 50 has its lower edge at
        // 120, and 80 is at most 121, so it qualifies.
        Platform best = po.PlatControlRef.PlatformList
            .Where(p => p.Type != 7 && Math.Abs(p.Position.x - po.Position.x) < p.Size.x + po.Scale.x && Math.Abs(p.Position.z - po.Position.z) < p.Size.z + po.Scale.z
                && p.Position.y - p.Size.y <= po.Position.y - po.Scale.y + 1)
            .OrderByDescending(p => p.Position.y + p.Size.y).FirstOrDefault();
        // No qualifying platform gives "none".
        return best == null ? "none" : "Type " + best.Type;
    }

    public static void Print()
    {
        GameObject go = GameObject.Find("Player");
        if (go == null) return;
        var player = go.GetComponent<Player>();
        // Nothing is printed until the Player has started, so the earliest frames are skipped.
        if (!EngineHost.Started(player)) return;
        Transform camera = GameObject.Find("Camera").transform;
        var control = GameObject.Find("PlatformControl").GetComponent<PlatformControl>();
        var loader = GameObject.Find("SceneControl").GetComponent<SceneControl>();
        var fade = loader.FCREf;
        Console.WriteLine("t=" + F(Time.time) + "s player " + F(player.Position) + " Grounded " + player.Grounded + " on " + Under(player)
            + (player.Dead ? " Dead" : ""));
        Console.WriteLine("  camera " + F(camera.position) + " turn " + F(camera.eulerAngles.y) + ", follower " + F(GameObject.Find("Follower").transform.position)
            + ", shots in flight " + GameObject.Find("ShotPool").GetComponent<ObjectPool>().Objects.Count(s => s.activeSelf));
        // Movers come from PlatformControl's own list, each with its position.
        Console.WriteLine("  movers " + string.Join(" ", control.MovingPlatformsList.Select(m => m.name + F(m.Position)))
            + ", breakable landings " + control.PlatformList.First(p => p.Type == 10).Index);
        // "(off)" shows when FadeControl is disabled; the bar width is the progress bar's
        // sizeDelta.x.
        Console.WriteLine("  fade FadeIn " + fade.FadeIn + " alpha " + F(fade.FadeImage.color.a) + (fade.enabled ? "" : " (off)")
            + ", progress " + (loader.ProgressText.gameObject.activeSelf ? "shown " : "hidden ") + loader.ProgressText.text
            + " bar " + F(loader.ProgressImageBar.rectTransform.sizeDelta.x));
    }
}
