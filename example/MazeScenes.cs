/*
 * Builds the maze game's scenes in code and prints what they hold. Register gives EngineHost one
 * builder per index. The title, slide and stage-clear builders only create a UIControl. BuildMaze
 * creates the player, its attack box, the portal, a turret with its bullet, an item icon, item,
 * colour-collider and wall prefabs and two enemy prefabs, and hands them all to one MazeCreator.
 * Run registers, loads scene 0, plays the key steps through Program.RunSteps and prints once at
 * the end; Print adds the player's state and a text map only when a MazeCreator object exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Program;

/// <summary>The maze game's four scenes: 0 title, 1 slides, 2 maze, 3 stage-clear slides.</summary>
public static class MazeScenes
{
    /// <summary>
    /// Grid size handed to MazeCreator.CellCount; Print sizes its map from CellCount as the creator
    /// holds it, not from this field.
    /// </summary>
    public static readonly Vector2Int Cells = new Vector2Int(12, 10);

    public static void Register()
    {
        // The arguments are Ui(index, sceneToLoad, slides): the title (index 0) leads to scene 1
        // with no slides, the slide scene leads to the maze with three slides, and stage clear
        // leads back to the title with two.
        EngineHost.AddScene(0, "Title", () => Ui(0, 1, 0));
        EngineHost.AddScene(1, "Slides", () => Ui(2, 2, 3));
        EngineHost.AddScene(2, "Maze", BuildMaze);
        EngineHost.AddScene(3, "StageClear", () => Ui(2, 0, 2));
    }

    static Image MakeImage(string name, Color color) => Add<Image>(Make(name, Vector3.zero, Vector3.one), i => i.color = color);

    /// <summary>
    /// Every scene's UI object is named "UI", which Print looks up by name, and each gets a black
    /// fade image.
    /// </summary>
    static UIControl Ui(int index, int sceneToLoad, int slides)
    {
        return Add<UIControl>(Make("UI", Vector3.zero, Vector3.one), u =>
        {
            u.Index = index;
            u.SceneToLoad = sceneToLoad;
            u.FadeImage = MakeImage("FadeImage", Color.black);
            // Range(1, slides) numbers the sprites from one, so three slides give Slide1, Slide2,
            // Slide3; zero slides give an empty array.
            u.Sprites = Enumerable.Range(1, slides).Select(i => new Sprite { name = "Slide" + i }).ToArray();
            // The guard keeps Sprites[0] from being read when there are no slides; SlideImage then
            // stays null and Print leaves out the slide name.
            if (slides > 0) u.SlideImage = Add<Image>(Make("SlideImage", Vector3.zero, Vector3.one), i => i.sprite = u.Sprites[0]);
        });
    }

    /// <summary>
    /// Makes a cube of equal edge on all axes with a tag, a renderer and a box collider; trigger
    /// chooses a trigger collider over a solid one.
    /// </summary>
    static GameObject Solid(string name, string tag, Vector3 position, float size, bool trigger, Transform parent = null)
    {
        GameObject go = Make(name, position, new Vector3(size, size, size), parent);
        go.tag = tag;
        Add<MeshRenderer>(go);
        Add<BoxCollider>(go, c => c.isTrigger = trigger);
        return go;
    }

    static void BuildMaze()
    {
        // The maze UI uses index 1 and names its own scene, 2, as the scene to load. The message
        // image starts white with alpha 0, so it is invisible until its alpha is raised.
        UIControl ui = Ui(1, 2, 0);
        ui.MessageImage = MakeImage("MessageImage", new Color(1, 1, 1, 0));
        var mc = Add<MazeCreator>(Make("MazeCreator", Vector3.zero, Vector3.one));

        GameObject player = Solid("Player", "Player", Vector3.zero, 40, true);
        // The attack box starts at (-1000, 0, -1000), which CellOf puts at cell (-20, -20),
        // outside the printed map.
        GameObject attack = Solid("Attack", "Untagged", new Vector3(-1000, 0, -1000), 40, true);
        Add<Attack>(attack);
        Add<MazePlayer>(player, p => { p.Speed = 200; p.MC = mc; p.UICRef = ui; p.PAttack = attack; });

        GameObject portal = Solid("Portal", "Portal", Vector3.zero, 40, false);
        // With its renderer off the portal is left out of Print's map, which draws 'O' only while
        // the renderer is enabled.
        portal.GetComponent<MeshRenderer>().enabled = false;
        Add<Portal>(portal, p => p.MC = mc);

        GameObject turret = Solid("Turret", "Enemy", new Vector3(550, 0, 450), 40, false);
        // The bullet is a child of the turret and starts inactive; the turret's MazeEnemy gets it
        // as BulletGo. The turret at (550, 0, 450) sits in cell (11, 9), the top right corner of
        // the 12 by 10 grid.
        GameObject bullet = Solid("Bullet", "Enemy", Vector3.zero, 20, false, turret.transform);
        Add<MazeEnemy>(bullet, e => { e.Type = 4; e.Speed = 150; e.MC = mc; e.PlayerT = player.transform; });
        bullet.SetActive(false);
        Add<MazeEnemy>(turret, e => { e.Type = 3; e.MC = mc; e.PlayerT = player.transform; e.BulletGo = bullet; });

        GameObject icon = Make("ItemUI", new Vector3(-100, 0, 450), new Vector3(40, 40, 40));
        // The icon's renderer is added disabled and passed to the ItemUI as MSR in the same call.
        Add<ItemUI>(icon, i => { i.Type = 1; i.MC = mc; i.MSR = Add<MeshRenderer>(icon, r => r.enabled = false); });

        // Item and colour collider are made before the wall because the wall's WallC is given
        // both; they are then deactivated.
        GameObject item = EngineHost.Prefab(Solid("Item", "Item", Vector3.zero, 30, true));
        Add<MazeItem>(item);
        item.SetActive(false);
        GameObject colour = EngineHost.Prefab(Make("ColorColider", Vector3.zero, new Vector3(110, 110, 110)));
        Add<BoxCollider>(colour, c => c.isTrigger = true);
        Add<ColorColider>(colour);
        colour.SetActive(false);
        GameObject wall = EngineHost.Prefab(Solid("Wall", "Box", Vector3.zero, 50, false));
        Add<WallC>(wall, w => { w.MoveSpeed = 200; w.Item = item; w.CColRef = colour; });

        // One prefab per enemy Type, 1 and 2, named Enemy1 and Enemy2, both red, with speed 100
        // and the player's transform as target.
        GameObject[] enemies = new[] { 1, 2 }.Select(type =>
        {
            GameObject enemy = EngineHost.Prefab(Solid("Enemy" + type, "Enemy", Vector3.zero, 40, false));
            Add<MazeEnemy>(enemy, e => { e.Type = type; e.Speed = 100; e.AniSpeed = 100; e.MC = mc; e.PlayerT = player.transform; e.EnemyColor = Color.red; });
            return enemy;
        }).ToArray();

        // MazeCreator is configured after every object it refers to exists. CellSize 50 must agree
        // with the divisor in CellOf, or Print's map places objects in the wrong cells.
        mc.CellCount = Cells;
        mc.CellSize = 50;
        mc.PColors = new[] { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta, Color.white };
        mc.WallRandomAmount = 3;
        mc.EnemyRandomAmount = 2;
        mc.WallInstances = new[] { wall };
        mc.EnemyInstances = enemies;
        mc.PlayerInstance = player;
        mc.PortalInstance = portal;
    }

    /// <summary>
    /// Reads an instance field by reflection, public or not; Print uses it for MazePlayer's Dead
    /// field.
    /// </summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// Divides by the 50-unit cell size and truncates toward zero: (120, 0, 260) gives cell (2, 5),
    /// and a slightly negative -30 still gives 0 rather than -1.
    /// </summary>
    public static Vector2Int CellOf(Vector3 p) => new Vector2Int((int)(p.x / 50), (int)(p.z / 50));

    public static void Run(List<string> steps)
    {
        Register();
        EngineHost.LoadScene(0);
        RunSteps(steps);
        Print();
    }

    public static void Print()
    {
        var ui = GameObject.Find("UI").GetComponent<UIControl>();
        Console.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex
            + " (" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "), Stage " + MazeCreator.Stage + ", Pause " + MazeCreator.Pause);
        Console.WriteLine("fade alpha " + F(ui.FadeImage.color.a) + (ui.MessageImage != null ? ", message alpha " + F(ui.MessageImage.color.a) : "")
            + (ui.SlideImage != null ? ", slide " + ui.SlideImage.sprite.name : ""));
        GameObject mazeObject = GameObject.Find("MazeCreator");
        // Outside the maze scene there is no MazeCreator, so only the scene and UI lines are
        // printed.
        if (mazeObject == null) return;
        var mc = mazeObject.GetComponent<MazeCreator>();
        var player = GameObject.Find("Player").GetComponent<MazePlayer>();
        Console.WriteLine("ItemCount " + mc.ItemCount + ", Itens [" + string.Join(" ", mc.Itens) + "]");
        Console.WriteLine("player cell " + CellOf(player.transform.position) + ", Dead " + Field<bool>(player, "Dead") + ", PassStage " + player.PassStage);
        // Later writes win: items and enemies first, then the portal, then the player, so 'P'
        // always shows on its own cell. Only items and enemies active in the hierarchy are marked,
        // so the deactivated item and bullet stay off the map while inactive.
        var marks = new Dictionary<Vector2Int, char>();
        foreach (GameObject go in EngineHost.Objects)
        {
            char mark = go.GetComponent<MazeItem>() != null ? 'i' : go.GetComponent<MazeEnemy>() != null ? 'E' : '\0';
            if (mark != '\0' && go.activeInHierarchy) marks[CellOf(go.transform.position)] = mark;
        }
        if (GameObject.Find("Portal").GetComponent<MeshRenderer>().enabled) marks[CellOf(GameObject.Find("Portal").transform.position)] = 'O';
        marks[CellOf(player.transform.position)] = 'P';
        Console.WriteLine("map (# wall, P player, E enemy or bullet, O portal, i item; top row is the highest z):");
        // Rows go from the highest z down so that +z reads upward, and only cells inside CellCount
        // are drawn, so marks outside the grid never appear. An unmarked cell shows '#' where
        // Cells[x][z] is 1 and '.' otherwise.
        for (int z = mc.CellCount.y - 1; z >= 0; z--)
        {
            var row = new char[mc.CellCount.x];
            for (int x = 0; x < mc.CellCount.x; x++)
                row[x] = marks.TryGetValue(new Vector2Int(x, z), out char m) ? m : mc.Cells[x][z] == 1 ? '#' : '.';
            Console.WriteLine("  " + new string(row));
        }
    }
}
