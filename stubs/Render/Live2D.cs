// Stand-in for Live2D Cubism's Unity components (not Live2D's code): value holders written from what the game calls.
// A model's parameters and parts are the CubismParameter / CubismPart components below it, as in the SDK's prefabs.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismParameter : MonoBehaviour
    {
        public string Id;
        public float Value, MinimumValue, MaximumValue;
    }

    public class CubismPart : MonoBehaviour
    {
        public string Id;
        public float Opacity = 1f;
    }

    public class CubismModel : MonoBehaviour
    {
        public CubismParameter[] Parameters => GetComponentsInChildren<CubismParameter>(true);
        public CubismPart[] Parts => GetComponentsInChildren<CubismPart>(true);
    }

    public static class CubismFindExtensions
    {
        public static CubismParameter FindById(this CubismParameter[] self, string id) { foreach (var p in self) if (p.Id == id) return p; return null; }
        public static CubismPart FindById(this CubismPart[] self, string id) { foreach (var p in self) if (p.Id == id) return p; return null; }
    }
}

namespace Live2D.Cubism.Framework.MouthMovement
{
    // The game only imports this namespace.
    public class CubismMouthController : MonoBehaviour { }
}
