using UnityEngine;

[ExecuteInEditMode]
public class TestMov : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

[ExecuteInEditMode]
public class ShaderModify : MonoBehaviour
{
	public MeshRenderer MeshRendererRef;

	public Color TintColor;
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        ModifyColor();
    }
	/// <summary>
	/// The tint is only applied when the material has instancing enabled. Reading .material gives
	/// this renderer its own copy of the material.
	/// </summary>
	void ModifyColor(){
		if (!MeshRendererRef) {
			MeshRendererRef = GetComponent<MeshRenderer> ();
		}
		if (MeshRendererRef.material.enableInstancing) {
			MaterialPropertyBlock block = new MaterialPropertyBlock ();
			block.SetColor ("_TintColor",  TintColor);
			MeshRendererRef.SetPropertyBlock (block);
		}
	}


	public RenderTexture RenderTexture;
}
