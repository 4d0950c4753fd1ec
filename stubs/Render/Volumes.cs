// Stand-in for Unity's render-pipeline volume framework and URP's volume components (not Unity's code):
// profiles, components and parameters that keep what was set, written from what the game calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public class DebugUI { }

    public abstract class VolumeParameter
    {
        public bool overrideState;
        internal VolumeParameter Copy() => (VolumeParameter)MemberwiseClone();
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter(T value = default, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v, bool o = false) : base(v, o) { } }
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float v, float min, bool o = false) : base(v, o) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float v, float min, float max, bool o = false) : base(v, o) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public abstract class VolumeComponent : Object
    {
        public bool active = true;
        // A copy whose parameters are its own.
        internal VolumeComponent Copy()
        {
            var c = (VolumeComponent)Activator.CreateInstance(GetType());
            c.name = name; c.active = active;
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(VolumeParameter).IsAssignableFrom(f.FieldType) && f.GetValue(this) is VolumeParameter p) f.SetValue(c, p.Copy());
            return c;
        }
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // Takes the first component that is a T or derives from it; Unity's TryGet matches
            // only the exact type.
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
        internal VolumeProfile Copy()
        {
            var p = new VolumeProfile { name = name + "(Clone)" };
            foreach (var c in components) p.components.Add(c.Copy());
            return p;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile;
        VolumeProfile _instance;
        // Like Unity: reading profile gives this volume its own copy of the shared profile.
        public VolumeProfile profile
        {
            // With no sharedProfile this gives null, whereas Unity's getter then makes a new empty
            // profile.
            get { if (_instance == null && sharedProfile != null) _instance = sharedProfile.Copy(); return _instance; }
            set => _instance = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }
    public class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode> { public DepthOfFieldModeParameter(DepthOfFieldMode v, bool o = false) : base(v, o) { } }

    public class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f), intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
    }

    public class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f), clamp = new ClampedFloatParameter(0.05f, 0f, 0.2f);
    }

    public class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new MinFloatParameter(10f, 0f), gaussianEnd = new MinFloatParameter(30f, 0f), focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter gaussianMaxRadius = new ClampedFloatParameter(1f, 0.5f, 1.5f),
            aperture = new ClampedFloatParameter(5.6f, 1f, 32f), focalLength = new ClampedFloatParameter(50f, 1f, 300f);
    }

    // This game's chromatic aberration: a centre and a surrounding strength around a movable centre point.
    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensityCenter = new ClampedFloatParameter(0f, 0f, 1f), intensityAround = new ClampedFloatParameter(0f, 0f, 1f);
        public FloatParameter positionX = new FloatParameter(0f), positionY = new FloatParameter(0f);
    }

    public class Vignette : VolumeComponent { }
    public class ColorAdjustments : VolumeComponent { }
    public class ShadowsMidtonesHighlights : VolumeComponent { }
    public class SplitToning : VolumeComponent { }
}
