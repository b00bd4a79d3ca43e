/*
 * Drives a PlatformMaker through an editing session in edit mode and prints the cells each
 * operation leaves. Build gives a TilesetManager four quad children and a PlatformMaker five
 * tilesets, colours, speeds and names. Run paints with pencil, fill, eraser, auto-tiles, random
 * tiles and slopes, then edits, copies and clears layers. It saves the textures under an Assets
 * folder in the output folder and reloads them, then runs one play-mode frame and reports each
 * TilesetManager layer's material and the animation rows. Paint converts cells to pixels with
 * Grid, and Codes prints a window of the current layer.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Program;

/// <summary>
/// The tile-map editor: a PlatformMaker set up as its editor would, called as the editor calls it on a
/// user's clicks (edit mode), then one frame in play mode for the TilesetManager.
/// </summary>
public static class TilesRun
{
    /// <summary>
    /// Used both as the PlatformMaker's StageGridSize and as Paint's cell-to-pixel factor; the two
    /// must stay equal.
    /// </summary>
    public const int Grid = 32;

    public static void Register() => EngineHost.AddScene(0, "TileStage", Build);

    static void Build()
    {
        GameObject layers = Make("Layers", Vector3.zero, Vector3.one);
        var manager = Add<TilesetManager>(layers);
        // The four quads are made under the layers object before the PlatformMaker's setup.
        for (int i = 0; i < 4; i++) GameObject.CreatePrimitive(PrimitiveType.Quad).transform.SetParent(layers.transform);
        Add<PlatformMaker>(Make("PlatformMaker", Vector3.zero, Vector3.one), p =>
        {
            p.TManager = manager;
            p.SceneMaterial = new Material { name = "SceneMaterial" };
            p.StageGridSize = Grid;
            p.TileType = 1;
            p.LayersTilesets = Enumerable.Range(0, 5).Select(i => new Texture2D(1024, 1024) { name = "Tileset" + i }).ToArray();
            p.LayersColors = Enumerable.Repeat(Color.white, 5).ToArray();
            p.LayersAniSpeeds = Enumerable.Repeat(20f, 5).ToArray();
            p.LayerNames = new[] { "Ground", "Walls", "Deco", "Front", "Extra" };
        });
    }

    /// <summary>A cell's code: red and green as hundredths, the flip code and the type; "--" where empty (type 0).</summary>
    public static string Code(Color c) => c.a == 0 ? "   --    "
        : $"{Mathf.RoundToInt(c.r * 100):00},{Mathf.RoundToInt(c.g * 100):00},{Mathf.RoundToInt(c.b * 4)},{F(c.a)}";

    /// <summary>
    /// Columns run from x0 to x0 + w - 1 and rows from y0 + h - 1 down to y0, so Codes(pm, ..., 1,
    /// 1, 4, 4) prints rows 4 to 1 of columns 1 to 4.
    /// </summary>
    static void Codes(PlatformMaker pm, string what, int x0, int y0, int w, int h)
    {
        Console.WriteLine(what + " (layer " + pm.LayerIndex + ", cells x " + x0 + ".." + (x0 + w - 1) + ", top row y " + (y0 + h - 1) + "):");
        Texture2D t = pm.StageLayers[pm.LayerIndex];
        for (int y = y0 + h - 1; y >= y0; y--)
            Console.WriteLine("  " + string.Join(" ", Enumerable.Range(x0, w).Select(x => Code(t.GetPixel(x, y)))));
    }

    /// <summary>Paints with the tool at a cell, with a selection of w x h tiles whose top-left tile is (col, row).</summary>
    public static void Paint(PlatformMaker pm, int tool, int x, int y, int col, int row, int w = 1, int h = 1)
    {
        pm.ToolIndex = tool;
        // Cell (2, 2) with a 2 x 2 selection from column 3, row 2 becomes position (64, 64, 0) and
        // selection (96, 64, 2, 2): the top-left tile in pixels, the size in tiles.
        pm.PaintTile(new Vector3(x * Grid, y * Grid, 0), new Vector4(col * Grid, row * Grid, w, h), 1);
    }

    public static void Run(string dir)
    {
        dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(dir);
        // DataPath, Editor and Playing are set before the scene loads, so PlatformMaker is built
        // in edit mode and writes under the output folder.
        EngineHost.DataPath = Path.Combine(dir, "Assets");
        EngineHost.Editor = true;
        EngineHost.Playing = false;
        Register();
        EngineHost.LoadScene(0);
        var pm = GameObject.Find("PlatformMaker").GetComponent<PlatformMaker>();

        // GetStageTileTexture fills StageLayers, which every Codes call reads.
        pm.GetStageTileTexture(true);
        Console.WriteLine("GetStageTileTexture: " + pm.TManager.transform.childCount + " layers of " + pm.StageLayers[0].width + "x" + pm.StageLayers[0].height
            + " cells, auto-tile area " + pm.AutoTileMapAreaPosition);
        pm.SetLayerIndexDirect(0);
        Paint(pm, 0, 2, 2, 3, 2, 2, 2);
        Codes(pm, "pencil, a 2x2 selection from tile (3, 2) at cell (2, 2)", 1, 1, 4, 4);
        Paint(pm, 0, 30, 5, 4, 1, 3, 1);
        Codes(pm, "pencil, a 3x1 selection over the right border", 28, 5, 4, 1);
        // Rows 10 and 16 from column 10, and single-tile columns 10 and 16 from row 11, are
        // painted with tile (6, 1) around cell (13, 13) before the fill starts there; the Codes
        // window, 9 to 17 both ways, adds a one-cell margin.
        Paint(pm, 0, 10, 10, 6, 1, 7, 1);
        Paint(pm, 0, 10, 16, 6, 1, 7, 1);
        Paint(pm, 0, 10, 11, 6, 1, 1, 5);
        Paint(pm, 0, 16, 11, 6, 1, 1, 5);
        Paint(pm, 1, 13, 13, 8, 3);
        Codes(pm, "fill (tile 8, 3) inside a box of tile (6, 1)", 9, 9, 9, 9);
        // The eraser hits the cell the fill started from.
        Paint(pm, 2, 13, 13, 0, 0);
        Codes(pm, "eraser at cell (13, 13)", 12, 12, 3, 3);

        pm.UseAutoTileset = true;
        // One pencil call per cell over columns 20 to 23 and rows 20 to 22, each with tile (0, 0);
        // the window from 19 leaves a one-cell margin.
        for (int x = 20; x < 24; x++) for (int y = 20; y < 23; y++) Paint(pm, 0, x, y, 0, 0);
        Codes(pm, "auto-tiles, set 0 over a 4x3 block", 19, 19, 6, 5);
        Paint(pm, 2, 21, 21, 0, 0);
        Codes(pm, "eraser inside the auto-tiles: the neighbours are re-tiled", 19, 19, 6, 5);
        pm.UseAutoTileset = false;
        pm.RandomTile = 1;
        Paint(pm, 0, 2, 26, 1, 4, 4, 1);
        Codes(pm, "random tile (RandomTile 1), a 4x1 selection from tile (1, 4)", 2, 26, 4, 1);
        // RandomTile goes back to 0 so later painting is not random.
        pm.RandomTile = 0;

        pm.SlopeDirection = new Vector2(1, 1);
        // The four arguments are pixel values, multiples of Grid: 64, 256, 160 and 32.
        pm.SetSlopeLine(2 * Grid, 8 * Grid, 5 * Grid, 1 * Grid);
        Console.WriteLine("SetSlopeLine 6 x 2 cells: runs " + string.Join(" ", pm.SlopeRectIndexes) + ", intersection tiles "
            + string.Join(" ", pm.LineSlopes.Select(l => l.IntTextureIndex)));
        pm.PutSlopes();
        Codes(pm, "PutSlopes", 1, 8, 8, 3);

        // SetLayerIndex steps from the current layer, while SetLayerIndexDirect sets it outright.
        pm.SetLayerIndex(1);
        pm.LayerColor = new Color(1, 0.5f, 0.5f); pm.UpdateLayer(2);
        pm.LayerAnimationSpeed = 8; pm.UpdateLayer(3);
        pm.LayerName = "Walls2"; pm.UpdateLayer(6);
        // Copies layer 0 into layer 1 and then layer 1 into layer 2, so cell (2, 2) from the first
        // pencil paint can be checked on both.
        pm.CopyLayerFrom(0);
        pm.CopyLayerTo(2);
        Console.WriteLine("SetLayerIndex(+1) -> layer " + pm.LayerIndex + " (" + pm.TManager.transform.GetChild(1).name + "), CopyLayerFrom(0): cell (2, 2) "
            + Code(pm.StageLayers[1].GetPixel(2, 2)) + ", CopyLayerTo(2): layer 2 cell (2, 2) " + Code(pm.StageLayers[2].GetPixel(2, 2)));
        pm.CreateLayer();
        pm.SetLayerIndexDirect(3);
        pm.SetLayerIndex(1);
        Console.WriteLine("CreateLayer: " + pm.TManager.transform.childCount + " layers; from layer 3, SetLayerIndex(+1) stays on layer "
            + pm.LayerIndex + " (layer 4 has no tileset)");
        // Layer 3 receives a copy first so ClearLayer has painted cells to clear.
        pm.CopyLayerFrom(0);
        pm.ClearLayer();
        Console.WriteLine("ClearLayer on layer 3 after a copy from layer 0: cell (2, 2) " + Code(pm.StageLayers[3].GetPixel(2, 2)));

        pm.SaveStageTextures(FilterMode.Point);
        string folder = Path.Combine(EngineHost.DataPath, "Resources", "TileStage_TilesetManager");
        Console.WriteLine("SaveStageTextures wrote: " + string.Join(", ", Directory.GetFiles(folder, "*.png").OrderBy(f => f)));
        Console.WriteLine("  and " + Path.Combine(EngineHost.DataPath, "Resources", "TileAnimationTexture.png"));
        // With StageLayers cleared, GetStageTileTexture builds them again, and the window of the
        // first pencil paint is printed for comparison.
        pm.StageLayers = null;
        pm.GetStageTileTexture(true);
        pm.SetLayerIndexDirect(0);
        Codes(pm, "reloaded by GetStageTileTexture", 1, 1, 4, 4);

        // Play mode is turned on before the frame so TilesetManager runs as in play.
        EngineHost.Playing = true;
        EngineHost.Frame();
        TilesetManager manager = pm.TManager;
        manager.HideLayer(4, false);
        for (int i = 0; i < manager.transform.childCount; i++)
        {
            Transform layer = manager.transform.GetChild(i);
            // The map check compares the material's _MapTex by reference with the manager's layer
            // texture; a layer with no tileset texture shows "none".
            Material m = layer.GetComponent<MeshRenderer>().material;
            Console.WriteLine("TilesetManager layer " + i + " " + layer.name + (layer.gameObject.activeSelf ? "" : " (hidden)") + ": map "
                + (m.GetTexture("_MapTex") == manager.Layers[i]) + ", tileset " + (m.GetTexture("_TileMapTex")?.name ?? "none")
                + ", tint " + m.GetColor("_ColorTint") + ", speed " + m.GetFloat("_AnimationSpeed"));
        }
        Console.WriteLine("tile animation rows (red as hundredths): ");
        // Seven rows, each labelled from AnimationType, show the red of their first 16 pixels as
        // hundredths.
        for (int row = 0; row < 7; row++)
            Console.WriteLine("  " + pm.AnimationType[row].PadRight(22) + string.Join(" ", Enumerable.Range(0, 16).Select(x => Mathf.RoundToInt(pm.TileAnimationTexture.GetPixel(x, row).r * 100))));
    }
}
