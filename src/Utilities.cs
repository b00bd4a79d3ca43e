/*
 * Spreads many copies of a prefab over a large area on Start, and offers static helpers that place
 * random instances and that merge single-channel textures into the channels of one texture.
 * JoinTextures chooses a base texture and calls JoinTextureColor once for each source it is given.
 */
using UnityEngine;

public class Utilities : MonoBehaviour
{
	public GameObject gb;
    // Start is called before the first frame update
    void Start()
    {
		// Moves the object named Main Camera to a fixed view before 5000 instances are spread over
		// a 5000-unit cube that starts at x -2000.
		GameObject.Find("Main Camera").transform.position = new Vector3(9814.4f, 4518f, 2399f);
        CreateInstances(gb, 5000, new Vector3(-2000f,0,0), new Vector3(5000f, 5000f, 5000f), true, true);
	
	}

    // Update is called once per frame
    void Update()
    {
		
	}



	/// <summary>
	/// Every instance is placed at the prefab's own position plus origin, shifted by a random
	/// offset inside areaSize.
	/// </summary>
	public static void CreateInstances(GameObject gb, int count, Vector3 origin, Vector3 areaSize, bool changeColor, bool changeRotation)
	{
		Vector3 spawnPos = origin;
		Vector3 areaQuant = origin;
		// One block is reused for every instance; each SetPropertyBlock call copies its current
		// values into that renderer, so the tints still differ per instance. With changeColor
		// false the block stays empty.
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		for (int i = 0; i < count; i++)
		{
			
			Transform t = Instantiate(gb).transform;
			areaQuant.x = areaSize.x * Random.value;
			areaQuant.y = areaSize.y * Random.value;
			areaQuant.z = areaSize.z * Random.value;
			
			if (changeColor)
				block.SetColor("_TintColor", new Color(Random.value, Random.value, Random.value));
			if (changeRotation)
				t.eulerAngles = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f);
		
			t.position += spawnPos + areaQuant;
			t.GetComponent<MeshRenderer>().SetPropertyBlock(block);
		}
	}
	public static Texture2D JoinTextures(Texture ftexture, Texture r, Texture g, Texture b, Texture a){

		if (ftexture == null) {
			if (r != null) {
				ftexture = r;
			} else if (g != null) {
				ftexture = g;
			} else if (b != null) {
				ftexture = b;
			} else if (a != null) {
				ftexture = a;
			} else {
				return null;
			}
		}
		// The cast requires a Texture2D, and the base texture's own pixels are the ones
		// overwritten.
		Texture2D tex = (Texture2D)ftexture;
		Color[] colors = tex.GetPixels ();

		if (r != null) {
			colors = JoinTextureColor (colors, r, 0);
		}
		if (g != null) {
			colors = JoinTextureColor (colors, g, 1);
		}
		if (b != null) {
			colors = JoinTextureColor (colors, b, 2);
		}
		if (a != null) {
			colors = JoinTextureColor (colors, a, 3);
		}

		tex.SetPixels (colors);

		Debug.Log ("joined!");
		return tex;
	}
	public static Color[] JoinTextureColor(Color[] t, Texture t2, int cindex){
		Texture2D tex = (Texture2D)t2;
		Color[] colors = tex.GetPixels ();
		switch (cindex) {
		case 0://Join to Red channel
			for (int i = 0; i < t.Length; i++) {
				// Each source gives its red channel, whichever channel it fills, and must have at
				// least as many pixels as t.
				t [i].r = colors [i].r;
			}
			break;
		case 1://Join to green Channel
			for (int i = 0; i < t.Length; i++) {
				t [i].g = colors [i].r;
			}
			break;
		case 2://Join to blue Channel
			for (int i = 0; i < t.Length; i++) {
				t [i].b = colors [i].r;
			}
			break;
		case 3://Join to alpha Channel
			for (int i = 0; i < t.Length; i++) {
				t [i].a = colors [i].r;
			}
			break;
		}
		return t;
	}

}
