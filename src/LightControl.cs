/*
 * While running inside the editor, including play mode started there, copies the slider values
 * each frame onto the directional light and the scene ambient intensity. While TurnLightsOff is
 * set it zeroes both instead.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightControl : MonoBehaviour
{
    public Light DirLightRef;
    public Color32 AmbColor;
    [Range(0, 10)]
    public float DirLightValue;
    [Range(0, 8)]
    public float AmbLightValue;
    [Range(-1, 2)]
    public float DARelValue;
    float LastDirLightValue;
    float LastAmbLightValue;
    float LastDARelValue;
    float DefAmbFactor;
    public bool TurnLightsOff;

    void Update()
    {

        if (Application.isEditor)
        {
            if (TurnLightsOff)
            {
                LastDirLightValue = DirLightValue;
                LastAmbLightValue = AmbLightValue;

                DirLightRef.intensity = 0;
                RenderSettings.ambientIntensity = 0;
            }
            else
            {
                // Float division does not throw, so an ambient slider of 0 makes this infinity
                // rather than an error.
                DefAmbFactor = DirLightValue / AmbLightValue;
                LastDirLightValue = DirLightValue;
                LastAmbLightValue = AmbLightValue;
                DirLightRef.intensity = DirLightValue;
                RenderSettings.ambientIntensity = AmbLightValue;

            }
        }
    }
}
