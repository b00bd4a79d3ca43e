/*
 * Scrolls the material's texture offset by Speed each frame, wrapping each component back toward
 * the 0..1 range, or, when rotate is set, spins the object about its Y axis at Speed.x degrees per
 * second instead. Start must run first to fetch the material and starting offset.
 */
using UnityEngine;

// This class implements the texture offset
public class ChangeOffset : MonoBehaviour 
{
	// Current offset
	Material material;
	public Vector2 Offset;
	// Movement speed
	public Vector2 Speed;
	public bool rotate;

	// Save the original offset
	void Start () 
	{
		material = GetComponent<MeshRenderer>().material;
		Offset = material.GetTextureOffset ("_MainTexture");
    }
	// Change the offset
	void Update () 
	{
    if (!rotate)
    {
      Offset += Speed * Time.deltaTime;
		
      // One unit is added or taken per frame, so -0.1 becomes 0.9 and 1.2 becomes 0.2.
      if (Offset.x < 0) 
      {
        Offset.x = 1 + Offset.x;
      }
      else if (Offset.x > 1) 
      {
        Offset.x = Offset.x - 1;
      }
		
      if (Offset.y < 0) 
      {
        Offset.y = 1 + Offset.y;
      }
      else if (Offset.y > 1) 
      {
        Offset.y = Offset.y - 1;
      }
		
      material.SetTextureOffset("_MainTexture", Offset);
    }
    else {
      transform.Rotate(0, Time.deltaTime * Speed.x, 0);
    }
	}
}
