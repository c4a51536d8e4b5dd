/*
 * Creates every visual effect from code in Awake: four particle systems, a pool of 160 fragment
 * objects and four point lights. Awake also publishes the instance through O. Callers trigger
 * dust, smoke, sparks, fire, fragments or a light flash, or Patlama for all of them at once.
 * Particle systems are fed only through Emit. Fragments and lights are animated by hand in Update
 * and returned to their pools when their time ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Olayların görünür kısmı: patlama anı, kıvılcım, kül bulutu, ışık,
    /// kaya parçaları. Diğer kod buradan çağırır; efekt prefabı sonradan yerine
    /// konabilsin diye tek kapı olarak kalır (Efektler.O).
    /// Tüm parçacıklar tek bir havuzdadır — hiçbir şey newlenmez.
    /// </summary>
    public class Efektler : MonoBehaviour
    {
        public static Efektler O { get; private set; }

        public Mesh[] parcaMesh;
        public Material[] parcaMalz;
        public Material tozMalz, kivilcimMalz;

        ParticleSystem toz, kivilcim, ates, duman;

        /// <summary>
        /// A pooled fragment with velocity, spin in degrees per second, elapsed life, total life
        /// and base scale.
        /// </summary>
        class Parca
        {
            public Transform t;
            public MeshFilter mf;
            public MeshRenderer mr;
            public Vector3 hiz, donus;
            public float omur, sure, olcek;
        }
        readonly List<Parca> parcalar = new List<Parca>();
        /// <summary>
        /// bosta holds idle fragments and parcalar the flying ones; each fragment is in exactly one
        /// of them.
        /// </summary>
        readonly Stack<Parca> bosta = new Stack<Parca>();

        /// <summary>
        /// A flash light slot. Because a new slot has t and sure both 0, it already counts as free.
        /// </summary>
        class Parlama { public Light l; public float guc, sure, t; }
        readonly List<Parlama> isiklar = new List<Parlama>();

        void Awake()
        {
            O = this;
            toz = Sistem("EfToz", tozMalz, 1.2f, 3.2f, 0.8f, 2.6f, 0.5f, 3f, -0.03f, 800, false);
            duman = Sistem("EfDuman", tozMalz, 2.5f, 5f, 2f, 4.5f, 0.6f, 2.4f, -0.05f, 300, false);
            kivilcim = Sistem("EfKivilcim", kivilcimMalz, 0.3f, 0.9f, 0.03f, 0.09f, 4f, 13f, 1.4f, 600, true);
            ates = Sistem("EfAtes", kivilcimMalz, 0.25f, 0.6f, 1.2f, 3.2f, 1f, 6f, -0.2f, 200, false);
            // Sparks are drawn stretched along their velocity, which gives them streaks instead of
            // round dots.
            var kr = kivilcim.GetComponent<ParticleSystemRenderer>();
            kr.renderMode = ParticleSystemRenderMode.Stretch;
            kr.velocityScale = 0.05f;
            kr.lengthScale = 1.4f;

            for (int i = 0; i < 160; i++)
            {
                var go = new GameObject("EfParca");
                go.transform.SetParent(transform, false);
                var p = new Parca { t = go.transform, mf = go.AddComponent<MeshFilter>(), mr = go.AddComponent<MeshRenderer>() };
                p.mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                go.SetActive(false);
                bosta.Push(p);
            }
            for (int i = 0; i < 4; i++)
            {
                var go = new GameObject("EfIsik");
                go.transform.SetParent(transform, false);
                var l = go.AddComponent<Light>();
                l.type = LightType.Point;
                l.shadows = LightShadows.None;
                l.enabled = false;
                isiklar.Add(new Parlama { l = l });
            }
        }

        /// <summary>
        /// Builds a world-space, non-looping particle system with emission turned off. The
        /// arguments are min/max lifetime (o0, o1), size (b0, b1) and speed (h0, h1), plus gravity
        /// modifier, particle cap and a sparks flag.
        /// </summary>
        ParticleSystem Sistem(string ad, Material m, float o0, float o1, float b0, float b1,
                              float h0, float h1, float yc, int maks, bool kivilcimMi)
        {
            var go = new GameObject(ad);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false; main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(o0, o1);
            main.startSize = new ParticleSystem.MinMaxCurve(b0, b1);
            main.startSpeed = new ParticleSystem.MinMaxCurve(h0, h1);
            main.gravityModifier = yc;
            main.maxParticles = maks;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);

            var em = ps.emission; em.enabled = false;
            var shp = ps.shape;
            shp.shapeType = ParticleSystemShapeType.Hemisphere; shp.radius = 0.4f;

            var col = ps.colorOverLifetime; col.enabled = true;
            var g = new Gradient();
            // Alpha rises from 0 over the first 2% of life for sparks or 10% for the others, then
            // fades to 0 at the end.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, kivilcimMi ? 0.02f : 0.10f), new GradientAlphaKey(0f, 1f) });
            col.color = g;

            var size = ps.sizeOverLifetime; size.enabled = true;
            // Sparks shrink from full size to 30%; dust, smoke and fire grow from half size to 1.7
            // times.
            size.size = new ParticleSystem.MinMaxCurve(1f,
                kivilcimMi ? AnimationCurve.Linear(0f, 1f, 1f, 0.3f) : AnimationCurve.Linear(0f, 0.5f, 1f, 1.7f));

            var vel = ps.velocityOverLifetime; vel.enabled = false;
            var lim = ps.limitVelocityOverLifetime;
            // Every system except sparks is damped toward a speed of 0.5, so those particles slow
            // and drift.
            lim.enabled = !kivilcimMi;
            lim.dampen = 0.08f;
            lim.limit = 0.5f; // toz/ateş/duman süzülür

            var ren = go.GetComponent<ParticleSystemRenderer>();
            ren.material = m;
            ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ren.receiveShadows = false;
            ps.Play();
            return ps;
        }

        public void Toz(Vector3 p, int adet, float yaricap = 0.5f, Color? renk = null)
        {
            // applyShapeToPosition makes the hemisphere shape still add its own offset and
            // direction around each given position.
            var ep = new ParticleSystem.EmitParams { applyShapeToPosition = true };
            var c = renk ?? new Color(0.5f, 0.44f, 0.38f, 0.6f);
            for (int i = 0; i < adet; i++)
            {
                // The scatter is flattened: its vertical spread is only 40% of the horizontal
                // radius.
                ep.position = p + Vector3.Scale(Random.insideUnitSphere, new Vector3(yaricap, yaricap * 0.4f, yaricap));
                ep.startColor = c;
                toz.Emit(ep, 1);
            }
        }

        public void Duman(Vector3 p, int adet, float yaricap, Color renk)
        {
            var ep = new ParticleSystem.EmitParams { applyShapeToPosition = true };
            for (int i = 0; i < adet; i++)
            {
                ep.position = p + Random.insideUnitSphere * yaricap;
                ep.startColor = renk; duman.Emit(ep, 1);
            }
        }

        public void Kivilcim(Vector3 p, int adet, Color renk)
        {
            var ep = new ParticleSystem.EmitParams { position = p, applyShapeToPosition = true };
            // Multiplying by 4 pushes the colour above 1; alpha is reset because it would
            // otherwise become 4 too.
            var c = renk * 4f; c.a = 1f;
            ep.startColor = c;
            kivilcim.Emit(ep, adet);
        }

        public void Ates(Vector3 p, int adet, float yaricap)
        {
            var ep = new ParticleSystem.EmitParams { applyShapeToPosition = true };
            for (int i = 0; i < adet; i++)
            {
                ep.position = p + Random.insideUnitSphere * yaricap;
                ep.startColor = Color.Lerp(new Color(4f, 1.4f, 0.3f, 1f), new Color(3f, 2.2f, 0.9f, 1f), Random.value);
                ates.Emit(ep, 1);
            }
        }

        public void Parcalar(Vector3 p, int adet, float guc = 1f, float boy = 1f)
        {
            if (parcaMesh == null || parcaMesh.Length == 0) return;
            // The loop stops when the pool runs dry, so fewer than adet fragments may appear.
            for (int i = 0; i < adet && bosta.Count > 0; i++)
            {
                var q = bosta.Pop();
                q.mf.sharedMesh = parcaMesh[Random.Range(0, parcaMesh.Length)];
                q.mr.sharedMaterial = parcaMalz[Random.Range(0, parcaMalz.Length)];
                var d = Random.insideUnitCircle;
                // Horizontal speed is at most 4.5 and upward speed is 3 to 7.5, both scaled by
                // guc.
                q.hiz = (new Vector3(d.x, 0f, d.y) * Random.Range(1.5f, 4.5f) + Vector3.up * Random.Range(3f, 7.5f)) * guc;
                q.donus = Random.onUnitSphere * Random.Range(180f, 720f);           // derece/sn
                q.sure = Random.Range(1.1f, 1.9f); q.omur = 0f;
                float m = Random.Range(0.08f, 0.26f) * boy;
                // Scale is the wanted world size over the mesh's bounds diagonal: a size of 0.2 on
                // a mesh with diagonal 2 gives 0.1. The 0.01 floor avoids dividing by zero.
                q.olcek = m / Mathf.Max(0.01f, q.mf.sharedMesh.bounds.size.magnitude);
                q.t.position = p + Random.insideUnitSphere * 0.4f;
                q.t.rotation = Random.rotation;
                q.t.localScale = Vector3.one * q.olcek;
                q.t.gameObject.SetActive(true);
                parcalar.Add(q);
            }
        }

        public void Isik(Vector3 p, Color renk, float guc, float menzil, float sure)
        {
            Parlama f = null;
            // The first finished slot is used. If all four are lit, slot 0 is restarted.
            foreach (var i in isiklar) if (i.t >= i.sure) { f = i; break; }
            if (f == null) f = isiklar[0];

            f.l.transform.position = p;
            f.l.color = renk;
            f.l.range = menzil;
            f.guc = guc; f.sure = sure; f.t = 0f;
            f.l.enabled = true;
        }

        /// <summary>
        /// All counts scale with boy and are rounded. At boy 0.5 the counts are 13 fire, 35 dust, 9
        /// smoke, 28 fragments and 45 sparks.
        /// </summary>
        public void Patlama(Vector3 p, float boy = 1f)
        {
            Ates(p + Vector3.up * 0.6f, Mathf.RoundToInt(26 * boy), 1.2f * boy);
            Isik(p + Vector3.up * 1.5f, new Color(1f, 0.55f, 0.2f), 60f * boy, 26f * boy, 0.9f);
            Toz(p, Mathf.RoundToInt(70 * boy), 2.4f * boy, new Color(0.42f, 0.36f, 0.30f, 0.8f));
            Duman(p + Vector3.up * 1.5f, Mathf.RoundToInt(18 * boy), 1.6f * boy, new Color(0.14f, 0.12f, 0.11f, 0.75f));
            Parcalar(p, Mathf.RoundToInt(55 * boy), 1.3f * boy, 1.4f);
            Kivilcim(p + Vector3.up * 0.4f, Mathf.RoundToInt(90 * boy), new Color(1f, 0.6f, 0.2f));
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // Iterating backwards lets RemoveAt drop a fragment without skipping the next one.
            for (int i = parcalar.Count - 1; i >= 0; i--)
            {
                var p = parcalar[i];
                p.omur += dt;
                p.hiz += Physics.gravity * dt;
                p.t.position += p.hiz * dt;
                p.t.Rotate(p.donus * dt, Space.Self);
                float g = p.omur / p.sure;
                // Over the last 30% of life a fragment shrinks to nothing: at g = 0.85 it is at
                // half scale.
                if (g > 0.7f) p.t.localScale = Vector3.one * p.olcek * Mathf.Clamp01((1f - g) / 0.3f);
                if (g >= 1f)
                {
                    p.t.gameObject.SetActive(false);
                    parcalar.RemoveAt(i); bosta.Push(p);
                }
            }
            foreach (var i in isiklar)
            {
                if (!i.l.enabled) continue;
                i.t += dt;
                float g = Mathf.Clamp01(i.t / i.sure);
                // Intensity falls off quadratically with ±15% flicker; halfway through it is a
                // quarter of guc. Once disabled, the slot counts as free again.
                i.l.intensity = i.guc * (1f - g) * (1f - g) * (0.85f + Random.value * 0.3f);
                if (g >= 1f) i.l.enabled = false;
            }
        }
    }
}
