// Stand-in for Unity's ParticleSystem (not Unity's code): the modules the game touches write through to the
// system's own settings; play state is recorded. No particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystem : Component
    {
        MinMaxCurve _startSpeed = 5f, _velX, _velY, _velZ;
        MinMaxGradient _startColor = Color.white;
        public bool isPlaying { get; private set; } = true;
        /// <summary>
        /// Play and Stop only set this system's flag; Unity's versions also act on child particle
        /// systems by default.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }

        public MainModule main => new MainModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem p) { ps = p; }
            public MinMaxCurve startSpeed { get => ps._startSpeed; set => ps._startSpeed = value; }
            public MinMaxGradient startColor { get => ps._startColor; set => ps._startColor = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem p) { ps = p; }
            /// <summary>
            /// The value is dropped, so the module has no on or off state here, unlike Unity, where
            /// this switches velocity over lifetime.
            /// </summary>
            public bool enabled { set { } }
            public MinMaxCurve x { get => ps._velX; set => ps._velX = value; }
            public MinMaxCurve y { get => ps._velY; set => ps._velY = value; }
            public MinMaxCurve z { get => ps._velZ; set => ps._velZ = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public AnimationCurve curveMin, curveMax;
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float constant => constantMax;
            public AnimationCurve curve => curveMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public Color color => colorMax;
            public Gradient gradient => gradientMax;
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
