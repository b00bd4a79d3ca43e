/*
 * Tests the tile editor PlatformMaker and TillingUtilities with the engine not playing. Each test
 * writes into its own temporary folder, set as DataPath and deleted in Dispose. Every layer is a
 * texture with one pixel per tile cell. TilesRun.Code turns a pixel into a comparable string, and
 * TilesRun.Paint applies tool 0 (pencil), 1 (fill) or 2 (eraser) with a tileset column and row and
 * a selection size. The constructor creates the layers and selects layer 0. Tests then paint,
 * save, reload, resize, auto-tile, lay slopes, switch and copy layers, and flip textures.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class TilesTests : IDisposable
{
    readonly PlatformMaker pm;
    /// <summary>
    /// A new GUID per instance keeps one test's saved files from being read by another.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "tiles-" + Guid.NewGuid());

    public TilesTests()
    {
        Load(TilesRun.Register, playing: false);
        EngineHost.DataPath = dir;
        pm = Get<PlatformMaker>("PlatformMaker");
        // The base stage is 32 × 32 cells: a 3-wide paint at x 30 keeps only 2 columns, and
        // StageSizeTimes (2,1) gives width 64.
        pm.GetStageTileTexture(true);
        pm.SetLayerIndexDirect(0);
    }

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Layer reads StageLayers afresh on each use, so it follows reloads and layer switches.
    /// </summary>
    Texture2D Layer => pm.StageLayers[pm.LayerIndex];
    string Code(int x, int y) => TilesRun.Code(Layer.GetPixel(x, y));
    void Paint(int tool, int x, int y, int col, int row, int w = 1, int h = 1) => TilesRun.Paint(pm, tool, x, y, col, row, w, h);
    /// <summary>
    /// Empty cells have zero alpha, so this counts painted cells.
    /// </summary>
    int Painted() => Layer.GetPixels().Count(c => c.a > 0);

    [Fact]
    public void T2_PaintedLayersAreSavedAndReloaded()
    {
        // A 2 × 2 selection from column 3, row 2 painted at (2,2): cells at y 3 get the codes for
        // row 2 and cells at y 2 get row 3.
        Paint(0, 2, 2, 3, 2, 2, 2);
        Assert.Equal(new[] { "03,02,0,1", "04,02,0,1", "03,03,0,1", "04,03,0,1" }, new[] { Code(2, 3), Code(3, 3), Code(2, 2), Code(3, 2) });
        // Saving writes LayerA.png under Resources/TileStage_TilesetManager. Clearing StageLayers
        // forces GetStageTileTexture to read that file back, and the reloaded texture must be the
        // one bound as _MapTex on the manager's first child.
        pm.SaveStageTextures(FilterMode.Point);
        string folder = Path.Combine(dir, "Resources", "TileStage_TilesetManager");
        Assert.True(File.Exists(Path.Combine(folder, "LayerA.png")));
        pm.StageLayers = null;
        pm.GetStageTileTexture(true);
        Assert.Equal("04,03,0,1", Code(3, 2));
        Assert.Same(Layer, pm.TManager.transform.GetChild(0).GetComponent<MeshRenderer>().material.GetTexture("_MapTex"));
        Assert.True(File.Exists(Path.Combine(dir, "Resources", "TileAnimationTexture.png")));
    }

    [Fact]
    public void T2_ResizingAfterASaveCopiesTheLayersIntoTheNewSize()
    {
        Paint(0, 2, 2, 3, 2);
        pm.SaveStageTextures(FilterMode.Point);
        // Resizing after a save keeps the painted cell at the same coordinates in the 64-wide
        // layer.
        pm.StageSizeTimes = new Vector2Int(2, 1);
        pm.CheckLastChanges();
        Assert.Equal(64, Layer.width);
        Assert.Equal("03,02,0,1", Code(2, 2));
    }

    [Fact]
    public void T2_PencilSelectionIsClippedAtTheBorder()
    {
        // A 3 × 2 selection at x 30 fits only columns 30 and 31, so 4 cells are painted. Column 0
        // on the same row stays empty instead of being wrapped into.
        Paint(0, 30, 5, 4, 1, 3, 2);
        Assert.Equal(4, Painted());
        Assert.Equal("05,02,0,1", Code(31, 5));
        Assert.Equal("   --    ", Code(0, 5));
    }

    [Fact]
    public void T2_FillStopsAtOtherTilesAndEraserClears()
    {
        // Builds a ring of 16 cells around x 10..14, y 10..14. The fill at (12,12) stops at the
        // ring and covers the 3 × 3 inside, 25 cells in total; the eraser then removes one.
        Paint(0, 10, 10, 6, 1, 5, 1);
        Paint(0, 10, 14, 6, 1, 5, 1);
        Paint(0, 10, 11, 6, 1, 1, 3);
        Paint(0, 14, 11, 6, 1, 1, 3);
        Paint(1, 12, 12, 8, 3);
        Assert.Equal(16 + 9, Painted());
        Assert.Equal("08,03,0,1", Code(13, 13));
        Paint(2, 12, 12, 0, 0);
        Assert.Equal("   --    ", Code(12, 12));
        Assert.Equal(16 + 8, Painted());
    }

    [Fact]
    public void T2_FillReachesAnEnclosedCellInTheLastColumn()
    {
        // Paints a 2 × 3 block in the last two columns, then erases (31,11); the fill must still
        // reach that cell against the right edge.
        Paint(0, 30, 10, 6, 1, 2, 3);
        Paint(2, 31, 11, 0, 0);
        Paint(1, 31, 11, 8, 3);
        Assert.Equal("08,03,0,1", Code(31, 11));
    }

    [Fact]
    public void T2_FillReadsItsAutoTileSelectorAsThePencilDoes()
    {
        // Encloses a single empty cell at (12,12). With auto-tiling on, the fill there must give
        // the same code the pencil gave to the separate cell at (20,20) with the same selector.
        Paint(0, 11, 11, 6, 1, 3, 3);
        Paint(2, 12, 12, 0, 0);
        pm.UseAutoTileset = true;
        Paint(0, 20, 20, 3, 0);
        Paint(0, 25, 20, 2, 0);
        Paint(1, 12, 12, 3, 0);
        Assert.Equal(Code(20, 20), Code(12, 12));
    }

    [Fact]
    public void T2_FillStopsAtItsTenThousandCellBound()
    {
        // At 4 × 4 the layer has 128 × 128 = 16384 cells. A fill on the empty layer covers at
        // least 10000 of them but never all.
        pm.StageSizeTimes = new Vector2Int(4, 4);
        pm.GetStageTileTexture(true);
        Paint(1, 100, 100, 8, 3);
        Assert.Equal(128 * 128, Layer.width * Layer.height);
        Assert.InRange(Painted(), 10000, 128 * 128 - 1);
    }

    /// <summary>
    /// Builds a texture from rows separated by '/', with the first row at the top (y = height − 1).
    /// '#' cells are opaque and all others have zero alpha.
    /// </summary>
    static Texture2D Cells(string rows)
    {
        string[] lines = rows.Split('/');
        var t = new Texture2D(lines[0].Length, lines.Length);
        for (int y = 0; y < lines.Length; y++)
            for (int x = 0; x < lines[0].Length; x++)
                t.SetPixel(x, lines.Length - 1 - y, lines[y][x] == '#' ? new Color(0, 0.23f, 0, 1) : new Color(0.31f, 0.31f, 0, 0));
        return t;
    }

    [Fact]
    public void T2_AutoTileCodesForOpenEdgesAndMissingCorners()
    {
        // Results from these calls: an isolated cell gives 15 and a cell surrounded on all eight
        // sides gives 0. The top-left cell of a block gives 1 + 2 and an empty cell gives −1. A
        // full cell missing one diagonal gives 17, and one missing all four diagonals (plus shape)
        // gives 30. At (0,0) of a full 2 × 2, cells beyond the texture count as filled, giving 0.
        Assert.Equal(15, TillingUtilities.SetAutoTile(2, 2, Cells("...../...../..#../...../....."), 0.2f, true));
        Texture2D block = Cells("...../.###./.###./.###./.....");
        Assert.Equal(0, TillingUtilities.SetAutoTile(2, 2, block, 0.2f, true));
        Assert.Equal(1 + 2, TillingUtilities.SetAutoTile(1, 3, block, 0.2f, true));
        Assert.Equal(-1, TillingUtilities.SetAutoTile(0, 0, block, 0.2f, true));
        Assert.Equal(15 + 2, TillingUtilities.SetAutoTile(2, 2, Cells("...../.###./.###./.##../....."), 0.2f, true));
        Assert.Equal(30, TillingUtilities.SetAutoTile(2, 2, Cells("...../..#../.###./..#../....."), 0.2f, true));
        Assert.Equal(0, TillingUtilities.SetAutoTile(0, 0, Cells("##/##"), 0.2f, true));
    }

    [Fact]
    public void T2_AutoTilesRetileTheirNeighbours()
    {
        pm.UseAutoTileset = true;
        // Each new auto-tile changes the code of its left neighbour. Erasing the newest one
        // restores the neighbour's previous code.
        Paint(0, 20, 20, 0, 0);
        string alone = Code(20, 20);
        Paint(0, 21, 20, 0, 0);
        Assert.NotEqual(alone, Code(20, 20));
        string end = Code(21, 20);
        Paint(0, 22, 20, 0, 0);
        Assert.NotEqual(end, Code(21, 20));
        Paint(2, 22, 20, 0, 0);
        Assert.Equal(end, Code(21, 20));
    }

    [Fact]
    public void T2_SlopeLineRunsAndIntersectionTiles()
    {
        // With direction (1,1), the line from (64,256) to (160,32) gives rect indexes {3,3} and
        // two line slopes with texture indexes 6 and 14. The line to (128,64) gives {1,2,2}.
        // PutSlopes for the first line paints 8 cells: two runs of three, one on row 8 and one on
        // row 9, plus (2,7) and (5,8).
        pm.SlopeDirection = new Vector2(1, 1);
        pm.SetSlopeLine(64, 256, 160, 32);
        Assert.Equal(new[] { 3, 3 }, pm.SlopeRectIndexes);
        Assert.Equal(new[] { 6, 14 }, pm.LineSlopes.Select(l => l.IntTextureIndex));
        pm.SetSlopeLine(64, 256, 128, 64);
        Assert.Equal(new[] { 1, 2, 2 }, pm.SlopeRectIndexes);
        pm.SetSlopeLine(64, 256, 160, 32);
        pm.PutSlopes();
        Assert.Equal(new[] { "03,22,0,1", "04,22,0,1", "05,22,0,1" }, new[] { Code(2, 8), Code(3, 8), Code(4, 8) });
        Assert.Equal(new[] { "03,22,0,1", "04,22,0,1", "05,22,0,1" }, new[] { Code(5, 9), Code(6, 9), Code(7, 9) });
        Assert.Equal("02,21,0,1", Code(2, 7));
        Assert.Equal("02,20,0,1", Code(5, 8));
        Assert.Equal(8, Painted());
    }

    [Fact]
    public void T2_SetLayerIndexSkipsLayersWithoutATileset()
    {
        // With layer 1 lacking a tileset, asking for 1 lands on 2 and −1 gives 0. From layer 3
        // (named Front), asking for 1 keeps 3. SetLayerIndexDirect sets the index without these
        // checks.
        pm.LayersTilesets[1] = null;
        pm.SetLayerIndex(1);
        Assert.Equal(2, pm.LayerIndex);
        pm.SetLayerIndex(-1);
        Assert.Equal(0, pm.LayerIndex);
        pm.SetLayerIndexDirect(3);
        pm.SetLayerIndex(1);
        Assert.Equal(3, pm.LayerIndex);
        Assert.Equal("Front", pm.LayerName);
    }

    [Fact]
    public void T2_CreateLayerAndCopyLayerFromAndTo()
    {
        // Two CreateLayer calls bring the layers and the manager's children to 5 and leave the
        // current layer's cells untouched. CopyLayerFrom fills the current layer from another,
        // ClearLayer empties it, and CopyLayerTo writes the current layer into the given one.
        Paint(0, 2, 2, 3, 2);
        pm.CreateLayer();
        pm.CreateLayer();
        Assert.Equal(5, pm.TManager.transform.childCount);
        Assert.Equal(5, pm.StageLayers.Length);
        Assert.Equal("03,02,0,1", Code(2, 2));
        pm.SetLayerIndexDirect(1);
        pm.CopyLayerFrom(0);
        Assert.Equal("03,02,0,1", Code(2, 2));
        pm.ClearLayer();
        Assert.Equal(0, Painted());
        pm.SetLayerIndexDirect(0);
        pm.CopyLayerTo(3);
        Assert.Equal("03,02,0,1", TilesRun.Code(pm.StageLayers[3].GetPixel(2, 2)));
    }

    [Fact]
    public void T2_TilesetManagerGivesEachLayerItsMaterialAndHides()
    {
        // After UpdateLayer(2) with red, and one frame in play mode, each child has its own
        // material. Layer 0 is tinted red, layer 1 stays white, and layer 1's material carries its
        // layer texture, its tileset and an animation speed of 20.
        pm.LayerColor = Color.red;
        pm.UpdateLayer(2);
        EngineHost.Playing = true;
        EngineHost.Frame();
        TilesetManager manager = pm.TManager;
        Material first = manager.transform.GetChild(0).GetComponent<MeshRenderer>().material;
        Material second = manager.transform.GetChild(1).GetComponent<MeshRenderer>().material;
        Assert.NotSame(first, second);
        Assert.Same(manager.Layers[1], second.GetTexture("_MapTex"));
        Assert.Same(pm.LayersTilesets[1], second.GetTexture("_TileMapTex"));
        Assert.Equal(Color.red, first.GetColor("_ColorTint"));
        Assert.Equal(Color.white, second.GetColor("_ColorTint"));
        Assert.Equal(20, second.GetFloat("_AnimationSpeed"));
        // HideLayer with false deactivates the child and with true shows it again.
        manager.HideLayer(1, false);
        Assert.False(manager.transform.GetChild(1).gameObject.activeSelf);
        manager.HideLayer(1, true);
        Assert.True(manager.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void T2_FlipsAndTheAnimationAndEraserTextures()
    {
        var t = new Texture2D(2, 2);
        t.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
        Assert.Equal(new[] { Color.green, Color.red, Color.white, Color.blue }, TillingUtilities.FlipTexture(t, 3).GetPixels());
        Assert.Equal(new[] { Color.white, Color.blue, Color.green, Color.red }, TillingUtilities.FlipTexture(t, 1).GetPixels());
        Assert.Equal(new[] { Color.red, Color.green, Color.blue, Color.white }, TillingUtilities.FlipTexture(t, 2).GetPixels());
        // FlipArray with 1 reverses the order of rows and with 0 reverses each row. The Clone
        // keeps wide unchanged for the SetPixels below.
        Assert.Equal(new[] { Color.blue, Color.white, Color.red, Color.green }, TillingUtilities.FlipArray(new[] { Color.red, Color.green, Color.blue, Color.white }, 2, 2, 1));
        Assert.Equal(new[] { Color.green, Color.red, Color.white, Color.blue }, TillingUtilities.FlipArray(new[] { Color.red, Color.green, Color.blue, Color.white }, 2, 2, 0));
        Color[] wide = { Color.red, Color.green, Color.blue, Color.white, Color.black, Color.magenta };
        Assert.Equal(new[] { Color.white, Color.black, Color.magenta, Color.red, Color.green, Color.blue }, TillingUtilities.FlipArray((Color[])wide.Clone(), 2, 3, 1));
        var w = new Texture2D(3, 2);
        w.SetPixels(wide);
        Assert.Equal(new[] { Color.white, Color.black, Color.magenta, Color.red, Color.green, Color.blue }, TillingUtilities.FlipTexture(w, 1).GetPixels());
        Assert.Equal(new[] { Color.blue, Color.green, Color.red, Color.magenta, Color.black, Color.white }, TillingUtilities.FlipTexture(w, 2).GetPixels());
        // Reads the animation texture's red channel as whole hundredths. Row 2 rises 0..3 and
        // falls back twice across 16 pixels, row 4 rises 0..7 and falls once, and pixel (4,6) has
        // green 0.06.
        int[] Row(int row) => Enumerable.Range(0, 16).Select(x => Mathf.RoundToInt(pm.TileAnimationTexture.GetPixel(x, row).r * 100)).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 3, 3, 2, 1, 0, 0, 1, 2, 3, 3, 2, 1, 0 }, Row(2));
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 7, 6, 5, 4, 3, 2, 1, 0 }, Row(4));
        Assert.Equal(6, Mathf.RoundToInt(pm.TileAnimationTexture.GetPixel(4, 6).g * 100));
        // In the eraser texture, (5,5) is opaque red and (5,7) is fully transparent.
        pm.GetEraserTexture();
        Assert.Equal(new Color(1, 0, 0, 1), pm.EraserTexture.GetPixel(5, 5));
        Assert.Equal(0, pm.EraserTexture.GetPixel(5, 7).a);
    }
}
