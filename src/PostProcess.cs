/*
 * Full-screen effect: every rendered frame goes through PMaterial with its black-and-white, fog
 * and pixelate keywords enabled.
 */
using UnityEngine;

public class PostProcess : MonoBehaviour
{
    public Material PMaterial;

    private int CurrentEffect;
    private int LastEffect;

    void Awake()
    {
        
        if (PMaterial != null)
        {
            PMaterial.EnableKeyword("_BLACKWHITE");
            PMaterial.EnableKeyword("_FOG");
            PMaterial.EnableKeyword("_PIXELATE");
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Draws source into destination using PMaterial's shader.
        Graphics.Blit(source, destination, PMaterial);
    }
}
