/*
 * Pixel helpers for a tile map kept in a texture, where a pixel's red and green, rounded to
 * hundredths, carry tile data. PaintBucket flood-fills a region, relies on CompareColorsRG and
 * CompareTilePosition to decide membership, and can pass each filled pixel to a PlatformMaker.
 * SetAutoTile picks a variant number from which of a pixel's eight neighbours share its tile
 * index, and the flip helpers mirror pixel arrays or whole textures.
 */
using System.Collections.Generic;
using UnityEngine;

public class TillingUtilities : MonoBehaviour
{
	public static int CurrentTileIndex;

	public static Texture2D PaintBucket(Texture2D tex, int startx, int starty, Color newc,
		bool setAutoTile, float tileindex, PlatformMaker pm){

		List<Vector2Int> cellSearch = new List<Vector2Int>();
		List<Vector2Int> autoTile = new List<Vector2Int>();
		cellSearch.Add(new Vector2Int(startx, starty));
		// The colour to replace is the start pixel's own colour.
		Color oldc = tex.GetPixel (cellSearch [0].x, cellSearch [0].y);
		if (cellSearch [0].x < tex.width)
			if (CompareColorsRG (tex.GetPixel (cellSearch [0].x, cellSearch [0].y), oldc)) {
				tex.SetPixel (cellSearch [0].x, cellSearch [0].y, newc);
				if (setAutoTile)
					autoTile.Add (new Vector2Int(cellSearch [0].x, cellSearch [0].y));
			}

		int i = 0;
		// The list works as a queue: the front cell is expanded and removed, giving a
		// breadth-first fill. A matching neighbour is recoloured before it is queued, so it stops
		// matching and is not queued again, as long as newc differs from oldc in red or green.
		// After 10000 expansions the loop stops even if cells remain, leaving a large region
		// partly filled.
		while (cellSearch.Count > 0 && i < 10000) {
		
			if (cellSearch [0].x < tex.width - 1)
				if (CompareColorsRG (tex.GetPixel (cellSearch [0].x + 1, cellSearch [0].y), oldc)) {
					tex.SetPixel (cellSearch [0].x + 1, cellSearch [0].y, newc);
					cellSearch.Add(new Vector2Int(cellSearch [0].x + 1, cellSearch [0].y));
					if (setAutoTile)
						autoTile.Add (new Vector2Int(cellSearch [0].x + 1, cellSearch [0].y));
				}
			if (cellSearch [0].x > 0)
				if (CompareColorsRG (tex.GetPixel (cellSearch [0].x - 1, cellSearch [0].y), oldc)) {
					tex.SetPixel(cellSearch [0].x - 1, cellSearch [0].y, newc);
					cellSearch.Add(new Vector2Int(cellSearch [0].x - 1, cellSearch [0].y));
					if (setAutoTile)
						autoTile.Add (new Vector2Int(cellSearch [0].x - 1, cellSearch [0].y));
				}
			if (cellSearch [0].y < tex.height - 1)
				if (CompareColorsRG (tex.GetPixel (cellSearch [0].x, cellSearch [0].y + 1), oldc)) {
					tex.SetPixel(cellSearch [0].x, cellSearch [0].y + 1, newc);
					cellSearch.Add(new Vector2Int(cellSearch [0].x, cellSearch [0].y + 1));
					if (setAutoTile)
						autoTile.Add (new Vector2Int(cellSearch [0].x, cellSearch [0].y + 1));
				}
			if (cellSearch [0].y > 0)
				if (CompareColorsRG (tex.GetPixel (cellSearch [0].x, cellSearch [0].y - 1), oldc)) {
					tex.SetPixel(cellSearch [0].x, cellSearch [0].y - 1, newc);
					cellSearch.Add(new Vector2Int(cellSearch [0].x, cellSearch [0].y - 1));
					if (setAutoTile)
						autoTile.Add (new Vector2Int(cellSearch [0].x, cellSearch [0].y - 1));
				}
			
			cellSearch.RemoveAt(0);
			i++;
		}
		if (autoTile.Count > 0) {
			Debug.Log ("autocount is " + autoTile.Count);
			foreach(Vector2Int v in autoTile){
				// tileindex is truncated to an int for each filled pixel.
				pm.SetAutoTile (v.x, v.y, (int)tileindex);
			}
		}

		Debug.Log (i);

		tex.Apply ();
		return tex;
	}

	public static bool CompareColorsRG(Color c1, Color c2){
		// When c1 already holds tile data (green at least 0.20, red at most 0.29), it is matched
		// against CurrentTileIndex instead of against c2.
		if(CompareTilePosition(c1, -1))
			return CompareTilePosition(c1, (CurrentTileIndex * 0.1f));
		return c1.r.Equals(c2.r) && c1.g.Equals(c2.g);
	}
	public static bool CompareTilePosition(Color c, float index){

		// Red and green are scaled to 0–100 and rounded, so 0.153 becomes 15.
		float a = Mathf.Floor (c.r * 100 + 0.5f);
		float b = Mathf.Floor (c.g * 100 + 0.5f);
		if (index >= 0) {
			// The index selects a band of ten red values: 0.2 gives 0, matching red 0–9, and 0.4
			// gives 1, matching red 10–19.
			index = (index / 0.2f) - 1;
			if (b >= 20)
				if (a >= index * 10 && a < (index + 1) * 10)
					return true;
			return false;
		} else {
			if(b >= 20 && a <= 29)
				return true;
			return false;
		}
	}
	public static bool CompareTilePosition(Vector2 index1, float index2, bool randomTile){
		// Only the x component is compared, and exactly.
		if (index1.x.Equals (index2))
			return true;
		return false;
	}
	public static Vector2 GetTilePosition(Color c){
		float a = Mathf.Floor (c.r * 100 + 0.5f);
		float b = Mathf.Floor (c.g * 100 + 0.5f);
		// Red 15 and green 32 give ((1+1)*2, 12/6+1) = (4, 3).
		return new Vector2 (((int)(a / 10)+1)*2, (int)((b-20) / 6) + 1);
	}
	public static Color[] GetTileFromTexture(Vector3Int pos, Texture2D tex){
		// pos.z is the side of the square block read from (pos.x, pos.y).
		return tex.GetPixels (pos.x, pos.y, pos.z, pos.z);
	}

	public static float TilePosition(float position, float tileSize){
		// The cast truncates toward zero: 250 with size 100 gives 200, and -50 gives 0.
		return ((int)(position/tileSize)) * tileSize;//round to it
	}


	public static Color[] FlipArray(Color[] c, int height, int width, int dir){
		// The copy is needed because the loops below overwrite c in place while still reading its
		// old values; the same array c is returned.
		Color[] st = new Color[c.Length];
		for (int i = 0; i < st.Length; i++) {
			st [i] = c[i];
		}
		if (dir == 0) {
			for (int i = 0; i < height; i++) {//horizontal flip
				for (int j = 0; j < width; j++) {
					// Pixel j of each row takes pixel width-1-j, so a row a,b,c becomes c,b,a.
					c[i * width + j] = st [i * width + (width - j) - 1];
				}
			}
		} else {//vertical flip
			// Rows are width long: row i takes row height - 1 - i.
			for (int i = 0; i < height; i++) {
				for (int j = 0; j < width; j++) {
					c[i * width + j] = st [((height - i) - 1) * width + j];
				}
			}
		}
		return c;
	}
	public static Texture2D FlipTexture(Texture2D t, int dir){
		// dir 0 leaves the texture untouched; 1 flips vertically, 3 horizontally and 2 both, all
		// written back into t itself.
		if (dir != 0) {
			Color[] arr = new Color[t.width * t.height];
			Color[] original = t.GetPixels ();
			int height = t.height;
			int width = t.width;
			switch (dir) {
			case 2://flip both
				for (int i = 0; i < height; i++) {//horizontal flip
					for (int j = 0; j < width; j++) {
						arr[i * width + j] = original [(i * width) + (width - j) - 1];
					}
				}
				// The horizontal result is copied so that the vertical pass can read it while
				// writing arr.
				Color[] st = new Color[t.width * t.height];
				for (int i = 0; i < st.Length; i++) {
					st [i] = arr[i];
				}
				for (int i = 0; i < height; i++) {
					for (int j = 0; j < width; j++) {
						arr[i * width + j] = st [((height - i) - 1) * width + j];
					}
				}
				break;
			case 1://Vertical flip
				for (int i = 0; i < height; i++) {
					for (int j = 0; j < width; j++) {
						arr[i * width + j] = original[((height - i) - 1) * width + j];
					}
				}
				break;
			case 3://Horizontal flip
				for (int i = 0; i < height; i++) {
					for (int j = 0; j < width; j++) {
						arr [i * width + j] = original[(i * width) + (width - j) - 1];
					}
				}

				break;
			}
			t.SetPixels (arr);
			t.Apply ();
		}
		return t;
	}
	public static int SetAutoTile (int x, int y, Texture2D StageTileTexture, float index, bool checkpos){
		int color =  0;
		// With checkpos false the centre pixel is not checked; otherwise a centre that does not
		// match returns -1.
		if (!checkpos|| CompareTilePosition (StageTileTexture.GetPixel (x, y), index)) {
			
			// A diagonal neighbour counts as present when it matches or lies outside the texture.
			bool left_bot =  CompareTilePosition (StageTileTexture.GetPixel (x-1, y+1), index) || !CheckBorderLimit(x-1, y+1, StageTileTexture);
			bool right_bot = CompareTilePosition (StageTileTexture.GetPixel (x+1, y+1), index) || !CheckBorderLimit(x+1, y+1, StageTileTexture);
			bool left_top =  CompareTilePosition (StageTileTexture.GetPixel (x-1, y-1), index) || !CheckBorderLimit(x-1, y-1, StageTileTexture);
			bool right_top = CompareTilePosition (StageTileTexture.GetPixel (x+1, y-1), index) || !CheckBorderLimit(x+1, y-1, StageTileTexture);
		

			// Edge bits mark neighbours inside the texture that do not match: 1 for y+1, 2 for
			// x-1, 4 for x+1 and 8 for y-1. Neighbours outside the texture never set a bit.
			if (!CompareTilePosition (StageTileTexture.GetPixel (x, y + 1), index) && CheckBorderLimit(x, y + 1, StageTileTexture))
				color += 1;
			if (!CompareTilePosition (StageTileTexture.GetPixel (x-1, y), index) && CheckBorderLimit(x-1, y, StageTileTexture))
				color += 2;
			if (!CompareTilePosition (StageTileTexture.GetPixel (x+1, y), index) && CheckBorderLimit(x+1, y, StageTileTexture))
				color += 4;
			if (!CompareTilePosition (StageTileTexture.GetPixel (x, y-1), index) && CheckBorderLimit(x, y - 1, StageTileTexture))
				color += 8;

			int pc = color;
			// With no open edge, each missing diagonal adds to 15: right_bot 1, right_top 2,
			// left_top 4, left_bot 8, so missing right_bot and left_top gives 20. Some other edge
			// patterns map to fixed numbers from 31 to 46. Where two corners apply, the later
			// check sees the earlier value above 15, so pc 2 with both right corners missing gives
			// 36.
			if (pc != 15) {

				if (!right_bot) {
					if (pc == 0) {
						if (color < 15) {
							color += 15;
						}
						color += 1;
					} else if (pc == 2) {
						color = 34;
					} else if (pc == 8) {
						color = 40;
					} else if (pc == 10) {
						color = 45;
					}
				}
				if (!right_top) {
					if (pc == 0) {
						if (color < 15) {
							color += 15;
						}
						color += 2;
					} else if (pc == 2) {
						if (color < 15) {
							color = 35;
						} else {
							color = 36;
						}

					} else if (pc == 1) {
						color = 31;
					} else if (pc == 3) {
						color = 43;
					}
				}
				if (!left_top) {
					if (pc == 0) {
						if (color < 15) {
							color += 15;
						}
						color += 4;
					} else if (pc == 1) {
						if (color < 15) {
							color = 32;
						} else {
							color = 33;
						}
					} else if (pc == 4) {
						color = 37;
					} else if (pc == 5) {
						color = 44;
					}
				}
				if (!left_bot) {
					if (pc == 0) {
						if (color < 15) {
							color += 15;
						}
						color += 8;
					} else if (pc == 4) {
						if (color < 15) {
							color = 38;
						} else {
							color = 39;
						}
					} else if (pc == 8) {
						if (color < 15) {
							color = 41;
						} else {
							color = 42;
						}
					} else if (pc == 12) {
						color = 46;
					}
				}
			}
		} else {
			return -1;
		}
		return color;
	}
	public static bool CheckBorderLimit(int x, int y, Texture2D tex){
		return x >= 0 && x < tex.width && y >= 0 && y < tex.height;
	}

}
