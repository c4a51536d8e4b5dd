// Unity API'sinin yerine geçen düz kütüphane (stand-in): parçacık sistemi ve ses. Hiçbir şey çizilmez ve
// çalınmaz: ParticleSystem salınan parçacıkları ömürleri boyunca sayar (en çok maxParticles), AudioSource
// klibin süresince çalıyor görünür.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4 }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class AnimationCurve
    {
        public float t0, v0, t1, v1;
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve { t0 = t0, v0 = v0, t1 = t1, v1 = v1 };
    }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color c, float t) { color = c; time = t; }
    }
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float a, float t) { alpha = a; time = t; }
    }
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] r, GradientAlphaKey[] a) { colorKeys = r; alphaKeys = a; }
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
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float sabit) { constantMin = constantMax = sabit; curve = null; }
            public MinMaxCurve(float en, float ust) { constantMin = en; constantMax = ust; curve = null; }
            public MinMaxCurve(float carpan, AnimationCurve egri) { constantMin = constantMax = carpan; curve = egri; }
            public static implicit operator MinMaxCurve(float f) => new MinMaxCurve(f);
        }
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g };
        }
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public bool applyShapeToPosition { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct MainModule
        {
            internal ParticleSystem s;
            public bool loop { get => s.dongu; set => s.dongu = value; }
            public bool playOnAwake { get => s.kendiBaslar; set => s.kendiBaslar = value; }
            public MinMaxCurve startLifetime { get => s.omur; set => s.omur = value; }
            public MinMaxCurve startSize { get => s.boy; set => s.boy = value; }
            public MinMaxCurve startSpeed { get => s.hiz; set => s.hiz = value; }
            public MinMaxCurve startRotation { get => s.donus; set => s.donus = value; }
            public MinMaxCurve gravityModifier { get => s.yercekimi; set => s.yercekimi = value; }
            public int maxParticles { get => s.enCok; set => s.enCok = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.uzay; set => s.uzay = value; }
        }
        public struct EmissionModule { internal ParticleSystem s; public bool enabled { get => s.salim; set => s.salim = value; } }
        public struct ShapeModule
        {
            internal ParticleSystem s;
            public ParticleSystemShapeType shapeType { get => s.sekil; set => s.sekil = value; }
            public float radius { get => s.yaricap; set => s.yaricap = value; }
        }
        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.renkAcik; set => s.renkAcik = value; }
            public MinMaxGradient color { get => s.renk; set => s.renk = value; }
        }
        public struct SizeOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.boyAcik; set => s.boyAcik = value; }
            public MinMaxCurve size { get => s.boyEgri; set => s.boyEgri = value; }
        }
        public struct VelocityOverLifetimeModule { internal ParticleSystem s; public bool enabled { get => s.hizAcik; set => s.hizAcik = value; } }
        public struct LimitVelocityOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.sinirAcik; set => s.sinirAcik = value; }
            public float dampen { get => s.sonum; set => s.sonum = value; }
            public MinMaxCurve limit { get => s.sinir; set => s.sinir = value; }
        }

        bool dongu = true, kendiBaslar = true, salim = true, renkAcik, boyAcik, hizAcik, sinirAcik, oynuyor;
        MinMaxCurve omur = 5f, boy = 1f, hiz = 5f, donus, yercekimi, boyEgri = 1f, sinir = 1f;
        int enCok = 1000;
        float yaricap = 1f, sonum;
        ParticleSystemSimulationSpace uzay;
        ParticleSystemShapeType sekil = ParticleSystemShapeType.Cone;
        MinMaxGradient renk;
        List<float> olum = new List<float>();

        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { s = this };
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { s = this };
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { s = this };
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule { s = this };

        internal override void Kopyalandi() { olum = new List<float>(); }

        public bool isPlaying => oynuyor;
        /// <summary>
        /// Play only raises the playing flag, so no particles appear until Emit is called, and
        /// emission, loop and duration have no effect here; in Unity, Play spawns particles over
        /// time while emission is enabled, and a non-looping system stops playing by itself.
        /// </summary>
        public void Play() { oynuyor = true; }
        /// <summary>
        /// The children flag is ignored, so only this system stops, unlike Unity, which also stops
        /// child systems when it is true.
        /// </summary>
        public void Stop(bool cocuklar = true, ParticleSystemStopBehavior nasil = ParticleSystemStopBehavior.StopEmitting)
        {
            oynuyor = false;
            if (nasil == ParticleSystemStopBehavior.StopEmittingAndClear) olum.Clear();
        }

        /// Ömrü dolmamış parçacık sayısı.
        public int particleCount { get { Temizle(); return olum.Count; } }
        void Temizle() => olum.RemoveAll(t => t <= Time.time);

        /// <summary>
        /// Each particle is only a death time drawn from the constant lifetime range; the position
        /// and colour in p and any lifetime curve are ignored, while Unity spawns real particles
        /// with them.
        /// </summary>
        public void Emit(EmitParams p, int adet)
        {
            Temizle();
            for (int i = 0; i < adet && olum.Count < enCok; i++)
                olum.Add(Time.time + Random.Range(omur.constantMin, omur.constantMax));
        }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string ad, int ornek, int kanal, int frekans, bool akis) =>
            new AudioClip { name = ad, samples = ornek, channels = kanal, frequency = frekans };
        /// Ses çıkışı olmadığından örnekler saklanmaz.
        public bool SetData(float[] veri, int kayma) => veri != null;
    }

    public sealed class AudioSource : Behaviour
    {
        float bas;
        bool caliyor;
        public AudioClip clip { get; set; }
        /// <summary>
        /// Any value is kept as set, unlike Unity, which clamps volume to the 0 to 1 range.
        /// </summary>
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public void Play() { caliyor = clip != null; bas = Time.time; }
        public void Stop() { caliyor = false; }
        /// Döngüde sürekli; değilse klibin (perdeye göre) süresi bitene dek çalıyor sayılır.
        public bool isPlaying => caliyor && (loop || Time.time - bas < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
