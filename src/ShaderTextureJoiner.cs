/*
 * Packs one grayscale map from a material into one colour channel of a static output texture and
 * saves it as a PNG under the project's Resources folder. JoinShaderTextures sets the shared
 * material and flags, then CheckNullTexture skips the work when the slot has no textures at all.
 * JoinTextures picks the source by slot and type, SetTextureSize fixes the size, and
 * JoinTextureColor writes the channel. OutTexture is static and is never reset, so repeated calls
 * with different type indices build up the channels of one image, and calls must not overlap.
 */
using UnityEngine;
using System.Linq;
using System.IO;

[ExecuteInEditMode]
public class ShaderTextureJoiner : MonoBehaviour
{
	
	private static Material m = null;
	private static Material m2 = null;

	private static int Width,Height;
	public static float TextureFactor;
	public static Texture2D OutTexture = null;
	private static bool EraseTexture;
	private static bool CheckEraseTexture;

	public static void JoinShaderTextures(string materialName, Material material, int texIndex, int texTypeIndex)
	{
		//Which texture should we combine
		string workTex = "Texture"+texIndex+".png";
		m = material;
		EraseTexture = false;
		CheckEraseTexture = false;

		//Make sure the material textures folder exists
		if(!Directory.Exists(Application.dataPath+"/Resources/MaterialTextures"))
		{
			Directory.CreateDirectory(Application.dataPath+"/Resources/MaterialTextures");
		}

		//Join the slot's texture into its channel and save the combined texture
		if(!CheckNullTexture(texIndex))
		{
			// This is reached when any texture of the slot is set, but the one picked by
			// texTypeIndex may still be null.
			Texture2D joined = JoinTextures(texIndex, texTypeIndex);
			if(joined != null)
				File.WriteAllBytes(Application.dataPath+"/Resources/MaterialTextures/"+materialName+workTex, joined.EncodeToPNG());
		}
	}//JoinShaderTextures fun
	
	/// <summary>
	/// Returns true only when none of the slot's textures are set: slot 1 checks spec, metal, alpha
	/// and cutout, and any other index checks occlusion and emission; m must be assigned first.
	/// </summary>
	private static bool CheckNullTexture(int texIndex)
	{
		Texture t = null;

		if(texIndex == 1)//Texture 1
		{
			t = m.GetTexture("_SpecTexture");
			if(t == null)
				t = m.GetTexture("_MetalTexture");
			if(t == null)
				t = m.GetTexture("_AlphaTexture");
			if(t == null)
				t = m.GetTexture("_CutOutTexture");
		}
		else
		{
			t = m.GetTexture("_OcclusionTexture");
			if(t == null)
				t = m.GetTexture("_EmissionTexture");
		}
		print(t == null);
		return t == null;
	}

	private static Texture2D JoinTextures(int texIndex, int texTypeIndex)
	{
		Width = 0;
		Height = 0;
		Texture2D tempT = null;
		if(texIndex == 1)
		{
			switch(texTypeIndex)
			{
				case 1:
					tempT = GetMaterialTexture("_SpecTexture");
					break;
				
				case 2:
					tempT = GetMaterialTexture("_MetalTexture");
					break;
				
				case 3:
					tempT = GetMaterialTexture("_AlphaTexture");
					break;
				
				case 4:
					tempT = GetMaterialTexture("_CutOutTexture");
					break;
				
			}//Switch
		}//Texture1
		else
		{
			switch(texTypeIndex)
			{
				case 1:
					tempT = GetMaterialTexture("_OcclusionTexture");
					break;
					
				case 2:
					tempT = GetMaterialTexture("_EmissionTexture");
					break;
				
			}//Switch
		}//Texture 2

		if(tempT == null)
		{
			CheckEraseTexture = true;
		}

		// When tempT is null but OutTexture exists, this sets EraseTexture, so the channel is
		// filled with 1 instead of read; when both are null, Width and Height stay 0 and null is
		// returned.
		SetTextureSize(tempT);
		if(Height > 0 && Width > 0)
		{
			Color[] c;
			// Reusing OutTexture's pixels keeps channels written by earlier calls, while a new
			// texture starts all white, so channels not yet written read as 1.
			if(OutTexture != null)
			{
				c = OutTexture.GetPixels();
			}
			else
			{
				OutTexture = new Texture2D(tempT.width, tempT.height);
				c = new Color[tempT.width*tempT.height];
				for(int i = 0; i < c.Length ; i++)
				{
					c[i] = Color.white;
				}
			}
			c = JoinTextureColor(c, tempT, texTypeIndex);
			OutTexture.SetPixels(c);
			OutTexture.Apply();
			return OutTexture;
		}
		return null;
	}//JoinTexture fun

	private static Texture2D GetMaterialTexture(string name)
	{
		return (Texture2D)m.GetTexture(name);
	}//GetMaterialTexture fun

	private static void SetTextureSize(Texture2D t)
	{
		if(t != null)
		{
			// OutTexture's size wins over the source's, so a source of a different size is only
			// read up to the shorter pixel array in JoinTextureColor.
			if(OutTexture != null)
			{
				Width = OutTexture.width;
				Height = OutTexture.height;
			}
			else
			{
				Width = t.width;
				Height = t.height;
			}
		}
		else if(OutTexture != null)
		{
			Width = OutTexture.width;
			Height = OutTexture.height;
			EraseTexture = true;
		}
	}//SetTextureSize fun

	//Write the texture's red channel into the chosen colour channel
	public static Color[] JoinTextureColor(Color[] t, Texture t2, int cindex)
	{
		Texture2D tt = (Texture2D)t2;
		if(!EraseTexture)
		{
			Color[] c = tt.GetPixels();
			switch(cindex)
			{
				case 1:
					for(int i = 0; i < t.Length && i < c.Length; i++)
					{
						// The value is the absolute difference of red and TextureFactor: with
						// TextureFactor 0 red is copied, and with 1 it is inverted, so red 0.25
						// gives 0.75.
						t[i].r = Mathf.Max(c[i].r-TextureFactor, TextureFactor-c[i].r);
					}
					break;
				
				case 2:
					for(int i = 0; i < t.Length && i < c.Length; i++)
					{
						t[i].g = Mathf.Max(c[i].r-TextureFactor, TextureFactor-c[i].r);
					}
					break;
				
				case 3:
					for(int i = 0; i < t.Length && i < c.Length; i++)
					{
						t[i].b = Mathf.Max(c[i].r-TextureFactor, TextureFactor-c[i].r);
					}
					break;
				
				case 4:
					for(int i = 0; i < t.Length && i < c.Length; i++)
					{
						t[i].a = Mathf.Max(c[i].r-TextureFactor, TextureFactor-c[i].r);
					}
					break;
			}//switch
		}//If
		else
		{
			// In erase mode the chosen channel becomes 1 for every pixel, the same value as the
			// white fill of a new texture.
			switch(cindex)
			{
				case 1:
					for(int i = 0; i < t.Length; i++)
					{
						t[i].r = 1.0f;
					}
					break;
				
				case 2:
					for(int i = 0; i < t.Length; i++)
					{
						t[i].g = 1.0f;
					}
					break;
				
				case 3:
					for(int i = 0; i < t.Length; i++)
					{
						t[i].b = 1.0f;
					}
					break;
				
				case 4:
					for(int i = 0; i < t.Length; i++)
					{
						t[i].a = 1.0f;
					}
					break;
			}//switch
		}//Else
		return t;
	}//JoinTextureColor fun


}//Class
