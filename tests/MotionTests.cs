/*
 * Exercises the motion components of the scene that MotionScene.Register builds: bouncing,
 * circular, gravity-bounce, square and path movement, the follower, texture scrolling and turning,
 * the 2D platform grid with its camera, and MathHelper.ListMin. Each test starts from a freshly
 * loaded scene and advances EngineHost a set number of frames at the fixed 1/60 s step. It then
 * reads positions or component fields by object name. Every expected number follows from those
 * frame counts, so changing the step in Scene.Load or a scene speed shifts them all.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Scene;

public class MotionTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, and Load resets the engine first, so no positions
    /// or flags carry over between tests.
    /// </summary>
    public MotionTests() => Load(MotionScene.Register);

    [Fact]
    public void C1_BounceStaysInsideItsShrunkArea()
    {
        // 30 frames is half a second at the 1/60 step; the Bounce object must then sit at (30, 20)
        // on x and z to two decimals.
        EngineHost.Frames(30);
        Assert.Equal(30, At("Bounce").position.x, 2);
        Assert.Equal(20, At("Bounce").position.z, 2);
    }

    [Fact]
    public void C1_BounceReversesAtEachEdge()
    {
        // The extremes start at 0, so each asserted bound must actually be reached within the 300
        // frames (5 s). Exact float equality means the object is held on each edge rather than
        // passing it.
        float minX = 0, maxX = 0, minZ = 0, maxZ = 0;
        for (int i = 0; i < 300; i++)
        {
            EngineHost.Frame();
            Vector3 p = At("Bounce").position;
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
        }
        Assert.Equal(new[] { -45f, 45f, -25f, 25f }, new[] { minX, maxX, minZ, maxZ });
    }

    [Fact]
    public void C2_CircleFollowsItsEquation()
    {
        EngineHost.Frames(31);
        // The expected point is centre x 200 plus 50·cos and z 30·sin at angle 0.5, so this fixes
        // the centre and both radii at once.
        Assert.Equal(200 + Mathf.Cos(0.5f) * 50, At("Circle").position.x, 2);
        Assert.Equal(Mathf.Sin(0.5f) * 30, At("Circle").position.z, 2);
    }

    [Fact]
    public void C2_CircleTurnsEitherWay()
    {
        // Going anticlockwise from 3, the angle reads 2.5 after 30 frames, so it falls by 0.5 per
        // half second. Restarting from 0.25, it would reach −0.25, but it reads 2π − 0.25: it
        // wraps up by 2π instead of going negative.
        Get<CircularMovement>("Circle").StartPoint = 3;
        Get<CircularMovement>("Circle").AntiClockwise = true;
        EngineHost.Frames(30);
        Assert.Equal(2.5f, Get<CircularMovement>("Circle").CurrentPoint, 2);
        Get<CircularMovement>("Circle").CurrentPoint = 0.25f;
        EngineHost.Frames(30);
        Assert.Equal(2 * Mathf.PI - 0.25f, Get<CircularMovement>("Circle").CurrentPoint, 2);
    }

    [Fact]
    public void C3_BallDiesOutThenJumpsAgain()
    {
        var ball = Get<GravityBounceMovement>("Ball");
        float top = 0;
        int frames = 0;
        // The post-increment caps the wait at 600 frames, so a ball that never settles fails the
        // assertion below instead of hanging. top keeps the highest y seen, which must lie in
        // 20..26.
        while (!ball.StopJump && frames++ < 600)
        {
            EngineHost.Frame();
            top = Mathf.Max(top, At("Ball").position.y);
        }
        Assert.True(ball.StopJump);
        Assert.Equal(0, At("Ball").position.y);
        Assert.InRange(top, 20, 26);
        // 31 more frames after settling must start a new jump, clearing StopJump and lifting y
        // above 0.
        EngineHost.Frames(31);
        Assert.False(ball.StopJump);
        Assert.True(At("Ball").position.y > 0);
    }

    /// <summary>
    /// Lists, in order, the corners of the rectangle x 0..80, z 160..200 that the object lands on
    /// exactly. A corner repeated on consecutive frames counts once, and the start position is
    /// never checked because recording begins after the first frame.
    /// </summary>
    static List<Vector3> Corners(string name, int frames)
    {
        var corners = new List<Vector3>();
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame();
            Vector3 p = At(name).position;
            bool onCorner = (p.x == 0 || p.x == 80) && (p.z == 200 || p.z == 160);
            if (onCorner && (corners.Count == 0 || corners[corners.Count - 1] != p)) corners.Add(p);
        }
        return corners;
    }

    [Fact]
    public void C4_SquareWalksClockwise()
    {
        Assert.Equal(new[] { new Vector3(80, 0, 200), new Vector3(80, 0, 160), new Vector3(0, 0, 160), new Vector3(0, 0, 200) },
            Corners("Square", 400));
    }

    [Fact]
    public void C4_SquareWalksAnticlockwise()
    {
        Get<SquareMovement>("Square").AntiClockwise = true;
        // The anticlockwise run records five corners in the same 400 frames, ending back at
        // (0,0,200).
        Assert.Equal(new[] { new Vector3(0, 0, 200), new Vector3(0, 0, 160), new Vector3(80, 0, 160), new Vector3(80, 0, 200), new Vector3(0, 0, 200) },
            Corners("Square", 400));
    }

    [Fact]
    public void C5_PathRunsThroughTheHoldersChildrenAndWraps()
    {
        // 120 frames reach (400,0,300), 360 more reach (300,0,300), and 60 more come back to
        // (350,0,300), which shows the path wrapping round.
        EngineHost.Frames(120);
        Near.Equal(new Vector3(400, 0, 300), At("Path").position);
        EngineHost.Frames(360);
        Near.Equal(new Vector3(300, 0, 300), At("Path").position);
        EngineHost.Frames(60);
        Near.Equal(new Vector3(350, 0, 300), At("Path").position);
    }

    [Fact]
    public void C6_FollowerEasesInAndStopsShortOfMinDistance()
    {
        // Speed 0 holds the target still. The first step is measured over two frames. The average
        // step over the next 30 frames must be more than five times that, which shows the follower
        // speeding up.
        Get<CircularMovement>("Circle").Speed = 0;
        Vector3 start = At("Follower").position;
        EngineHost.Frame();
        EngineHost.Frame();
        float firstStep = Vector3.Distance(start, At("Follower").position);
        Vector3 before = At("Follower").position;
        EngineHost.Frames(30);
        Assert.True(Vector3.Distance(before, At("Follower").position) / 30 > 5 * firstStep);
        // After 1200 frames the follower must rest 1..20 units from the target and move less than
        // 0.01 over 10 more frames. Its yaw must equal LookAt − 90, shifted by 360 into the range
        // eulerAngles.y reports.
        EngineHost.Frames(1200);
        float gap = Vector3.Distance(At("Follower").position, At("Circle").position);
        Assert.InRange(gap, 1, 20);
        Vector3 rest = At("Follower").position;
        EngineHost.Frames(10);
        Near.Equal(rest, At("Follower").position);
        Assert.Equal(MathHelper.LookAt(rest, At("Circle").position) - 90 + 360, At("Follower").eulerAngles.y, 1);
    }

    [Fact]
    public void C7_OffsetScrollsAndWrapsIntoZeroToOne()
    {
        // After 150 frames (2.5 s) both offsets lie in 0..1, at 0.625 and 0.75, and Turner has
        // reached a yaw of 225.
        EngineHost.Frames(150);
        Vector2 offset = Get<MeshRenderer>("Scroll").material.GetTextureOffset("_MainTexture");
        Assert.Equal(0.625f, offset.x, 2);
        Assert.Equal(0.75f, offset.y, 2);
        Assert.Equal(225, At("Turner").eulerAngles.y, 1);
    }

    [Fact]
    public void C8_GridFilesPlatformsAndCameraFollowsSnapped()
    {
        // The grid has 8 columns, and cells [1][1], [6][2] and [7][0] each hold exactly one
        // platform. After 45 frames the camera must sit on whole numbers, between x 600 and the
        // hero's x.
        List<Platform>[][] quads = Get<PlatformControler2D>("Platforms2D").PlatformQuads;
        Assert.Equal(8, quads.Length);
        Assert.Single(quads[1][1]);
        Assert.Single(quads[6][2]);
        Assert.Single(quads[7][0]);
        EngineHost.Frames(45);
        Vector3 cam = At("Camera2D").position;
        Assert.Equal(384, Get<Camera>("Camera2D").orthographicSize);
        Assert.Equal(System.MathF.Round(cam.x), cam.x);
        Assert.Equal(System.MathF.Round(cam.y), cam.y);
        Assert.True(cam.x > 600 && cam.x < At("Hero2D").position.x);
    }

    [Fact]
    public void C8_CameraIsClampedToTheStage()
    {
        // Both movement scripts are switched off so the teleport to (5000, −5000) sticks. The
        // camera must still come to rest at (1536, 384, −10), its clamp at that corner of the
        // stage.
        Get<BounceMovement>("Hero2D").enabled = false;
        Get<GravityBounceMovement>("Hero2D").enabled = false;
        At("Hero2D").position = new Vector3(5000, -5000, 0);
        EngineHost.Frames(600);
        Near.Equal(new Vector3(1536, 384, -10), At("Camera2D").position);
    }

    [Fact]
    public void C9_ListMin()
    {
        // ListMin takes both int and float arrays, and an empty array gives 0 rather than
        // throwing.
        Assert.Equal(-2, MathHelper.ListMin(new[] { 3, -2, 7 }));
        Assert.Equal(-2.5f, MathHelper.ListMin(new[] { 3f, -2.5f, 7f }));
        Assert.Equal(0, MathHelper.ListMin(new int[0]));
    }
}
