// Stand-in for UnityEngine.ParticleSystem, its modules and ParticleSystemRenderer: held only. The settings are kept
// and the playing state follows Play, Pause and Stop; no particle is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;
            [SerializeField] private AnimationCurve m_Curve;

            public MinMaxCurve(float constant) : this(constant, constant) { }

            public MinMaxCurve(float min, float max)
            {
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_Curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_ConstantMin = m_ConstantMax = multiplier;
                m_Curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private Color m_Color;
            [SerializeField] private Gradient m_Gradient;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { m_Color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { m_Color = Color.white, m_Gradient = gradient };
        }

        [Serializable]
        public class MainModule
        {
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
        }

        [Serializable]
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        [Serializable]
        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f;
            public float radius = 1f;
        }

        [Serializable]
        public class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        [Serializable]
        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private MainModule m_Main = new MainModule();
        [SerializeField] private EmissionModule m_Emission = new EmissionModule();
        [SerializeField] private ShapeModule m_Shape = new ShapeModule();
        [SerializeField] private SizeOverLifetimeModule m_SizeOverLifetime = new SizeOverLifetimeModule();
        [SerializeField] private ColorOverLifetimeModule m_ColorOverLifetime = new ColorOverLifetimeModule();
        private bool? playing;

        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public ShapeModule shape => m_Shape;
        public SizeOverLifetimeModule sizeOverLifetime => m_SizeOverLifetime;
        public ColorOverLifetimeModule colorOverLifetime => m_ColorOverLifetime;

        /// <summary>A system that plays on awake plays from its creation until stopped.</summary>
        public bool isPlaying => playing ?? m_PlayOnAwake;

        public void Play(bool withChildren = true) => Set(true, withChildren);
        /// <summary>
        /// Pause leaves the same state as Stop here, whereas Unity keeps a paused system's time so
        /// Play resumes it, and a stopped one restarts.
        /// </summary>
        public void Pause(bool withChildren = true) => Set(false, withChildren);

        /// <summary>
        /// stopBehavior is ignored; in Unity it decides whether live particles are cleared, and
        /// none exist here.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
            => Set(false, withChildren);

        private void Set(bool value, bool withChildren)
        {
            if (!withChildren) playing = value;
            else foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = value;
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
