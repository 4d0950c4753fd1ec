// Stand-in for Unity's VFX Graph component (UnityEngine.VFX.VisualEffect, not Unity's code): an exposed-property
// store, written from what the game calls. No particles are simulated.

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        internal PropertyStore store = new PropertyStore();
        public float playRate = 1f;

        protected internal override void OnComponentCloned(Component source) { store = new PropertyStore(); store.CopyFrom(((VisualEffect)source).store); }
        static int Id(string n) => Shader.PropertyToID(n);
        /// <summary>
        /// Reinit and SendEvent have empty bodies here: Unity's restart the effect and trigger the
        /// named graph event.
        /// </summary>
        public void Reinit() { }
        public void SendEvent(string eventName) { }

        public void SetFloat(string n, float v) => store.Set(Id(n), v);
        public void SetFloat(int id, float v) => store.Set(id, v);
        public float GetFloat(string n) => store.Get<float>(Id(n));
        public float GetFloat(int id) => store.Get<float>(id);
        public void SetInt(string n, int v) => store.Set(Id(n), v);
        public void SetBool(string n, bool v) => store.Set(Id(n), v);
        public void SetBool(int id, bool v) => store.Set(id, v);
        public void SetVector2(int id, Vector2 v) => store.Set(id, v);
        public void SetVector3(string n, Vector3 v) => store.Set(Id(n), v);
        public void SetVector3(int id, Vector3 v) => store.Set(id, v);
        public Vector3 GetVector3(string n) => store.Get<Vector3>(Id(n));
        public Vector3 GetVector3(int id) => store.Get<Vector3>(id);
        public void SetVector4(string n, Vector4 v) => store.Set(Id(n), v);
        public void SetGradient(string n, Gradient g) => store.Set(Id(n), g);
    }
}
