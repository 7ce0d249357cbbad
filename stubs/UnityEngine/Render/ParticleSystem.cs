// Stand-in for the Unity engine, written for this game (AlneLin lunar base): ParticleSystem (modules write through to the system), ParticleSystemRenderer, Gradient; no particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4 }
    public enum ParticleSystemRenderMode { Billboard = 0, Mesh = 4 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = Sorted(value, k => k.time); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = Sorted(value, k => k.time); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var copy = keys != null ? (T[])keys.Clone() : new T[0];
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private ParticleSystemRenderMode m_RenderMode = ParticleSystemRenderMode.Billboard;
        [SerializeField] private Mesh m_Mesh;

        public ParticleSystemRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float constant) => constantMin = constantMax = constant;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        internal sealed class MainData
        {
            public bool playOnAwake = true;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public bool startRotation3D;
            public MinMaxCurve startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f;
        }

        [Serializable]
        internal sealed class ShapeData
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 rotation;
            public float angle = 25f;
            public float radius = 1f;
        }

        [Serializable]
        internal sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
        }

        [Serializable]
        internal sealed class ColorData
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public struct MainModule
        {
            private readonly MainData d;
            internal MainModule(MainData data) => d = data;

            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public bool startRotation3D { get => d.startRotation3D; set => d.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => d.startRotationX; set => d.startRotationX = value; }
            public MinMaxCurve startRotationY { get => d.startRotationY; set => d.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => d.startRotationZ; set => d.startRotationZ = value; }
        }

        public struct ShapeModule
        {
            private readonly ShapeData d;
            internal ShapeModule(ShapeData data) => d = data;

            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public Vector3 rotation { get => d.rotation; set => d.rotation = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float radius { get => d.radius; set => d.radius = value; }
        }

        public struct EmissionModule
        {
            private readonly EmissionData d;
            internal EmissionModule(EmissionData data) => d = data;

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorData d;
            internal ColorOverLifetimeModule(ColorData data) => d = data;

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        [SerializeField] private MainData m_Main = new MainData();
        [SerializeField] private ShapeData m_Shape = new ShapeData();
        [SerializeField] private EmissionData m_Emission = new EmissionData();
        [SerializeField] private ColorData m_ColorOverLifetime = new ColorData();
        [NonSerialized] private bool m_Playing;

        public MainModule main => new MainModule(m_Main);
        public ShapeModule shape => new ShapeModule(m_Shape);
        public EmissionModule emission => new EmissionModule(m_Emission);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(m_ColorOverLifetime);

        /// <summary>
        /// Starts false and only Play sets it, so main.playOnAwake has no effect in this stub,
        /// unlike Unity, where a system with playOnAwake starts playing when its object becomes
        /// active.
        /// </summary>
        public bool isPlaying => m_Playing;

        public void Play(bool withChildren = true)
        {
            foreach (var system in Affected(withChildren))
                system.m_Playing = true;
        }

        /// <summary>
        /// stopBehavior is ignored: with no particles to clear, StopEmitting and
        /// StopEmittingAndClear both only clear the playing flag.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var system in Affected(withChildren))
                system.m_Playing = false;
        }

        private ParticleSystem[] Affected(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
