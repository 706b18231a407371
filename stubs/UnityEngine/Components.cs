// Stand-in for the Unity engine's built-in components, not the engine: it draws, plays and
// simulates nothing, and keeps only the state this project's scripts read and write.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ForceMode { Force, Impulse }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    // No particles are drawn or moved: the host sets particleCount, and the system's clock runs
    // while it plays.
    public class ParticleSystem : Component
    {
        bool m_playing, m_loop = true, m_emission = true;
        float m_duration = 5f;
        MinMaxCurve m_startDelay;
        float m_delay;

        public float time { get; private set; }
        public int particleCount { get; set; }
        public bool isPlaying => m_playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        // A stopped system starts again from time 0; a playing one goes on.
        public void Play()
        {
            if (m_playing) return;
            m_playing = true;
            time = 0f;
            // A delay between two constants is drawn anew on each play.
            m_delay = m_startDelay.mode == ParticleSystemCurveMode.TwoConstants
                ? Random.Range(m_startDelay.constantMin, m_startDelay.constant) : m_startDelay.constant;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        // The stand-in keeps each system on its own, so withChildren stops no other.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }

        // Playing, or with particles left.
        public bool IsAlive() => m_playing || particleCount > 0;

        // A system that does not loop stops playing once its start delay and duration have run.
        internal void Advance(float deltaTime)
        {
            if (!m_playing || !gameObject.activeInHierarchy) return;
            time += deltaTime;
            if (!m_loop && time >= m_delay + m_duration) m_playing = false;
        }

        // Modules write through to their system, as in the engine.
        public struct MainModule
        {
            readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) { m_system = system; }

            public bool loop { get => m_system.m_loop; set => m_system.m_loop = value; }
            public float duration { get => m_system.m_duration; set => m_system.m_duration = value; }
            public MinMaxCurve startDelay { get => m_system.m_startDelay; set => m_system.m_startDelay = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system) { m_system = system; }

            public bool enabled { get => m_system.m_emission; set => m_system.m_emission = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            // Between two constants, constant holds the upper one.
            public float constant, constantMin;

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constant = max;
            }

            public static implicit operator MinMaxCurve(float constant) =>
                new MinMaxCurve { mode = ParticleSystemCurveMode.Constant, constant = constant };
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    // Plays nothing aloud: a shot writes one line to the console and counts as playing for its
    // clip's length at its pitch.
    public class AudioSource : Behaviour
    {
        float m_endTime = float.NegativeInfinity;

        public bool playOnAwake = true;
        public float spatialBlend;
        public float volume = 1f;
        public float pitch = 1f;

        public bool isPlaying => Time.time < m_endTime;

        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log($"{name}: sound {clip.name} at pitch {pitch:F2}, volume {volume:F2}");
            m_endTime = Math.Max(m_endTime, Time.time + clip.length / Math.Abs(pitch));
        }
    }

    // No physics runs: a torque only adds to angularVelocity.
    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;

        public void AddTorque(Vector3 torque, ForceMode mode) =>
            angularVelocity += mode == ForceMode.Impulse ? torque : torque * Time.deltaTime;
    }

    // Renders nothing.
    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;

        // The stand-in has no tags: the first enabled camera on an active object is the main one.
        public static Camera main => EngineLoop.All<Camera>().Find(c => c.enabled && c.gameObject.activeInHierarchy);
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
