/*
 * Runs each editor tool in turn and writes its results to an output folder. Register gives four
 * scenes, and Run sets EngineHost.Playing before each load. The painter and scene-dressing tools
 * run in edit mode and the scatter scene in play mode. Texture joining needs no scene, and the
 * rendering helpers run once in each mode. Tools are driven by changing fields and calling methods
 * between EngineHost frames, and read back through names, property blocks, render settings and
 * pixel counts; Prefab and BrushSheet make the inputs they copy or slice.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Program;

/// <summary>
/// The editor tools, each set up as its inspector would be and run as the editor runs it: edit mode
/// for the [ExecuteInEditMode] tools, play mode for the rest.
/// </summary>
public static class ToolsRun
{
    /// <summary>
    /// Indexes 0 to 3 are the ones Run loads, in this order.
    /// </summary>
    public static void Register()
    {
        EngineHost.AddScene(0, "Painter", BuildPainter);
        EngineHost.AddScene(1, "Dressing", BuildDressing);
        EngineHost.AddScene(2, "Scatter", BuildScatter);
        EngineHost.AddScene(3, "Rendering", BuildRendering);
    }

    /// <summary>A plain object to copy, as a prefab asset.</summary>
    public static GameObject Prefab(string name, Vector3 position, Vector3 scale)
    {
        // Make's object goes through EngineHost.Prefab, and the returned object gets a MeshFilter
        // with a mesh named "Cube" and a renderer; copies are later found by the "(Clone)" name
        // suffix.
        GameObject go = EngineHost.Prefab(Make(name, position, scale));
        Add<MeshFilter>(go, f => f.mesh = new Mesh { name = "Cube" });
        Add<MeshRenderer>(go);
        return go;
    }

    /// <summary>A 64 x 64 brush sheet of 2 x 2 cells: a ring, a cross, a diagonal and a dot.</summary>
    public static Texture2D BrushSheet()
    {
        // Each 32 x 32 quadrant holds one shape, drawn in white on clear.
        var sheet = new Texture2D(64, 64) { name = "BrushSheet" };
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                // cx and cy run from -16 to 15 around each quadrant's centre. cell is 0 for x < 32
                // with y at least 32, 1 for the other upper quadrant, and 2 or 3 for the lower
                // half; pixel (40, 10) gives cx -8, cy -6 and cell 3.
                int cx = x % 32 - 16, cy = y % 32 - 16, cell = (y < 32 ? 2 : 0) + (x < 32 ? 0 : 1);
                // Cell 0 is a ring where cx² + cy² lies within 40 of 144, so 105 to 183; cell 1 a
                // cross of bands five pixels wide; cell 2 a diagonal where cx and cy differ by
                // under 3; cell 3 a dot where cx² + cy² is under 36. Pixel (40, 10) has 64 + 36 =
                // 100, so it stays clear.
                bool on = cell == 0 ? Math.Abs(cx * cx + cy * cy - 144) < 40 : cell == 1 ? Math.Abs(cx) < 3 || Math.Abs(cy) < 3
                    : cell == 2 ? Math.Abs(cx - cy) < 3 : cx * cx + cy * cy < 36;
                sheet.SetPixel(x, y, on ? Color.white : Color.clear);
            }
        return sheet;
    }

    static void BuildPainter()
    {
        GameObject painter = Make("Painter", Vector3.zero, Vector3.one);
        // The renderer is kept so the TextureCreator can be given it as InputMeshRenderer.
        var renderer = Add<MeshRenderer>(painter);
        Add<TextureCreator>(painter, t =>
        {
            t.InputMeshRenderer = renderer;
            t.InputMaterial = new Material { name = "PainterMaterial" };
            t.RandomSeed = 5;
            t.BackgroundColor = new Color(0.9f, 0.85f, 0.7f);
            t.BType = TextureCreator.BrushType.Square;
            t.PointSizeX = 40; t.PointSizeY = 24; t.InnerGap = 0.5f;
            t.PointHorizontalSpace = 0.4f; t.PointVerticalSpace = 0.4f;
            t.StartPositionX = 32; t.StartPositionY = 32;
            t.PointColor = new Color(0.6f, 0.1f, 0.1f);
        });
    }

    static void BuildDressing()
    {
        // Run counts this object's children as the instances CombineMeshes made.
        Transform list = Make("InstanceList", Vector3.zero, Vector3.one).transform;
        Add<CombineMeshes>(Make("CombineMeshes", Vector3.zero, Vector3.one), c =>
        {
            c.InstanceList = list;
            c.Instances = new[] { Prefab("Cube", Vector3.zero, Vector3.one * 4), Prefab("Pillar", Vector3.zero, new Vector3(2, 8, 2)) };
            c.Meshes = new[] { new Mesh { name = "MeshA" }, new Mesh { name = "MeshB" }, new Mesh { name = "MeshC" } };
            c.CustomMeshes = true;
            c.RandomColor = true;
            c.RandomColorMaxValue = new Vector3(1, 0.5f, 0.25f);
            c.RandomScale = true; c.MScale = 0.5f; c.Scale = 1.5f;
            c.FromBase = true;
            c.CubeSize = new Vector3Int(3, 2, 2);
            c.InstanceSpace = 10;
            c.StartPosition = new Vector3(100, 0, 0);
        });
        Add<WallCreator>(Make("WallCreator", Vector3.zero, Vector3.one), w =>
        {
            w.CellCount = new Vector2(4, 3);
            w.CellSize = 100;
            w.RandomAmount = 3;
            // The wall and corner prefabs are what WallCreator copies; Run counts its children by
            // the Wall and Corner name prefixes.
            w.WallInstances = new[] { Prefab("Wall", Vector3.zero, new Vector3(100, 50, 10)) };
            w.FillCorners = true;
            w.CornerInstances = new[] { Prefab("Corner", Vector3.zero, new Vector3(12, 60, 12)) };
        });
    }

    static void BuildScatter()
    {
        Make("Main Camera", Vector3.zero, Vector3.one);
        // The rock prefab starts at (10, 0, 10); Run later looks for objects named "Rock(Clone)".
        Add<Utilities>(Make("Utilities", Vector3.zero, Vector3.one), u => u.gb = Prefab("Rock", new Vector3(10, 0, 10), Vector3.one));
    }

    static void BuildRendering()
    {
        GameObject tinted = Make("Tinted", Vector3.zero, Vector3.one);
        // The material is set as sharedMaterial with instancing on; ShaderModify's tint is later
        // read through the renderer's property block.
        Add<MeshRenderer>(tinted, r => r.sharedMaterial = new Material { name = "Instanced", enableInstancing = true });
        Add<ShaderModify>(tinted, s => s.TintColor = new Color(0.2f, 0.8f, 0.4f));
        GameObject sun = Make("Sun", Vector3.zero, Vector3.one);
        Add<LightControl>(Make("LightControl", Vector3.zero, Vector3.one), l =>
        {
            // The Light goes on Sun, a separate object, and is handed to LightControl as
            // DirLightRef.
            l.DirLightRef = Add<Light>(sun);
            l.DirLightValue = 3; l.AmbLightValue = 1.5f;
        });
        GameObject camera = Make("Camera", Vector3.zero, Vector3.one);
        Add<Camera>(camera);
        Add<PostProcess>(camera, p => p.PMaterial = new Material { name = "PostMaterial" });
    }

    static string Write(string dir, string name, Texture2D texture)
    {
        string path = Path.Combine(dir, name + ".png");
        // Any existing file of that name is overwritten.
        File.WriteAllBytes(path, texture.EncodeToPNG());
        return path;
    }

    /// <summary>
    /// Counts pixels with alpha above 0; fully clear pixels are not counted.
    /// </summary>
    static int Painted(Texture2D t) => t.GetPixels().Count(c => c.a > 0);

    public static void Run(string dir)
    {
        dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(dir);
        // DataPath is set under the output folder before anything loads, so assets the tools save
        // land there.
        EngineHost.DataPath = Path.Combine(dir, "Assets");
        EngineHost.Editor = true;
        Register();

        Console.WriteLine("T1 texture painter (edit mode)");
        // Playing is false before LoadScene(0) so the painter's scene is built in edit mode.
        EngineHost.Playing = false;
        EngineHost.LoadScene(0);
        var painter = GameObject.Find("Painter").GetComponent<TextureCreator>();
        // A frame runs after each group of settings; fields changed between frames are what the
        // tool sees on the next one.
        EngineHost.Frame();
        // Settings are switched layer by layer: layer 1 gets a circle brush with random colours,
        // layer 2 a texture brush, layer 3 a copy of layer 2.
        painter.ChangeLayer(1, true, true);
        painter.BType = TextureCreator.BrushType.Circle;
        painter.PointSizeX = 30; painter.PointSizeY = 30; painter.InnerGap = 0.3f; painter.Alpha = 1; painter.AlphaForce = 0.5f;
        painter.PointHorizontalSpace = 0.3f; painter.PointVerticalSpace = 0.3f; painter.StartPositionX = 64; painter.StartPositionY = 64;
        painter.CRandomMode = TextureCreator.ColorRandomMode.Random;
        painter.ToneMinMaxR = new Vector2(0, 0.3f); painter.ToneMinMaxG = new Vector2(0.3f, 0.8f); painter.ToneMinMaxB = new Vector2(0.5f, 1);
        EngineHost.Frame();
        painter.ChangeLayer(2, true, true);
        painter.BType = TextureCreator.BrushType.Texture;
        // The sheet is kept to be written out beside the merged texture.
        Texture2D sheet = painter.TextureBrush = BrushSheet();
        // CellCount 2 x 2 matches the sheet's four quadrants.
        painter.CellCount = new Vector2(2, 2); painter.MaxBrushInstances = 4;
        painter.BRandomMode = TextureCreator.SizeRandomMode.Random;
        painter.PointSizeX = 48; painter.PointSizeY = 48;
        painter.SMode = TextureCreator.SpaceMode.Free; painter.PointHorizontalSpace = 0.9f; painter.PointVerticalSpace = 0.9f;
        painter.StartPositionX = 40; painter.StartPositionY = 40;
        painter.PointColor = new Color(0.1f, 0.2f, 0.6f);
        painter.PETvLines = true;
        // Brush textures are made before the frame that paints with them.
        painter.CreateBrushTextures(true);
        EngineHost.Frame();
        // Reads BrushList[0], so at least one brush must have been sliced.
        Console.WriteLine("  brushes sliced: " + painter.BrushList.Length + " of " + painter.BrushList[0].width + "x" + painter.BrushList[0].height);
        // Layer 2 is copied to layer 3, which is then shown, counted and cleared, each step with
        // its own frame, before switching back to layer 0.
        painter.CopyLayer(3);
        painter.ChangeLayer(3, true, true);
        EngineHost.Frame();
        Console.WriteLine("  layer 2 copied to layer 3: " + Painted(painter.Layers[3].Texture) + " painted pixels");
        painter.ClearLayer(3);
        EngineHost.Frame();
        painter.SwitchLayer(0);
        EngineHost.Frame();
        for (int i = 0; i < painter.Layers.Length; i++)
            Console.WriteLine("  layer " + i + ": " + painter.Layers[i].BType + " brush, colour mode " + painter.Layers[i].CRandomMode
                + ", " + Painted(painter.Layers[i].Texture) + " painted pixels" + (painter.Layers[i].PETvLines ? ", tv lines" : ""));
        // The merged pixel at (512, 512) needs a merged texture at least 513 pixels on each side;
        // the renderer's material and InputMaterial are both compared with it by reference.
        Console.WriteLine("  now on layer " + painter.LayerIndex + "; merged pixel (512, 512) " + painter.MergedTexture.GetPixel(512, 512)
            + "; renderer and material show it: " + (painter.InputMeshRenderer.material.GetTexture("_MainTexture") == painter.MergedTexture
            && painter.InputMaterial.GetTexture("_MainTexture") == painter.MergedTexture));
        Console.WriteLine("  wrote " + Write(dir, "MergedTexture", painter.MergedTexture) + " and " + Write(dir, "BrushSheet", sheet));

        Console.WriteLine("T3 scene dressing (edit mode)");
        // Still in edit mode; the two flags are set as an inspector toggle would set them, and the
        // components see them on the frame that follows.
        EngineHost.LoadScene(1);
        var combine = GameObject.Find("CombineMeshes").GetComponent<CombineMeshes>();
        combine.InstantiateObject = true;
        GameObject.Find("WallCreator").GetComponent<WallCreator>().Generate = true;
        EngineHost.Frame();
        Transform list = GameObject.Find("InstanceList").transform;
        Console.WriteLine("  CombineMeshes made " + list.childCount + " instances:");
        // One MaterialPropertyBlock is reused; each GetPropertyBlock call refills it from that
        // renderer.
        var block = new MaterialPropertyBlock();
        foreach (Transform t in list)
        {
            t.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Console.WriteLine("    " + t.name + " at " + F(t.position) + " scale " + F(t.localScale) + " mesh " + t.GetComponent<MeshFilter>().mesh.name + " tint " + block.GetColor("_TintColor"));
        }
        // Same pattern: set ResetObjects, then run a frame.
        combine.ResetObjects = true;
        EngineHost.Frame();
        Console.WriteLine("  after ResetObjects: " + list.childCount + " instances; ambient " + F(RenderSettings.ambientIntensity));
        Transform walls = GameObject.Find("WallCreator").transform;
        Console.WriteLine("  WallCreator built " + walls.Cast<Transform>().Count(t => t.name.StartsWith("Wall")) + " walls and "
            + walls.Cast<Transform>().Count(t => t.name.StartsWith("Corner")) + " corners");

        Console.WriteLine("T3 scatter (play mode)");
        // Play mode is turned on before loading the scatter scene, so Utilities runs as in play;
        // the copies are picked out by name.
        EngineHost.Playing = true;
        EngineHost.LoadScene(2);
        EngineHost.Frame();
        var rocks = EngineHost.Objects.Where(g => g.name == "Rock(Clone)").ToList();
        Console.WriteLine("  Utilities' Start made " + rocks.Count + " copies; Main Camera at " + F(GameObject.Find("Main Camera").transform.position));
        // Only the first three copies are printed.
        foreach (GameObject rock in rocks.Take(3))
        {
            rock.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Console.WriteLine("    " + F(rock.transform.position) + " turned " + F(rock.transform.eulerAngles) + " tint " + block.GetColor("_TintColor"));
        }

        Console.WriteLine("T4 texture channels");
        // Fills a 32 x 32 grey texture from value(x, y).
        Texture2D Gradient(string name, Func<int, int, float> value)
        {
            var t = new Texture2D(32, 32) { name = name };
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++) { float v = value(x, y); t.SetPixel(x, y, new Color(v, v, v)); }
            return t;
        }
        // Across goes from 0 at x 0 to 1 at x 31, Up does the same along y, and Checker uses
        // integer division into 8-pixel squares: (9, 3) gives 1 + 0 = 1, white, and (31, 8) gives
        // 3 + 1 = 4, black.
        Texture2D across = Gradient("Across", (x, y) => x / 31f), up = Gradient("Up", (x, y) => y / 31f), checker = Gradient("Checker", (x, y) => (x / 8 + y / 8) % 2);
        Texture2D joined = Utilities.JoinTextures(null, across, up, checker, null);
        Console.WriteLine("  JoinTextures pixel (31, 0) " + joined.GetPixel(31, 0) + ", (0, 31) " + joined.GetPixel(0, 31) + "; wrote " + Write(dir, "JoinedTextures", joined));
        var material = new Material { name = "Rock" };
        material.SetTexture("_SpecTexture", across);
        material.SetTexture("_AlphaTexture", checker);
        // Slots 1 to 4 are joined for index 1 under the name "Rock"; the result is read from the
        // static OutTexture, and the saved file is checked by path.
        for (int slot = 1; slot <= 4; slot++) ShaderTextureJoiner.JoinShaderTextures("Rock", material, 1, slot);
        string saved = Path.Combine(EngineHost.DataPath, "Resources", "MaterialTextures", "RockTexture1.png");
        Texture2D shaderJoined = ShaderTextureJoiner.OutTexture;
        // At (31, 8) Across is 1 and Checker is 0.
        Console.WriteLine("  JoinShaderTextures pixel (31, 8) " + shaderJoined.GetPixel(31, 8) + " (spec, metal missing: white, alpha, cut-out missing: white)");
        Console.WriteLine("  wrote " + saved + (File.Exists(saved) ? "" : " (missing)"));

        Console.WriteLine("T5 rendering helpers");
        // The rendering scene is loaded in edit mode and read after one frame, then TurnLightsOff
        // is set and another frame run.
        EngineHost.Playing = false;
        EngineHost.LoadScene(3);
        EngineHost.Frame();
        GameObject.Find("Tinted").GetComponent<MeshRenderer>().GetPropertyBlock(block);
        Console.WriteLine("  ShaderModify tint through the property block: " + block.GetColor("_TintColor"));
        Console.WriteLine("  LightControl: light " + F(GameObject.Find("Sun").GetComponent<Light>().intensity) + ", ambient " + F(RenderSettings.ambientIntensity));
        var lights = GameObject.Find("LightControl").GetComponent<LightControl>();
        lights.TurnLightsOff = true;
        EngineHost.Frame();
        Console.WriteLine("  lights off: light " + F(GameObject.Find("Sun").GetComponent<Light>().intensity) + ", ambient " + F(RenderSettings.ambientIntensity));
        // The scene is then loaded again in play mode for PostProcess.
        EngineHost.Playing = true;
        EngineHost.LoadScene(3);
        // The blit counter is taken before the three frames, so the printed difference counts only
        // the draws made in them.
        int draws = Graphics.BlitCount;
        EngineHost.Frames(3);
        Material post = GameObject.Find("Camera").GetComponent<PostProcess>().PMaterial;
        // The three keywords are tested on the material PostProcess holds after those frames.
        Console.WriteLine("  PostProcess keywords: " + string.Join(" ", new[] { "_BLACKWHITE", "_FOG", "_PIXELATE" }.Where(post.IsKeywordEnabled))
            + "; draws through its material in 3 frames: " + (Graphics.BlitCount - draws));
    }
}
