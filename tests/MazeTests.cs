/*
 * Drives the maze game through EngineHost frames with simulated key presses, then checks
 * positions, grid cells, items and which scene is active. Most maze tests start from Empty, which
 * loads scene 2 at stage 1, waits out the fade, strips the maze bare and places the player. Wall
 * and Enemy then add only the pieces a test needs. A cell (x, z) sits at world position (x*50, 0,
 * z*50), and mc.Cells is indexed [x][z], with 1 marking a wall.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scene;

public class MazeTests
{
    MazeCreator mc;
    MazePlayer player;
    UIControl ui;
    GameObject turret;

    static void Step(KeyCode key)
    {
        // The key is held for one frame, then 20 keyless frames let a one-cell move finish before
        // the caller asserts.
        EngineHost.Frame(key);
        EngineHost.Frames(20);
    }

    /// <summary>
    /// The tests use 0 for the title, 1 for the slides, 2 for the maze and 3 for the scene reached
    /// after a passed stage.
    /// </summary>
    static int Active() => SceneManager.GetActiveScene().buildIndex;

    /// <summary>Scene 2 after its fade-in, emptied of walls, enemies and the turret, the player at (5, 5).</summary>
    void Empty()
    {
        MazeCreator.Stage = 1;
        Load(MazeScenes.Register, 2);
        EngineHost.Frames(31);
        mc = Get<MazeCreator>("MazeCreator");
        player = Get<MazePlayer>("Player");
        ui = Get<UIControl>("UI");
        while (mc.transform.childCount > 0) Object.DestroyImmediate(mc.transform.GetChild(0).gameObject);
        // Zeroes every cell, so the only cells marked 1 are those that Wall sets later.
        foreach (int[] column in mc.Cells) System.Array.Clear(column, 0, column.Length);
        turret = GameObject.Find("Turret");
        // The turret stays inactive, so it fires nothing unless a test turns it back on.
        turret.SetActive(false);
        player.transform.position = new Vector3(250, 0, 250);
    }

    /// <summary>A wall as MazeCreator makes one, started and given its colour.</summary>
    WallC Wall(int x, int z, int type, int item = 0)
    {
        GameObject go = Object.Instantiate(mc.WallInstances[0], mc.transform);
        go.transform.position = new Vector3(x * 50, 0, z * 50);
        WallC wall = go.GetComponent<WallC>();
        wall.MazeIndex = new Vector2Int(x, z);
        wall.MC = mc;
        wall.HaveItem = item;
        mc.Cells[x][z] = 1;
        // Type is set only after this frame, once the new wall has started.
        EngineHost.Frame();
        wall.Type = type;
        return wall;
    }

    MazeEnemy Enemy(int index, int x, int z)
    {
        // The tests use index 0 for the wanderer and index 1 for the chaser.
        GameObject go = Object.Instantiate(mc.EnemyInstances[index], mc.transform);
        go.transform.position = new Vector3(x * 50, 0, z * 50);
        return go.GetComponent<MazeEnemy>();
    }

    void MazeReloadsAfterTheFade()
    {
        // After the 30-frame fade, scene 2 is loaded again, and NotSame shows it has a fresh
        // MazeCreator.
        EngineHost.Frames(30);
        Assert.Equal(2, Active());
        Assert.NotSame(mc, Get<MazeCreator>("MazeCreator"));
    }

    Vector2Int Cell() => MazeScenes.CellOf(player.transform.position);

    [Fact]
    public void M1_TitleFadesInThenZWithADigitPicksTheStage()
    {
        Load(MazeScenes.Register, 0);
        EngineHost.Frames(30);
        Assert.Equal(0, Get<UIControl>("UI").FadeImage.color.a, 2);
        EngineHost.Frame(KeyCode.Z, KeyCode.Alpha3);
        EngineHost.Frames(30);
        Assert.Equal(1, Active());
        Assert.Equal(3, MazeCreator.Stage);
    }

    [Fact]
    public void M2_GenerationPlacesPlayerItemsEnemiesAndWalls()
    {
        MazeCreator.Stage = 1;
        Load(MazeScenes.Register, 2, seed: 7);
        EngineHost.Frame();
        mc = Get<MazeCreator>("MazeCreator");
        Vector2Int start = MazeScenes.CellOf(At("Player").position);
        // The player's start cell holds 3 in Cells.
        Assert.Equal(3, mc.Cells[start.x][start.y]);
        // Walls hold items as negative HaveItem values. Negating them, keeping the positives and
        // sorting must give exactly 1 to 10, so each item is in exactly one wall.
        Assert.Equal(Enumerable.Range(1, 10), All<WallC>().Select(w => -w.HaveItem).Where(i => i > 0).OrderBy(i => i));
        // At stage 1, the generated enemies directly under MazeCreator are types 1 and 2, in that
        // order.
        Assert.Equal(new[] { 1, 2 }, All<MazeEnemy>().Where(e => e.transform.parent == mc.transform).Select(e => e.Type));
        Assert.True(MazeCreator.Pause);
        int[][] before = mc.Cells;
        // A, followed by one frame, regenerates the maze into a new Cells array that again holds
        // ten item walls.
        EngineHost.Frame(KeyCode.A);
        EngineHost.Frame();
        Assert.NotSame(before, mc.Cells);
        Assert.Equal(10, All<WallC>().Count(w => w.HaveItem < 0));
        MazeCreator.Stage = 2;
        // At stage 2, after three regenerations, the last maze has between 1 and 4 enemies.
        for (int i = 0; i < 3; i++) { EngineHost.Frame(KeyCode.A); EngineHost.Frame(); }
        Assert.InRange(All<MazeEnemy>().Count(e => e.transform.parent == mc.transform), 1, 4);
    }

    [Fact]
    public void M3_PlayerStepsOneCellAndFacesItsWay()
    {
        MazeCreator.Stage = 1;
        Load(MazeScenes.Register, 2);
        EngineHost.Frame();
        Vector3 start = At("Player").position;
        // A step one frame after loading leaves the player where it was.
        Step(KeyCode.RightArrow);
        Assert.Equal(start, At("Player").position);
        Empty();
        Step(KeyCode.RightArrow);
        Assert.Equal(new Vector2Int(6, 5), Cell());
        // Cell (6, 5) gives the world position (6*50, 0, 5*50).
        Assert.Equal(new Vector3(300, 0, 250), player.transform.position);
        // The texture offset's y picks the facing: 0.5 after moving right and 0.25 after moving
        // up.
        Assert.Equal(0.5f, player.MRef.GetTextureOffset("_MainTexture").y);
        Step(KeyCode.UpArrow);
        Assert.Equal(new Vector2Int(6, 6), Cell());
        Assert.Equal(0.25f, player.MRef.GetTextureOffset("_MainTexture").y);
    }

    [Fact]
    public void M3_WallsAndTheGridEdgeBlockAStep()
    {
        Empty();
        Wall(6, 5, 0);
        Step(KeyCode.RightArrow);
        Assert.Equal(new Vector2Int(5, 5), Cell());
        // From (0, 0), a step left or down would leave the grid, so the position stays zero.
        player.transform.position = new Vector3(0, 0, 0);
        Step(KeyCode.LeftArrow);
        Step(KeyCode.DownArrow);
        Assert.Equal(Vector3.zero, player.transform.position);
    }

    [Fact]
    public void M4_PushedWallSlidesToTheNextWallAndMarksItsCell()
    {
        Empty();
        WallC pushed = Wall(6, 5, 0);
        Wall(10, 5, 1);
        Step(KeyCode.RightArrow);
        EngineHost.Frame(KeyCode.Z);
        // The pushed wall's old cell is cleared on the press, before it moves.
        Assert.Equal(0, mc.Cells[6][5]);
        EngineHost.Frames(80);
        // The wall slides from cell 6 and stops beside the wall at 10, in cell 9, which gives x =
        // 9*50 = 450.
        Assert.Equal(new Vector3(450, 0, 250), pushed.transform.position);
        Assert.Equal(new Vector2Int(9, 5), pushed.MazeIndex);
        Assert.Equal(1, mc.Cells[9][5]);
        Assert.Equal(Vector3.zero, pushed.MoveAxis);
        // A new wall pushed toward cell 9 is deleted mid-slide. Neither of the cells it passes, 7
        // and 8, is left marked.
        WallC deleted = Wall(6, 5, 1);
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(5);
        deleted.Delete();
        EngineHost.Frames(60);
        Assert.False(deleted);
        Assert.Equal(0, mc.Cells[7][5] + mc.Cells[8][5]);
    }

    [Fact]
    public void M4_BlockedPushMovesNothingAndXRecolours()
    {
        Empty();
        // The blocker sits in the next cell, so the push moves nothing and cell 6 stays marked.
        WallC pushed = Wall(6, 5, 0);
        Wall(7, 5, 1);
        Step(KeyCode.RightArrow);
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(30);
        Assert.Equal(new Vector3(300, 0, 250), pushed.transform.position);
        Assert.Equal(1, mc.Cells[6][5]);
        // Each X press adds one to Type, from 0 to 1 to 2, with 30 frames between presses.
        EngineHost.Frame(KeyCode.X);
        Assert.Equal(1, pushed.Type);
        EngineHost.Frames(30);
        EngineHost.Frame(KeyCode.X);
        Assert.Equal(2, pushed.Type);
        var block = new MaterialPropertyBlock();
        pushed.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        // The new colour reaches the renderer as _TintColor in its property block.
        Assert.Equal(MazeCreator.Colors[2], block.GetColor("_TintColor"));
    }

    [Fact]
    public void M4_ColorColiderDeletesTheWallsOfItsColourAroundIt()
    {
        Empty();
        WallC pushed = Wall(6, 5, 3);
        WallC blocker = Wall(7, 5, 1);
        WallC otherColour = Wall(6, 4, 2);
        Step(KeyCode.RightArrow);
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(40);
        // A type 3 wall pushed against a type 1 wall deletes nothing.
        Assert.True(pushed && blocker && otherColour);
        // With the blocker also type 3, the push deletes both type 3 walls. The type 2 wall at (6,
        // 4) and its cell survive.
        blocker.Type = 3;
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(40);
        Assert.False(blocker);
        Assert.False(pushed);
        Assert.True(otherColour);
        Assert.Equal(0, mc.Cells[7][5]);
        Assert.Equal(1, mc.Cells[6][4]);
    }

    [Fact]
    public void M5_DeletedWallDropsItsItemWhichCountsOnce()
    {
        Empty();
        Wall(6, 5, 3);
        // The wall in cell 7 holds item 3 and is deleted by the type 3 push, dropping one
        // MazeItem.
        Wall(7, 5, 3, item: -3);
        Step(KeyCode.RightArrow);
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(40);
        Assert.Single(All<MazeItem>());
        // (350, 0, 200) is cell (7, 4). Stepping up collects the item at (7, 5), and stepping down
        // and back up must not count it again.
        player.transform.position = new Vector3(350, 0, 200);
        Step(KeyCode.UpArrow);
        EngineHost.Frames(5);
        Step(KeyCode.DownArrow);
        Step(KeyCode.UpArrow);
        Assert.Equal(1, mc.ItemCount);
        // Item type 3 is counted at index 2 of Itens.
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 }, mc.Itens);
        Assert.Empty(All<MazeItem>());
        ItemUI[] icons = All<ItemUI>();
        Assert.Equal(Enumerable.Range(1, 10), icons.Select(i => i.Type).OrderBy(t => t));
        // All ten item icons exist, but only type 3's is shown.
        Assert.Equal(new[] { 3 }, icons.Where(i => i.MSR.enabled).Select(i => i.Type));
    }

    [Fact]
    public void M6_ChaserCatchesThePlayerWhoDiesAndZReloads()
    {
        Empty();
        // The chaser starts in cell (2, 5), at x = 100, three cells left of the player, and must
        // move toward the player within 10 frames.
        MazeEnemy chaser = Enemy(1, 2, 5);
        EngineHost.Frames(10);
        Assert.True(chaser.transform.position.x > 100);
        EngineHost.Frames(80);
        // Dead is read through MazeScenes.Field, and the dying player shrinks below a scale of 40.
        Assert.True(MazeScenes.Field<bool>(player, "Dead"));
        Assert.True(player.transform.localScale.x < 40);
        EngineHost.Frames(100);
        // After 100 more frames, the message is fully shown and waits for Z.
        Assert.True(ui.WaitingMessageKey);
        Assert.True(ui.MessageImage.color.a >= 1);
        EngineHost.Frame(KeyCode.Z);
        MazeReloadsAfterTheFade();
    }

    [Fact]
    public void M6_WandererStepsCellByCell()
    {
        Empty();
        player.transform.position = new Vector3(0, 0, 0);
        MazeEnemy wanderer = Enemy(0, 8, 8);
        var cells = new System.Collections.Generic.HashSet<Vector3>();
        // Counts the distinct grid-aligned positions the wanderer reaches over 300 frames. More
        // than two shows it moves through several cells.
        for (int i = 0; i < 300; i++)
        {
            EngineHost.Frame();
            Vector3 p = wanderer.transform.position;
            if (p.x % 50 == 0 && p.z % 50 == 0) cells.Add(p);
        }
        Assert.True(cells.Count > 2);
    }

    [Fact]
    public void M6_TurretFiresBulletsThatStopAtAWall()
    {
        Empty();
        player.transform.position = new Vector3(0, 0, 0);
        turret.SetActive(true);
        // The turret sits in cell (2, 5), and the wall in cell (2, 9) lies on its path in +z.
        turret.transform.position = new Vector3(100, 0, 250);
        Wall(2, 9, 0);
        EngineHost.Frames(61);
        // After 61 frames, exactly one bullet (type 4) exists. It moves past z = 300 and is gone
        // 120 frames later, having met the wall.
        MazeEnemy bullet = All<MazeEnemy>().Single(e => e.Type == 4);
        EngineHost.Frames(30);
        Assert.True(bullet.transform.position.z > 300);
        EngineHost.Frames(120);
        Assert.False(bullet);
    }

    [Fact]
    public void M6_RKeyReloadsTheMaze()
    {
        Empty();
        EngineHost.Frame(KeyCode.R);
        MazeReloadsAfterTheFade();
    }

    [Fact]
    public void M7_PortalWithAnItemPassesTheStage()
    {
        Empty();
        GameObject portal = GameObject.Find("Portal");
        // The portal is in cell (6, 5). With no items, stepping onto it passes nothing and it
        // stays hidden.
        portal.transform.position = new Vector3(300, 0, 250);
        Step(KeyCode.RightArrow);
        Step(KeyCode.LeftArrow);
        Assert.False(player.PassStage);
        Assert.False(portal.GetComponent<MeshRenderer>().enabled);
        // One item shows the portal within 25 frames at scale 40. Stepping on it then passes the
        // stage, moving to scene 3 and stage 2.
        mc.ItemCount = 1;
        EngineHost.Frames(25);
        Assert.True(portal.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(40, portal.transform.localScale.x);
        Step(KeyCode.RightArrow);
        Assert.True(player.PassStage);
        EngineHost.Frames(20);
        Assert.Equal(3, Active());
        Assert.Equal(2, MazeCreator.Stage);
        EngineHost.Frames(31);
        // From scene 3, Z after the fade returns to the title scene.
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(31);
        Assert.Equal(0, Active());
    }

    [Fact]
    public void M7_TenItemsPassTheStage()
    {
        Empty();
        // Ten items pass the stage within 35 frames without the portal.
        mc.ItemCount = 10;
        EngineHost.Frames(35);
        Assert.Equal(3, Active());
        Assert.Equal(2, MazeCreator.Stage);
    }

    [Fact]
    public void M8_SlidesStepWithArrowsThenZLoadsTheMaze()
    {
        Load(MazeScenes.Register, 1);
        EngineHost.Frames(30);
        var slides = Get<UIControl>("UI");
        // A keyless frame separates the presses. Three Right presses end on Slide3, and one Left
        // goes back to Slide2.
        EngineHost.Frame(KeyCode.RightArrow);
        EngineHost.Frame();
        EngineHost.Frame(KeyCode.RightArrow);
        EngineHost.Frame();
        EngineHost.Frame(KeyCode.RightArrow);
        Assert.Equal("Slide3", slides.SlideImage.sprite.name);
        EngineHost.Frame(KeyCode.LeftArrow);
        Assert.Equal("Slide2", slides.SlideImage.sprite.name);
        EngineHost.Frame(KeyCode.Z);
        EngineHost.Frames(30);
        Assert.Equal(2, Active());
    }
}
