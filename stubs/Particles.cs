// Stand-in for Unity's particle system: nothing is drawn; particles are counted, born by Emit and by the
// emission rate while playing, and die after their lifetime, all worked out from Time.time when read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local
    }

    public enum ParticleSystemScalingMode
    {
        Local
    }

    public enum ParticleSystemShapeType
    {
        Box
    }

    public enum ParticleSystemRenderMode
    {
        Stretch
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Deaths in Time.time of the living particles.
        private readonly List<float> deaths = new List<float>();
        private float simulatedTo;
        private float emissionCarry;

        private bool loop = true;
        private bool playOnAwake = true;
        private ParticleSystemSimulationSpace simulationSpace;
        private ParticleSystemScalingMode scalingMode;
        private int maxParticles = 1000;
        private MinMaxCurve startLifetime = 5f;
        private MinMaxCurve startSpeed = 5f;
        private MinMaxCurve startSize = 1f;
        private MinMaxGradient startColor = Color.white;
        private MinMaxCurve gravityModifier = 0f;
        private bool shapeEnabled = true;
        private ParticleSystemShapeType shapeType;
        private Vector3 shapeScale = Vector3.one;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;
        private bool velocityEnabled;
        private ParticleSystemSimulationSpace velocitySpace;
        private MinMaxCurve velocityX;
        private MinMaxCurve velocityY;
        private MinMaxCurve velocityZ;
        private bool colorEnabled;
        private MinMaxGradient lifetimeColor = Color.white;

        /// <summary>
        /// isPlaying turns true only in Play and never back, so playOnAwake and loop change nothing
        /// here, whereas Unity starts a system that has playOnAwake when it wakes and ends emission
        /// of a non-looping one after its duration.
        /// </summary>
        public bool isPlaying { get; private set; }

        public int particleCount
        {
            get
            {
                Simulate();
                return deaths.Count;
            }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public void Play()
        {
            Simulate();
            isPlaying = true;
        }

        public void Emit(EmitParams emitParams, int count)
        {
            Simulate();
            for (int i = 0; i < count; i++)
            {
                // Of the EmitParams only startLifetime is used; position, velocity, colour and
                // size are dropped, while Unity gives each new particle those values.
                Add(Time.time, emitParams.lifetimeSet ? emitParams.startLifetime : startLifetime.Sample());
            }
        }

        private void Add(float birth, float lifetime)
        {
            if (deaths.Count < maxParticles)
            {
                deaths.Add(birth + lifetime);
            }
        }

        // Brings the particles up to Time.time: the rate's births since the last look, then the deaths.
        private void Simulate()
        {
            float now = Time.time;
            if (now < simulatedTo)
            {
                simulatedTo = now;
            }

            float rate = rateOverTime.constant;
            if (isPlaying && emissionEnabled && rate > 0f)
            {
                float due = emissionCarry + (now - simulatedTo) * rate;
                int births = (int)due;
                for (int i = 1; i <= births; i++)
                {
                    float birth = simulatedTo + (i - emissionCarry) / rate;
                    deaths.RemoveAll(d => d <= birth);
                    Add(birth, startLifetime.Sample());
                }

                emissionCarry = due - births;
            }

            simulatedTo = now;
            deaths.RemoveAll(d => d <= now);
        }

        public struct EmitParams
        {
            private float lifetime;

            internal bool lifetimeSet { get; private set; }

            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }

            public float startLifetime
            {
                get => lifetime;
                set
                {
                    lifetime = value;
                    lifetimeSet = true;
                }
            }
        }

        // One value, or a range that each particle draws from.
        public struct MinMaxCurve
        {
            private readonly float low;
            private readonly float high;

            public MinMaxCurve(float constant) : this(constant, constant)
            {
            }

            public MinMaxCurve(float min, float max)
            {
                low = min;
                high = max;
            }

            // A range reads as its middle.
            public float constant => (low + high) * 0.5f;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            internal float Sample() => Random.Range(low, high);
        }

        public struct MinMaxGradient
        {
            // Nothing is drawn, so the colours are not kept.
            public MinMaxGradient(Color color)
            {
            }

            public MinMaxGradient(Gradient gradient)
            {
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // The modules hold their system and write through to it, as Unity's do.
        public struct MainModule
        {
            private readonly ParticleSystem s;

            internal MainModule(ParticleSystem system)
            {
                s = system;
            }

            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;

            internal EmissionModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled
            {
                get => s.emissionEnabled;
                set
                {
                    s.Simulate();
                    s.emissionEnabled = value;
                }
            }

            public MinMaxCurve rateOverTime
            {
                get => s.rateOverTime;
                set
                {
                    s.Simulate();
                    s.rateOverTime = value;
                }
            }
        }

        /// <summary>
        /// Shape, velocity-over-lifetime and colour-over-lifetime settings are only stored, and
        /// since nothing moves or is drawn they never affect the particles, unlike Unity, where
        /// they place, steer and colour each one.
        /// </summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem s;

            internal ShapeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem s;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled { get => s.velocityEnabled; set => s.velocityEnabled = value; }
            public ParticleSystemSimulationSpace space { get => s.velocitySpace; set => s.velocitySpace = value; }
            public MinMaxCurve x { get => s.velocityX; set => s.velocityX = value; }
            public MinMaxCurve y { get => s.velocityY; set => s.velocityY = value; }
            public MinMaxCurve z { get => s.velocityZ; set => s.velocityZ = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                s = system;
            }

            public bool enabled { get => s.colorEnabled; set => s.colorEnabled = value; }
            public MinMaxGradient color { get => s.lifetimeColor; set => s.lifetimeColor = value; }
        }
    }
}
