// Stand-in for the Universal Render Pipeline's types that the scripts use; a renderer, so nothing
// here renders: it only holds the camera's renderer and its features, and the lights' state.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour { }

    public class ScriptableRendererFeature : ScriptableObject { }

    public class ScriptableRenderer
    {
        // Protected, as in URP: PauseMenu reaches it by reflection.
        protected List<ScriptableRendererFeature> rendererFeatures { get; }
        public ScriptableRenderer(params ScriptableRendererFeature[] features) => rendererFeatures = features.ToList();
    }

    public class UniversalAdditionalCameraData : MonoBehaviour { public ScriptableRenderer scriptableRenderer; }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>();
    }
}
