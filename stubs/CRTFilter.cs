// Stand-in for the CRT Filter renderer feature, a renderer: it holds the look's parameters that
// CRTSettings copies onto it and renders nothing.
using UnityEngine.Rendering.Universal;

namespace CRTFilter
{
    public class CRTRendererFeature : ScriptableRendererFeature
    {
        public float screenBend, scanlinesStrength, noiseAlpha, vignetteSize, brightness;
    }
}
