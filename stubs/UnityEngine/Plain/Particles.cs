// Stand-in of UnityEngine.ParticleSystem with the modules that the game sets (MainModule, EmissionModule,
// VelocityOverLifetimeModule) and MinMaxCurve/MinMaxGradient. It keeps what is set on it and returns it when read;
// no particle is emitted or drawn, so particleCount stays 0.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        // module values live in structs inside the system, so that Instantiate copies them
        internal struct MainData { public MinMaxCurve startSize, startLifetime, startSpeed; public float startSizeMultiplier, startLifetimeMultiplier, startSpeedMultiplier; public MinMaxGradient startColor; public bool loop; public float duration, simulationSpeed; }
        internal struct EmissionData { public bool enabled; public MinMaxCurve rateOverTime, rateOverDistance; }
        internal struct VelocityData { public bool enabled; public MinMaxCurve x, y, z; }

        internal MainData mainData = new MainData { startSize = 1f, startLifetime = 5f, startSpeed = 5f, startSizeMultiplier = 1f, startLifetimeMultiplier = 5f, startSpeedMultiplier = 5f, startColor = Color.white, loop = true, duration = 5f, simulationSpeed = 1f };
        internal EmissionData emissionData = new EmissionData { enabled = true, rateOverTime = 10f };
        internal VelocityData velocityData;
        bool playing = true, paused;
        float time0;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public int particleCount => 0;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public bool isEmitting => playing && !paused;
        public float time { get => time0; set => time0 = value; }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { p.playing = true; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) { p.playing = false; p.paused = false; } }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p.paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        // advances the clock only: there are no particles to move
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var p in Systems(withChildren)) { p.time0 = restart ? t : p.time0 + t; p.playing = true; p.paused = true; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = 0f; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public float Evaluate(float time) => constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) { this.color = color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { color = max; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startSize { get => ps.mainData.startSize; set { ps.mainData.startSize = value; ps.mainData.startSizeMultiplier = value.constant; } }
            public float startSizeMultiplier { get => ps.mainData.startSizeMultiplier; set => ps.mainData.startSizeMultiplier = value; }
            public MinMaxCurve startLifetime { get => ps.mainData.startLifetime; set { ps.mainData.startLifetime = value; ps.mainData.startLifetimeMultiplier = value.constant; } }
            public float startLifetimeMultiplier { get => ps.mainData.startLifetimeMultiplier; set => ps.mainData.startLifetimeMultiplier = value; }
            public MinMaxCurve startSpeed { get => ps.mainData.startSpeed; set { ps.mainData.startSpeed = value; ps.mainData.startSpeedMultiplier = value.constant; } }
            public float startSpeedMultiplier { get => ps.mainData.startSpeedMultiplier; set => ps.mainData.startSpeedMultiplier = value; }
            public MinMaxGradient startColor { get => ps.mainData.startColor; set => ps.mainData.startColor = value; }
            public bool loop { get => ps.mainData.loop; set => ps.mainData.loop = value; }
            public float duration { get => ps.mainData.duration; set => ps.mainData.duration = value; }
            public float simulationSpeed { get => ps.mainData.simulationSpeed; set => ps.mainData.simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionData.enabled; set => ps.emissionData.enabled = value; }
            public MinMaxCurve rateOverTime { get => ps.emissionData.rateOverTime; set => ps.emissionData.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => ps.emissionData.rateOverTime.constant; set { var c = ps.emissionData.rateOverTime; c.constant = value; ps.emissionData.rateOverTime = c; } }
            public MinMaxCurve rateOverDistance { get => ps.emissionData.rateOverDistance; set => ps.emissionData.rateOverDistance = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.velocityData.enabled; set => ps.velocityData.enabled = value; }
            public MinMaxCurve x { get => ps.velocityData.x; set => ps.velocityData.x = value; }
            public MinMaxCurve y { get => ps.velocityData.y; set => ps.velocityData.y = value; }
            public MinMaxCurve z { get => ps.velocityData.z; set => ps.velocityData.z = value; }
        }
    }
}
