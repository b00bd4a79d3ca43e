/*
 * Builds and edits a tile map in the Unity editor, where every stage layer is a small texture with
 * one pixel per grid cell. In each cell pixel, red and green hold a tileset column and row in
 * steps of 0.01, blue holds a flip or orientation in steps of 0.25, and alpha holds the TileType
 * field. GetStageTileTexture creates or loads the layer textures, the child quads and their
 * materials under a TilesetManager, and sizes every per-layer array the other methods index by
 * LayerIndex. PaintTile picks a pencil, bucket or eraser by ToolIndex; auto-tiles go through
 * SetAutoTile and the neighbour passes, which share stposx and stposy as scratch state.
 * SetSlopeLine splits a dragged slope into rows of cells that PutSlopes then writes, and the save
 * methods write PNGs into a Resources folder named after the active scene.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlatformMaker : MonoBehaviour {

    public Transform ScreenMarker;
    public Transform PlatformListParent;
    /// <summary>
    /// Recomputed by GetStageTileTexture as StageSizeTimes times 1024, clamped to 1024..10000 on
    /// each axis; for example (2, 1) gives 2048 x 1024, and 0 is raised to 1024.
    /// </summary>
    public Vector2Int StageSize = new Vector2Int(1024, 1024);
    /// <summary>
    /// CheckLastChanges compares this with LastStageSize and rebuilds the layer textures at the new
    /// size when they differ.
    /// </summary>
    public Vector2Int StageSizeTimes = new Vector2Int(1, 1);

    /// <summary>
    /// Pixel size of one cell, both on the stage and in the tileset; layer textures hold StageSize
    /// / StageGridSize cells, so 1024 / 32 gives 32 cells per side.
    /// </summary>
    public int StageGridSize = 32;
    public int StageQuadSize = 500;

    public int ObjectMaxBorder = 50;

    /// <summary>
    /// Raised whenever the selection tileset texture is replaced, so whatever draws the tile cursor
    /// can rebuild it.
    /// </summary>
    [HideInInspector]
    public bool ActualizeTileCursor;
    public Texture2D TileSetTexture, SelTileSetTexture, TileSelTexture, LastTileTexture;
    public Vector4 SelectionSize = new Vector4(0, 0, 32, 32);
    public Vector2Int SelectionBorderSize = new Vector2Int(6, 2);
    public Vector4 LastTileIndex;

    /// <summary>
    /// x is the first tileset row of the auto-tile area, y is the width in cells of one auto-tile
    /// block and z its height; SetAutoTileVectors overwrites this with (23, 10, 5).
    /// </summary>
    public Vector3Int AutoTileMapAreaPosition = new Vector3Int(26, 10, 3);
    /// <summary>
    /// Only CheckTileNeighbors gets the true initializer; the other four flags start false.
    /// </summary>
    public bool SnapToGrid, ShowGrid, TileFlipX, TileFlipY, CheckTileNeighbors = true;
    public float v1;
    public Vector3 TileTransformPosition;
    public Texture2D TileTexture;
    public Texture2D StageTileTexture;
    public Texture2D AutoTileTexture;
    public Vector2Int LastStageSize;
    public int LastStageGridSize;

    public int ToolIndex;

    /// <summary>
    /// Scratch coordinates of the current auto-tile block, in 0.01 units. SetAutoTile and
    /// SetTileNeighborsLast write them, and SetTileNeighbors reads stposx as the block start left
    /// by the preceding SetAutoTile call.
    /// </summary>
    public float stposx, stposy, endposx, endposy;

    /// <summary>
    /// The eight neighbour offsets around a cell, set by SetAutoTileVectors and walked by both
    /// neighbour passes.
    /// </summary>
    public Vector2Int[] TilePlaceVectors;

    /// <summary>
    /// Indexed by the arrangement number from TillingUtilities.SetAutoTile: x and y are cell
    /// offsets inside the block, and z times 0.25 goes into blue.
    /// </summary>
    public Vector3[] AutoTilePositions;
    /// <summary>
    /// Only x is read: it is the tileset row used for slope replacement tiles.
    /// </summary>
    public Vector3Int AutoTileSlopePositions;
    public int[] AutoTile1248Positions;
    /// <summary>
    /// Fill colour for empty cells, for new or cleared layers and for the eraser;
    /// SetAutoTileVectors resets it.
    /// </summary>
    public Color AlphaColor;

    /// <summary>
    /// Its seven labels line up, in order, with the first seven 16-pixel rows built by
    /// GetTileAnimationTexture.
    /// </summary>
    public string[] AnimationType = new string[] { "None", "4 Tiles", "4 Tiles Ping-Pong", "8 Tiles", "8 Tiles Ping-Pong", "3 tiles(tileset)", "6 tiles(tileset)" };

    public bool UseAutoTileset, SlopeMode;
    /// <summary>
    /// Parallel to SlopeReplaceTiles: SetSlopeTile returns the replacement at the same index as the
    /// matched arrangement.
    /// </summary>
    public int[] SlopeTiles;
    public Vector2Int[] SlopeReplaceTiles;

    /// <summary>
    /// RandomTile indexes this list. PaintTile rerolls the offset per cell for values 2 and 4, and
    /// for values above 2 it multiplies the offset by the stamp width.
    /// </summary>
    public string[] TileRandomType = new string[] { "None", "Random", "Random Relative", "Random including size", "Random including size Relative" };
    public int RandomTile;
    public bool UseRandomTileset;

    public Transform LayerListParent;
    public TextureCreator.Layer[] Layers;

    /// <summary>
    /// Indexes every per-layer array and the TManager child of the same position.
    /// </summary>
    public int LayerIndex;
    public Texture2D CurrentLayerTexture, TileAnimationTexture;
    public TilesetManager TManager;
    public Material SceneMaterial;

    /// <summary>
    /// LayerName, LayerColor, LayerTileset and LayerAnimationSpeed are editable copies of the
    /// current layer's entries: ActualizeLayer fills them and UpdateLayer writes them back.
    /// </summary>
    public string LayerName;

    public Color LayerColor;
    public Texture2D LayerTileset;
    public float LayerAnimationSpeed;
    public bool AnimationTile, SlopeSet;

    /// <summary>
    /// Parallel per-layer arrays whose intended length is the TManager child count;
    /// GetStageTileTexture creates them.
    /// </summary>
    public Color[] LayersColors;
    public float[] LayersAniSpeeds;
    public Texture2D[] StageLayers;
    public Texture2D[] LayersTilesets, SelectTilesets;
    public string[] LayerNames;

    public Rect SlopeRect;
    public bool DrawSlopeRect;

    /// <summary>
    /// Built by SetSlopeLine, one entry per grid row of the slope, and consumed by PutSlopes.
    /// </summary>
    public List<RectSlope> LineSlopes;

    /// <summary>
    /// Size is one row-tall rect covering a run of cells, LineSlopeInt is the single cell at the
    /// start of that run, and IntTextureIndex comes from GetInterssectionIndex; all are in stage
    /// pixels except the index.
    /// </summary>
    [System.Serializable]
    public struct RectSlope
    {
        public Rect Size;
        public int IntTextureIndex;
        public Vector2 IntTilePos;
        public Rect LineSlopeInt;
    }

    public Texture2D EraserTexture;

    /// <summary>
    /// Written into the alpha channel of every painted cell; PaintTile's local TileType shadows it,
    /// so that code reaches it as this.TileType.
    /// </summary>
    public float TileType;
    public int TileTypeIndex;

    /// <summary>
    /// Twenty slope pieces cut from the current tileset by SetSlopeRectTextures: slots 0..3 are
    /// strips one to four cells wide, and slots 4..19 are single cells.
    /// </summary>
    public Texture2D[] SlopeRectTextures;
    public int[] SlopeRectIndexes;
    public Vector2[] SlopeRectTiles;
    /// <summary>
    /// Stored in blue by PutSlopes.
    /// </summary>
    public float SlopeFlip;
    /// <summary>
    /// The signs of x and y set the direction a slope grows in, in both SetSlopeLine and PutSlopes.
    /// </summary>
    public Vector2 SlopeDirection;
    /// <summary>
    /// Divided by 2, it picks the slope block column; its parity picks the lower or upper block
    /// row.
    /// </summary>
    public float SlopeTileType;

    /// <summary>
    /// Indexed by layer to name the saved PNGs (LayerA and so on), so it covers five layers.
    /// </summary>
    public string[] LayerLetters;
    public bool AutoUpdateColliders;
    public CollisionManager CMREf;

    // Start is called before the first frame update
    void Start() { }

    /// <summary>
    /// Outside play mode, enabling the component rebuilds the layers and loads any saved layer
    /// PNGs.
    /// </summary>
    private void OnEnable() {
        if (!Application.isPlaying) {
            GetStageTileTexture(true);
        }
    }

    /// <summary>
    /// Keeps the editor state in step with the inspector: a changed stage size rebuilds the layers,
    /// and a mismatched selection array is rebuilt.
    /// </summary>
    public void CheckLastChanges() {
        if (LastStageGridSize != StageGridSize) {

            LastStageGridSize = StageGridSize;

        }

        if (LastStageSize != StageSizeTimes) {
            // false keeps GetStageTileTexture from reloading PNGs, so it makes textures at the new
            // size and copies the overlapping pixels of the old StageLayers into them.
            GetStageTileTexture(false);

            LastStageSize = StageSizeTimes;
        }

        // Rebuilt when it is missing or its length no longer matches LayersTilesets, for example
        // after a layer was added.
        if (SelectTilesets == null || SelectTilesets.Length <= 0 || SelectTilesets.Length != LayersTilesets.Length) {
            SelectTilesets = new Texture2D[LayersTilesets.Length];
            ConstructSelectLayers();
        }
    }

    /// <summary>
    /// Steps from LayerIndex by val (normally +1 or -1), clamps to the child range and skips layers
    /// with no tileset. For example, with five layers, LayerIndex 1, val +1 and layer 2 empty,
    /// layer 3 is chosen when it has a tileset. If the walk reaches an end layer that has no
    /// tileset, LayerIndex stays as it was.
    /// </summary>
    public void SetLayerIndex(int val) {
        int layerval = LayerIndex + val;
        layerval = Mathf.Clamp(layerval, 0, TManager.transform.childCount - 1);
        if (LayersTilesets != null && LayersTilesets.Length > 0 && LayersTilesets.Length - 1 >= layerval) {
            // The skip only continues while strictly inside the range; on reaching 0 or the last
            // child it stops, and the null check below decides.
            while (!LayersTilesets[layerval]) {
                if (layerval > 0 && layerval < TManager.transform.childCount - 1) {
                    layerval += val;
                    layerval = Mathf.Clamp(layerval, 0, TManager.transform.childCount - 1);
                } else {
                    break;
                }
            }
            if (LayersTilesets[layerval] != null) {
                LayerIndex = layerval;
                // Every layer's tileset is pushed to its material and to TManager, not only the
                // chosen one.
                for (int i = 0; i < TManager.transform.childCount; i++) {
                    Material materialtransform = TManager.transform.GetChild(i).GetComponent<MeshRenderer>().material;
                    materialtransform.SetTexture("_TileMapTex", LayersTilesets[i]);
                    TManager.Tilesets[i] = LayersTilesets[i];
                }
                TileSetTexture = LayersTilesets[LayerIndex];
                // Selection textures are built on first use and cached per layer.
                if (SelectTilesets[LayerIndex] == null) {
                    SelectTilesets[LayerIndex] = MakeSelectLayer(TileSetTexture);
                }
                SelTileSetTexture = SelectTilesets[LayerIndex];
            }
        }
        ActualizeLayer();
    }

    /// <summary>
    /// Jumps straight to a layer. If the target has no tileset, LayerIndex is unchanged, but the
    /// cursor flag and the field refresh still happen.
    /// </summary>
    public void SetLayerIndexDirect(int layer) {
        if (LayersTilesets.Length > 0 && LayersTilesets.Length - 1 >= layer && LayersTilesets[layer] != null) {
            LayerIndex = layer;
            for (int i = 0; i < TManager.transform.childCount; i++) {
                Material materialtransform = TManager.transform.GetChild(i).GetComponent<MeshRenderer>().material;
                materialtransform.SetTexture("_TileMapTex", LayersTilesets[i]);
                TManager.Tilesets[i] = LayersTilesets[i];
            }

            TileSetTexture = LayersTilesets[LayerIndex];

            if (SelectTilesets[LayerIndex] == null) {
                SelectTilesets[LayerIndex] = MakeSelectLayer(TileSetTexture);
            }
            SelTileSetTexture = SelectTilesets[LayerIndex];
        }
        ActualizeTileCursor = true;
        ActualizeLayer();

    }



    /// <summary>
    /// Copies the current layer's entries into the inspector fields; all four arrays must be at
    /// least LayerIndex + 1 long.
    /// </summary>
    private void ActualizeLayer() {
        LayerTileset = LayersTilesets[LayerIndex];
        LayerColor = LayersColors[LayerIndex];
        LayerAnimationSpeed = LayersAniSpeeds[LayerIndex];
        LayerName = LayerNames[LayerIndex];
    }

    /// <summary>
    /// index chooses which edited field is pushed to the current layer: 1 tileset, 2 colour, 3
    /// animation speed, 6 name. Any other value does nothing after the material lookup.
    /// </summary>
    public void UpdateLayer(int index) {
        Material materialtransform = TManager.transform.GetChild(LayerIndex).GetComponent<MeshRenderer>().material;
        switch (index) {
            case 1:
                LayersTilesets[LayerIndex] = LayerTileset;
                materialtransform.SetTexture("_TileMapTex", LayersTilesets[LayerIndex]);
                TManager.Tilesets[LayerIndex] = LayersTilesets[LayerIndex];
                // MakeSelectLayer returns null for a null tileset, so clearing the tileset also
                // clears the selection texture.
                SelectTilesets[LayerIndex] = MakeSelectLayer(LayerTileset);

                SelTileSetTexture = SelectTilesets[LayerIndex];
                ActualizeTileCursor = true;

                // The Texture2D converts to bool, so the layer quad is hidden when its tileset is
                // cleared and shown again once one is set.
                TManager.transform.GetChild(LayerIndex).gameObject.SetActive(LayersTilesets[LayerIndex]);

                break;
            case 2:
                LayersColors[LayerIndex] = LayerColor;
                materialtransform.SetColor("_ColorTint", LayersColors[LayerIndex]);
                TManager.TilesetColor[LayerIndex] = LayersColors[LayerIndex];
                break;
            case 3:
                LayersAniSpeeds[LayerIndex] = LayerAnimationSpeed;
                materialtransform.SetFloat("_AnimationSpeed", LayersAniSpeeds[LayerIndex]);
                TManager.LayersAnimationSpeeds[LayerIndex] = LayersAniSpeeds[LayerIndex];
                break;
            case 6:
                LayerNames[LayerIndex] = LayerName;
                TManager.transform.GetChild(LayerIndex).name = LayerName;
                break;
        }
    }

    public void SetCursorPosition(Vector3 tpos, Texture2D texture) {
        TileTransformPosition = tpos;
        TileTexture = texture;
    }

    void OnDrawGizmosSelected() {
    }

    /// <summary>
    /// Simplifies to 4 + 4 * lw + w, where lw is the previous run's last cell index and w is this
    /// run's. For lw and w in 0..3, the results 4..19 are the single-cell slots of
    /// SlopeRectTextures; for example lw 1 and w 2 give 10.
    /// </summary>
    int GetInterssectionIndex(float lw, float w) {
        float lnew = lw * 4;
        float wnew = 2 + lw;

        wnew = lw + w + 2 - wnew;

        lnew += wnew;

        return 4 + (int)lnew;
    }

    /// <summary>
    /// Cuts slope pieces from the current layer's tileset: one row of strips, then two rows of
    /// single cells above it. GetPixels counts rows from the bottom.
    /// </summary>
    void SetSlopeRectTextures() {

        int x = (int)(SlopeTileType / 2);
        int SlopeAreaX = x * AutoTileMapAreaPosition.y;

        int y = (SlopeTileType % 2 <= 0 ? 0 : 1);
        // With z = 5, an even SlopeTileType gives row 9 and an odd one gives 9 - 6 = 3.
        int SlopeAreaY = (AutoTileMapAreaPosition.z * 2) - 1 - (y * (AutoTileMapAreaPosition.z + 1));

        SlopeRectTextures = new Texture2D[20];
        int r = 0;

        // Strips 1, 2, 3 and 4 cells wide are taken side by side; r advances 0, 1, 3, 6, so they
        // do not overlap.
        for (int i = 0; i < 4; i++) {
            SlopeRectTextures[i] = new Texture2D(StageGridSize * (i + 1), StageGridSize);
            SlopeRectTextures[i].SetPixels(LayersTilesets[LayerIndex].GetPixels((SlopeAreaX * StageGridSize) + (StageGridSize * r), (SlopeAreaY) * StageGridSize, StageGridSize * (i + 1), SlopeRectTextures[i].height));
            SlopeRectTextures[i].Apply();
            r += (i + 1);
        }

        for (int i = 4; i < 12; i++) {
            SlopeRectTextures[i] = new Texture2D(StageGridSize, StageGridSize);
            SlopeRectTextures[i].SetPixels(LayersTilesets[LayerIndex].GetPixels((SlopeAreaX + (i - 4)) * StageGridSize, (SlopeAreaY + 1) * StageGridSize, StageGridSize, StageGridSize));
            SlopeRectTextures[i].Apply();
        }

        for (int i = 12; i < SlopeRectTextures.Length; i++) {
            SlopeRectTextures[i] = new Texture2D(StageGridSize, StageGridSize);
            SlopeRectTextures[i].SetPixels(LayersTilesets[LayerIndex].GetPixels((SlopeAreaX + (i - 12)) * StageGridSize, (SlopeAreaY + 2) * StageGridSize, StageGridSize, StageGridSize));
            SlopeRectTextures[i].Apply();
        }

    }

    /// <summary>
    /// Splits a slope of the given pixel size into one run per grid row, so the row lengths add up
    /// to the width in cells.
    /// </summary>
    public void SetSlopeLine(float x, float y, float width, float height) {
        // The base number of cells per row. For example, width 128 and height 64 on a 32 grid give
        // 160 / 96 = 1.
        int perfectLine = (int)((width + StageGridSize) / (height + StageGridSize));
        float wgrid = (width / StageGridSize) + 1;
        float hgrid = (height / StageGridSize) + 1;

        print(wgrid + " x " + hgrid + "  " + width + " x " + height);

        LineSlopes = new List<RectSlope>();

        SlopeRectIndexes = new int[(int)hgrid];

        int extraLine = 0;
        float diffR = 0;
        int extraLine2 = -1;

        // Exact ratios of one to four cells per row need no extra cells. Otherwise diffR counts
        // the leftover cells, and every extraLine-th row gets one more: for width 128 and height
        // 64, wgrid 5 and hgrid 3 give diffR 2 and extraLine 1, and the rows become 1, 2, 2.
        if (hgrid != wgrid && hgrid * 2 != wgrid && hgrid * 3 != wgrid && hgrid * 4 != wgrid) {
            diffR = wgrid - perfectLine * hgrid;
            extraLine = (int)(hgrid / diffR);
            extraLine2 = extraLine;

        }

        // Rows whose index hits extraLine2 get one more cell, and extraLine2 then moves on by
        // extraLine; with extraLine2 left at -1, no row matches.
        for (int i = 0; i <= hgrid - 1; i++) {
            SlopeRectIndexes[i] = perfectLine;

            if (i == extraLine2) {
                SlopeRectIndexes[i]++;
                extraLine2 += extraLine;
            }
        }

        int lastQuad = 0;
        int lastI = 0;

        for (int i = 0; i < SlopeRectIndexes.Length; i++) {
            int siz = SlopeRectIndexes[i];

            RectSlope quad = new RectSlope();

            // Width and height carry the direction signs, so a negative direction gives a rect
            // that extends left or down from its x and y.
            quad.Size = new Rect(x + (lastQuad * StageGridSize * SlopeDirection.x), y + (i * StageGridSize * SlopeDirection.y) + (SlopeDirection.y > 0 ? StageGridSize : -StageGridSize), siz * StageGridSize * SlopeDirection.x, -StageGridSize * SlopeDirection.y);

            quad.LineSlopeInt = new Rect(x + (lastQuad * StageGridSize * SlopeDirection.x), y + (i * StageGridSize * SlopeDirection.y), StageGridSize * SlopeDirection.x, -StageGridSize * SlopeDirection.y);

            // Pairs the end of the previous run with the end of this one; for example, a run of 2
            // followed by a run of 3 gives 4 + 4 + 2 = 10.
            quad.IntTextureIndex = GetInterssectionIndex(lastI, SlopeRectIndexes[i] - 1);

            LineSlopes.Add(quad);

            lastI = siz - 1;

            lastQuad += siz;

        }


    }

    /// <summary>
    /// Writes the runs from SetSlopeLine into the current layer texture: each run's cells, then one
    /// joining cell at the run's start, and a single Apply at the end.
    /// </summary>
    public void PutSlopes() {

        if (LineSlopes != null && LineSlopes.Count > 0) {

            StageTileTexture = StageLayers[LayerIndex];

            int indexGo = 0;

            // Column and row offsets of the chosen slope block in 0.01 units; for example,
            // SlopeTileType 3 with block width 10 and z 5 gives x 0.10 and y 0.06.
            float x = (int)(SlopeTileType / 2) * (float)AutoTileMapAreaPosition.y / 100;
            float y = ((int)SlopeTileType % 2 <= 0 ? 0 : 1) * (AutoTileMapAreaPosition.z + 1) / 100.0f;

            foreach (RectSlope rect in LineSlopes) {

                // The rect's x and y sit on a cell edge, so for a negative x direction one cell is
                // subtracted to land inside the first cell; the y adjustment mirrors this.
                int quadX = (int)(rect.Size.x / StageGridSize);
                if (SlopeDirection.x < 0) {
                    quadX--;
                }

                int quadY = (int)(rect.Size.y / StageGridSize) - 1;
                if (SlopeDirection.y < 0) {
                    quadY++;
                }

                // Maps run lengths 1, 2, 3 and 4 to start columns 0, 1, 3 and 6, the same offsets
                // at which SetSlopeRectTextures cut its strips.
                float IIndex = (SlopeRectIndexes[indexGo] - 1) + (SlopeRectIndexes[indexGo] == 3 ? 1 : SlopeRectIndexes[indexGo] == 4 ? 3 : 0);

                for (int j = 0; j < SlopeRectIndexes[indexGo]; j++) {

                    StageTileTexture.SetPixel(quadX + ((int)SlopeDirection.x * j), quadY, new Color((IIndex + j) / 100 + x, 0.22f + y, SlopeFlip, TileType));
                }

                int intX = (int)(rect.LineSlopeInt.x / StageGridSize);
                if (SlopeDirection.x < 0) {
                    intX--;
                }

                int intY = (int)(rect.LineSlopeInt.y / StageGridSize) - 1;
                if (SlopeDirection.y < 0) {
                    intY++;
                }

                // The joining index 4..19 becomes column 0..15; columns from 8 up fold to 0..7 one
                // row lower (green 0.20 instead of 0.21).
                float ISlopeX = rect.IntTextureIndex - 4;
                float ISlopeY = 21;

                if (ISlopeX >= 8) {
                    ISlopeX -= 8;
                    ISlopeY--;
                }

                ISlopeX /= 100;
                ISlopeY /= 100;

                StageTileTexture.SetPixel(intX, intY, new Color(ISlopeX + x, ISlopeY + y, SlopeFlip, TileType));

                indexGo++;
            }

            StageTileTexture.Apply();
        }

    }

    /// <summary>
    /// position is in stage pixels. tileposition x and y are the selection origin in tileset
    /// pixels, and z and w are its width and height in cells. The tool chosen by ToolIndex writes
    /// into the current layer texture, followed by one Apply.
    /// </summary>
    public void PaintTile(Vector3 position, Vector4 tileposition, float alpha) {

        if (!StageTileTexture) {
            GetStageTileTexture(true);
        }

        StageTileTexture = StageLayers[LayerIndex];

        float targetDir = GetDirection();
        bool AutoTilingOn = false;

        Vector2 lastTileIndex = Vector2.zero;
        Color pc = Color.white;

        int posx = (int)position.x / StageGridSize;
        // The stamp is drawn from its top row downward, so the anchor row is shifted up by w - 1;
        // at y 64 on a 32 grid with w 3, rows 4, 3 and 2 are painted.
        int posy = (int)position.y / StageGridSize + (int)tileposition.w - 1;

        // Column index and row times 0.01 of the selected tile; with randomness on, a float offset
        // in [0, 5) is added before TileTypeInt is truncated from it.
        float TileIndex = (int)tileposition.x / StageGridSize;
        float TileType = 0.01f * (int)(tileposition.y / StageGridSize);
        if (RandomTile > 0) {
            TileIndex += Random.Range(0f, 5f);
        }

        int TileTypeInt = (int)TileIndex;
        TileIndex *= 0.01f;
        // With the auto tileset in use, non-auto tiles are written one row (0.01) lower in green,
        // matching the bucket comment below.
        float RelativeAutoTileType = UseAutoTileset ? 0.01f : 0f;

        // The target cell is read before painting so the bucket and the eraser can tell what was
        // there.
        pc = StageTileTexture.GetPixel(posx, posy);
        print(pc);

        if (ToolIndex == 1) {

            // Fill auto-tiles only when the selected tile is on tileset row 0. Otherwise the fill
            // colour is shifted down one row to skip the auto-tile selector row, as the pencil's
            // is, when the auto tileset is in use.
            if (TileType <= 0) {
                AutoTilingOn = true;
            }

            // When CompareTilePosition accepts the clicked colour with -1, its column is stored in
            // TillingUtilities.CurrentTileIndex; otherwise -1 is stored.
            if (TillingUtilities.CompareTilePosition(pc, -1)) {
                TillingUtilities.CurrentTileIndex = (int)TillingUtilities.GetTilePosition(pc).x;
                print("last color index is " + TillingUtilities.CurrentTileIndex);
            } else {
                TillingUtilities.CurrentTileIndex = -1;
            }

            if (!AutoTilingOn) {
                StageTileTexture = TillingUtilities.PaintBucket(StageTileTexture, posx, posy,
                    new Color(TileIndex, TileType - RelativeAutoTileType, targetDir, this.TileType), AutoTilingOn, 0, this);

            } else {
                // On the auto-tile row, an odd selection column turns on the alternate variant and
                // column / 2 picks the auto-tile kind; for example, column 3 gives the variant and
                // kind 1.
                UseRandomTileset = TileTypeInt % 2 > 0;
                StageTileTexture = TillingUtilities.PaintBucket(StageTileTexture, posx, posy,
                    new Color(TileIndex, TileType, targetDir, this.TileType), AutoTilingOn, TileTypeInt / 2, this);
            }


        } else if (ToolIndex == 0) {

            // Values 1 and 3 roll the offset once for the whole stamp, values 2 and 4 roll it
            // again per cell below, and values above 2 scale it by the stamp width, so a roll of 3
            // with width 2 shifts by 6 columns.
            float randx = 0;

            if (RandomTile > 0) {
                randx = Random.Range(0, 6);

                if (RandomTile > 2) {
                    randx *= tileposition.z;
                }
                print("randx= " + randx);
            }

            for (int i = 0; i < tileposition.z; i++) {
                for (int j = 0; j < tileposition.w; j++) {
                    posx = (int)position.x / StageGridSize + i;
                    posy = ((int)position.y / StageGridSize - j) + (int)tileposition.w - 1;
                
                    // Cells of the stamp that fall outside the layer texture are skipped.
                    if (posx >= 0 && posx < StageTileTexture.width && posy >= 0 && posy < StageTileTexture.height) {
                        TileIndex = ((int)tileposition.x / StageGridSize) + i;
                        TileType = 0.01f * (((int)tileposition.y / StageGridSize) + j);
                        TileTypeInt = (int)TileIndex;

                        pc = StageTileTexture.GetPixel(posx, posy);

                        if (UseAutoTileset) {
                            if (TillingUtilities.CompareTilePosition(pc, -1)) {
                                AutoTilingOn = true;
                                lastTileIndex = TillingUtilities.GetTilePosition(pc);
                            }
                        }

                        // Selection columns 0..5 on tileset row 0 are auto-tiles: each pair of
                        // columns is one kind (0..2), and the odd column of each pair is the
                        // variant.
                        if (UseAutoTileset && TileTypeInt < 6 && TileType <= 0) {
                            if (TileTypeInt % 2 > 0) {
                                UseRandomTileset = true;
                            } else {
                                UseRandomTileset = false;
                            }

                            TileTypeInt /= 2;
                            SetAutoTile(posx, posy, TileTypeInt);


                            if (TillingUtilities.CompareTilePosition(lastTileIndex, (TileTypeInt + 1) * 2, UseRandomTileset)) {
                                AutoTilingOn = false;
                            }
                            
                        } else {

                            // TileIndex was reset from the selection for this cell above, so the
                            // random offset adds whole columns without building up from cell to
                            // cell.
                            if(RandomTile == 2 || RandomTile == 4) {
                                randx = Random.Range(0, 6);
                            
                                if (RandomTile > 2) {
                                    randx *= tileposition.z;
                                }
                            }

                            TileIndex += randx;
                            TileIndex *= 0.01f;

                            StageTileTexture.SetPixel(posx, posy, new Color(TileIndex, TileType - RelativeAutoTileType, targetDir, this.TileType));
                        }

                        // Once a cell sets this, it stays set for the following cells unless the
                        // auto-tile check above clears it; the neighbours of the painted cell are
                        // then recomputed as the previous auto-tile.
                        if (AutoTilingOn) {
                            SetTileNeighborsLast(posx, posy, lastTileIndex.x);
                        }
                    }
                }
            }
        } else if (ToolIndex == 2) {
            // Every stamp cell is tested against pc, the colour of the anchor cell read before the
            // loop, and erased to AlphaColor.
            for (int i = 0; i < tileposition.z; i++) {
                for (int j = 0; j < tileposition.w; j++) {
                    if (TillingUtilities.CompareTilePosition(pc, -1)) {
                        AutoTilingOn = true;
                        lastTileIndex = TillingUtilities.GetTilePosition(pc);
                    }
                    StageTileTexture.SetPixel(posx + i, posy - j, AlphaColor);

                    if (AutoTilingOn) {
                        SetTileNeighborsLast(posx + i, posy - j, lastTileIndex.x);
                    }
                }
            }
        }

        // SetPixel changes take effect on the GPU texture only after this Apply.
        StageTileTexture.Apply();

    }

    /// <summary>
    /// Places auto-tile kind index at cell (x, y): the block start comes from the kind, the
    /// arrangement from TillingUtilities.SetAutoTile, and the offset inside the block from
    /// AutoTilePositions or the slope table.
    /// </summary>
    public void SetAutoTile(int x, int y, int index) {
        if (AutoTilePositions == null || AutoTilePositions.Length <= 0) {
            SetAutoTileVectors();
        }

        int randx = 0;

        // Randomness picks the alternate block, z + 1 rows up: without the variant it is taken on
        // 3 of 5 rolls (Range values 0..2), and with the variant on 2 of 5 (values 3 and 4). With
        // randomness off, the variant always takes it.
        if (RandomTile > 0) {
            if (!UseRandomTileset) {
                randx = (Random.Range(0, 5) > 2 ? 0 : AutoTileMapAreaPosition.z + 1);
            } else {
                randx = (Random.Range(0, 5) > 2 ? AutoTileMapAreaPosition.z + 1 : 0);
            }
        } else {
            if (UseRandomTileset) {
                randx = (AutoTileMapAreaPosition.z + 1);
            }
        }

        print(stposx + "  " + index);

        // index minus (index / 3) * 3 is index mod 3; kind 1 with block width 10 gives stposx
        // 0.10, and with the default area finalnsp is 23.
        stposx = (index - ((index / 3) * 3)) * 0.01f * AutoTileMapAreaPosition.y;

        float finalnsp = AutoTileMapAreaPosition.x + (index / 3) * AutoTileMapAreaPosition.z;

        stposy = (finalnsp + randx) * 0.01f;
        endposx = stposx + 0.01f * AutoTileMapAreaPosition.y;
        endposy = stposy + 0.01f * AutoTileMapAreaPosition.z;

        // Kinds 0, 1 and 2 become 0.2, 0.4 and 0.6 for TillingUtilities.SetAutoTile.
        float newindex = (index + 1) * 0.2f;

        // The returned number indexes AutoTilePositions; SlopeMode may first swap it for a slope
        // replacement.
        int tile8position = TillingUtilities.SetAutoTile(x, y, StageTileTexture, newindex, false);

        bool DontSet = false;

        // Arrangements listed in SlopeTiles are drawn from the slope row instead, with the
        // replacement's y times 0.25 as blue.
        if (SlopeMode) {
            Vector2Int actualTile = SetSlopeTile(tile8position);
            if (actualTile.x > -1) {
                tile8position = actualTile.x;
                float nsp = (AutoTileSlopePositions.x);
                StageTileTexture.SetPixel(x, y, new Color(stposx + tile8position * 0.01f, (nsp + randx) * 0.01f, actualTile.y * 0.25f, TileType));
                DontSet = true;
            }
        }

        if (!DontSet) {
            // Red is the block start plus the column offset, green is the block row plus the row
            // offset, and blue is the orientation in quarter steps.
            StageTileTexture.SetPixel(x, y, new Color(stposx + AutoTilePositions[tile8position].x * 0.01f, stposy + AutoTilePositions[tile8position].y * 0.01f, AutoTilePositions[tile8position].z * 0.25f, TileType));
        }

        if (CheckTileNeighbors) {
            SetTileNeighbors(x, y, newindex, finalnsp);
        }
    }

    /// <summary>
    /// Linear search; returns (-1, 0) when the arrangement is not listed, and SlopeReplaceTiles
    /// must be at least as long as SlopeTiles.
    /// </summary>
    public Vector2Int SetSlopeTile(int tile) {
        for (int i = 0; i < SlopeTiles.Length; i++) {
            if (SlopeTiles[i] == tile) {
                return SlopeReplaceTiles[i];
            }
        }

        return new Vector2Int(-1, 0);

    }

    /// <summary>
    /// Classifies a neighbour by the row in its green channel: rows up to 22, or within one row of
    /// 22 + z (26..28 when z is 5), return 1, and anything else returns 0.
    /// </summary>
    int CheckTileType(int x, int y) {
        Color pcolor = StageTileTexture.GetPixel(x, y);
        // Multiplying by 100 and rounding to the nearest integer recovers whole indices despite
        // the small errors of colour storage.
        Vector2Int indexcolor = new Vector2Int((int)Mathf.Floor((pcolor.r * 100) + 0.5f), (int)Mathf.Floor((pcolor.g * 100) + 0.5f));
        if (indexcolor.y <= 22) {
            return 1;
        } else if (indexcolor.y >= 22 + AutoTileMapAreaPosition.z - 1 && indexcolor.y <= 22 + AutoTileMapAreaPosition.z + 1) {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Recomputes the eight neighbours of a freshly placed auto-tile. It relies on stposx left by
    /// the preceding SetAutoTile call, so it must follow that call, and nstposy is the block row it
    /// passed.
    /// </summary>
    public void SetTileNeighbors(int x, int y, float index, float nstposy) {
        // Only neighbours classed 0 by CheckTileType are recomputed; each one rolls its own
        // variant offset, and CheckBorderLimit must accept the position before it is written.
        foreach (Vector2Int pos in TilePlaceVectors) {
            if (CheckTileType(x + pos.x, y + pos.y) == 0) {
                int tile8position = TillingUtilities.SetAutoTile(x + pos.x, y + pos.y, StageTileTexture, index, true);


                bool DontSet = false;

                if (SlopeMode) {
                    Vector2Int actualTile = SetSlopeTile(tile8position);
                    if (actualTile.x > -1) {
                        int randx = 0;

                        if (RandomTile > 0) {
                            if (!UseRandomTileset) {
                                randx = (Random.Range(0, 5) > 2 ? 0 : AutoTileMapAreaPosition.z + 1);
                            } else {
                                randx = (Random.Range(0, 5) > 2 ? AutoTileMapAreaPosition.z + 1 : 0);
                            }
                        } else {
                            if (UseRandomTileset) {
                                randx = (AutoTileMapAreaPosition.z + 1);
                            }
                        }

                        tile8position = actualTile.x;
                        if (tile8position >= 0) {
                            if (TillingUtilities.CheckBorderLimit(x + pos.x, y + pos.y, StageTileTexture)) {
                                StageTileTexture.SetPixel(x + pos.x, y + pos.y, new Color(stposx + tile8position * 0.01f, (AutoTileSlopePositions.x + randx) * 0.01f, actualTile.y * 0.25f, TileType));
                            }
                        }

                        DontSet = true;
                    }
                }

                if (!DontSet) {
                    if (tile8position >= 0) {
                        if (TillingUtilities.CheckBorderLimit(x + pos.x, y + pos.y, StageTileTexture)) {
                            int randx = 0;

                            if (RandomTile > 0) {
                                if (!UseRandomTileset) {
                                    randx = (Random.Range(0, 5) > 2 ? 0 : AutoTileMapAreaPosition.z + 1);
                                } else {
                                    randx = (Random.Range(0, 5) > 2 ? AutoTileMapAreaPosition.z + 1 : 0);
                                }
                            } else {
                                if (UseRandomTileset) {
                                    randx = (AutoTileMapAreaPosition.z + 1);
                                }
                            }

                            StageTileTexture.SetPixel(x + pos.x, y + pos.y, new Color(stposx + AutoTilePositions[tile8position].x * 0.01f, (nstposy + randx) * 0.01f + AutoTilePositions[tile8position].y * 0.01f, AutoTilePositions[tile8position].z * 0.25f, TileType));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the eight neighbours as the auto-tile stored before painting, where index is that
    /// tile's column value (kind + 1) * 2. Index 4 gives kind 1 and passes 0.4 on, the same value
    /// SetAutoTile uses for kind 1.
    /// </summary>
    void SetTileNeighborsLast(int x, int y, float index) {
        float tileindex = index;

        // Turns the stored column value back into the kind; it also overwrites the shared stposx
        // and stposy, using only the base block row.
        index = (index / 2) - 1;

        print("tileindex is " + tileindex);
        print("index is " + index);

        stposx = (index) * 0.01f * AutoTileMapAreaPosition.y;
        stposy = AutoTileMapAreaPosition.x * 0.01f;

        foreach (Vector2Int pos in TilePlaceVectors) {
            int tile8position = TillingUtilities.SetAutoTile(x + pos.x, y + pos.y, StageTileTexture, tileindex * 0.1f, true);

            print("tile is " + tile8position);

            if (tile8position >= 0) {

                StageTileTexture.SetPixel(x + pos.x, y + pos.y, new Color(stposx + AutoTilePositions[tile8position].x * 0.01f, stposy + AutoTilePositions[tile8position].y * 0.01f, AutoTilePositions[tile8position].z * 0.25f, TileType));

            }
        }
    }

    /// <summary>
    /// Maps the flip flags to the blue value: none 0, both 0.25, X only 0.5, Y only 0.75.
    /// </summary>
    public float GetDirection() {
        if (!TileFlipX && !TileFlipY) {
            return 0;
        } else if (TileFlipX && TileFlipY) {
            return 0.25f;
        } else if (TileFlipX && !TileFlipY) {
            return 0.5f;
        } else if (!TileFlipX && TileFlipY) {
            return 0.75f;
        } else { return 0; }
    }

    /// <summary>
    /// Builds a one-cell cursor image: an opaque red border and both diagonals on a transparent
    /// background.
    /// </summary>
    public void GetEraserTexture() {
        EraserTexture = new Texture2D(StageGridSize, StageGridSize);
        Color[] ptextur = new Color[StageGridSize * StageGridSize];
        for (int i = 0; i < StageGridSize; i++) {
            for (int j = 0; j < StageGridSize; j++) {
                // i is the row and j the column; i == j and size - 1 - i == j are the two
                // diagonals.
                if (i == j || i == 0 || j == 0 || i == StageGridSize - 1 || j == StageGridSize - 1 || StageGridSize - 1 - i == j) {
                    ptextur[i * StageGridSize + j] = new Color(1, 0, 0, 1);
                } else {
                    ptextur[i * StageGridSize + j] = new Color(0, 0, 0, 0);
                }
            }
        }
        EraserTexture.SetPixels(ptextur);
    }

    /// <summary>
    /// Rebuilds the whole layer setup: the stage size, the resource folder, the TilesetManager with
    /// its child quads, the per-layer arrays, textures and materials, and then the tilesets, with
    /// the layer fields refreshed at the end. With loadfromresources set, saved PNGs replace fresh
    /// textures.
    /// </summary>
    public void GetStageTileTexture(bool loadfromresources) {
        // 1024 stage pixels per unit of StageSizeTimes, within 1024..10000.
        StageSize.x = Mathf.Clamp(StageSizeTimes.x * 1024, 1024, 10000);
        StageSize.y = Mathf.Clamp(StageSizeTimes.y * 1024, 1024, 10000);

        string patch = Application.dataPath + "/Resources/" + SceneManager.GetActiveScene().name + "_TilesetManager";

        if (Directory.Exists(patch)) {
            print("directory " + patch + " loaded at " + Time.time);
        } else {
            Directory.CreateDirectory(patch);
            print("directory " + patch + " created at " + Time.time);
        }

        if (!TManager) {
            GameObject newObject = GameObject.CreatePrimitive(PrimitiveType.Quad);

            TManager = newObject.AddComponent<TilesetManager>();

            newObject.name = "Layers";
        }

        // Five quads are created only when the manager has no children, so existing layers are
        // kept.
        if (TManager.transform.childCount <= 0) {
            for (int i = 0; i < 5; i++) {
                GameObject newobj = GameObject.CreatePrimitive(PrimitiveType.Quad);
                newobj.transform.SetParent(TManager.transform);
            }
        }

        LayerLetters = new string[] { "A", "B", "C", "D", "E" };

        bool addedit = false;
        bool addedcol = false;
        bool addednames = false;

        TManager.Layers = new List<Texture2D>();
        TManager.TilesetColor = new List<Color>();
        TManager.Tilesets = new List<Texture2D>();
        TManager.LayersAnimationSpeeds = new List<float>();

        // These arrays are created only when null, and the flags mark them for defaults below:
        // white, speed 20 and names such as "Layer A"; existing arrays keep their values.
        if (LayersColors == null) {
            LayersColors = new Color[TManager.transform.childCount];
            addedcol = true;
        }

        if (LayersAniSpeeds == null) {
            LayersAniSpeeds = new float[TManager.transform.childCount];
            addedit = true;
        }

        if (LayerNames == null) {
            LayerNames = new string[TManager.transform.childCount];
            addednames = true;
        }

        SelectTilesets = new Texture2D[TManager.transform.childCount];

        // The old textures are kept so their overlapping pixels can be copied into resized layers.
        Texture2D[] lastLayerTextures = null;
        if (StageLayers != null) {
            lastLayerTextures = StageLayers;
        }

        StageLayers = new Texture2D[TManager.transform.childCount];

        // The animation lookup texture is rebuilt and saved to disk on every call.
        GetTileAnimationTexture();

        for (int i = 0; i < TManager.transform.childCount; i++) {
            Texture2D StageTex;

            string layerdirpatch = "/Layer" + LayerLetters[i];

            if (loadfromresources && File.Exists(patch + layerdirpatch + ".png")) {
                // Loads the layer saved by SaveStageTextures from the scene's folder.
                StageTex = Resources.Load(SceneManager.GetActiveScene().name + "_TilesetManager" + layerdirpatch) as Texture2D;
                StageLayers[i] = StageTex;
                print(layerdirpatch + " loaded! at" + Time.time);
            } else {
                // One pixel per cell, filled with AlphaColor; a 1024 stage on a 32 grid gives 32 x
                // 32.
                StageTex = new Texture2D(StageSize.x / StageGridSize, StageSize.y / StageGridSize);

                Color[] tint = new Color[StageTex.width * StageTex.height];

                for (int j = 0; j < tint.Length; j++) {
                    tint[j] = AlphaColor;
                }

                StageTex.SetPixels(tint);

                // Copies the lower-left overlap, using the smaller size on each axis; an old 32 x
                // 32 layer in a new 64 x 32 one fills its left half.
                if (lastLayerTextures != null && lastLayerTextures.Length > i && lastLayerTextures[i]) {

                    int diffX = StageTex.width - lastLayerTextures[i].width;
                    int diffY = StageTex.height - lastLayerTextures[i].height;

                    int w = lastLayerTextures[i].width;
                    int h = lastLayerTextures[i].height;

                    if (diffX < 0) {
                        diffX *= -1;
                        w = StageTex.width;
                    }
                    if (diffY < 0) {
                        diffY *= -1;
                        h = StageTex.height;
                    }

                    Color[] newpixels = lastLayerTextures[i].GetPixels(0, 0, w, h);

                    StageTex.SetPixels(0, 0, w, h, newpixels);
                }

                StageTex.filterMode = FilterMode.Point;
                StageTex.Apply();

                StageLayers[i] = StageTex;

                print(layerdirpatch + " created! at" + Time.time);
            }

            Transform childTransform = TManager.transform.GetChild(i);

            string LayerName = "Layer" + LayerLetters[i];
            // Names already stored in LayerNames win over the letter-based default.
            if (!addednames) { LayerName = LayerNames[i]; }
            childTransform.name = LayerName;

            DestroyImmediate(childTransform.GetComponent<MeshCollider>());
            childTransform.GetComponent<MeshRenderer>().receiveShadows = false;
            Material childMaterial;

            if (!SceneMaterial) {
                CreateMaterial("Assets/Resources/" + SceneManager.GetActiveScene().name + "_TilesetManager/SceneMaterial.mat");
                SceneMaterial = Resources.Load<Material>(SceneManager.GetActiveScene().name + "_TilesetManager/SceneMaterial");
            }

            // Each layer gets its own copy of SceneMaterial, so its textures, tint and speed do
            // not leak into other layers.
            childMaterial = new Material(SceneMaterial);

            if (addedcol) {
                LayersColors[i] = Color.white;
            }
            if (addedit) {
                LayersAniSpeeds[i] = 20;
            }

            TManager.Layers.Add(StageTex);
            TManager.LayersAnimationSpeeds.Add(LayersAniSpeeds[i]);

            childMaterial.SetTexture("_MapTex", StageTex);
            childMaterial.SetTexture("_AnimationTex", TileAnimationTexture);

            childMaterial.SetFloat("_AnimationSpeed", LayersAniSpeeds[i]);

            // Render queue 3000 is Unity's Transparent queue, so the layers are drawn after opaque
            // geometry.
            childMaterial.SetTextureScale("_TargetTex", StageSizeTimes);
            childMaterial.renderQueue = 3000;

            if (addednames) {
                LayerNames[i] = "Layer " + LayerLetters[i];
            }

            // Each quad covers the stage in world units, one unit per pixel, centred on it; z = i
            // places the layers one unit apart.
            childTransform.localScale = new Vector3(StageSize.x, StageSize.y, childTransform.localScale.z);

            childTransform.position = new Vector3(StageSize.x * 0.5f, StageSize.y * 0.5f, i);

            TManager.transform.GetChild(i).GetComponent<MeshRenderer>().material = childMaterial;
        }

        // Falls back to layer 0 when the layer count shrank below the current index.
        if (LayerIndex > TManager.transform.childCount - 1) { LayerIndex = 0; }

        CurrentLayerTexture = TManager.transform.GetChild(LayerIndex).GetComponent<MeshRenderer>().material.GetTexture("_MapTex") as Texture2D;
        TManager.transform.GetChild(LayerIndex).GetComponent<MeshRenderer>().material.SetTexture("_MapTex", CurrentLayerTexture);

        // Existing tilesets are kept up to the new layer count; new slots stay null.
        if (LayersTilesets != null) {
            Texture2D[] lastLayerTiles = LayersTilesets;
            TManager.Tilesets = new List<Texture2D>();
            LayersTilesets = new Texture2D[TManager.transform.childCount];
            for (int i = 0; i < lastLayerTiles.Length && i < LayersTilesets.Length; i++) {
                LayersTilesets[i] = lastLayerTiles[i];
            }
            TManager.Tilesets.AddRange(LayersTilesets);
        } else {
            LayersTilesets = new Texture2D[TManager.transform.childCount];
        }

        TManager.LayerMaterial = SceneMaterial;
        TManager.TileAnimationTexture = Resources.Load<Texture2D>("TileAnimationTexture");
        TManager.StageTilling = StageSizeTimes;

        // The parent quad loses its own mesh parts, so only the child layers render.
        DestroyImmediate(TManager.GetComponent<MeshCollider>());
        DestroyImmediate(TManager.GetComponent<MeshRenderer>());
        DestroyImmediate(TManager.GetComponent<MeshFilter>());
        ActualizeLayer();
        SaveLayersProperties();
        SetAutoTileVectors();
    }

    /// <summary>
    /// Builds a 16 x 16 lookup of frame offsets, one 16-pixel row per animation type, in
    /// AnimationType order from the bottom row up, and saves it as TileAnimationTexture.png, which
    /// GetStageTileTexture loads into TManager.
    /// </summary>
    public void GetTileAnimationTexture() {

        TileAnimationTexture = new Texture2D(16, 16);
        List<Color> AnimationPixels = new List<Color>();

        //General

        for (int i = 0; i < 16; i++) {
            AnimationPixels.Add(new Color(0, 0, 0, 1));
        }

        //4 Tiles loop

        for (int i = 0; i < 4; i++) {
            // Four-tile rows hold red 0.00..0.03 four times over; the ping-pong row then runs
            // forward, back, forward, back.
            for (int j = 0; j < 4; j++) {
                AnimationPixels.Add(new Color(j * 0.01f, 0, 0, 1));
            }
        }

        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 4; j++) {
                if (i == 0 || i == 2) {
                    AnimationPixels.Add(new Color(j * 0.01f, 0, 0, 1));
                } else {
                    AnimationPixels.Add(new Color((3 - j) * 0.01f, 0, 0, 1));
                }
            }
        }

        // 8 Tiles Loop

        for (int i = 0; i < 2; i++) {
            // Eight-tile rows run 0.00..0.07 twice, and the ping-pong row runs forward once and
            // then backward.
            for (int j = 0; j < 8; j++) {
                AnimationPixels.Add(new Color(j * 0.01f, 0, 0, 1));
            }
        }

        for (int i = 0; i < 2; i++) {
            for (int j = 0; j < 8; j++) {
                if (i == 0) {
                    AnimationPixels.Add(new Color(j * 0.01f, 0, 0, 1));
                } else {
                    AnimationPixels.Add(new Color((7 - j) * 0.01f, 0, 0, 1));
                }
            }
        }

        //3 Tiles Layer

        for (int i = 0; i < 4; i++) {
            // Three-tile rows step by 0.1 (0, 0.1, 0.2, then 0.2 again); the six-tile row repeats
            // this and adds green 0.06 on alternate groups.
            for (int j = 0; j < 4; j++) {
                if (j < 3) {
                    AnimationPixels.Add(new Color(j * 0.1f, 0, 0, 1));
                } else {
                    AnimationPixels.Add(new Color(0.2f, 0, 0, 1));
                }
            }
        }

        //6 Tiles Layer

        int dif2 = 0;
        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 4; j++) {
                if (j < 3) {
                    dif2 = j;
                } else {
                    dif2 = 2;
                }
                if (i == 0 || i == 2) {
                    AnimationPixels.Add(new Color(dif2 * 0.1f, 0, 0, 1));
                } else {
                    AnimationPixels.Add(new Color(dif2 * 0.1f, 0.06f, 0, 1));
                }
            }
        }

        // Seven rows give 112 pixels, so 144 black pixels pad the list to the 256 that SetPixels
        // needs.
        int DifC = AnimationPixels.Count;

        for (int i = DifC; i < 256; i++) {
            AnimationPixels.Add(new Color(0, 0, 0, 1));
        }

        //Passing to array
        Color[] AnimationPixelArray = AnimationPixels.ToArray();

        TileAnimationTexture.SetPixels(AnimationPixelArray);
        TileAnimationTexture.filterMode = FilterMode.Point;

        TileAnimationTexture.Apply();
        SaveTexture(TileAnimationTexture, Application.dataPath + "/Resources", "TileAnimationTexture");
    }

    /// <summary>
    /// Adds a quad and runs the full rebuild, loading saved layers from disk.
    /// </summary>
    public void CreateLayer() {
        // GetStageTileTexture names five layers (LayerLetters), so no layer is added past them.
        if (TManager.transform.childCount >= 5) { return; }
        GameObject newobj = GameObject.CreatePrimitive(PrimitiveType.Quad);
        newobj.transform.SetParent(TManager.transform);
        GetStageTileTexture(true);}

    /// <summary>
    /// Replaces the current layer with a blank one filled with AlphaColor, saves it over the
    /// layer's PNG straight away, and points the material and StageLayers at it.
    /// </summary>
    public void ClearLayer() {
        Texture2D StageTex = new Texture2D(StageSize.x / StageGridSize, StageSize.y / StageGridSize);

        Color[] tint = new Color[StageTex.width * StageTex.height];

        for (int j = 0; j < tint.Length; j++) {
            tint[j] = AlphaColor;
        }

        StageTex.SetPixels(tint);

        StageTex.filterMode = FilterMode.Point;
            StageTex.Apply();

        SaveTexture(StageTex, Application.dataPath + "/Resources/" + SceneManager.GetActiveScene().name + "_TilesetManager/", "Layer" + LayerLetters[LayerIndex]);

        CurrentLayerTexture = StageTex;
        TManager.transform.GetChild(LayerIndex).GetComponent<MeshRenderer>().material.SetTexture("_MapTex", CurrentLayerTexture);
        StageLayers[LayerIndex] = StageTex;
    }

    /// <summary>
    /// Returns whatever Resources.Load finds at the path, cast to Material, or null.
    /// </summary>
    public Material CreateMaterial(string patch) {
        return Resources.Load(patch) as Material;
    }

    /// <summary>
    /// Encodes the texture as PNG and writes it to patch/texname.png, overwriting any file there; a
    /// null name becomes StageTexture.
    /// </summary>
    public static void SaveTexture(Texture2D texture, string patch, string texname) {
        byte[] bytes = texture.EncodeToPNG();
        string dirpatch = patch;
        // File.Exists is false for a folder, so CreateDirectory runs each time; it does nothing
        // when the folder already exists.
        if (!File.Exists(dirpatch)) {
            Directory.CreateDirectory(dirpatch);
        }
        if (texname == null) { texname = "StageTexture"; }
        string resourcestext = "/" + texname + ".png";
        File.WriteAllBytes(dirpatch + resourcestext, bytes);
    }

    /// <summary>
    /// Saves every child's _MapTex as Layer plus its letter, with point filtering, then reloads
    /// each into TManager.Layers by the same Resources path.
    /// </summary>
    public void SaveStageTextures(FilterMode f) {
        if (TManager.transform.childCount > 0) {
            for (int i = 0; i < TManager.transform.childCount; i++) {
                Texture2D t = TManager.transform.GetChild(i).GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MapTex") as Texture2D;
                t.filterMode = FilterMode.Point;
                SaveTexture(t,
                    Application.dataPath + "/Resources/" + SceneManager.GetActiveScene().name + "_TilesetManager", "Layer" + LayerLetters[i]);

                TManager.Layers[i] = Resources.Load<Texture>(SceneManager.GetActiveScene().name + "_TilesetManager/Layer" + LayerLetters[i]) as Texture2D;
            }
        }
    }

    /// <summary>
    /// Pushes each layer's colour and tileset into its material. When the TManager lists are empty,
    /// it first fills them with white or null, one entry per child.
    /// </summary>
    public void SaveLayersProperties() {
        if (TManager.transform.childCount > 0) {
            for (int i = 0; i < TManager.transform.childCount; i++) {
                Material childMaterial = TManager.transform.GetChild(i).GetComponent<MeshRenderer>().material;

                // This fill runs at most once, because the lists are no longer empty after the
                // first pass.
                if (TManager.TilesetColor.Count <= 0) {
                    TManager.TilesetColor = new List<Color>();
                    for (int j = 0; j < TManager.transform.childCount; j++) {
                        TManager.TilesetColor.Add(Color.white);
                    }
                }

                if (TManager.Tilesets.Count <= 0) {
                    TManager.Tilesets = new List<Texture2D>();
                    for (int j = 0; j < TManager.transform.childCount; j++) {
                        TManager.Tilesets.Add(null);
                    }
                }

                childMaterial.SetColor("_ColorTint", LayersColors[i]);
                childMaterial.SetTexture("_TileMapTex", LayersTilesets[i]);

                TManager.TilesetColor[i] = LayersColors[i];
                // Only slots that already hold a tileset are overwritten.
                if (TManager.Tilesets != null && TManager.Tilesets.Count > 0 && TManager.Tilesets.Count > i && TManager.Tilesets[i]) {
                    TManager.Tilesets[i] = LayersTilesets[i];
                }
            }
        }


    }

    /// <summary>
    /// Rebuilds every selection texture: trimmed ones when the auto tileset is in use, and
    /// otherwise the tilesets themselves.
    /// </summary>
    public void ConstructSelectLayers() {
        int ltilesindex = 0;

        foreach (Texture2D texture in LayersTilesets) {
            if (UseAutoTileset) {
                SelectTilesets[ltilesindex] = MakeSelectLayer(texture);
            } else {
                SelectTilesets[ltilesindex] = texture;
            }
            ltilesindex++;

        }

        SelTileSetTexture = SelectTilesets[LayerIndex];

        ActualizeTileCursor = true;
    }

    /// <summary>
    /// Drops the bottom (z + 1) * 2 rows of cells, the two auto-tile block bands, and adds one cell
    /// row on top holding six picker cells. With a 512-pixel tileset, a 32 grid and z 5, 384 pixels
    /// are dropped and the result is 160 high.
    /// </summary>
    Texture2D MakeSelectLayer(Texture2D tex) {
        if (tex != null) {
            Texture2D selLayer = new Texture2D(tex.width, tex.height - ((AutoTileMapAreaPosition.z + 1) * 2 * StageGridSize) + StageGridSize);

            selLayer.SetPixels(0, 0, tex.width, tex.height - ((AutoTileMapAreaPosition.z + 1) * 2 * StageGridSize), tex.GetPixels(0, (AutoTileMapAreaPosition.z + 1) * 2 * StageGridSize, tex.width, tex.height - ((AutoTileMapAreaPosition.z + 1) * 2 * StageGridSize)));

            // For each of three blocks, the cell at column 3 goes to an even slot (from row 7) and
            // then an odd slot (from row 1). This matches PaintTile's column / 2 for the kind and
            // column % 2 for the variant.
            for (int i = 0; i < 3; i++) {
                selLayer.SetPixels(i * StageGridSize * 2, selLayer.height - StageGridSize, StageGridSize, StageGridSize, tex.GetPixels((3 * StageGridSize) + (i * AutoTileMapAreaPosition.y * StageGridSize), 7 * StageGridSize, StageGridSize, StageGridSize));
            }

            for (int i = 0; i < 3; i++) {
                selLayer.SetPixels(((i * 2) + 1) * StageGridSize, selLayer.height - StageGridSize, StageGridSize, StageGridSize, tex.GetPixels((3 * StageGridSize) + (i * AutoTileMapAreaPosition.y * StageGridSize), 1 * StageGridSize, StageGridSize, StageGridSize));
            }

            selLayer.Apply();

            return selLayer;
        }

        return null;
    }

    /// <summary>
    /// Resets the auto-tile tables and several shared settings, so inspector edits to
    /// AutoTileMapAreaPosition, AlphaColor, LayerLetters and TileRandomType are replaced whenever
    /// it runs.
    /// </summary>
    void SetAutoTileVectors() {
        // 47 entries: x offsets lie in 0..9 inside a block 10 wide, y in 0..2, and z is 0 or 2
        // (blue 0 or 0.5).
        AutoTilePositions = new Vector3[]
            {
            new Vector3(1, 1,0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 0),
            new Vector3(0,1,2),new Vector3(0,0,2),
            new Vector3(2, 1, 0), new Vector3(2, 0, 0), new Vector3(1, 2, 0),  new Vector3(4, 0, 0),
            new Vector3(0, 2, 0), new Vector3(3, 0,0), new Vector3(0, 2,2), new Vector3(3, 0,2),
            new Vector3(2, 2, 0),  new Vector3(3, 1, 0), new Vector3 (7, 1, 0),
            new Vector3(8, 1, 0), new Vector3 (8, 0, 0), new Vector3(8, 1,2), new Vector3(7, 0, 0),
            new Vector3(6, 0, 0), new Vector3(8, 2,2), new Vector3(7, 1,2), new Vector3(5, 0, 0),
            new Vector3(7, 0, 2),  new Vector3 (7, 2,2), new Vector3(8, 0,2), new Vector3(7, 2,0), new Vector3(8, 2,0),
            new Vector3(3, 2,0), new Vector3(5, 1, 0), new Vector3(5, 1,2),
            new Vector3(6, 1,0), new Vector3(9, 0, 0), new Vector3(9, 1, 0), new Vector3(9,2,0),
            new Vector3(9, 1,2), new Vector3(9, 0, 2), new Vector3(9, 2,2), new Vector3 (5, 2,0),
            new Vector3 (5, 2,2),
            new Vector3(6, 2,0), new Vector3(4, 1, 0), new Vector3(4, 1,2),
            new Vector3(4, 2,0), new Vector3(4, 2,2)
            };

        AutoTile1248Positions = new int[]
        {
            0, 31,
            32, 33, 34, 35,
            36, 0, 37, 38, 39,
            0, 0, 0, 0, 0,
            40, 41, 42
        };

        // Base row 23, blocks 10 cells wide and 5 high; the variant block starts z + 1 = 6 rows
        // higher.
        AutoTileMapAreaPosition = new Vector3Int(23, 10, 5);
        AutoTileSlopePositions = new Vector3Int(22, 0, 0);
        AlphaColor = new Color(0.31f, 0.31f, 0, 0);

        // Arrangements 3 and 5 are replaced in SlopeMode by columns 0 and 0 with orientations 0
        // and 2.
        SlopeTiles = new int[]
            {
                3,
                5
            };

            SlopeReplaceTiles = new Vector2Int[]
            {
                new Vector2Int(0,0),
                new Vector2Int(0,2)
            };

        // Below, beside and above the cell, with no zero offset, so the cell itself is left alone.
        TilePlaceVectors = new Vector2Int[]
            {
            new Vector2Int(-1,-1), new Vector2Int(0,-1), new Vector2Int(1,-1),
            new Vector2Int(-1, 0), new Vector2Int(1, 0),
            new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1)
            };

        LayerLetters = new string[] { "A", "B", "C", "D", "E" };

        TileRandomType = new string[] { "None", "Random", "Random Relative", "Random including size", "Random including size Relative" };
    }

    /// <summary>
    /// Overwrites the current layer with another layer's pixels; both textures must have the same
    /// size, as GetStageTileTexture makes them.
    /// </summary>
    public void CopyLayerFrom(int layerFrom) {
        StageLayers[LayerIndex].SetPixels(StageLayers[layerFrom].GetPixels());
        StageLayers[LayerIndex].Apply();
        print(LayerNames[LayerIndex] + " copied from " + LayerNames[layerFrom]);
    }

    /// <summary>
    /// Copies the current layer into layer layerTo; it has the same size requirement as
    /// CopyLayerFrom.
    /// </summary>
    public void CopyLayerTo(int layerTo) {
        StageLayers[layerTo].SetPixels(StageLayers[LayerIndex].GetPixels());
        StageLayers[layerTo].Apply();
        print(LayerNames[LayerIndex] + " copied to " + LayerNames[layerTo]);
    }
}
