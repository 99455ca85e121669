using UnityEngine;

/// <summary>
/// One preset of the CRT feature's look. PauseMenu swaps presets by copying one onto the feature,
/// so the feature itself keeps no list of looks.
/// </summary>
public class CRTSettings : ScriptableObject
{
    [Header("Screen")]
    [Tooltip("How far the screen curves at its edges.")]
    public float screenBend;
    [Tooltip("Darkness of the scanlines.")]
    public float scanlinesStrength;

    [Header("Signal")]
    [Tooltip("Opacity of the static noise.")]
    public float noiseAlpha;
    [Tooltip("Size of the dark vignette around the edges.")]
    public float vignetteSize;
    public float brightness;

    public void ApplyTo(CRTFilter.CRTRendererFeature feature)
    {
        feature.screenBend        = screenBend;
        feature.scanlinesStrength = scanlinesStrength;
        feature.noiseAlpha        = noiseAlpha;
        feature.vignetteSize      = vignetteSize;
        feature.brightness        = brightness;
    }
}
