// Stand-in for Unity's VFX Graph component (UnityEngine.VFX.VisualEffect, not Unity's code): an exposed-property
// store plus play/event state, written from what the game calls. No particles are simulated.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        internal PropertyStore store = new PropertyStore();
        public float playRate = 1f;
        public bool isPlaying { get; private set; } = true;
        public int reinitCount { get; private set; }
        public readonly List<string> sentEvents = new List<string>();
        public string lastEvent => sentEvents.Count > 0 ? sentEvents[sentEvents.Count - 1] : null;

        protected internal override void OnComponentCloned(Component source) { store = new PropertyStore(); store.CopyFrom(((VisualEffect)source).store); }
        static int Id(string n) => Shader.PropertyToID(n);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Reinit() { reinitCount++; isPlaying = true; }
        public void SendEvent(string eventName) { sentEvents.Add(eventName); isPlaying = true; }

        public void SetFloat(string n, float v) => store.Set(Id(n), v);
        public void SetFloat(int id, float v) => store.Set(id, v);
        public float GetFloat(string n) => store.Get<float>(Id(n));
        public float GetFloat(int id) => store.Get<float>(id);
        public void SetInt(string n, int v) => store.Set(Id(n), v);
        public void SetInt(int id, int v) => store.Set(id, v);
        public int GetInt(string n) => store.Get<int>(Id(n));
        public void SetBool(string n, bool v) => store.Set(Id(n), v);
        public void SetBool(int id, bool v) => store.Set(id, v);
        public bool GetBool(string n) => store.Get<bool>(Id(n));
        public void SetVector2(string n, Vector2 v) => store.Set(Id(n), v);
        public void SetVector2(int id, Vector2 v) => store.Set(id, v);
        public Vector2 GetVector2(string n) => store.Get<Vector2>(Id(n));
        public void SetVector3(string n, Vector3 v) => store.Set(Id(n), v);
        public void SetVector3(int id, Vector3 v) => store.Set(id, v);
        public Vector3 GetVector3(string n) => store.Get<Vector3>(Id(n));
        public Vector3 GetVector3(int id) => store.Get<Vector3>(id);
        public void SetVector4(string n, Vector4 v) => store.Set(Id(n), v);
        public void SetVector4(int id, Vector4 v) => store.Set(id, v);
        public Vector4 GetVector4(string n) => store.Get<Vector4>(Id(n));
        public void SetGradient(string n, Gradient g) => store.Set(Id(n), g);
        public void SetGradient(int id, Gradient g) => store.Set(id, g);
        public Gradient GetGradient(string n) => store.Get<Gradient>(Id(n));
    }
}
