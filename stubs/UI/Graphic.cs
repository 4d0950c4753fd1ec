// Stand-in for Unity UI's Graphic, MaskableGraphic, Image and RawImage (not Unity's code): written from what the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material _defaultMaterial;
        public static Material defaultGraphicMaterial => _defaultMaterial != null ? _defaultMaterial : (_defaultMaterial = new Material { name = "Default UI Material" });

        Material _material;
        public Color color = Color.white;
        public bool raycastTarget = true;

        public virtual Material material { get => _material != null ? _material : defaultGraphicMaterial; set { _material = value; SetMaterialDirty(); } }

        // The material after every enabled IMaterialModifier on this object changed it.
        public virtual Material materialForRendering
        {
            get
            {
                var m = material;
                foreach (var mod in GetComponents<IMaterialModifier>())
                    if (!(mod is Behaviour b) || b.enabled) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Unity only queues the graphic for a later canvas rebuild here; this stub hands
        /// materialForRendering to the CanvasRenderer at once.
        /// </summary>
        public virtual void SetMaterialDirty() { var cr = canvasRenderer; if (cr != null) cr.SetMaterial(materialForRendering, 0); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;
        public bool fillClockwise = true;
        float _fillAmount = 1f;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
}
