/*
 * Holds a copy of Unity's global RenderSettings values for ambient light, fog and skybox.
 * ConstructFromScene copies the current eight values in, and ApplyRenderSettings writes the same
 * eight back out.
 */
using UnityEngine;

public class RenderSettingsDef : MonoBehaviour
{
    public Color ambientLight;
    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public Material skybox;
    public float fogEndDistance;
    public FogMode fogMode;
    public float fogStartDistance;

    /// <summary>
    /// Can be run from the component's context menu in the inspector to capture the open scene's
    /// current settings.
    /// </summary>
    [ContextMenu("Construct From Scene")]
    public void ConstructFromScene()
    {
        ambientLight = RenderSettings.ambientLight;
        fog = RenderSettings.fog;
        fogColor = RenderSettings.fogColor;
        fogDensity = RenderSettings.fogDensity;
        skybox = RenderSettings.skybox;
        fogEndDistance = RenderSettings.fogEndDistance;
        fogMode = RenderSettings.fogMode;
        fogStartDistance = RenderSettings.fogStartDistance;
    }
    /// <summary>
    /// Overwrites the global render settings of the active scene, not anything local to this
    /// object.
    /// </summary>
    public void ApplyRenderSettings()
    {
        RenderSettings.ambientLight = ambientLight;
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.skybox = skybox;
        RenderSettings.fogEndDistance = fogEndDistance;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogStartDistance = fogStartDistance;
    }
}
