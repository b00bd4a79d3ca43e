/*
 * Paints a square texture procedurally by stamping a grid of brush shapes, and composites up to
 * five layers into MergedTexture, which it assigns to a renderer and material as "_MainTexture".
 * The public fields hold the settings of the active layer, and each Layer struct keeps a snapshot
 * of them. ChangeLayer stores the fields into Layers[LayerIndex] before switching, and
 * CopyLayerValues loads them back. Update calls UpdateLayer, which reseeds Random, draws a fresh
 * CTexture through DrawLines, SetBrush, ConstructBrush, RepaintBrush and PaintPoint, applies the
 * post effects, and swaps the result into the active layer. BlendLayerTextures then merges the
 * visible layers. OnEnable must build Layers and LayerTextures before any of this runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple brush system that gives you many options for customization.
/// You can also set a brush from a texture with multiple cells inside 
/// And you can manipulate your input object mesh renderer directly
/// </summary>
[ExecuteInEditMode]
public class TextureCreator : MonoBehaviour
{
    /// <summary>
    /// Square and Circle are computed per pixel in RepaintBrush; Texture samples a cell of
    /// BrushList, resized or at cell size depending on PreserveSize.
    /// </summary>
    public enum BrushType { Square, Circle, Texture }
    /// <summary>
    /// With a Texture brush, true keeps stamps at the cell size (BrushWidth by BrushHeight) and
    /// makes SetBrushSize do nothing; false resamples the cell to the current point size.
    /// </summary>
    public bool PreserveSize;

    /// <summary>
    /// Fit picks a power-of-two pixel step from SpaceList, while Free maps the spacing slider
    /// linearly onto the texture size.
    /// </summary>
    public enum SpaceMode { Free, Fit }

    /// <summary>
    /// Normal will brush the image without any deformation.
    /// PingPong will brush the image with an increasing effect.
    /// Random apply random values to the tilt.
    /// RandomFromList The script will randomly select a float from a given list.
    /// ListQueue: Will Update the list in a queued order for each time of use.
    /// </summary>
    public enum TiltRandomMode { Normal, PingPong, Random, RandomFromList, ListQueue }

    /// <summary>
    /// Size of the stamp being drawn, shared by RepaintBrush, ConstructBrush and the position
    /// formula in DrawLines. It is set by SetBrushSize, UpdateBrushTexture, or to 50 by
    /// SetBrushThumbTexture.
    /// </summary>
    private int CurrentPointSizeX;
    private int CurrentPointSizeY;
    public string TextureName = "Texture1";

    /// <summary>
    /// UpdateLayer reseeds UnityEngine.Random with this on every call, so the same seed and
    /// settings redraw the same picture each frame.
    /// </summary>
    public int RandomSeed;

    /// <summary>
    /// When set, its material receives MergedTexture after every UpdateLayer.
    /// </summary>
    public MeshRenderer InputMeshRenderer;
    public Material InputMaterial;
    /// <summary>
    /// Fill colour of MergedTexture under all layers; it is not part of any layer.
    /// </summary>
    public Color BackgroundColor = Color.white;

    /// <summary>
    /// Preview of the current brush: a generated 50 by 50 texture for Square and Circle, or the
    /// selected BrushList cell for Texture.
    /// </summary>
    public Texture2D BrushTexture;
    public BrushType BType = BrushType.Square;

    /// <summary>
    /// Only when both Alpha and AlphaForce are above zero does alpha fall off from the stamp
    /// centre, at a rate of their product.
    /// </summary>
    [Range(0, 1)]
    public float Alpha = 0;

    [Range(0, 1)]
    public float AlphaForce = 0;

    /// <summary>
    /// Chance from 0 to 1 that each stamp pixel is skipped, rolled per pixel in RepaintBrush.
    /// </summary>
    [Range(0, 1)]
    public float Ditter = 0;

    /// <summary>
    /// Hollows the stamp centre; see RepaintBrush for how Square and Circle each use it.
    /// </summary>
    [Range(0, 1)]
    public float InnerGap = 0;

    /// <summary>
    /// Also reused as the mode of brush-cell selection (BRandomMode).
    /// </summary>
    public enum SizeRandomMode { NoRandom, Random, RandomFromList, ListQueue }
    public SizeRandomMode BRandomMode;
    public RandomInputMode BRIMode = RandomInputMode.ByPoint;
    /// <summary>
    /// Upper limit on how many cells CreateBrushTextures cuts from the atlas; it is raised to at
    /// least 1 and lowered to at most CellCount.x * CellCount.y.
    /// </summary>
    public int MaxBrushInstances = 1;
    /// <summary>
    /// Fractions of the BrushList length for Random brush mode; (0, 1) with 8 brushes calls
    /// Random.Range(0, 8), giving 0 to 7 because the integer maximum is exclusive.
    /// </summary>
    public Vector2 BRandomRange = new Vector2(0, 1);
    /// <summary>
    /// Indices into BrushList for RandomFromList and ListQueue; out-of-range entries are clamped to
    /// the first or last brush.
    /// </summary>
    public int[] BrushRList;
    /// <summary>
    /// Repeat counts per queue step for ListQueue, read by UpdateListTimer.
    /// </summary>
    public int[] BrushTimesList;
    /// <summary>
    /// Atlas the brush cells are cut from; CreateBrushTextures makes a 32 by 32 white one when none
    /// is set.
    /// </summary>
    public Texture2D TextureBrush;
    /// <summary>
    /// Columns and rows of the atlas; a cell's pixel size is the atlas size divided by these,
    /// capped at 50.
    /// </summary>
    public Vector2 CellCount = new Vector2(32, 32);
    public Texture2D[] BrushList;
    public int CurrentBrush;


    /// <summary>
    /// Powers of two from 1 to 1024, rebuilt on each UpdateLayer; Fit spacing picks its step from
    /// here.
    /// </summary>
    private int[] SpaceList;
    public SpaceMode SMode = SpaceMode.Fit;

    /// <summary>
    /// The grid is drawn only when both spacing values are above zero.
    /// </summary>
    [Range(0, 1)]
    public float PointHorizontalSpace = 0;

    [Range(0, 1)]
    public float PointVerticalSpace = 0;

    /// <summary>
    /// Scales the column count after spacing: amountX += (int)(SpaceBiasX * amountX), so -1 leaves
    /// no columns and 2 triples them.
    /// </summary>
    [Range(-1, 2)]
    public float SpaceBiasX = 0;

    [Range(-1, 2)]
    public float SpaceBiasY = 0;

    /// <summary>
    /// Anchor inside the stamp; DrawLines subtracts PointCenterX * CurrentPointSizeX, so 0.5
    /// centres a 10-pixel stamp 5 pixels left of its grid point.
    /// </summary>
    [Range(0, 1)]
    public float PointCenterX = 0.5f;

    [Range(0, 1)]
    public float PointCenterY = 0.5f;

    /// <summary>
    /// Pixel of the first grid point; columns and rows step away from it by the spacing.
    /// </summary>
    [Range(1, 1024)]
    public int StartPositionX = 512;

    [Range(1, 1024)]
    public int StartPositionY = 512;

    public TiltRandomMode TMode;
    /// <summary>
    /// Values for the RandomFromList and ListQueue tilt modes; only the horizontal tilt size is
    /// taken from them.
    /// </summary>
    public float[] TiltList;
    public int[] TiltTimesList;
    /// <summary>
    /// In PingPong mode the tilt sign flips after this many counted points plus one.
    /// </summary>
    public int PingPongTimes;

    /// <summary>
    /// Per-point increment in Normal mode, fixed amount in PingPong, and fraction of the tilt size
    /// range in Random.
    /// </summary>
    [Range(0, 1)]
    public float TiltX = 0;

    [Range(0, 1)]
    public float TiltY = 0;
    /// <summary>
    /// Measures tilt in stamp sizes instead of texture sizes.
    /// </summary>
    public bool TiltRelativeToSize;

    /// <summary>
    /// Multiplies the horizontal tilt offset; zero cancels it in every mode.
    /// </summary>
    [Range(0, 1)]
    public float TiltXForce = 0;

    [Range(0, 1)]
    public float TiltYForce = 0;

    /// <summary>
    /// Discart drops stamps not fully inside the texture, KeepInnerPart clips them at the edge, and
    /// Seamless wraps their pixels to the opposite side.
    /// </summary>
    public enum BrushOutBorderMode { Discart, KeepInnerPart, Seamless }
    public BrushOutBorderMode BOBMode = BrushOutBorderMode.Seamless;


    /// <summary>
    /// Base stamp width; random size modes scale or replace it.
    /// </summary>
    [Range(1, 1024)]
    public int PointSizeX = 10;

    [Range(1, 1024)]
    public int PointSizeY = 10;

    public Color PointColor = Color.black;
    /// <summary>
    /// Brightness factor range for ToneRandom; the R, G and B ranges below bound each channel in
    /// Random colour mode.
    /// </summary>
    public Vector2 ToneMinMax = new Vector2(0, 1);
    public Vector2 ToneMinMaxR = new Vector2(0, 1);
    public Vector2 ToneMinMaxG = new Vector2(0, 1);
    public Vector2 ToneMinMaxB = new Vector2(0, 1);
    /// <summary>
    /// In Random size mode, chooses whether the width (and, with RandomSizeY, the height) is
    /// randomised or kept at the base size.
    /// </summary>
    public bool RandomSizeX = true;
    public bool RandomSizeY = true;
    /// <summary>
    /// Factor range applied to PointSizeX and PointSizeY in Random size mode; a factor near 0
    /// truncates to a size of 0, which draws nothing.
    /// </summary>
    public Vector2 MinMaxSize = new Vector2(0, 1);

    public enum ColorRandomMode { NoRandom, Random, ToneRandom, RandomFromList, ListQueue }

    public ColorRandomMode CRandomMode;
    public RandomInputMode CRIMode = RandomInputMode.ByPoint;
    public enum BlendMode { Add, KeepColor }
    public BlendMode BMode = BlendMode.Add;
    public SizeRandomMode SRandomMode;
    public RandomInputMode SRIMode = RandomInputMode.ByPoint;
    /// <summary>
    /// Height follows the width, so stamps are square.
    /// </summary>
    public bool EqualSize;
    /// <summary>
    /// Sizes in pixels, or with SizeRelative scaled by RelativeValue and PointSizeX/Y.
    /// </summary>
    public float[] SizeList;
    public int[] SizeTimesList;
    public bool SizeRelative;

    /// <summary>
    /// SetPosEffect multiplies every alpha of the layer by this when it is below 1.
    /// </summary>
    [Range(0, 1)]
    public float GlobalAlpha = 1f;
    public Color[] ColorList;
    public int[] ColorTimesList;
    public bool PEBlackWhite;
    public bool PEInvert;
    public bool PENormalMap;
    public bool PETvLines;
    /// <summary>
    /// Five layer snapshots; slot LayerIndex is the one the public fields currently edit.
    /// </summary>
    public Layer[] Layers;
    public int LayerIndex;
    /// <summary>
    /// Value copy of Layers[LayerIndex], because Layer is a struct; writing to it does not change
    /// the array, which is why ChangeLayer stores it back.
    /// </summary>
    public Layer CurrentLayer;
    /// <summary>
    /// Width and height of every layer texture and of MergedTexture; OnEnable resets it to 1024.
    /// </summary>
    public int TextureSize = 1024;
    
    /// <summary>
    /// Texture being painted by the current UpdateLayer; afterwards it is also the active layer's
    /// Texture.
    /// </summary>
    public Texture2D CTexture;
    /// <summary>
    /// Mirror of each layer's Texture, refreshed by UpdateLayerTextures; its length must match
    /// Layers.
    /// </summary>
    public Texture2D[] LayerTextures;
    public Texture2D MergedTexture;

    /// <summary>
    /// Values used by the last atlas cut; CreateBrushTextures compares them to skip rebuilding
    /// BrushList.
    /// </summary>
    public Vector2 LastCellCount = Vector2.zero;
    public int LastMaxBrushInstances = 1;
    public int LastBrush = 1;
    /// <summary>
    /// Colour RepaintBrush computes for the current stamp pixel, read right after by ConstructBrush
    /// or SetBrushThumbTexture.
    /// </summary>
    private Color TColor;

    /// <summary>
    /// Bottom-left pixel of the current stamp, set in DrawLines before SetBrush.
    /// </summary>
    private int CurrentStartPosX;
    private int CurrentStartPosY;
    /// <summary>
    /// Tilt multiplier reset at the start of each column; Normal mode accumulates it point by
    /// point.
    /// </summary>
    private float CurrentTiltX;
    private float CurrentTiltY;
    /// <summary>
    /// Tilt sign, either 1 or -1, flipped by PingPong mode.
    /// </summary>
    private float CurrentTiltDirectionX;
    private float CurrentTiltDirectionY;
    /// <summary>
    /// Pixel unit the tilt multiplies, chosen in SetTilt.
    /// </summary>
    private float CurrentTiltSizeX;
    private float CurrentTiltSizeY;
    /// <summary>
    /// Points counted since the last PingPong flip.
    /// </summary>
    private int CurrentPingPongTime;

    /// <summary>
    /// Queue state for UpdateListTimer: x counts uses of the current entry, y indexes the values
    /// list, z indexes the times list. DrawLines resets all four timers.
    /// </summary>
    private Vector3Int ColorTimer = Vector3Int.zero;
    private Vector3Int TiltTimer = Vector3Int.zero;
    private Vector3Int SizeTimer = Vector3Int.zero;
    private Vector3Int BrushTimer = Vector3Int.zero;

    /// <summary>
    /// Set by RepaintBrush; true means the current pixel is not painted.
    /// </summary>
    private bool DiscartBrush;
    /// <summary>
    /// Cell chosen by SetBrushTexture; UpdateBrushTexture reads it.
    /// </summary>
    private int BrushIndex;
    /// <summary>
    /// Texture RepaintBrush samples for a Texture brush, either a BrushList cell or
    /// ResizedBrushTexture.
    /// </summary>
    private Texture2D CurrentBrushTexture;
    /// <summary>
    /// Reused target of ResizeBrush, recreated only when the requested size changes.
    /// </summary>
    private Texture2D ResizedBrushTexture;
    /// <summary>
    /// Cell size of the last atlas cut, at most 50; ResizeBrush assumes the source brush has this
    /// width.
    /// </summary>
    private int BrushWidth;
    private int BrushHeight;

    /// <summary>
    /// ByPoint draws a new value for every stamp; ByLine draws once per column, in the outer loop
    /// of DrawLines.
    /// </summary>
    public enum RandomInputMode { ByPoint, ByLine }


    /// <summary>
    /// Snapshot of every per-layer setting plus its texture. Assigning a Layer copies the values,
    /// but arrays and textures stay shared references.
    /// </summary>
    public struct Layer
    {
        public Texture2D Texture;
        public Texture2D BrushTexture;
        public BrushType BType;
        public float Alpha;
        public float AlphaForce;
        public float Ditter;
        public float InnerGap;
        public SizeRandomMode BRandomMode;
        public RandomInputMode BRIMode;
        public int MaxBrushInstances;
        public Vector2 BRandomRange;
        public int[] BrushRList;
        public int[] BrushTimesList;
        public Texture2D TextureBrush;
        public Vector2 CellCount;
        public Texture2D[] BrushList;
        public int CurrentBrush;

        public bool PreserveSize;
        public SpaceMode SMode;
        public float PointHorizontalSpace;
        public float PointVerticalSpace;
        public float SpaceBiasX;
        public float SpaceBiasY;
        public float PointCenterX;
        public float PointCenterY;
        public int StartPositionX;
        public int StartPositionY;
        public BrushOutBorderMode BOBMode;

        public TiltRandomMode TMode;
        public float[] TiltList;
        public int[] TiltTimesList;
        public int PingPongTimes;
        public float TiltX;
        public float TiltY;
        public bool TiltRelativeToSize;
        public float TiltXForce;
        public float TiltYForce;

        public int PointSizeX;
        public int PointSizeY;
        public SizeRandomMode SRandomMode;
        public RandomInputMode SRIMode;
        public float[] SizeList;
        public int[] SizeTimesList;
        public bool RandomSizeX;
        public bool RandomSizeY;
        public bool EqualSize;
        public bool SizeRelative;
        public Vector2 MinMaxSize;

        public Color PointColor;
        public ColorRandomMode CRandomMode;
        public RandomInputMode CRIMode;
        public BlendMode BMode;
        public Color[] ColorList;
        public int[] ColorTimesList;
        public Vector2 ToneMinMax;
        public Vector2 ToneMinMaxR;
        public Vector2 ToneMinMaxG;
        public Vector2 ToneMinMaxB;

        public float GlobalAlpha;
        public bool PEBlackWhite;
        public bool PEInvert;
        public bool PENormalMap;
        public bool PETvLines;

        /// <summary>
        /// BlendLayerTextures skips layers where this is false; CopyLayerValues does not copy it,
        /// and CreateLayerByCopy carries it over from CurrentLayer.
        /// </summary>
        public bool Visible;
    }

    /// <summary>
    /// Every enable discards the previous layers and builds five fresh transparent ones at 1024
    /// pixels.
    /// </summary>
    private void OnEnable()
    {
        TextureSize = 1024;
        Layers = new Layer[5];
        for (int i = 0; i < Layers.Length; i++)
        {
            Layer l = CreateLayer(false);
            Layers[i] = l;

        }
        LayerTextures = new Texture2D[5];
        UpdateLayerTextures();
        CurrentLayer = Layers[0];
        LayerIndex = 0;
        // Stores the current inspector fields as layer 0 and loads them back, so the settings
        // survive the reset; it then draws layer 0 through UpdateLayer.
        ChangeLayer(0, true, true);
        TextureName = "NewTexture";
        BlendLayerTextures();        
    }

    /// <summary>
    /// Update is only to fix the mesh through out custom defined in class loaded with application.
    /// To do so set you mesh and material this will allow you to see the change.
    /// </summary>
    private void Update()
    {       
        // Regenerates the whole active layer and re-blends all layers on each call, so the cost
        // grows with TextureSize squared.
        UpdateLayer();        
    }

    public void ClearLayer(int index)
    {
        // Only the active slot also loads the defaults into the public fields; MergedTexture keeps
        // the old look until the next UpdateLayer.
        Layers[index] = CreateLayer(index == LayerIndex);
        UpdateLayerTextures();
    }

    public void UpdateLayer()
    {
        SpaceList = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024 };

        // Seeding comes first, so the thumbnail's dither rolls and all stamp randomness come from
        // one repeatable sequence.
        Random.InitState(RandomSeed);
        // For Square and Circle this sets the point size to 50, which SetBrushSize overwrites
        // before stamping.
        SetBrushThumbTexture();
        //-------------Create new layer------------
        CTexture = new Texture2D(TextureSize, TextureSize);

        // Transparent white everywhere, so unpainted pixels let lower layers and BackgroundColor
        // show through in BlendLayerTextures.
        Color[] c = ColorArray(TextureSize * TextureSize, new Color(1, 1, 1, 0));
        CTexture.SetPixels(c);

        // With either spacing at zero the layer stays empty, though post effects still run.
        if (PointHorizontalSpace > 0 && PointVerticalSpace > 0)
            DrawLines();
        // Effects edit the pixel data before the single Apply uploads it.
        SetPosEffect();
        CTexture.Apply();
        // The fresh texture replaces only the active layer's texture; the other layers keep
        // theirs. The texture it replaces is freed unless another layer still holds it.
        Texture2D TempOldTexture = Layers[LayerIndex].Texture;
        Layers[LayerIndex].Texture = CTexture;
        if (TempOldTexture && System.Array.FindIndex(Layers, l => l.Texture == TempOldTexture) < 0)
            DestroyImmediate(TempOldTexture);
        UpdateLayerTextures();
        BlendLayerTextures();
        // Both targets get the merged result of all layers, not just the active one.
        if (InputMeshRenderer)
            InputMeshRenderer.material.SetTexture("_MainTexture", MergedTexture);
        if (InputMaterial)
            InputMaterial.SetTexture("_MainTexture", MergedTexture);
    }

    /// <summary>
    /// Turns the spacing settings into a step in pixels and a number of columns and rows, then
    /// stamps column by column. Within a column it picks brush, colour, size and tilt for each
    /// point.
    /// </summary>
    private void DrawLines()
    {
        int amountX = 0;
        int amountY = 0;
        int sizeX = 0;
        int sizeY = 0;

        if (SMode == SpaceMode.Fit)
        {
            // Fit example on 1024: PointHorizontalSpace 0.5 gives index 10 - 5 = 5, a step of 32
            // and 1024 / 32 + 1 = 33 columns; at 1 the step is 1 and there are 1025 columns.
            amountX = (int)(PointHorizontalSpace * (SpaceList.Length - 1));
            amountY = (int)(PointVerticalSpace * (SpaceList.Length - 1));
            sizeX = SpaceList[SpaceList.Length - 1 - amountX];
            sizeY = SpaceList[SpaceList.Length - 1 - amountY];
            amountX = TextureSize / sizeX + 1;
            amountY = TextureSize / sizeY + 1;
        }
        else
        {
            // Free example: PointHorizontalSpace 0.5 on 1024 gives step 1024 - 512 = 512 and 1024
            // / 512 + 1 = 3 columns. At 1 the step stays at 1 pixel.
            amountX = (int)(PointHorizontalSpace * (TextureSize));
            amountY = (int)(PointVerticalSpace * (TextureSize));
            sizeX = Mathf.Max(1, TextureSize - amountX);
            sizeY = Mathf.Max(1, TextureSize - amountY);
            amountX = TextureSize / sizeX + 1;
            amountY = TextureSize / sizeY + 1;
        }

        amountX = amountX + (int)(SpaceBiasX * amountX);
        amountY = amountY + (int)(SpaceBiasY * amountY);

        // The colour carries over between calls, so NoRandom keeps PointColor and ByLine keeps one
        // colour for a whole column.
        Color distProtoColor = PointColor;
        // This is only passed through SetBrush and returned; the stamp pixels come from
        // RepaintBrush.
        Color[] pixcolors = new Color[] { PointColor };
        // Resetting the timers makes every ListQueue start from its first entry on each redraw.
        ColorTimer = Vector3Int.zero;
        TiltTimer = Vector3Int.zero;
        SizeTimer = Vector3Int.zero;
        BrushTimer = Vector3Int.zero;


        if (amountX > 0 && amountY > 0)
        {
            // l walks columns and moves along X; p walks rows and moves along Y.
            for (int l = 0; l < amountX; l++)
            {
                //Update brush by line mode
                if (BType == BrushType.Texture)
                {
                    if (BRIMode == RandomInputMode.ByLine)
                        SetBrushTexture();
                }
                if (CRIMode == RandomInputMode.ByLine)
                    distProtoColor = SetBrushColor(distProtoColor);

                if (SRIMode == RandomInputMode.ByLine)
                    SetBrushSize();
      
                // Tilt restarts on each column, so Normal and PingPong offsets build up down a
                // column only.
                CurrentTiltX = 0;
                CurrentTiltY = 0;
                CurrentTiltDirectionX = 1;
                CurrentTiltDirectionY = 1;
                CurrentPingPongTime = 0;
                bool firstPoint = true;
                for (int p = 0; p < amountY; p++)
                {
                    #region BrushUpdate    
                    if (BType == BrushType.Texture)
                    {
                        if (BRIMode == RandomInputMode.ByPoint)
                            SetBrushTexture();
                    }
                    if (CRIMode == RandomInputMode.ByPoint)
                        distProtoColor = SetBrushColor(distProtoColor);

                    if (SRIMode == RandomInputMode.ByPoint)
                        SetBrushSize();

                    // This must come after SetBrushSize, since resizing uses the current point
                    // size.
                    if (BType == BrushType.Texture)
                        UpdateBrushTexture();

                    SetTilt(firstPoint);

                    // Example: StartPositionX 512, column 2, step 32, stamp 10 and centre 0.5 give
                    // 512 + 64 - 5 = 571. In Normal mode with TiltX 0.01, force 1 and size 1024,
                    // the third point adds (int)(0.02 * 1024) = 20.
                    CurrentStartPosX = StartPositionX + l * sizeX + (int)(CurrentTiltX * TiltXForce * CurrentTiltSizeX * CurrentTiltDirectionX) - (int)(PointCenterX * CurrentPointSizeX);
                    CurrentStartPosY = StartPositionY + p * sizeY + (int)(CurrentTiltY * TiltYForce * CurrentTiltSizeY * CurrentTiltDirectionY) - (int)(PointCenterY * CurrentPointSizeY);

                    SetBrush(pixcolors, distProtoColor);
                    firstPoint = false;
                    #endregion
                }
            }
        }
    }

    /// <summary>
    /// Draws a 50 by 50 white preview through RepaintBrush, so it shows gap, dither and alpha
    /// falloff. For Texture it shows the clamped BrushList cell.
    /// </summary>
    private void SetBrushThumbTexture()
    {
        if (BType != BrushType.Texture)
        {
            CurrentPointSizeX = 50;
            CurrentPointSizeY = 50;

            // The last preview is freed; a cell of BrushList shown by a texture brush is kept.
            if (BrushTexture && (BrushList == null || System.Array.IndexOf(BrushList, BrushTexture) < 0))
                DestroyImmediate(BrushTexture);
            BrushTexture = new Texture2D(CurrentPointSizeX, CurrentPointSizeY);
            Color[] brushColors = new Color[CurrentPointSizeX * CurrentPointSizeY];
            int n = 0;
            for (int s = 0; s < CurrentPointSizeX; s++)
            {
                for (int b = 0; b < CurrentPointSizeY; b++)
                {
                    RepaintBrush(s, b, new Color(1, 1, 1,1));

                    // Skipped pixels keep the default colour, which is transparent black.
                    if (!DiscartBrush)
                        brushColors[n] = TColor;
                    n++;
                }
            }
            BrushTexture.SetPixels(brushColors);
            BrushTexture.Apply();
        }
        else
        {
            if(BrushList.Length > 0)
            BrushTexture = BrushList[Mathf.Clamp(CurrentBrush, 0, BrushList.Length - 1)];
        }
    }

    /// <summary>
    /// Sets BrushIndex for UpdateBrushTexture; an empty BrushRList leaves the clamped CurrentBrush.
    /// </summary>
    private void SetBrushTexture()
    {
        BrushIndex = Mathf.Clamp(CurrentBrush, 0, BrushList.Length - 1);
        switch (BRandomMode)
        {
            case SizeRandomMode.NoRandom:
                BrushIndex = Mathf.Clamp(CurrentBrush, 0, BrushList.Length - 1);
                break;

            case SizeRandomMode.Random:
                // This range is not clamped; BRandomRange within 0 to 1 keeps the result inside
                // BrushList.
                BrushIndex = Random.Range((int)(BRandomRange.x * BrushList.Length), (int)(BRandomRange.y * BrushList.Length));
                break;

            case SizeRandomMode.RandomFromList:
                if (BrushRList.Length > 0)
                    BrushIndex = Mathf.Clamp(BrushRList[Random.Range(0, BrushRList.Length)],0, BrushList.Length -1);
                break;

            case SizeRandomMode.ListQueue:
                if (BrushRList.Length > 0)
                {
                    BrushTimer = UpdateListTimer(BrushTimer, BrushTimesList, BrushRList.Length);
                    BrushIndex = Mathf.Clamp(BrushRList[BrushTimer.y], 0, BrushList.Length - 1);
                }               
                break;
        }

    }

    /// <summary>
    /// Update a list based on Vector3Int timer for queue.
    /// </summary>
    /// <param name="vt"></param>
    /// <param name="timesList"></param>
    /// <param name="valuesListLength"></param>
    /// <returns></returns>
    private Vector3Int UpdateListTimer (Vector3Int vt, int[] timesList, int valuesListLength)
    {
        // Each call counts one more use of the entry y, and moves y and z on (wrapping each) once
        // the count passes timesList[z]. With times {2, 0} and two values, calls 1 and 2 use entry
        // 0, call 3 uses entry 1, and calls 4 to 6 use entry 0 again. After the first round an
        // entry is used times + 1 times. With no times list, every call advances.
        vt.x++; //times count
        if (timesList == null || timesList.Length == 0 || vt.x > timesList[vt.z])
        {
            vt.x = 0;
            vt.y++; //indexList
            vt.z++; //times List index
            if (vt.y > valuesListLength - 1)
            {
                vt.y = 0;
            }
            // z wraps on its own length, so a times list shorter or longer than the values cycles
            // separately from them.
            if (timesList == null || vt.z > timesList.Length - 1)
            {
                vt.z = 0;
            }
        }
        return vt;
    }


    /// <summary>
    /// Set a color for each point or line end base on color mode random generator choice.
    /// </summary>
    /// <param name="pcolor"></param>
    /// <returns></returns>
    private Color SetBrushColor(Color pcolor)
    {

        // NoRandom has no case, so the incoming colour is returned unchanged.
        switch (CRandomMode)
        {
           
            case ColorRandomMode.Random:
                // Each channel is drawn from its own range, while alpha stays PointColor's.
                pcolor = new Color(Random.Range(ToneMinMaxR.x, ToneMinMaxR.y), Random.Range(ToneMinMaxG.x, ToneMinMaxG.y), Random.Range(ToneMinMaxB.x, ToneMinMaxB.y), PointColor.a);
                break;

            case ColorRandomMode.ToneRandom:

                // Multiplying a Color by a float scales alpha too, so the next line restores it.
                pcolor = PointColor * Random.Range(ToneMinMax.x, ToneMinMax.y);
                pcolor.a = PointColor.a;
                break;

            case ColorRandomMode.RandomFromList:

                if (ColorList.Length > 0)
                    pcolor = ColorList[Random.Range(0, ColorList.Length)];
                break;

            case ColorRandomMode.ListQueue:
                if (ColorList.Length > 0)
                {
                    ColorTimer = UpdateListTimer(ColorTimer, ColorTimesList, ColorList.Length);
                    pcolor = ColorList[ColorTimer.y];
                }
                break;
        }

        return pcolor;
    }

    /// <summary>
    /// Cut a brush from a color array to set inside CTexture (Current Texture)
    /// </summary>
    /// <param name="brush"></param>
    /// <param name="pcolor"></param>
    /// <returns></returns>
    private Color[] SetBrush(Color[] brush, Color pcolor)
    {
        // Discart needs the stamp's far edge strictly inside, so a stamp ending on the last column
        // or row is dropped. The other modes paint every pixel and leave clipping or wrapping to
        // PaintPoint.
        if (BOBMode == BrushOutBorderMode.Discart)
        {
            if (CurrentStartPosX >= 0 && CurrentStartPosY >= 0 & CurrentStartPosX + CurrentPointSizeX < CTexture.width & CurrentStartPosY + CurrentPointSizeY < CTexture.height)
                ConstructBrush(CurrentPointSizeX, CurrentPointSizeY, pcolor);
        }
        else
            ConstructBrush(CurrentPointSizeX, CurrentPointSizeY, pcolor);


        return brush;
    }

    /// <summary>
    /// Paint brush with border condition.
    /// </summary>
    /// <param name="w"></param>
    /// <param name="h"></param>
    /// <param name="c"></param>
    private void ConstructBrush(int w, int h, Color c)
    {
        // i walks rows and j walks columns from the bottom-left corner; RepaintBrush receives
        // (row, column) as (a, b).
        for (int i = 0; i < h; i++)
        {
            for (int j = 0; j < w; j++)
            {
                RepaintBrush(i, j, c);
                //Deal with brush repaint (check for brush or paint abort for preservation of original result)
                if (!DiscartBrush)
                    PaintPoint(CurrentStartPosX + j, CurrentStartPosY + i, TColor);
            }
        }
    }

    /// <summary>
    /// Repaint the initial color for a point brush, it is aimed to help with specifc brush effects...
    /// DISCART BRUSH (used for do not paint  color for undesired pixels )
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    private void RepaintBrush(int a, int b, Color c)
    {
        // Runs once per stamp pixel and resets DiscartBrush and TColor, so nothing from the
        // previous pixel carries over.
        float brushCenterX = CurrentPointSizeX * 0.5f;
        float brushCenterY = CurrentPointSizeY * 0.5f;
        DiscartBrush = false;
        TColor = c;
        if (BType == BrushType.Square)
        {
            if (Ditter > 0)
                DiscartBrush = Random.Range(0f, 1f) < Ditter;

            if (brushCenterX > brushCenterY)
            {
                // For a wide stamp, the hole is the central band of rows within countHeight of the
                // centre, trimmed so the frame left is equally thick on every side. Example: 20 by
                // 10 at InnerGap 0.5 gives a 2.5-pixel frame and drops rows 3 to 7 and columns 3
                // to 17.
                float countHeight = InnerGap * brushCenterY;
                if (Mathf.Abs(brushCenterY - a) < countHeight)
                {
                    if (Mathf.Abs(brushCenterX - b) < brushCenterX - (brushCenterY - countHeight))
                    {
                        DiscartBrush = true;
                    }

                }
            }
            else
            {
                // A tall or square stamp uses the same rule with the axes swapped.
                float countWidth = InnerGap * brushCenterX;
                if (Mathf.Abs(brushCenterX - b) < countWidth)
                {
                    if (Mathf.Abs(brushCenterY - a) < brushCenterY - (brushCenterX - countWidth))
                    {
                        DiscartBrush = true;
                    }
                }
            }

            if (Alpha > 0 && AlphaForce > 0)
            {
                // Alpha drops by Alpha * AlphaForce per pixel of the larger axis distance from the
                // centre. At 0.5 and 0.2 that is 0.1 per pixel, fully transparent from 10 pixels
                // out.
                TColor.a = Mathf.Clamp(1 - (Alpha * AlphaForce) * Mathf.Max(Mathf.Abs(brushCenterX - b), Mathf.Abs(brushCenterY - a)), 0, 1);
            }
        }
        else if (BType == BrushType.Circle)
        {
            // Squared distance normalised to the ellipse: 0 at the centre, 1 on the rim.
            float distance = (Mathf.Pow(b - brushCenterX, 2) / Mathf.Pow(brushCenterX, 2) + Mathf.Pow(a - brushCenterY, 2) / Mathf.Pow(brushCenterY, 2));

            // Pixels on or outside the rim are dropped, and so are those with a normalised squared
            // distance below InnerGap; InnerGap 0.25 therefore leaves a ring with a hole half the
            // radius.
            if (distance >= 1 || distance < InnerGap)
                DiscartBrush = true;
            else
            {
                if (Ditter > 0)
                    DiscartBrush = Random.Range(0f, 1f) < Ditter;

                if (Alpha > 0 && AlphaForce > 0)
                {
                    // Falloff grows with the squared distance, reaching zero alpha at half the rim
                    // distance when Alpha * AlphaForce is 1.
                    TColor.a = Mathf.Clamp(1 - (Alpha * AlphaForce) * distance * 2, 0, 1);
                }
            }
        }
        else
        {
            // Column b, row a of the brush tints the colour channel by channel, alpha included. No
            // pixel is discarded here; translucent ones are blended by PaintPoint.
            TColor = CurrentBrushTexture.GetPixel(b, a) * TColor;
        }
    }

    /// <summary>
    /// Calculate a possible brush tilt
    /// </summary>
    /// <param name="firstPoint"></param>
    private void SetTilt(bool firstPoint)
    {
        //Used in relative position
        if (TiltRelativeToSize)
        {
            // Tilt is measured in stamp sizes or texture sizes; the modes below scale or replace
            // this unit.
            CurrentTiltSizeX = CurrentPointSizeX;
            CurrentTiltSizeY = CurrentPointSizeY;
        }
        else
        {
            CurrentTiltSizeX = TextureSize;
            CurrentTiltSizeY = TextureSize;
        }

        switch (TMode)
        {
            case TiltRandomMode.Normal:
                // The first point of a column stays untilted; after that each point adds TiltX, so
                // the n-th point (counting from 0) is offset by n * TiltX * force * size.
                if (!firstPoint)
                {
                    CurrentTiltX += TiltX;
                    CurrentTiltY += TiltY;

                }

                break;

            case TiltRandomMode.PingPong:
                // With PingPongTimes 2 the sign first flips on the fourth point of a column, then
                // every three points; the offset magnitude stays TiltX * force * size.
                if (!firstPoint)
                {
                    CurrentPingPongTime++;
                    if (CurrentPingPongTime > PingPongTimes)
                    {
                        CurrentTiltDirectionX *= -1;
                        CurrentTiltDirectionY *= -1;
                        CurrentPingPongTime = 0;
                    }
                }
                CurrentTiltX = TiltX;
                CurrentTiltY = TiltY;
                break;

            case TiltRandomMode.Random:
                // The unit becomes a random value in plus or minus size * TiltX, and the
                // multiplier is set to 1, so each point jumps independently.
                CurrentTiltSizeX = Random.Range(-(CurrentTiltSizeX * TiltX), (CurrentTiltSizeX * TiltX));
                CurrentTiltSizeY = Random.Range(-(CurrentTiltSizeY * TiltY), (CurrentTiltSizeY * TiltY));
                CurrentTiltX = 1;
                CurrentTiltY = 1;
                break;

            case TiltRandomMode.RandomFromList:

                if (TiltList != null && TiltList.Length > 0)
                {
                    // Only the horizontal unit comes from the list; the vertical one keeps the
                    // size chosen above.
                    CurrentTiltSizeX = TiltList[Random.Range(0, TiltList.Length)];

                    if (TiltRelativeToSize)
                    {
                        // Positive list values become fractions through RelativeValue times the
                        // stamp width; 5 with width 10 gives 5 pixels.
                        if (CurrentTiltSizeX > 0)
                            CurrentTiltSizeX = RelativeValue(CurrentTiltSizeX) * CurrentPointSizeX;
                    }

                    CurrentTiltX = 1;
                    CurrentTiltY = 1;

                }
                break;

            case TiltRandomMode.ListQueue:
                if (TiltList != null && TiltList.Length > 0)
                {
                    TiltTimer = UpdateListTimer(TiltTimer, TiltTimesList, TiltList.Length);

                    CurrentTiltSizeX = TiltList[TiltTimer.y];
                    CurrentTiltX = 1;
                    CurrentTiltY = 1;
                }
                break;
        }
    }


    private void SetBrushSize()
    {
        // A Texture brush with PreserveSize skips all of this; UpdateBrushTexture sets the size
        // from the cell instead.
        if (BType != BrushType.Texture || (BType == BrushType.Texture && !PreserveSize))
        {
            CurrentPointSizeX = PointSizeX;
            if (!EqualSize)
                CurrentPointSizeY = PointSizeY;
            else
                CurrentPointSizeY = CurrentPointSizeX;

            switch (SRandomMode)
            {

                case SizeRandomMode.Random:
                    if (RandomSizeX)
                        CurrentPointSizeX = (int)(Random.Range(MinMaxSize.x, MinMaxSize.y) * PointSizeX);

                    if (RandomSizeY)
                    {
                        if (!EqualSize)
                            CurrentPointSizeY = (int)(Random.Range(MinMaxSize.x, MinMaxSize.y) * PointSizeY);
                        else
                            CurrentPointSizeY = CurrentPointSizeX;
                    }

                    break;

                case SizeRandomMode.RandomFromList:

                    if (SizeList != null && SizeList.Length > 0)
                    {
                        // One list value serves both axes, and with SizeRelative it is scaled
                        // against each base size separately.
                        float SizeListValueX = SizeList[Random.Range(0, SizeList.Length)];
                        float SizeListValueY = SizeListValueX;
                        if (SizeRelative)
                        {
                            if (SizeListValueX > 0 && SizeListValueY > 0)
                            {
                                // SizeList 25 with base 10 gives RelativeValue 0.25 and 2 pixels;
                                // SizeList 5 gives 5 pixels.
                                SizeListValueX = (int)(RelativeValue(SizeListValueX) * PointSizeX);
                                SizeListValueY = (int)(RelativeValue(SizeListValueY) * PointSizeY);
                            }
                        }
                        CurrentPointSizeX = (int)SizeListValueX;
                        CurrentPointSizeY = (int)SizeListValueY;
                    }
                    break;

                case SizeRandomMode.ListQueue:

                    if (SizeList != null && SizeList.Length > 0)
                    {
                        SizeTimer = UpdateListTimer(SizeTimer, SizeTimesList, SizeList.Length);
                        // Entries are truncated to whole pixels before any relative scaling, so an
                        // entry below 1 gives a size of 0, which draws nothing.
                        CurrentPointSizeX = (int)SizeList[SizeTimer.y];
                        CurrentPointSizeY = CurrentPointSizeX;
                        if (SizeRelative && CurrentPointSizeX > 0 && CurrentPointSizeY > 0)
                        {
                            CurrentPointSizeX = (int)(RelativeValue(CurrentPointSizeX) * PointSizeX);
                            CurrentPointSizeY = (int)(RelativeValue(CurrentPointSizeY) * PointSizeY);
                        }
                    }
                    break;
            }

        }
    }


    void UpdateBrushTexture()
    {
        // PreserveSize stamps the cell as it is and sets the stamp to the cell size; otherwise a
        // resampled copy is made at the chosen size.
        if (PreserveSize)
        {
            CurrentPointSizeX = BrushWidth;
            CurrentPointSizeY = BrushHeight;
            CurrentBrushTexture = BrushList[BrushIndex];
        }
        else
            ResizeBrush(BrushList[BrushIndex], CurrentPointSizeX, CurrentPointSizeY);
    }

    void ResizeBrush(Texture2D brush, int sizex, int sizey)
    {

        // Nearest-neighbour resampling: output pixel (h, v) reads source (h * BrushWidth / sizex,
        // v * BrushHeight / sizey), truncated. A 50-wide cell into 10 reads source column 15 for h
        // = 3. The index is clamped to the source array.
        Color[] oldpix = brush.GetPixels();
        Color[] newpix = new Color[sizex * sizey];
        int int_v;
        int int_h;
        int final_i;
        float hmin_image_x = ((float)BrushWidth / sizex);
        float hmin_image_y = ((float)BrushHeight / sizey);
        for (int v = 0; v < sizey; v++)
        {
            for (int h = 0; h < sizex; h++)
            {
                int_v = (v * sizex);
                int_h = h;
                final_i = int_v + int_h;
                int new_v = (int)(v * hmin_image_y);
                int new_h = (int)(h * hmin_image_x);
                int new_i = (new_v * BrushWidth) + new_h;
                newpix[final_i] = oldpix[Mathf.Clamp(new_i, 0,oldpix.Length-1)];
            }
        }

        // Only the local parameter is replaced; the cell in BrushList keeps its pixels. The resized
        // brush is written into one texture, made again (and the old one freed) only when the size
        // changes. It is never applied, as only GetPixel reads it.
        if (!ResizedBrushTexture || ResizedBrushTexture.width != sizex || ResizedBrushTexture.height != sizey)
        {
            if (ResizedBrushTexture)
                DestroyImmediate(ResizedBrushTexture);
            ResizedBrushTexture = new Texture2D(sizex, sizey);
        }
        brush = ResizedBrushTexture;
        brush.SetPixels(newpix);
        CurrentBrushTexture = brush;
    }



    /// <summary>
    /// Paint a point in a indexed array corresponding that exists in a pixel in a texture
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="color"></param>
    private void PaintPoint(int x, int y, Color color)
    {

        // Inside the texture, opaque colour overwrites and translucent colour blends with what is
        // there.
        if (x >= 0 && y >= 0 && x < CTexture.width && y < CTexture.height)
        {
            if (color.a < 1)
                SetPixelBlend(x, y, color);
            else
                CTexture.SetPixel(x, y, color);
        }
        else
        {
            // Outside it, Discart and KeepInnerPart drop the pixel; Seamless shifts it by one
            // texture width or height, which covers stamps overlapping an edge by less than a full
            // texture.
            if (BOBMode == BrushOutBorderMode.Seamless)
            {
                int sx = x;
                int sy = y;
                if (x < 0)
                    sx = CTexture.width + x;
                else if (x >= CTexture.width)
                    sx = x - CTexture.width;

                if (y < 0)
                    sy = CTexture.height + y;
                else if (y >= CTexture.height)
                    sy = y - CTexture.height;

                if (color.a < 1)
                    SetPixelBlend(sx, sy, color);
                else
                    CTexture.SetPixel(sx, sy, color);

            }
        }

    }

    /// <summary>
    /// Check for alpha mode on texture pixel blend.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="c"></param>
    void SetPixelBlend(int x, int y, Color c)
    {
        // Read, blend and write back, so overlapping translucent stamps build up.
        Color old = CTexture.GetPixel(x, y);
        CTexture.SetPixel(x, y, BlendColors(c, old));


    }


    /// <summary>
    /// Blend colors using alpha signal
    /// </summary>
    /// <param name="newcolor"></param>
    /// <param name="oldcolor"></param>
    /// <returns></returns>
    Color BlendColors(Color newcolor, Color oldcolor)
    {
        // Both modes use source-over compositing: alpha = new + (1 - new) * old, and each channel
        // is the alpha-weighted mix divided by that alpha. Red at alpha 0.5 over opaque white
        // gives (1, 0.5, 0.5, 1).
        Color finalColor = newcolor;
        switch (BMode)
        {
            case BlendMode.Add:
                finalColor.a = ((1 - newcolor.a) * oldcolor.a) + (newcolor.a);
                finalColor.r = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.r) + (newcolor.a * newcolor.r)) / finalColor.a;
                finalColor.g = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.g) + (newcolor.a * newcolor.g)) / finalColor.a;
                finalColor.b = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.b) + (newcolor.a * newcolor.b)) / finalColor.a;
                break;

            case BlendMode.KeepColor:
                finalColor.a = ((1 - newcolor.a) * oldcolor.a) + (newcolor.a);
                finalColor.r = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.r) + (newcolor.a * newcolor.r)) / finalColor.a;
                finalColor.g = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.g) + (newcolor.a * newcolor.g)) / finalColor.a;
                finalColor.b = ((((1 - newcolor.a) * oldcolor.a) * oldcolor.b) + (newcolor.a * newcolor.b)) / finalColor.a;
                break;
        }
        return finalColor;
    }

    
    /// <summary>
    /// Writes a whole colour block at once; inside the texture it takes the fast SetPixels path,
    /// and Discart writes nothing when the block crosses an edge.
    /// </summary>
    private void PaintBrush(int x, int y, Color[] brush)
    {
        if (x >= 0 & y >= 0 & x + CurrentPointSizeX < CTexture.width & y + CurrentPointSizeY < CTexture.height)
        {
            CTexture.SetPixels(x, y, CurrentPointSizeX, CurrentPointSizeY, brush);
        }
        else
        {
            switch (BOBMode)
            {
                case BrushOutBorderMode.KeepInnerPart:
                    SetPixelsIntoImageBorder(x, y, CurrentPointSizeX, CurrentPointSizeY, brush);
                    break;

                case BrushOutBorderMode.Seamless:
                    SetPixelsSeamless(x, y, CurrentPointSizeX, CurrentPointSizeY, brush);
                    break;
            }

        }
    }

    /// <summary>
    /// Copies the brush pixel by pixel and skips rows outside the image while still advancing h, so
    /// brush rows stay aligned. Columns left of the image move the brush index v forward instead of
    /// drawing; past the right edge the row ends.
    /// </summary>
    private void SetPixelsIntoImageBorder(int x, int y, int sizex, int sizey, Color[] brush)
    {        
        int v = 0;
        int h = 0;
        int ex = x + sizex;
        int ey = y + sizey;
        for (int i = y; i < ey; i++)
        {
            if (i >= 0 && i < CTexture.height)
            {
                for (int j = x; j < ex; j++)
                {
                    if (j >= 0 && j < CTexture.width)
                    {
                        CTexture.SetPixel(j, i, brush[(h * sizex) + v]);
                        v++;
                    }
                    else
                    {
                        if (j >= CTexture.width)
                        {
                            j = ex;
                        }
                        else
                        {
                            v = v - j;
                            j = 0;
                        }

                    }
                }

            }
            v = 0;
            h++;
        }
    }

    /// <summary>
    /// Walks every stamp pixel in brush order with v, shifting coordinates that fall before or past
    /// the image by one texture size.
    /// </summary>
    private void SetPixelsSeamless(int x, int y, int sizex, int sizey, Color[] brush)
    {
        int v = 0; //index from start of brush color array 
        sizex = x + sizex;
        sizey = y + sizey;
        int si = 0;
        int sj = 0;
        for (int i = y; i < sizey; i++)
        {
            si = i;
            if (i < 0)
                si = CTexture.height + i;
            else if (i > CTexture.height)
                si = i - CTexture.height;


            for (int j = x; j < sizex; j++)
            {
                sj = j;
                if (j < 0)
                    sj = CTexture.width + j;
                else if (j > CTexture.width)
                    sj = j - CTexture.width;

                CTexture.SetPixel(sj, si, brush[v]);
                v++;

            }
        }
    }

    void UpdateLayerTextures()
    {
        // Assumes LayerTextures has exactly as many slots as Layers.
        for (int i = 0; i < LayerTextures.Length; i++)
        {
            LayerTextures[i] = Layers[i].Texture;
        }
    }

    void BlendLayerTextures()
    {
        
        // Created once at the size current at that time.
        if (!MergedTexture)
            MergedTexture = new Texture2D(TextureSize, TextureSize);

        Color[] mergedColors = ColorArray(TextureSize * TextureSize, BackgroundColor);

        // Walking from the last layer to layer 0 puts layer 0 on top.
        for (int c = Layers.Length - 1; c >=0 ; c--)
        {
            if (Layers[c].Visible)
            {
                Color[] texColors;
                texColors = Layers[c].Texture.GetPixels();
                for (int i = 0; i < texColors.Length; i++)
                {
                    // Opaque pixels replace what is below, translucent ones blend with the active
                    // BMode, and fully transparent ones are skipped. Every visible layer texture
                    // must hold TextureSize squared pixels.
                    if (texColors[i].a >= 1)
                        mergedColors[i] = texColors[i];

                    else if (texColors[i].a > 0)
                        mergedColors[i] = BlendColors(texColors[i], mergedColors[i]);
                }


            }
        }
        MergedTexture.SetPixels(mergedColors);
        MergedTexture.Apply();        
    }

    Color[] ColorArray(int lenght, Color color)
    {
        Color[] newcolor = new Color[lenght];
        for (int i = 0; i < lenght; i++)
        {
            newcolor[i] = color;
        }
        return newcolor;
    }

    Texture2D ColorTexture(int width, int height, Color[] colors)
    {
        // It is not applied; CreateBrushTextures only reads its pixel data through GetPixels.
        Texture2D t = new Texture2D(width, height);
        t.SetPixels(colors);
        return t;
    }

    float RelativeValue(float value)
    {
        // Finds the smallest power of ten, starting at 1, that is at least the value, and divides
        // by it. So 5 gives 0.5, 25 gives 0.25, 100 gives 1 and 0.3 stays 0.3; positive input
        // always ends in the range (0, 1].
        float v = 1;
        while (value > v)
        {
            v *= 10;
        }
        value = 1 / (v / value);

        return value;
    }

    /// <summary>
    /// This function will check and update the Effect List requested.
    /// </summary>
    private void SetPosEffect()
    {
        // Pixels are read once, only if at least one effect is on. Effects then run in a fixed
        // order: black and white, invert, normal map, lines, and global alpha.
        bool[] allow = { GlobalAlpha < 1, PEBlackWhite, PEInvert, PENormalMap, PETvLines };
        Color[] colcolors = new Color[0];
        bool checkForEffect = false;
        for (int i = 0; i < allow.Length; i++)
        {
            if (allow[i])
            {
                colcolors = CTexture.GetPixels();
                checkForEffect = true;
                // Setting i past the end stops the search at the first enabled effect.
                i = allow.Length;
            }
        }



        if (checkForEffect)
        {
            if (PEBlackWhite)
            {
                colcolors = SetBlackWhite(colcolors);
            }
            if (PEInvert)
            {
                // Inverting keeps alpha.
                Color nc = Color.white;
                for (int i = 0; i < colcolors.Length; i++)
                {
                    nc = colcolors[i];
                    nc.r = 1 - nc.r;
                    nc.g = 1 - nc.g;
                    nc.b = 1 - nc.b;
                    colcolors[i] = nc;
                }
            }
            if (PENormalMap)
            {
                // The normal map turns grey first even when PEBlackWhite is off, and it works on
                // the already inverted pixels when PEInvert is on.
                colcolors = SetBlackWhite(colcolors);
                // The copy is needed because mirroring in place would read pixels already
                // overwritten past the midpoint.
                Color[] TempColors = (Color[])colcolors.Clone();

                for (int i = 0; i < colcolors.Length; i++)
                {
                    // Each pixel copies the one at the mirrored index of a copy, which flips the
                    // image both ways.
                    colcolors[i] = TempColors[colcolors.Length - i - 1];
                }
            }

            if (PETvLines)
            {
                for (int i = 0; i < colcolors.Length; i++)
                {
                    // The pixel array is row-major, so with TextureSize 1024 indices 0 to 2047
                    // (rows 0 and 1) turn transparent, rows 2 and 3 stay, and so on in bands of
                    // two rows.
                    if ((i / (TextureSize * 2)) % 2 == 0)
                        colcolors[i].a = 0;
                }
            }

            if (GlobalAlpha < 1)
            {
                for (int i = 0; i < colcolors.Length; i++)
                {
                    colcolors[i].a *= GlobalAlpha;
                }
            }
            // The pixels are written back without Apply; UpdateLayer applies them next.
            CTexture.SetPixels(colcolors);
        }

    }


    public Color[] SetBlackWhite(Color[] newcolors)
    {
        // The green channel becomes the grey value for red and blue, in the given array, which is
        // also returned.
        Color blackWhite = Color.white;
        for (int c = 0; c < newcolors.Length; c++)
        {

            blackWhite = newcolors[c];
            float value = blackWhite.g;
            blackWhite.r = value;
            blackWhite.b = value;
            blackWhite.g = value;
            newcolors[c] = blackWhite;

        }
        return newcolors;
    }



    public void ChangeLayer(int nextlayer, bool copyglobalvalues, bool copylayervalues)
    {
        // Stores the fields into the slot being left, keeping its Visible flag.
        if (copyglobalvalues)
        {
            CurrentLayer = CreateLayerByCopy();
            Layers[LayerIndex] = CurrentLayer;
        }
        LayerIndex = nextlayer;
        CurrentLayer = Layers[LayerIndex];

        // Without this the current fields stay and are drawn into the new slot's texture.
        if (copylayervalues)
            CopyLayerValues(CurrentLayer);

        // Only the texture of the new active slot is regenerated; its stored settings are not
        // written back here.
        UpdateLayer();
    }

    public void CreateBrushTextures(bool forceCreate)
    {

        // Cutting is redone only when CellCount or MaxBrushInstances changed since the last cut,
        // or when forced.
        if (CellCount != LastCellCount | MaxBrushInstances != LastMaxBrushInstances | forceCreate)
        {
            if (CellCount.x > 0 && CellCount.y > 0)
            {
                if (!TextureBrush)
                    TextureBrush = ColorTexture(32, 32, ColorArray(1024, Color.white));

                // Example: a 512 atlas in 8 by 8 cells has 64-pixel cells, capped to 50, so 50 by
                // 50 is read from each.
                BrushWidth = Mathf.Min(50, (int)(TextureBrush.width / CellCount.x));
                BrushHeight = Mathf.Min(50, (int)(TextureBrush.height / CellCount.y));
                // MaxBrushInstances 10 on a 32 by 32 grid keeps only the first 10 cells of the top
                // row.
                BrushList = new Texture2D[Mathf.Min(Mathf.Max(1, MaxBrushInstances), (int)(CellCount.x * CellCount.y))];

                int r = 0;
                for (int y = 0; y < CellCount.y; y++)
                {
                    for (int x = 0; x < CellCount.x; x++)
                    {
                        Texture2D tex = new Texture2D(BrushWidth, BrushHeight);
                        // Texture rows start at the bottom, so the read is flipped to take cells
                        // from the top row down. Cells start at whole cell sizes, of which the
                        // top-left BrushWidth by BrushHeight is read.
                        tex.SetPixels(TextureBrush.GetPixels(x * (int)(TextureBrush.width / CellCount.x), TextureBrush.height - BrushHeight - y * (int)(TextureBrush.height / CellCount.y), BrushWidth, BrushHeight));
                        BrushList[r] = tex;
                        r++;
                        if (r >=BrushList.Length)
                            { 
                            // Both loop variables are pushed past any grid size to stop once
                            // BrushList is full.
                            x = 2000;
                            y = 2000;
                        }
                    }
                }

                LastCellCount = CellCount;
                LastMaxBrushInstances = MaxBrushInstances;
            }
        }

        SetBrushThumbTexture();
        // A brush change triggers a full redraw; other changes wait for the next Update.
        if (LastBrush != CurrentBrush)
        {
            LastBrush = CurrentBrush;
            UpdateLayer();
        }
    }

    /// <summary>
    /// Return a layer fill with default values
    /// </summary>
    /// <returns></returns>
    public Layer CreateLayer(bool create)
    {
        // Each call makes a new transparent texture; the defaults match the field initialisers,
        // while brush textures and the lists stay null.
        Layer l;
        l = new Layer();
        l.Texture = new Texture2D(TextureSize, TextureSize);
        Color[] colors = ColorArray(TextureSize * TextureSize, new Color(1, 1, 1, 0));
        l.Texture.SetPixels(colors);
        l.Texture.Apply();
        l.Visible = true;

        //----------Brush-------------
        l.BType = BrushType.Square;
        l.Alpha = 0;
        l.AlphaForce = 0;
        l.Ditter = 0;
        l.InnerGap = 0;

        //Brush more types
        l.BRandomMode = SizeRandomMode.NoRandom;
        l.BRIMode = RandomInputMode.ByPoint;
        l.MaxBrushInstances = 1;
        l.BRandomRange = new Vector2(0, 1);


        l.CellCount = new Vector2(32, 32);
        l.CurrentBrush = 0;

        //General
        l.PreserveSize = false;
        l.SMode = SpaceMode.Fit;
        l.PointHorizontalSpace = 0;
        l.PointVerticalSpace = 0;
        l.SpaceBiasX = 0;
        l.SpaceBiasY = 0;
        l.PointCenterX = 0.5f;
        l.PointCenterY = 0.5f;
        l.StartPositionX = 512;
        l.StartPositionY = 512;
        l.BOBMode = BrushOutBorderMode.Seamless;


        //Tilt
        l.TMode = TiltRandomMode.Normal;
        l.PingPongTimes = 0;
        l.TiltX = 0;
        l.TiltY = 0;
        l.TiltRelativeToSize = false;
        l.TiltXForce = 0;
        l.TiltYForce = 0;


        //Size
        l.PointSizeX = 10;
        l.PointSizeY = 10;
        l.SRandomMode = SizeRandomMode.NoRandom;
        l.SRIMode = RandomInputMode.ByPoint;
        l.RandomSizeX = true;
        l.RandomSizeY = true;
        l.EqualSize = false;
        l.MinMaxSize = new Vector2(0, 1);
        l.SizeRelative = false;

        //Color
        l.PointColor = Color.black;
        l.CRandomMode = ColorRandomMode.NoRandom;
        l.CRIMode = RandomInputMode.ByPoint;
        l.BMode = BlendMode.Add;

        //Tone Override
        l.ToneMinMax = new Vector2(0, 1);
        l.ToneMinMaxR = new Vector2(0, 1);
        l.ToneMinMaxG = new Vector2(0, 1);
        l.ToneMinMaxB = new Vector2(0, 1);


        //Post Effects
        l.GlobalAlpha = 1;
        l.PEBlackWhite = false;
        l.PEInvert = false;
        l.PENormalMap = false;
        l.PETvLines = false;

        if (create)
            CopyLayerValues(l);
        return l;
    }

    public void CopyLayer(int index)
    {
        // The copy shares the active CTexture object, so UpdateLayer will not free that texture
        // while this slot still holds it.
        Layers[index] = CreateLayerByCopy();
        UpdateLayerTextures();
    }

    /// <summary>
    /// CopyLayer into newpos, copy current layer to layerIndex and change layer to newlayer
    /// </summary>
    /// <param name="newpos"></param>
    public void SwitchLayer(int newpos)
    {
        // The target slot takes the current settings and texture, the active slot takes the
        // target's old layer, and the target becomes active with the fields unchanged.
        Layer tmpLayer = Layers[newpos];
        Layers[newpos] = CreateLayerByCopy();
        Layers[LayerIndex] = tmpLayer;
        ChangeLayer(newpos, false, false);
        UpdateLayerTextures();
    }

    public void CopyLayerValues(Layer l)
    {
			
        // Arrays and textures are assigned by reference, so editing their contents through the
        // fields also changes the stored layer.
        CTexture = l.Texture;
        BrushTexture = l.BrushTexture;
        BType = l.BType;
        Alpha = l.Alpha;
        AlphaForce = l.AlphaForce;
        Ditter = l.Ditter;
        InnerGap = l.InnerGap;
        BRandomMode = l.BRandomMode;
        BRIMode = l.BRIMode;
        MaxBrushInstances = l.MaxBrushInstances;
        BRandomRange = l.BRandomRange;
        BrushRList = l.BrushRList;
        BrushTimesList = l.BrushTimesList;
        TextureBrush = l.TextureBrush;
        CellCount = l.CellCount;
        BrushList = l.BrushList;
        CurrentBrush = l.CurrentBrush;
        PreserveSize = l.PreserveSize;
        SMode = l.SMode;
        PointHorizontalSpace = l.PointHorizontalSpace;
        PointVerticalSpace = l.PointVerticalSpace;
        SpaceBiasX = l.SpaceBiasX;
        SpaceBiasY = l.SpaceBiasY;
        PointCenterX = l.PointCenterX;
        PointCenterY = l.PointCenterY;
        StartPositionX = l.StartPositionX;
        StartPositionY = l.StartPositionY;
        BOBMode = l.BOBMode;
        TMode = l.TMode;
        TiltList = l.TiltList;
        TiltTimesList = l.TiltTimesList;
        PingPongTimes = l.PingPongTimes;
        TiltX = l.TiltX;
        TiltY = l.TiltY;
        TiltRelativeToSize = l.TiltRelativeToSize;
        TiltXForce = l.TiltXForce;
        TiltYForce = l.TiltYForce;
        PointSizeX = l.PointSizeX;
        PointSizeY = l.PointSizeY;
        SRandomMode = l.SRandomMode;
        SRIMode = l.SRIMode;
        SizeList = l.SizeList;
        SizeTimesList = l.SizeTimesList;
        RandomSizeX = l.RandomSizeX;
        RandomSizeY = l.RandomSizeY;
        EqualSize = l.EqualSize;
        SizeRelative = l.SizeRelative;
        MinMaxSize = l.MinMaxSize;
        PointColor = l.PointColor;
        CRandomMode = l.CRandomMode;
        CRIMode = l.CRIMode;
        BMode = l.BMode;
        ColorList = l.ColorList;
        ColorTimesList = l.ColorTimesList;
        ToneMinMax = l.ToneMinMax;
        ToneMinMaxR = l.ToneMinMaxR;
        ToneMinMaxG = l.ToneMinMaxG;
        ToneMinMaxB = l.ToneMinMaxB;
        GlobalAlpha = l.GlobalAlpha;
        PEBlackWhite = l.PEBlackWhite;
        PEInvert = l.PEInvert;
        PENormalMap = l.PENormalMap;
        PETvLines = l.PETvLines;
	 
    }

    

    public Layer CreateLayerByCopy()
    {
        // Starting from CurrentLayer carries over fields not listed here, such as Visible; Texture
        // is the live CTexture reference.
        Layer l = CurrentLayer;
        l.Texture = CTexture;
        l.BrushTexture = BrushTexture;
        l.BType = BType;
        l.Alpha = Alpha;
        l.AlphaForce = AlphaForce;
        l.Ditter = Ditter;
        l.InnerGap = InnerGap;
        l.BRandomMode = BRandomMode;
        l.BRIMode = BRIMode;
        l.MaxBrushInstances = MaxBrushInstances;
        l.BRandomRange = BRandomRange;
        l.BrushRList = BrushRList;
        l.BrushTimesList = BrushTimesList;
        l.TextureBrush = TextureBrush;
        l.CellCount = CellCount;
        l.BrushList = BrushList;
        l.CurrentBrush = CurrentBrush;
        l.PreserveSize = PreserveSize;
        l.SMode = SMode;
        l.PointHorizontalSpace = PointHorizontalSpace;
        l.PointVerticalSpace = PointVerticalSpace;
        l.SpaceBiasX = SpaceBiasX;
        l.SpaceBiasY = SpaceBiasY;
        l.PointCenterX = PointCenterX;
        l.PointCenterY = PointCenterY;
        l.StartPositionX = StartPositionX;
        l.StartPositionY = StartPositionY;
        l.BOBMode = BOBMode;
        l.TMode = TMode;
        l.TiltList = TiltList;
        l.TiltTimesList = TiltTimesList;
        l.PingPongTimes = PingPongTimes;
        l.TiltX = TiltX;
        l.TiltY = TiltY;
        l.TiltRelativeToSize = TiltRelativeToSize;
        l.TiltXForce = TiltXForce;
        l.TiltYForce = TiltYForce;
        l.PointSizeX = PointSizeX;
        l.PointSizeY = PointSizeY;
        l.SRandomMode = SRandomMode;
        l.SRIMode = SRIMode;
        l.SizeList = SizeList;
        l.SizeTimesList = SizeTimesList;
        l.RandomSizeX = RandomSizeX;
        l.RandomSizeY = RandomSizeY;
        l.EqualSize = EqualSize;
        l.SizeRelative = SizeRelative;
        l.MinMaxSize = MinMaxSize;
        l.PointColor = PointColor;
        l.CRandomMode = CRandomMode;
        l.CRIMode = CRIMode;
        l.BMode = BMode;
        l.ColorList = ColorList;
        l.ColorTimesList = ColorTimesList;
        l.ToneMinMax = ToneMinMax;
        l.ToneMinMaxR = ToneMinMaxR;
        l.ToneMinMaxG = ToneMinMaxG;
        l.ToneMinMaxB = ToneMinMaxB;
        l.GlobalAlpha = GlobalAlpha;
        l.PEBlackWhite = PEBlackWhite;
        l.PEInvert = PEInvert;
        l.PENormalMap = PENormalMap;
        l.PETvLines = PETvLines;
        return l;
    }
}
