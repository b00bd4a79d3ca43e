/*
 * Xunit tests that drive the painting, scene-dressing, texture-packing and rendering tools through
 * scenes loaded from ToolsRun.Register, checking pixels, child transforms and renderer properties.
 * Most tests load a scene by index, change public fields as an inspector would, then call
 * EngineHost.Frame so the components act on those fields before the assertions read the results.
 * PainterTests shares one painter between its Paint helper and the At and Painted pixel probes.
 * The texture-joining tests use static state on ShaderTextureJoiner and a temporary data path, so
 * they reset both before they run.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;
using static TextureCreator;

public class PainterTests
{
    /// <summary>
    /// Set by Paint or by a test before At and Painted run; each Paint call reloads scene 0 and
    /// replaces it.
    /// </summary>
    TextureCreator painter;

    /// <summary>The example's painter in edit mode, set to draw one stamp at (100, 100) unless changed.</summary>
    TextureCreator Paint(Action<TextureCreator> set)
    {
        // Scene 0 is loaded in edit mode. The fields below give a baseline the tests can assert
        // against: near-zero Free spacing, Discart borders, a start of (100, 100), no inner gap
        // and black paint.
        Load(ToolsRun.Register, 0, playing: false);
        painter = Get<TextureCreator>("Painter");
        painter.SMode = SpaceMode.Free;
        painter.PointHorizontalSpace = painter.PointVerticalSpace = 0.001f;
        painter.BOBMode = BrushOutBorderMode.Discart;
        painter.StartPositionX = painter.StartPositionY = 100;
        painter.InnerGap = 0;
        painter.PointColor = Color.black;
        set(painter);
        // Only this frame lets the painter redraw with the new settings; without it CTexture would
        // still hold the previous state.
        EngineHost.Frame();
        return painter;
    }

    Color At(int x, int y) => painter.CTexture.GetPixel(x, y);
    /// <summary>
    /// Counts pixels with any alpha, so fully transparent cut-outs and untouched background are not
    /// counted.
    /// </summary>
    int Painted() => painter.CTexture.GetPixels().Count(c => c.a > 0);

    [Fact]
    public void T1_LayersBlendIntoTheMergedTextureOnRendererAndMaterial()
    {
        Load(ToolsRun.Register, 0, playing: false);
        painter = Get<TextureCreator>("Painter");
        EngineHost.Frame();
        Texture2D merged = painter.MergedTexture;
        // The same Texture2D instance must be bound on both the renderer's material and
        // InputMaterial, not a copy.
        Assert.Same(merged, painter.InputMeshRenderer.material.GetTexture("_MainTexture"));
        Assert.Same(merged, painter.InputMaterial.GetTexture("_MainTexture"));
        Assert.Equal(painter.PointColor, merged.GetPixel(12, 20));
        Assert.Equal(painter.BackgroundColor, merged.GetPixel(32, 32));
    }

    [Fact]
    public void T1_SquareCutsItsInnerGapAndFadesItsAlpha()
    {
        Paint(t => { t.PointSizeX = 20; t.PointSizeY = 10; t.InnerGap = 0.4f; });
        // A 20×10 stamp centred at (100, 100) reaches x = 90 at its left edge. With InnerGap 0.4
        // the centre and x = 96 fall inside the hole, while x = 92 is still in the solid frame.
        Assert.Equal(1, At(90, 95).a);
        Assert.Equal(0, At(100, 100).a);
        Assert.Equal(0, At(96, 100).a);
        Assert.Equal(1, At(92, 100).a);
        // A full 20×10 stamp would cover 200 pixels; the painted count plus 13 × 3 must add up to
        // that.
        Assert.Equal(200, Painted() + 13 * 3);
        Paint(t => { t.PointSizeX = 20; t.PointSizeY = 20; t.Alpha = 0.5f; t.AlphaForce = 0.2f; });
        Assert.Equal(1, At(100, 100).a);
        // With Alpha 0.5 and AlphaForce 0.2, the centre stays fully opaque while a pixel 5 to the
        // right has faded to 0.5, within three decimals.
        Assert.Equal(0.5f, At(105, 100).a, 3);
    }

    [Fact]
    public void T1_CircleIsAnEllipseWithAnInnerRingAndAlphaFallOff()
    {
        Paint(t => { t.BType = BrushType.Circle; t.PointSizeX = 20; t.PointSizeY = 20; t.InnerGap = 0.3f; t.Alpha = 1; t.AlphaForce = 1; });
        // With InnerGap 0.3 the centre lies in the empty ring. (90, 90) is about 14.1 pixels from
        // the centre, outside the radius of 10 that a 20×20 circle has.
        Assert.Equal(0, At(100, 100).a);
        Assert.Equal(0, At(90, 90).a);
        Assert.Equal(1 - 2 * 0.36f, At(106, 100).a, 3);
        Assert.Equal(0, At(109, 100).a);
    }

    [Fact]
    public void T1_FitAndFreeSpacingAndTheBorderModes()
    {
        Paint(t => { t.PointSizeX = t.PointSizeY = 1; t.SMode = SpaceMode.Fit; t.PointHorizontalSpace = t.PointVerticalSpace = 0.5f; t.StartPositionX = t.StartPositionY = 512; t.BOBMode = BrushOutBorderMode.Seamless; });
        // With Fit spacing of 0.5, Seamless borders paint 32 × 32 one-pixel points, including
        // points wrapped to column 0. The Discart run below keeps only 16 × 16 and leaves column 0
        // empty.
        Assert.Equal(32 * 32, Painted());
        Assert.Equal(1, At(0, 32).a);
        Paint(t => { t.PointSizeX = t.PointSizeY = 1; t.SMode = SpaceMode.Fit; t.PointHorizontalSpace = t.PointVerticalSpace = 0.5f; t.StartPositionX = t.StartPositionY = 512; });
        Assert.Equal(16 * 16, Painted());
        Assert.Equal(0, At(0, 32).a);
        Paint(t => { t.PointSizeX = t.PointSizeY = 1; t.PointHorizontalSpace = t.PointVerticalSpace = 0.5f; t.StartPositionX = t.StartPositionY = 512; t.BOBMode = BrushOutBorderMode.Seamless; });
        Assert.Equal(4, Painted());
        Paint(t => { t.PointSizeX = t.PointSizeY = 1; t.PointHorizontalSpace = 1; t.StartPositionX = 0; });
        // With a horizontal space of 1, starting at x = 0, the painted count comes to 1023.
        Assert.Equal(1023, Painted());
    }

    [Fact]
    public void T1_RandomColourAndSizeRepeatUnderOneSeed()
    {
        Action<TextureCreator> set = t =>
        {
            t.SMode = SpaceMode.Fit; t.PointHorizontalSpace = t.PointVerticalSpace = 0.3f;
            t.CRandomMode = ColorRandomMode.Random; t.SRandomMode = SizeRandomMode.Random; t.PointSizeX = t.PointSizeY = 30;
        };
        Paint(set);
        Color[] first = painter.CTexture.GetPixels();
        EngineHost.Frame();
        // A second frame without any change must reproduce the same pixels, so the random colours
        // and sizes depend only on the seed.
        Assert.Equal(first, painter.CTexture.GetPixels());
        // More than ten distinct painted colours shows that the colour randomisation is active.
        Assert.True(first.Where(c => c.a > 0).Distinct().Count() > 10);
        Paint(t => { set(t); t.RandomSeed = 6; });
        Assert.NotEqual(first, painter.CTexture.GetPixels());
    }

    [Fact]
    public void T1_LayersBlendOverTheBackground()
    {
        Paint(t => { t.PointSizeX = t.PointSizeY = 20; t.PointColor = new Color(0, 0, 1, 0.5f); t.BackgroundColor = Color.white; });
        Assert.Equal(Color.white, painter.MergedTexture.GetPixel(300, 300));
        // Half-transparent blue over white: r = 0·0.5 + 1·0.5 = 0.5, g = 0.5, b = 1·0.5 + 1·0.5 =
        // 1, and alpha ends at 1.
        Assert.Equal(new Color(0.5f, 0.5f, 1, 1), painter.MergedTexture.GetPixel(100, 100));
    }

    [Fact]
    public void T1_PostEffects()
    {
        var colour = new Color(0.2f, 0.6f, 0.9f);
        Action<TextureCreator> stamp = t => { t.PointSizeX = t.PointSizeY = 20; t.PointColor = colour; };
        Paint(t => { stamp(t); t.PEBlackWhite = true; });
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f), At(100, 100));
        Paint(t => { stamp(t); t.PEInvert = true; });
        // Invert maps each channel c to 1 − c: red 0.2 becomes 0.8 and blue 0.9 becomes 0.1.
        Assert.Equal(0.8f, At(100, 100).r, 4);
        Assert.Equal(0.1f, At(100, 100).b, 4);
        Paint(t => { stamp(t); t.PENormalMap = true; });
        // With the normal-map effect the stamp's own place is empty, and the expected grey appears
        // at the point mirrored through the centre of the texture, (1023 − x, 1023 − y).
        Assert.Equal(0, At(100, 100).a);
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f), At(1023 - 100, 1023 - 100));
        // Repeats the mirror check from a start of 900, so the result must land at 123.
        Paint(t => { stamp(t); t.PENormalMap = true; t.StartPositionX = t.StartPositionY = 900; });
        Assert.Equal(0, At(900, 900).a);
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f), At(1023 - 900, 1023 - 900));
        Paint(t => { stamp(t); t.PETvLines = true; });
        // TV lines leave row 96 transparent and row 98 opaque inside the same stamp.
        Assert.Equal(0, At(100, 96).a);
        Assert.Equal(1, At(100, 98).a);
        Paint(t => { stamp(t); t.GlobalAlpha = 0.25f; });
        Assert.Equal(0.25f, At(100, 100).a);
    }

    [Fact]
    public void T1_ALayerKeepsItsSettingsAcrossChangeClearAndSwitch()
    {
        Paint(t => { t.PointSizeX = t.PointSizeY = 20; t.PointColor = Color.red; });
        painter.ChangeLayer(1, true, true);
        // Moving to the unused layer 1 brings back default settings; the red belongs to layer 0
        // and returns when layer 0 is chosen again.
        Assert.Equal(Color.black, painter.PointColor);
        painter.PointColor = Color.green;
        painter.ChangeLayer(0, true, true);
        Assert.Equal(Color.red, painter.PointColor);
        Assert.Equal(Color.green, painter.Layers[1].PointColor);
        // SwitchLayer moves the current layer's settings and pixels to index 2 and makes it
        // current, leaving layer 0's texture empty at the stamp.
        painter.SwitchLayer(2);
        Assert.Equal(2, painter.LayerIndex);
        Assert.Equal(Color.red, painter.Layers[2].PointColor);
        Assert.Equal(Color.red, painter.Layers[2].Texture.GetPixel(100, 100));
        Assert.Equal(0, painter.Layers[0].Texture.GetPixel(100, 100).a);
        painter.ClearLayer(2);
        EngineHost.Frame();
        // Clearing the current layer resets its colour to black as well as erasing every pixel.
        Assert.Equal(Color.black, painter.PointColor);
        Assert.Equal(0, painter.Layers[2].Texture.GetPixels().Count(c => c.a > 0));
        Texture2D shown = painter.CTexture;
        painter.CopyLayer(4);
        EngineHost.Frame();
        // After CopyLayer the texture shown so far must still exist and now be layer 4's texture.
        Assert.True(shown && painter.Layers[4].Texture == shown);
        shown = painter.CTexture;
        EngineHost.Frame();
        // The texture shown after the copy is expected to be destroyed by the next frame; a
        // destroyed UnityEngine object converts to false.
        Assert.False(shown);
    }

    [Fact]
    public void T1_ClearingAnotherLayerKeepsTheCurrentOne()
    {
        Paint(t => { t.PointSizeX = t.PointSizeY = 20; t.PointColor = Color.red; });
        // Layer 4 is not the current layer, so clearing it must leave the current pixels and the
        // current brush size alone.
        painter.ClearLayer(4);
        EngineHost.Frame();
        Assert.Equal(Color.red, At(100, 100));
        Assert.Equal(20, painter.PointSizeX);
    }

    [Fact]
    public void T1_ALayerKeepsItsToneRange()
    {
        // ToneMinMax is stored per layer, like PointColor, and comes back when its layer is chosen
        // again.
        Paint(t => t.ToneMinMax = new Vector2(0.2f, 0.3f));
        painter.ChangeLayer(1, true, true);
        painter.ToneMinMax = new Vector2(0.9f, 1);
        painter.ChangeLayer(0, true, true);
        Assert.Equal(new Vector2(0.2f, 0.3f), painter.ToneMinMax);
    }

    [Fact]
    public void T1_AColourListLeftUnsetKeepsThePointColour()
    {
        // RandomFromList with no list filled in must fall back to PointColor instead of leaving
        // the stamp blank or black.
        Paint(t => { t.PointSizeX = t.PointSizeY = 20; t.PointColor = Color.red; t.CRandomMode = ColorRandomMode.RandomFromList; });
        Assert.Equal(Color.red, At(100, 100));
    }

    [Fact]
    public void T1_TextureBrushesAreSlicedFromTheTopLeftAndTintedByTheColour()
    {
        Paint(t =>
        {
            t.BType = BrushType.Texture; t.TextureBrush = ToolsRun.BrushSheet(); t.CellCount = new Vector2(2, 2); t.MaxBrushInstances = 4;
            t.CurrentBrush = 3; t.PointSizeX = t.PointSizeY = 32; t.PointColor = Color.red;
            // Brush textures are cut from the sheet here, before the frame, so BrushList is ready
            // when the painter draws.
            t.CreateBrushTextures(true);
        });
        Assert.Equal(4, painter.BrushList.Length);
        // The first brush must equal the sheet's 32×32 cell starting at row 32. Texture rows count
        // up from the bottom, so that cell is the upper-left one.
        Assert.Equal(ToolsRun.BrushSheet().GetPixels(0, 32, 32, 32), painter.BrushList[0].GetPixels());
        Assert.Equal(Color.red, At(100, 100));
        Assert.Equal(0, At(100 - 10, 100).a);
        // Index 9 is beyond the four cut brushes, yet the stamp must still paint red at the
        // centre.
        painter.CurrentBrush = 9;
        EngineHost.Frame();
        Assert.Equal(Color.red, At(100, 100));
        var sheet = new Texture2D(128, 128);
        // Only the right half of this 128×128 sheet is blue, so the checks below expect brush 1 to
        // be cut entirely from that half.
        sheet.SetPixels(64, 0, 64, 128, Enumerable.Repeat(Color.blue, 64 * 128).ToArray());
        painter.TextureBrush = sheet;
        painter.CreateBrushTextures(true);
        Assert.Equal(50, painter.BrushList[1].width);
        Assert.All(painter.BrushList[1].GetPixels(), c => Assert.Equal(Color.blue, c));
    }
}

public class DressingTests
{
    [Fact]
    public void T3_CombineMeshesFillsItsGridInTurnAndResets()
    {
        // Scene 1 in edit mode. InstantiateObject acts like an inspector button that the next
        // frame reads.
        Load(ToolsRun.Register, 1, playing: false);
        var combine = Get<CombineMeshes>("CombineMeshes");
        combine.InstantiateObject = true;
        EngineHost.Frame();
        Transform[] made = At("InstanceList").Cast<Transform>().ToArray();
        Assert.Equal(12, made.Length);
        // Without randomness the prefabs alternate Cube, Pillar and the meshes cycle A, B, C, so
        // index 0 is a Cube with MeshA and index 5 a Pillar with MeshC.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => i % 2 == 0 ? "Cube(Clone)" : "Pillar(Clone)"), made.Select(t => t.name));
        Assert.Equal(Enumerable.Range(0, 12).Select(i => "Mesh" + "ABC"[i % 3]), made.Select(t => t.GetComponent<MeshFilter>().mesh.name));
        // Every instance rests its base at height 0 or, for the upper tier, at 10: its y equals
        // half its y-scale plus that base.
        Assert.All(made, t => Assert.Equal(t.localScale.y / 2 + (t.position.y > 10 ? 10 : 0), t.position.y, 3));
        // The x-scale stays within 0.5 to 1.5 times a base width of 4 for cubes and 2 for pillars.
        Assert.All(made, t => Assert.InRange(t.localScale.x / (t.name.StartsWith("Cube") ? 4 : 2), 0.5f, 1.5f));
        var block = new MaterialPropertyBlock();
        made[0].GetComponent<MeshRenderer>().GetPropertyBlock(block);
        Assert.InRange(block.GetColor("_TintColor").b, 0, 0.25f);
        combine.ResetObjects = true;
        EngineHost.Frame();
        Assert.Equal(0, At("InstanceList").childCount);
        // With both random modes on, every prefab and every mesh must still occur at least once
        // among the new instances.
        combine.RandomInstance = true; combine.RandomMeshes = true; combine.InstantiateObject = true;
        EngineHost.Frame();
        Assert.Equal(2, At("InstanceList").Cast<Transform>().Select(t => t.name).Distinct().Count());
        Assert.Equal(3, At("InstanceList").Cast<Transform>().Select(t => t.GetComponent<MeshFilter>().mesh.name).Distinct().Count());
    }

    [Fact]
    public void T3_WallCreatorAlwaysBuildsTheBoundaryRows()
    {
        Load(ToolsRun.Register, 1, playing: false);
        var walls = Get<WallCreator>("WallCreator");
        // A huge RandomAmount is expected to leave only the outer walls; the two z-running sides
        // of three pieces are the six turned 90°.
        walls.RandomAmount = 1000000;
        walls.FillCorners = false;
        walls.Generate = true;
        EngineHost.Frame();
        Transform[] built = walls.transform.Cast<Transform>().ToArray();
        Assert.Equal(2 * 4 + 2 * 3, built.Length);
        Assert.All(built, t => Assert.True(t.position.z == 0 || t.position.z == 300 || t.position.x == 0 || t.position.x == 400));
        Assert.Equal(6, built.Count(t => Math.Abs(t.eulerAngles.y - 90) < 0.01f));
        walls.RandomAmount = 1;
        walls.Generate = true;
        EngineHost.Frame();
        // With RandomAmount 1 the whole grid is built, four rows of four and five columns of
        // three, and the 14 earlier pieces are replaced rather than kept.
        Assert.Equal(4 * 4 + 5 * 3, walls.transform.childCount);
    }

    [Fact]
    public void T3_WallPiecesMeetAwayFromTheOrigin()
    {
        Load(ToolsRun.Register, 1, playing: false);
        var walls = Get<WallCreator>("WallCreator");
        // Moving the start to (1000, 0, 500) must shift every piece into the same 400 × 300
        // rectangle, offset from that point.
        walls.StartPosition = new Vector3(1000, 0, 500);
        walls.Generate = true;
        EngineHost.Frame();
        Assert.All(walls.transform.Cast<Transform>(), t => { Assert.InRange(t.position.x, 1000, 1400); Assert.InRange(t.position.z, 500, 800); });
    }

    [Fact]
    public void T3_UtilitiesScattersCopiesAndMovesTheCamera()
    {
        // Scene 2 is loaded in play mode, so its utilities run on the first frame.
        Load(ToolsRun.Register, 2);
        EngineHost.Frame();
        Assert.Equal(new Vector3(9814.4f, 4518f, 2399f), At("Main Camera").position);
        GameObject[] rocks = EngineHost.Objects.Where(g => g.name == "Rock(Clone)").ToArray();
        Assert.Equal(5000, rocks.Length);
        Assert.All(rocks, r => Assert.InRange(r.transform.position.x, -1990, 3010));
        var block = new MaterialPropertyBlock();
        rocks[0].GetComponent<MeshRenderer>().GetPropertyBlock(block);
        Color first = block.GetColor("_TintColor");
        rocks[1].GetComponent<MeshRenderer>().GetPropertyBlock(block);
        // Two scattered rocks must carry different tints, which shows each instance gets its own
        // property block.
        Assert.NotEqual(first, block.GetColor("_TintColor"));
    }
}

public class ChannelAndRenderingTests
{
    /// <summary>
    /// A 4×4 texture whose red carries the test value, with green and blue 0.5 and alpha 1.
    /// </summary>
    static Texture2D Filled(float red)
    {
        var t = new Texture2D(4, 4);
        t.SetPixels(Enumerable.Repeat(new Color(red, 0.5f, 0.5f, 1), 16).ToArray());
        return t;
    }

    [Fact]
    public void T4_JoinTexturesPacksEachRedIntoItsChannel()
    {
        Texture2D r = Filled(0.1f), b = Filled(0.3f), a = Filled(0.4f);
        // Passing null for green keeps the red texture's own green of 0.5; the red channels of b
        // and a move into blue and alpha.
        Texture2D joined = Utilities.JoinTextures(null, r, null, b, a);
        // The result is the red input texture itself, written in place.
        Assert.Same(r, joined);
        Assert.Equal(new Color(0.1f, 0.5f, 0.3f, 0.4f), joined.GetPixel(2, 2));
    }

    [Fact]
    public void T4_JoinShaderTexturesFillsChannelsAndSavesAPng()
    {
        EngineHost.Reset();
        // A fresh temporary data path keeps the saved PNG apart from other runs; it is deleted at
        // the end.
        EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "joiner-" + Guid.NewGuid());
        // OutTexture is static, so it is cleared to keep an earlier test's result from passing the
        // asserts.
        ShaderTextureJoiner.OutTexture = null;
        var material = new Material();
        material.SetTexture("_SpecTexture", Filled(0.2f));
        material.SetTexture("_AlphaTexture", Filled(0.6f));
        // Each call handles one slot of the same output, so all four slots must run before the
        // pixel check.
        for (int slot = 1; slot <= 4; slot++) ShaderTextureJoiner.JoinShaderTextures("Rock", material, 1, slot);
        Assert.Equal(new Color(0.2f, 1, 0.6f, 1), ShaderTextureJoiner.OutTexture.GetPixel(1, 1));
        Texture2D saved = Resources.Load<Texture2D>("MaterialTextures/RockTexture1");
        // The PNG keeps 8 bits per channel, so 0.2 and 0.6 come back as 51/255 and 153/255,
        // compared to three places.
        Assert.Equal(51f / 255, saved.GetPixel(1, 1).r, 3);
        Assert.Equal(153f / 255, saved.GetPixel(1, 1).b, 3);
        ShaderTextureJoiner.OutTexture = null;
        // A material without the textures must leave OutTexture null.
        ShaderTextureJoiner.JoinShaderTextures("Empty", new Material(), 2, 1);
        Assert.Null(ShaderTextureJoiner.OutTexture);
        Directory.Delete(EngineHost.DataPath, true);
    }

    [Fact]
    public void T5_TintLightsAndPostProcess()
    {
        Load(ToolsRun.Register, 3, playing: false);
        // Tinting and lighting apply in the editor frame without entering play mode.
        EngineHost.Editor = true;
        EngineHost.Frame();
        var block = new MaterialPropertyBlock();
        Get<MeshRenderer>("Tinted").GetPropertyBlock(block);
        Assert.Equal(new Color(0.2f, 0.8f, 0.4f), block.GetColor("_TintColor"));
        Assert.Equal(3, Get<Light>("Sun").intensity);
        Assert.Equal(1.5f, RenderSettings.ambientIntensity);
        Get<LightControl>("LightControl").TurnLightsOff = true;
        EngineHost.Frame();
        Assert.Equal(0, Get<Light>("Sun").intensity);
        Load(ToolsRun.Register, 3);
        int draws = Graphics.BlitCount;
        EngineHost.Frames(2);
        // Two frames in play mode give exactly two blits, one for each frame.
        Assert.Equal(2, Graphics.BlitCount - draws);
        Assert.NotNull(Graphics.BlitDestination);
        Assert.True(Get<PostProcess>("Camera").PMaterial.IsKeywordEnabled("_PIXELATE"));
    }
}
