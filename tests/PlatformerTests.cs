/*
 * Drives the platformer scene that PlatformerScene.Register builds. It covers how platforms are
 * filed into grid cells and moving-platform groups, player turning, running, jumping and crouching
 * with the camera, and each platform type. It also covers moving platforms, a follower, pooled
 * shots and scene loading with fades. The constructor loads the scene and runs one frame before
 * fetching Player and PlatformControl, so tests begin with the player grounded at y 100. Key codes
 * passed to EngineHost.Frame or Frames are the input for those frames. Most tests teleport the
 * player with Put or Land and then compare positions against frame counts at the 1/60 s step.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scene;

public class PlatformerTests
{
    readonly Player player;
    readonly PlatformControl control;

    public PlatformerTests()
    {
        Load(PlatformerScene.Register);
        // One frame lets the objects run their start-up, so the player is already grounded at y
        // 100 before any test reads it.
        EngineHost.Frame();
        player = Get<Player>("Player");
        control = Get<PlatformControl>("PlatformControl");
    }

    /// <summary>
    /// Writes both PhysicObject.Position and the transform so the two agree. It recomputes
    /// QuadIndex by integer division with cell sizes 500, 400 and 500; for example, (1100, 140,
    /// 600) gives (2, 0, 1). It then zeroes Gravity so the object falls from rest.
    /// </summary>
    static void Put(PhysicObject po, float x, float y, float z)
    {
        po.Position = new Vector3(x, y, z);
        po.transform.position = po.Position;
        po.QuadIndex = new Vector3Int((int)(x / 500), (int)(y / 400), (int)(z / 500));
        po.Gravity = 0;
    }

    /// <summary>Drops the player onto a spot from a little above it and lets it settle.</summary>
    void Land(float x, float y, float z, int frames = 40)
    {
        Put(player, x, y, z);
        EngineHost.Frames(frames);
    }

    MovingPlatform Mover(string name) => Get<MovingPlatform>(name);

    [Fact]
    public void P1_PlatformsAreSortedIntoCellsAndGroups()
    {
        // There are 12 platforms: the ground first, then one each of Type 0 to 10 in order. The
        // ground is filed into every cell of a 5 × 1 × 5 grid, 25 cells in all.
        Assert.Equal(12, control.PlatformList.Count);
        Assert.Equal(Enumerable.Range(0, 11), control.PlatformList.Skip(1).Select(p => p.Type));
        Platform ground = control.PlatformList[0];
        Assert.Equal(5 * 1 * 5, control.PlatformQuads.SelectMany(a => a).SelectMany(a => a).Count(cell => cell.Contains(ground)));
        Assert.Contains(control.PlatformList[2], control.PlatformQuads[0][0][1]);
        // There is exactly one group. Its PlatformRef is the Type 7 platform, and it holds all 4
        // moving platforms, each pointing back at it. MPGroupTemplate no longer exists once the
        // scene has loaded.
        MovingPlatformGroup group = Assert.Single(control.MovingPlatformGroups);
        Assert.Same(control.PlatformList.Single(p => p.Type == 7), group.PlatformRef);
        Assert.Equal(4, control.MovingPlatformsList.Count);
        Assert.Equal(control.MovingPlatformsList, group.MovingPlatformsList);
        Assert.All(control.MovingPlatformsList, m => Assert.Same(group, m.MPGroupRef));
        Assert.Null(GameObject.Find("MPGroupTemplate"));
        // A moving platform added after start-up at (960, 100, 1300) is not adopted: after a frame
        // its MPGroupRef stays null and the group still counts 4.
        var apart = new GameObject("Apart");
        apart.transform.position = new Vector3(960, 100, 1300);
        apart.transform.localScale = new Vector3(100, 20, 100);
        apart.AddComponent<MeshRenderer>();
        apart.AddComponent<MovingPlatform>().PCREf = control;
        EngineHost.Frame();
        Assert.Null(apart.GetComponent<MovingPlatform>().MPGroupRef);
        Assert.Equal(4, group.MovingPlatformsList.Count);
    }

    [Fact]
    public void P2_PlayerTurnsRunsJumpsCrouchesAndTheCameraFollows()
    {
        Assert.True(player.Grounded);
        Assert.Equal(100, player.Position.y);
        // Up first moves the player along +z with x still 300. Right for 60 frames turns it to yaw
        // 90 and swings the camera past 45. Up then runs along +x with the camera within 60 units.
        EngineHost.Frames(30, KeyCode.UpArrow);
        Assert.True(player.Position.z > 300 && player.Position.x == 300);
        EngineHost.Frames(60, KeyCode.RightArrow);
        Assert.Equal(90, player.transform.eulerAngles.y, 1);
        Assert.True(At("Camera").eulerAngles.y > 45);
        float x = player.Position.x;
        EngineHost.Frames(30, KeyCode.UpArrow);
        Assert.True(player.Position.x > x + 25);
        Assert.True(Vector3.Distance(At("Camera").position, player.transform.position) < 60);
        // A single Space frame starts the jump. 10 frames later the player is above 140 and not
        // grounded, and 80 more bring it back to y 100.
        EngineHost.Frame(KeyCode.Space);
        EngineHost.Frames(10);
        Assert.False(player.Grounded);
        Assert.True(player.Position.y > 140);
        EngineHost.Frames(80);
        Assert.Equal(100, player.Position.y);
        // Z halves Scale.y to 25 only on the frame it is given; the next frame without it restores
        // 50.
        EngineHost.Frame(KeyCode.Z);
        Assert.Equal(25, player.Scale.y);
        EngineHost.Frame();
        Assert.Equal(50, player.Scale.y);
    }

    [Fact]
    public void P2_CrushedBetweenSolidsGoesBackToTheStart()
    {
        // (1700, 100, 1700) places the player inside solid geometry; one frame later it is back at
        // the start (300, 100, 300).
        Put(player, 1700, 100, 1700);
        EngineHost.Frame();
        Near.Equal(new Vector3(300, 100, 300), player.Position);
    }

    [Fact]
    public void P2_FallingBelowMinus100DiesAndReloadsTheLevel()
    {
        // Nothing stops the fall at (2500, ·, 2500). Within 60 frames the player drops below −100,
        // becomes Dead and sets FadeIn to 1. 400 frames later the reloaded scene holds a new, live
        // Player.
        Put(player, 2500, 100, 2500);
        EngineHost.Frames(60);
        Assert.True(player.Dead);
        Assert.Equal(1, Get<FadeControl>("SceneControl").FadeIn);
        EngineHost.Frames(400);
        Assert.NotSame(player, Get<Player>("Player"));
        Assert.False(Get<Player>("Player").Dead);
    }

    [Fact]
    public void P3_BlockLandsOnTopAndPushesFromTheSide()
    {
        // Dropped onto the block from y 260, the player settles at 200. Walking into the block's
        // side along +x (yaw 90), it is stopped at x 525.
        Land(600, 260, 300);
        Assert.Equal(200, player.Position.y);
        Land(480, 100, 300);
        player.transform.eulerAngles = new Vector3(0, 90, 0);
        EngineHost.Frames(60, KeyCode.UpArrow);
        Assert.Equal(525, player.Position.x, 1);
    }

    [Fact]
    public void P3_SphereHoldsOnItsCurveAndIsClimbed()
    {
        Land(310, 260, 700);
        // The sphere's surface height follows 50 + √(50² − d²) + 50 for a horizontal offset d from
        // its centre. For d = 10 that gives about 148.99; for d = 30 it gives 50 + 40 + 50 = 140.
        Assert.Equal(50 + Mathf.Sqrt(50 * 50 - 10 * 10) + 50, player.Position.y, 1);
        Land(300, 260, 730);
        Assert.Equal(50 + Mathf.Sqrt(50 * 50 - 30 * 30) + 50, player.Position.y, 1);
        // Walking into the sphere from (300, 100, 600) climbs it, so the player stays grounded
        // above y 110.
        Land(300, 100, 600);
        EngineHost.Frames(40, KeyCode.UpArrow);
        Assert.True(player.Position.y > 110 && player.Grounded);
    }

    [Fact]
    public void P3_IceKeepsThePlayerSliding()
    {
        // On ice, 10 frames without input keep more than 90 % of the Aceleration built up by 30
        // frames of Up. On normal ground at (300, 140, 300) the same test drops below half of it.
        Land(700, 140, 650);
        EngineHost.Frames(30, KeyCode.UpArrow);
        float speed = player.Aceleration;
        EngineHost.Frames(10);
        Assert.True(player.Aceleration > 0.9f * speed);
        Land(300, 140, 300);
        EngineHost.Frames(30, KeyCode.UpArrow);
        EngineHost.Frames(10);
        Assert.True(player.Aceleration < 0.5f * speed);
    }

    [Fact]
    public void P3_SlowZoneCapsTheSpeed()
    {
        // Holding Up for a full second on the slow zone still leaves Aceleration within 1..51.
        Land(1100, 100, 250);
        EngineHost.Frames(60, KeyCode.UpArrow);
        Assert.InRange(player.Aceleration, 1, 51);
        Assert.True(player.Grounded);
    }

    [Fact]
    public void P3_ConveyorCarriesAlongItsIndexDirection()
    {
        // Without input, 60 frames (1 s) move the player 50 units along +z while x stays at 1100.
        Land(1100, 140, 600);
        float z = player.Position.z;
        EngineHost.Frames(60);
        Assert.Equal(z + 50, player.Position.z, 0);
        Assert.Equal(1100, player.Position.x, 1);
    }

    [Fact]
    public void P3_CylinderPushesOutAndHoldsOnTop()
    {
        // Walking along +x towards the cylinder centred at (1500, 300) on x/z stops 75.1 units
        // from its axis. Dropped onto its top, the player rests at y 200.
        Land(1400, 100, 300);
        player.transform.eulerAngles = new Vector3(0, 90, 0);
        EngineHost.Frames(40, KeyCode.UpArrow);
        Assert.Equal(75.1f, Vector2.Distance(new Vector2(1500, 300), new Vector2(player.Position.x, player.Position.z)), 1);
        Land(1510, 260, 300);
        Assert.Equal(200, player.Position.y);
    }

    [Fact]
    public void P3_SlopeRisesAlongItsIndexDirection()
    {
        // The slope holds the player at 125 at x 1450 and at 175 at x 1550, a rise of 0.5 per unit
        // of x between those points.
        Land(1450, 300, 700);
        Assert.Equal(125, player.Position.y, 1);
        Land(1550, 300, 700);
        Assert.Equal(175, player.Position.y, 1);
    }

    [Fact]
    public void P3_GroupAreaJoinsAndLeavesItsGroup()
    {
        // Two frames are enough to update membership. Inside the area at z 1250 the player sets
        // CurrentMPGroup and joins PObjectsList; at z 1000 it leaves both.
        MovingPlatformGroup group = control.MovingPlatformGroups[0];
        Land(600, 100, 1250, 2);
        Assert.Same(group, player.CurrentMPGroup);
        Assert.Contains(player, group.PObjectsList);
        Land(600, 100, 1000, 2);
        Assert.Null(player.CurrentMPGroup);
        Assert.DoesNotContain(player, group.PObjectsList);
    }

    [Fact]
    public void P3_TurningDiscCarriesThePlayerRound()
    {
        // After 100 frames on the disc centred at (1500, 1100), the player is still grounded
        // 45..60 units from the centre but has been carried round to x < 1460.
        Land(1550, 140, 1100, 100);
        Assert.True(player.Grounded);
        Assert.InRange(Vector2.Distance(new Vector2(1500, 1100), new Vector2(player.Position.x, player.Position.z)), 45, 60);
        Assert.True(player.Position.x < 1460);
    }

    /// <summary>
    /// Drops the player from (1100, 400, 1100) for up to 120 frames, recording Gravity before each
    /// frame and stopping on the frame it turns from negative to positive. It adds one frame of
    /// 1000 × DeltaTime back to the new value before dividing by the last downward value. For
    /// example, before = −600 and Gravity = 463.33 give (463.33 + 16.67) / 600 = 0.8.
    /// </summary>
    float Bounce(params KeyCode[] keys)
    {
        Put(player, 1100, 400, 1100);
        float before = 0;
        for (int i = 0; i < 120; i++)
        {
            before = player.Gravity;
            EngineHost.Frame(keys);
            if (player.Gravity > 0 && before < 0) break;
        }
        return (player.Gravity + 1000 * EngineHost.DeltaTime) / -before;
    }

    [Fact]
    public void P3_BouncePadBouncesHigherWithSpaceHeld()
    {
        // Without keys the rebound ratio is 0.8; with Space held it is 1.1. The 120 frames in
        // between let the first bounce die down before the second Put.
        Assert.Equal(0.8f, Bounce(), 2);
        EngineHost.Frames(120);
        Assert.Equal(1.1f, Bounce(KeyCode.Space), 2);
    }

    [Fact]
    public void P3_BreakableGivesWayAfterFiveLandings()
    {
        // The player starts just above the Type 10 platform. Frames run until Index leaves 0 (at
        // most 30), then 3 more. At that point the player rests at 210 with Index 4; 30 frames
        // later Index is 5 and the player has dropped to the floor at 100.
        Platform breakable = control.PlatformList.Single(p => p.Type == 10);
        Put(player, 1700, 215, 1700);
        for (int i = 0; i < 30 && breakable.Index == 0; i++) EngineHost.Frame();
        EngineHost.Frames(3);
        Assert.Equal(210, player.Position.y);
        Assert.Equal(4, breakable.Index);
        EngineHost.Frames(30);
        Assert.Equal(5, breakable.Index);
        Assert.Equal(100, player.Position.y);
    }

    [Fact]
    public void P4_MovingPlatformCarriesItsRider()
    {
        MovingPlatform mover = Mover("Mover");
        // Landing within 15 frames sets CurrentMPlatform. Over the next 60 frames the x gap to the
        // platform holds within 0.1, and TopObjects counts the single rider.
        Land(mover.Position.x, 170, 1300, 15);
        Assert.Same(mover, player.CurrentMPlatform);
        float gap = player.Position.x - mover.Position.x;
        EngineHost.Frames(60);
        Assert.Equal(gap, player.Position.x - mover.Position.x, 1);
        Assert.Equal(1, mover.TopObjects);
    }

    [Fact]
    public void P4_FallerShakesFallsAndComesBack()
    {
        MovingPlatform faller = Mover("Faller");
        Land(700, 220, 1300, 15);
        Assert.Same(faller, player.CurrentMPlatform);
        // 30 frames after the landing the faller is still at y 150 but its x wanders within
        // 698..702. 40 frames later it and the rider have sunk, and 60 more return it to (700,
        // 150, 1300) without the rider.
        EngineHost.Frames(30);
        Assert.Equal(150, faller.Position.y);
        Assert.InRange(faller.Position.x, 698, 702);
        EngineHost.Frames(40);
        Assert.True(faller.Position.y < 150);
        Assert.True(player.Position.y < 210);
        EngineHost.Frames(60);
        Assert.Equal(new Vector3(700, 150, 1300), faller.Position);
        Assert.Null(player.CurrentMPlatform);
    }

    [Fact]
    public void P4_FloaterBobsUnderItsRiderAndTheBobDiesOut()
    {
        MovingPlatform floater = Mover("Floater");
        Put(player, 500, 300, 1500);
        // low starts at the floater's resting height of 100, and rode records whether the player
        // was on it during any of the 300 frames. By the end the vertical speed is 0 and both
        // heights are back to 100 and 160.
        float low = 100;
        bool rode = false;
        for (int i = 0; i < 300; i++)
        {
            EngineHost.Frame();
            low = Mathf.Min(low, floater.Position.y);
            rode |= player.CurrentMPlatform == floater;
        }
        Assert.True(rode);
        Assert.True(low < 95);
        Assert.Equal(0, floater.NormalSpeedDirections.y);
        Assert.Equal(100, floater.Position.y);
        Assert.Equal(160, player.Position.y, 1);
    }

    [Fact]
    public void P4_RotatorCarriesItsRiderRound()
    {
        MovingPlatform rotator = Mover("Rotator");
        // The 90 frames put the rotator in motion before the player is placed 62 units above it.
        // The loop waits up to 30 frames for the ride to start, and the offset must then hold
        // within 2 units for 20 frames.
        EngineHost.Frames(90);
        Put(player, rotator.Position.x, rotator.Position.y + 62, 1500);
        for (int i = 0; i < 30 && player.CurrentMPlatform == null; i++) EngineHost.Frame();
        Assert.Same(rotator, player.CurrentMPlatform);
        Vector3 gap = player.Position - rotator.Position;
        EngineHost.Frames(20);
        Near.Equal(gap, player.Position - rotator.Position, 2);
        ((MPRotate)rotator).CurrentPoint = 359.99f;
        EngineHost.Frame();
        Vector3 before = rotator.Position;
        EngineHost.Frame();
        Assert.True(Vector3.Distance(before, rotator.Position) < 2);
    }

    [Fact]
    public void P5_FollowerWalksToItsTargetAndRespawnsBelowMinus100()
    {
        PhysicObject follower = Get<PhysicObject>("Follower");
        // With the player at (900, 100, 300), the follower reaches x 500 and y 70 within 120
        // frames. Teleported to where it falls below −100, it respawns within 10 units of
        // StartPosition in 40 frames.
        Put(player, 900, 100, 300);
        EngineHost.Frames(120);
        Assert.Equal(200 + 150 * 2, follower.Position.x, 0);
        Assert.Equal(70, follower.Position.y);
        Vector3 start = follower.StartPosition;
        Put(follower, 2500, 100, 2500);
        EngineHost.Frames(40);
        Assert.True(Vector3.Distance(start, follower.Position) < 10);
    }

    [Fact]
    public void P6_ShotFliesHitsSwellsAndReturnsToThePool()
    {
        // The player first turns along +x for 60 frames, and one X frame then fires Shot0. Within
        // 40 frames the shot has landed or vanished at x 500..560. 20 frames after that it is
        // inactive again with its x scale back at 25.
        EngineHost.Frames(60, KeyCode.RightArrow);
        EngineHost.Frame(KeyCode.X);
        GameObject shot = GameObject.Find("Shot0");
        Assert.True(shot.activeSelf);
        EngineHost.Frames(40);
        Assert.True(shot.GetComponent<Shot>().Grounded || !shot.activeSelf);
        Assert.InRange(shot.transform.position.x, 500, 560);
        EngineHost.Frames(20);
        Assert.False(shot.activeSelf);
        Assert.Equal(25, shot.transform.localScale.x);
    }

    [Fact]
    public void P6_PoolHandsOutNoneWhenAllFly()
    {
        ObjectPool pool = Get<ObjectPool>("ShotPool");
        // The pool hands out Shot0, Shot1 and Shot2 in turn, then null while all three are active.
        // Deactivating Shot1 makes it the next object returned.
        Assert.Equal(new[] { "Shot0", "Shot1", "Shot2" }, Enumerable.Range(0, 3).Select(_ => pool.ActiveObject().name));
        Assert.Null(pool.ActiveObject());
        pool.Objects[1].SetActive(false);
        Assert.Equal("Shot1", pool.ActiveObject().name);
    }

    [Fact]
    public void P7_LoadFadesShowsTheBarAfterLoadDelayAndFadesItBeforeActivating()
    {
        SceneControl loader = Get<SceneControl>("SceneControl");
        FadeControl fade = loader.FCREf;
        // The fade is idle before loading starts. 30 frames after StartLoadScene the fade image is
        // opaque and the async load exists. The loading text stays hidden for 25 more frames and
        // appears by 10 after that. The bar is 400 units wide at full progress and may trail the
        // progress by up to 4.
        EngineHost.Frames(30);
        Assert.False(fade.enabled);
        SceneControl.StartLoadScene(0);
        EngineHost.Frames(30);
        Assert.Equal(1, fade.FadeImage.color.a);
        Assert.NotNull(loader.SceneLoadAsync);
        EngineHost.Frames(25);
        Assert.False(loader.LoadingText.gameObject.activeSelf);
        EngineHost.Frames(10);
        Assert.True(loader.LoadingText.gameObject.activeSelf);
        Assert.InRange(loader.ProgressImageBar.rectTransform.sizeDelta.x, loader.SceneLoadAsync.progress * 400 - 4, loader.SceneLoadAsync.progress * 400);
        // By 75 frames later the text reads 100 % and is fading while the old SceneControl
        // remains. 30 frames later the new scene's SceneControl has replaced it, and 31 frames
        // after that its fade is clear and disabled.
        EngineHost.Frames(75);
        Assert.Equal("100%", loader.ProgressText.text);
        Assert.True(loader.ProgressText.color.a < 1 && loader.ProgressText.color.a > 0);
        Assert.Same(loader, Get<SceneControl>("SceneControl"));
        EngineHost.Frames(30);
        Assert.NotSame(loader, Get<SceneControl>("SceneControl"));
        FadeControl next = Get<FadeControl>("SceneControl");
        EngineHost.Frames(31);
        Assert.Equal(0, next.FadeImage.color.a);
        Assert.False(next.enabled);
    }

    [Fact]
    public void P7_LoadSceneFastAndRestartScene()
    {
        // LoadSceneFast swaps the scene within one frame. RestartScene sets SceneToLoad to 0, the
        // index the constructor loaded.
        SceneControl.LoadSceneFast(0);
        EngineHost.Frame();
        Assert.NotSame(player, Get<Player>("Player"));
        EngineHost.Frame();
        SceneControl.RestartScene();
        Assert.Equal(0, SceneControl.SceneToLoad);
    }
}
