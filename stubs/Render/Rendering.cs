// Stand-in for Unity's Material, Shader, renderers, Mesh, Light, RenderSettings and Graphics (not Unity's code):
// property stores written from what the game calls; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    // A name/id keyed store shared by Material and VisualEffect.
    internal class PropertyStore
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal void Set(int id, object v) => values[id] = v;
        internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal float GetF(int id) => values.TryGetValue(id, out var v) ? v switch { float f => f, int i => i, bool b => b ? 1 : 0, _ => 0f } : 0f;
        internal Vector4 GetV(int id) => values.TryGetValue(id, out var v) ? v switch { Vector4 a => a, Color c => c, Vector3 b => b, Vector2 d => d, _ => default } : default;
        internal void CopyFrom(PropertyStore o) { foreach (var kv in o.values) values[kv.Key] = kv.Value; }
        public bool Has(int id) => values.ContainsKey(id);
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly PropertyStore globals = new PropertyStore();
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        public static void SetGlobalFloat(string name, float value) => globals.Set(PropertyToID(name), value);
    }

    public class Material : Object
    {
        internal readonly PropertyStore store = new PropertyStore();
        public Shader shader;
        public Vector2 mainTextureOffset;
        public Material() { }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }
        public void CopyPropertiesFromMaterial(Material m)
        {
            shader = m.shader; store.CopyFrom(m.store);
            mainTextureOffset = m.mainTextureOffset;
        }
        static int Id(string n) => Shader.PropertyToID(n);
        /// <summary>
        /// Only tells whether a value was stored under this id, by a setter or by copying; Unity's
        /// HasProperty asks the material's shader instead, so a shader property that was never set
        /// here gives false.
        /// </summary>
        public bool HasProperty(int id) => store.Has(id);
        public void SetFloat(string n, float v) => store.Set(Id(n), v);
        public void SetFloat(int id, float v) => store.Set(id, v);
        public float GetFloat(string n) => store.GetF(Id(n));
        public float GetFloat(int id) => store.GetF(id);
        public void SetInt(string n, int v) => store.Set(Id(n), (float)v);
        public void SetColor(string n, Color v) => store.Set(Id(n), v);
        public void SetColor(int id, Color v) => store.Set(id, v);
        public Color GetColor(string n) => store.GetV(Id(n));
        public void SetVector(string n, Vector4 v) => store.Set(Id(n), v);
        public Vector4 GetVector(string n) => store.GetV(Id(n));
        public void SetTexture(string n, Texture t) => store.Set(Id(n), t);
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool[] _own = new bool[0];
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial { get => _shared.Length > 0 ? _shared[0] : null; set => sharedMaterials = new[] { value }; }
        /// <summary>
        /// Write-only in this stub, while Unity's sharedMaterials can also be read; setting it also
        /// forgets which slots already have their own copy.
        /// </summary>
        public Material[] sharedMaterials { set { _shared = (Material[])value.Clone(); _own = new bool[_shared.Length]; } }
        // Like Unity: the first access makes this renderer's own copy of each shared material.
        Material Own(int i)
        {
            if (!_own[i] && _shared[i] != null) { var src = _shared[i]; _shared[i] = new Material(src) { name = src.name + " (Instance)" }; }
            _own[i] = true;
            return _shared[i];
        }
        public Material material
        {
            get { if (_shared.Length == 0) sharedMaterial = new Material { name = "Default-Material" }; return Own(0); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _shared.Length; i++) Own(i); return (Material[])_shared.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < _own.Length; i++) _own[i] = true; }
        }
        protected internal override void OnComponentCloned(Component source)
        {
            var s = (Renderer)source;
            _shared = (Material[])s._shared.Clone(); _own = new bool[_shared.Length];
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, widthMultiplier = 1f;
        public AnimationCurve widthCurve = AnimationCurve.Linear(0, 1, 1, 1);
    }

    public class Mesh : Object { }

    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
    }

    public static class RenderSettings
    {
        public static float fogDensity = 0.01f;
        public static Material skybox;
    }

    public static class Graphics
    {
        /// <summary>
        /// Empty body: Unity draws the mesh once per matrix with GPU instancing, while this stub
        /// draws nothing and ignores every argument.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
