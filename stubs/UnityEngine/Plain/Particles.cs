// Stand-in of UnityEngine.ParticleSystem with the modules that the game sets (MainModule, EmissionModule,
// VelocityOverLifetimeModule) and MinMaxCurve/MinMaxGradient. It keeps what is set on it and returns it when read;
// no particle is emitted, simulated or drawn, so particleCount stays 0.
namespace UnityEngine
{
    /// <summary>
    /// Keeps particle-system settings as plain fields on the component. Each module property
    /// returns a small struct holding this system, and every get or set goes straight through to
    /// those fields, so a change made through one module value is seen through any other. Play and
    /// Stop only flip the playing flag, either on this system alone or on every system that
    /// GetComponentsInChildren returns.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        // module values sit in structs inside the system, so that Instantiate copies them
        internal struct MainData { public MinMaxCurve startSize, startLifetime, startSpeed; public float startSpeedMultiplier; public MinMaxGradient startColor; }
        internal MainData mainData = new MainData { startSize = 1f, startLifetime = 5f, startSpeed = 5f, startSpeedMultiplier = 5f, startColor = Color.white };
        internal MinMaxCurve rateOverTime = 10f;
        internal MinMaxCurve velocityX, velocityY, velocityZ;
        bool playing = true;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public int particleCount => 0;
        public bool isPlaying => playing;

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) p.playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) p.playing = false; }
        // there are no particles to clear or to move
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startSize { get => ps.mainData.startSize; set => ps.mainData.startSize = value; }
            public MinMaxCurve startLifetime { get => ps.mainData.startLifetime; set => ps.mainData.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.mainData.startSpeed; set { ps.mainData.startSpeed = value; ps.mainData.startSpeedMultiplier = value.constant; } }
            public float startSpeedMultiplier { get => ps.mainData.startSpeedMultiplier; set { ps.mainData.startSpeedMultiplier = value; ps.mainData.startSpeed = value; } }
            public MinMaxGradient startColor { get => ps.mainData.startColor; set => ps.mainData.startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve x { get => ps.velocityX; set => ps.velocityX = value; }
            public MinMaxCurve y { get => ps.velocityY; set => ps.velocityY = value; }
            public MinMaxCurve z { get => ps.velocityZ; set => ps.velocityZ = value; }
        }
    }
}
