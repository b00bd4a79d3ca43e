using System.Collections.Generic;
using UnityEngine;

public class TilesetManager : MonoBehaviour
{
	[HideInInspector]
	public Material LayerMaterial;
	[HideInInspector]
	public Texture2D TileAnimationTexture;
	public List<Texture2D> Layers;

	[HideInInspector]
	public Vector2 StageTilling;

	[HideInInspector]
	public List<Color> TilesetColor;
	[HideInInspector]
	public List<Texture2D> Tilesets;
	[HideInInspector]
	public List<float> LayersAnimationSpeeds;

	// Start is called before the first frame update
	void Start()
    {
        ConstructLayers();
	}
	/// <summary>
	/// Child i of this object is the mesh for layer i. Tilesets, TilesetColor and
	/// LayersAnimationSpeeds must each hold at least Layers.Count entries.
	/// </summary>
	void ConstructLayers(){
		for (int i = 0; i < Layers.Count; i++) {//for each layer

			if (transform.GetChild (i).gameObject.activeSelf) {
				// Each layer gets its own copy of the material, so textures set on one layer do
				// not change the others.
				Material mat = new Material (LayerMaterial); 

				mat.SetTexture("_MapTex", Layers [i]);
				mat.SetTexture("_TileMapTex", Tilesets [i]);

				mat.SetTextureScale ("_TargetTex", StageTilling);
				mat.SetColor ("_ColorTint", TilesetColor [i]);
				mat.SetFloat ("_AnimationSpeed", LayersAnimationSpeeds [i]);
				mat.SetTexture ("_AnimationTex", TileAnimationTexture);
				transform.GetChild (i).GetComponent<MeshRenderer>().material = mat;
			}
		}
	}

	/// <summary>
	/// The show argument is passed straight to SetActive, so true shows the layer.
	/// </summary>
	public void HideLayer(int layer, bool show){
		transform.GetChild (layer).gameObject.SetActive (show);
		
	}
}
