/*
 * Runs the first-person digging tool. Start builds a holder under the camera, lights, a line
 * renderer, two particle systems and a pool of 90 rock fragments, then calls AletKur to
 * instantiate the current tool prefab from MadenOyun.O. The AletDegisti event repeats that setup.
 * Each frame Update raycasts from the camera, sets HedefVar and HedefNokta when it hits
 * "KuyuDolgu", and calls oyun.Kaz and dolgu.Cukurlas. It then drives the animation, beam, light
 * and fragment helpers, which read that same-frame target. faz serves as both the strike timer and
 * the swing pose for impact tools. ParcaGonder takes fragments from bosta, and Parcalar moves them
 * and returns them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MadenKuyusu
{
    /// Oyuncunun elindeki aletin hareketi ve üzerindeki dönen parçaları
    /// (dişli, disk, çark, şanzıman) çalıştırır.
    public class AletEl : MonoBehaviour
    {
        /// <summary>
        /// Required: Start writes oyuncu.El and Update reads its input flags. dolgu is optional and
        /// null-checked.
        /// </summary>
        public OyuncuKontrol oyuncu;
        public Camera kamera;
        public DolguHareket dolgu;

        // Parça efekti: her çarpışmada koparılan küçük kaya parçaları atılır.
        public Mesh[]     parcaMesh;
        /// <summary>
        /// ParcaGonder indexes this without a length check, so it must be non-empty whenever
        /// parcaMesh is.
        /// </summary>
        public Material[] parcaMalz;
        public Material   tozMalz, isinMalz, kivilcimMalz;

        /// <summary>
        /// Camera child that holds the tool while it is in hand. Its local pose comes from elKonum
        /// and elDonus, applied once in Start.
        /// </summary>
        private Transform tutucu;
        private GameObject alet;
        /// <summary>
        /// Created by each AletKur as a child of the tool, so it is destroyed together with the
        /// previous tool.
        /// </summary>
        private Transform uc;
        private AletBilgi bilgi;
        private const int seviye = 6;

        public Vector3 elKonum = new Vector3(0.24f, -0.36f, 0.52f);
        public Vector3 elDonus = new Vector3(-6f, -10f, 4f);

        public bool  Yerde       { get; private set; }
        public Vector3 YerdekiKonum { get; private set; }
        public bool  Kaziyor     { get; private set; }
        public bool  HedefVar    { get; private set; }
        public Vector3 HedefNokta { get; private set; }
        // Vurulan nesne adı + mesafe (tanı etiketi).
        public string SonIsabet { get; private set; } = "";
        /// <summary>
        /// Time of the last AletKur. The initial -10 keeps it well in the past before the first
        /// tool is built.
        /// </summary>
        public float SonDegisim { get; private set; } = -10f;
        /// <summary>
        /// Equip animation progress from 0 to 1. AletKur and Al reset it to 0, and AletHareketi
        /// advances it.
        /// </summary>
        private float degisimAnimasyon = 1f;

        // Kilitliyken kazı yapılmaz.
        public bool Kilitli { get; set; }

        /// <summary>
        /// Strike cycle for impact tools: the integer part counts swings and the fractional part is
        /// the position within the current swing.
        /// </summary>
        private float faz = 0f;
        private float guc01;
        /// <summary>
        /// Floor of faz at the last strike, compared against floor(faz) to fire exactly one strike
        /// per period.
        /// </summary>
        private float vurusSayac;
        private Light vurusIsik;
        private Light istasyonIsik;
        /// <summary>
        /// Drives istasyonIsik and decays toward 0 in Parcalar.
        /// </summary>
        private float istasyonGuc;
        private LineRenderer isin;
        private ParticleSystem toz, kivilcim;
        /// <summary>
        /// Holds the fractional remainder of continuous fragment spawning between frames.
        /// </summary>
        private float parcaBirikim;
        /// <summary>
        /// Starts empty so the spin loop in Update is harmless before AletKur runs.
        /// </summary>
        private DonenParca[] donenler = new DonenParca[0];

        // Havuzdan alınıp hedefe uçurulan küçük kaya parçası.
        private class Parca
        {
            public Transform t;
            public MeshFilter mf;
            public MeshRenderer mr;
            /// <summary>
            /// bas and tepe are the start and control points of the curve flown toward the target.
            /// </summary>
            public Vector3 bas;
            public Vector3 tepe;
            /// <summary>
            /// sure is the flight time in seconds. A negative zaman delays the start.
            /// </summary>
            public float sure, zaman;
            public float olcek;
            /// <summary>
            /// Spin in degrees per second around a random axis.
            /// </summary>
            public Vector3 donus;
            public bool firlat;     // false: doğrudan hedefe çekilir; true: önce fırlatılır
            public Vector3 hiz;     // firlat true ise

            public bool ozel;       // true: kendi hedefine gider
            public Vector3 hedef;
        }
        /// <summary>
        /// Each fragment is in exactly one of these: parcalar when active, bosta when idle.
        /// </summary>
        private readonly List<Parca> parcalar = new List<Parca>();
        private readonly Stack<Parca> bosta = new Stack<Parca>();

        void Start()
        {
            tutucu = new GameObject("AletTutucu").transform;
            // Passing false keeps the values as local ones, so the holder sits relative to the
            // camera.
            tutucu.SetParent(kamera.transform, false);
            tutucu.localPosition = elKonum;
            tutucu.localRotation = Quaternion.Euler(elDonus);
            oyuncu.El = this;

            vurusIsik = new GameObject("VurusIsigi").AddComponent<Light>();
            vurusIsik.type = LightType.Point;
            vurusIsik.range = 5f;
            // Dark until a strike or continuous digging raises the intensity in Vurus or Isik.
            vurusIsik.intensity = 0;
            vurusIsik.shadows = LightShadows.None;

            isin = new GameObject("Isin").AddComponent<LineRenderer>();
            isin.material = isinMalz;
            // Twelve points laid along a straight line by IsinCiz.
            isin.positionCount = 12;
            isin.enabled = false;
            isin.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            isin.receiveShadows = false;
            isin.textureMode = LineTextureMode.Stretch;
            isin.alignment = LineAlignment.View;
            isin.numCapVertices = 4;

            // Dust: lifetime 0.9–2.2 s, size 0.5–1.6, speed 0.6–2.2, and a slightly negative
            // gravity so it drifts upward. Capped at 400 particles.
            toz = Parcacik("Toz", tozMalz, 0.9f, 2.2f, 0.5f, 1.6f, 0.6f, 2.2f, -0.02f, 400);
            // Sparks are short-lived, tiny and fast, fall with gravity 1.6, and are capped at 300.
            kivilcim = Parcacik("Kivilcim", kivilcimMalz, 0.25f, 0.6f, 0.03f, 0.07f, 3f, 8f, 1.6f, 300);
            // Kıvılcım hızlı hareket ettiği için kendi yönünde uzun çubuğa döner.
            ParticleSystemRenderer ksr = kivilcim.GetComponent<ParticleSystemRenderer>();
            ksr.renderMode = ParticleSystemRenderMode.Stretch;
            ksr.velocityScale = 0.06f;
            ksr.lengthScale = 1.2f;

            // Preallocates 90 inactive fragments. When all are in flight, ParcaGonder spawns
            // nothing.
            for (int i = 0; i < 90; i++)
            {
                GameObject p = new GameObject("Parca");
                Parca d = new Parca
                {
                    t = p.transform,
                    mf = p.AddComponent<MeshFilter>(),
                    mr = p.AddComponent<MeshRenderer>()
                };
                d.mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                p.SetActive(false);
                bosta.Push(d);
            }
            // Unsubscribed in OnDestroy.
            if (dolgu) dolgu.KayaKirildi += KayaKirildi;

            istasyonIsik = new GameObject("IstasyonIsigi").AddComponent<Light>();
            istasyonIsik.type = LightType.Point;
            istasyonIsik.range = 9f;
            istasyonIsik.intensity = 0;
            istasyonIsik.shadows = LightShadows.None;

            // Must come after the holder and vurusIsik exist, because AletKur parents to tutucu
            // and colours the light.
            AletKur();
            // Assumes MadenOyun.O already exists when Start runs.
            MadenOyun.O.AletDegisti += AletDegisti;
        }

        void OnDestroy()
        {
            // Guarded because the game object may already be gone during teardown.
            if (MadenOyun.O) MadenOyun.O.AletDegisti -= AletDegisti;
            if (dolgu) dolgu.KayaKirildi -= KayaKirildi;
        }

        // Alet değişince yeniden kurulur; yükselişte ve düşüşte farklı efekt ve ses.
        private void AletDegisti(int eski, int yeni)
        {
            // The tool is rebuilt every time. The effects below are skipped while YeniTurda is
            // set.
            AletKur();
            if (MadenOyun.O.YeniTurda) return;
            // A higher index counts as an upgrade. For example, 2→3 gives 40 gold sparks, a light
            // of 6 and the "buyume" sound, while 3→2 gives 18 grey sparks and "demir".
            bool yukseldi = yeni > eski;
            Efektler e = Efektler.O;
            if (e && uc)
            {
                e.Kivilcim(uc.position, yukseldi ? 40 : 18,
                    yukseldi ? new Color(1f,0.85f,0.4f) : new Color(0.7f,0.75f,0.85f));
                e.Isik(uc.position, yukseldi ? new Color(1f,0.8f,0.45f) : new Color(0.6f,0.7f,1f),
                    yukseldi ? 6f : 3f, 4f, 0.6f);
            }
            Ses.O?.Cal(yukseldi ? "buyume" : "demir", yukseldi ? 0.7f : 0.6f, 2,
                       yukseldi ? 1.3f : 0.8f);
            oyuncu.Sars(yukseldi ? 0.4f : 0.6f);
        }

        // Partikülü kendim kurdum. İçinde kaya parçaları, toprak, kıvılcım
        // hepsi buna dayanıyor. Max particle'larını önden ayarladım.
        private ParticleSystem Parcacik(string ad, Material m,
            float omur0, float omur1, float boy0, float boy1,
            float hiz0, float hiz1, float yercekimi, int maks)
        {
            GameObject go = new GameObject(ad);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stops and clears the newly added system before configuring it. Play at the end
            // restarts it.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(omur0, omur1);
            main.startSize = new ParticleSystem.MinMaxCurve(boy0, boy1);
            main.startSpeed = new ParticleSystem.MinMaxCurve(hiz0, hiz1);
            main.gravityModifier = yercekimi;
            main.maxParticles = maks;
            // World space keeps emitted particles in place when the tool or camera moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, 2 * Mathf.PI);
            // Emission is off, so particles appear only through explicit Emit calls.
            var em = ps.emission; em.enabled = false;
            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Hemisphere; sh.radius = 0.25f;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            // Alpha rises from 0 to 1 by 12% of the lifetime, then fades back to 0.
            g.SetKeys(
                new[] { new GradientColorKey(Color.white,0f), new GradientColorKey(Color.white,1f) },
                new[] { new GradientAlphaKey(0f,0f), new GradientAlphaKey(1f,0.12f), new GradientAlphaKey(0f,1f) });
            col.color = g;
            var sz = ps.sizeOverLifetime;
            sz.enabled = true;
            // Size grows linearly from 0.6× to 1.6× over the lifetime.
            sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            r.material = m; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            ps.Play();
            return ps;
        }

        void AletKur()
        {
            bilgi = MadenOyun.O.Alet;
            // The old tool and its Uc child are removed before the new prefab is placed under the
            // holder.
            if (alet) Destroy(alet);
            GameObject prefab = MadenOyun.O.AletPrefab;
            alet = Instantiate(prefab, tutucu, false);
            alet.transform.localPosition = Vector3.zero;
            alet.transform.localRotation = Quaternion.identity;

            // Aletin gölgesi el ölçüyde bile büyük geliyordu —
            // küçük silah gölgelenmez gerçekte, kapattık.
            foreach (Renderer r in alet.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            donenler = alet.GetComponentsInChildren<DonenParca>();
            // Spinning parts start still, and Update ramps their speed.
            foreach (DonenParca d in donenler) d.hizCarpani = 0f;

            // Ucun yeri, aletin tüm mesh sınırlarının ön (Z+) ucundan alınıyor.
            Bounds b = default; bool ilk = true;
            // Collects the 8 corners of every child mesh's local bounds in tool space. Bit k of i
            // picks the sign on axis k, so i = 5 (binary 101) gives (+1, -1, +1).
            foreach (MeshFilter mf in alet.GetComponentsInChildren<MeshFilter>())
            {
                Bounds sb = mf.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 yerel = sb.center + Vector3.Scale(sb.extents,
                        new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1));
                    Vector3 o = alet.transform.InverseTransformPoint(mf.transform.TransformPoint(yerel));
                    if (ilk) { b = new Bounds(o, Vector3.zero); ilk = false; }
                    else b.Encapsulate(o);
                }
            }
            uc = new GameObject("Uc").transform;
            uc.SetParent(alet.transform, false);
            // The tip sits 0.02 behind the front Z face, with X and Y pulled toward the centre.
            // Centre (0.1, 0.2, 0.3) and max.z 0.8 give (0.05, 0.12, 0.78).
            uc.localPosition = new Vector3(b.center.x * 0.5f, b.center.y * 0.6f, b.max.z - 0.02f);

            vurusIsik.color = bilgi.renk;
            Yerde = false;
            SonDegisim = Time.time;
            // Starts the rise-in animation in AletHareketi.
            degisimAnimasyon = 0f;
        }

        // Aleti oyuncunun önünde yere bırakır.
        public void Birak()
        {
            if (Yerde || !alet) return;
            // Casts down 4 units from 1.5 above a point 1.1 ahead. On a miss, the tool lands at
            // the player's own height.
            Vector3 yerHedefi = oyuncu.transform.position + oyuncu.transform.forward * 1.1f + Vector3.up * 1.5f;
            if (Physics.Raycast(yerHedefi, Vector3.down, out RaycastHit vurus, 4f))
                yerHedefi = vurus.point;
            else
                yerHedefi = oyuncu.transform.position + oyuncu.transform.forward * 1.1f;
            // Passing true keeps the current world pose before the pose is overwritten.
            alet.transform.SetParent(null, true);
            alet.transform.position = yerHedefi + Vector3.up * 0.06f;
            // Faces the player's yaw plus 70°, then rolls 90° about Z so the tool lies on its
            // side.
            alet.transform.rotation = Quaternion.LookRotation(
                   Quaternion.Euler(0f, oyuncu.Yaw + 70f, 0f) * Vector3.forward, Vector3.up) *
               Quaternion.Euler(0f, 0f, 90f);
            // Shadows are on while the tool is on the ground and off again in Al.
            foreach (Renderer r in alet.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            foreach (DonenParca d in donenler) d.hizCarpani = 0f;
            YerdekiKonum = alet.transform.position;
            Yerde = true;
        }

        public void Al()
        {
            if (!Yerde || !alet) return;
            // The world pose is kept, so the local offset starts large and the smoothing in
            // AletHareketi glides the tool back into the hand.
            alet.transform.SetParent(tutucu, true);
            foreach (Renderer r in alet.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Yerde = false;
            degisimAnimasyon = 0f;
        }

        void Update()
        {
            MadenOyun oyun = MadenOyun.O;
            // bilgi stays null until AletKur has run.
            if (!oyun || bilgi == null) return;

            float dt = Time.deltaTime;
            // Cleared every frame. It is set only when the ray hits a collider named exactly
            // "KuyuDolgu".
            HedefVar = false;
            if (!Yerde && oyuncu.Kontrol && !oyuncu.Tirmaniyor &&
                Physics.Raycast(new Ray(kamera.transform.position, kamera.transform.forward),
                                out RaycastHit vur, bilgi.erisim, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                // Diagnostic label such as "KuyuDolgu @2.3".
                SonIsabet = vur.collider.name + " @" + vur.distance.ToString("0.0");
                if (vur.collider.name == "KuyuDolgu") { HedefVar = true; HedefNokta = vur.point; }
            }
            else if (!Yerde && oyuncu.Kontrol && !oyuncu.Tirmaniyor) SonIsabet = "yok";

            // tus means only the button is held, which drives swinging and spinning. Kaziyor also
            // needs a target, no lock and a running game.
            bool tus = oyuncu.KazTusu && !Yerde && !oyuncu.Tirmaniyor;
            Kaziyor = tus && HedefVar && !Kilitli && !oyun.Bitti;

            // guc: aletin devirlenip düzelmesi, gerginlik, titreme hepsine bakıyor.
            guc01 = Mathf.MoveTowards(guc01, Kaziyor ? 1f : 0f, dt * (Kaziyor ? 4f : 2.5f));
            // Alet sesi kazıya göre açılıp kapanır.
            if (Ses.O) Ses.O.Alet(Kaziyor);

            // Darbe aleti (taşkalem): düz vuruş, hafif devrilme, 0.7 saniyede bir vuruyor.
            float vurus = 0f;
            if (bilgi.tur == AletTur.Darbe)
            {
                const float p = 0.7f;
                // While held, faz gains 1 per 0.7 s. When released, it eases up to the next
                // integer at 2/s so the swing finishes.
                if (tus) faz += dt / p; else faz = Mathf.MoveTowards(faz, Mathf.Ceil(faz), dt * 2f);
                // Holding from faz = 0 strikes first at 0.7 s, not on the press. A swing with no
                // valid target is animated but deals no damage.
                if (tus && Mathf.Floor(faz) > vurusSayac)
                {
                    vurusSayac = Mathf.Floor(faz);
                    if (Kaziyor)
                    {
                        // Each strike passes 0.7·guc to Kaz, and any positive result lets the dent
                        // below be applied.
                        vurus = (float)oyun.Kaz(bilgi.guc * 0.7f); Vurus(1f, 22, 12);
                        oyuncu.Sars(0.35f);
                    }
                }
                // Keeps the counter in step while released, so pressing again cannot strike before
                // a full new period.
                if (!tus) vurusSayac = Mathf.Floor(faz);
            }
            // Sürekli: matkap, diş, testere, kesici matkap.
            else if (Kaziyor)
            {
                // Damage scales with the frame time, so one second of digging passes bilgi.guc in
                // total.
                vurus = (float)oyun.Kaz(bilgi.guc * dt);
                // About 14.8 fragments per second. With dt = 0.1, 1.48 is added: one fragment is
                // sent and 0.48 is carried over.
                parcaBirikim += dt * 14.8f;
                while (parcaBirikim >= 1f) { parcaBirikim--; ParcaGonder(HedefNokta, false); }
                // About 14 dust puffs per second. The chance saturates once dt exceeds 1/14.
                if (Random.value < dt * 14f) toz.Emit(Toz(HedefNokta, 1), 1);
                if (bilgi.tur == AletTur.Motor && Random.value < dt * 30f) KivilcimAt(HedefNokta, 3);
                oyuncu.Sars(0.15f);
            }

            // A strike dents by a fixed 0.16. Continuous tools dent by 0.59 per second.
            if (vurus > 0 && dolgu) dolgu.Cukurlas(HedefNokta, bilgi.tur == AletTur.Darbe ? 0.16f : dt * 0.59f);

            foreach (DonenParca d in donenler)
                d.hizCarpani = Mathf.MoveTowards(d.hizCarpani,
                    (!Yerde && tus) ? 1f : ((!Yerde) ? 0.06f : 0f), dt * 1.5f);

            // Runs after the target, power and strike state are updated, since each helper reads
            // them.
            AletHareketi(dt, tus);
            IsinCiz(tus);
            Isik(dt);
            Parcalar(dt);
        }

        private ParticleSystem.EmitParams Toz(Vector3 p, int a)
        {
            return new ParticleSystem.EmitParams
            {
                position = p + Random.insideUnitSphere * 0.3f, applyShapeToPosition = true,
                startColor = new Color(0.52f, 0.45f, 0.38f, 0.55f)
            };
        }

        // Kıvılcım, aletin rengiyle HDR parlar.
        private void KivilcimAt(Vector3 p, int n)
        {
            var e = new ParticleSystem.EmitParams { position = p, applyShapeToPosition = true };
            // Multiplying by 4 also scales alpha, which is then reset to 1.
            Color c = bilgi.renk; c *= 4f; c.a = 1f;
            e.startColor = c;
            kivilcim.Emit(e, n);
        }

        // Darbe vuruşu: parça, toz, kıvılcım ve ışık.
        private void Vurus(float g, int parca, int tozSayi)
        {
            // Integer half are thrown first: with 22 fragments, 11 fly ballistically and 11 head
            // straight to the target. With 5, only 2 are thrown.
            for (int i = 0; i < parca; i++) ParcaGonder(HedefNokta, i < parca / 2);
            for (int i = 0; i < tozSayi; i++) toz.Emit(Toz(HedefNokta, 1), 1);
            KivilcimAt(HedefNokta, 6);
            // Isik then fades this flash at 18/s, so a full strike (6) fades out in about a third
            // of a second.
            vurusIsik.intensity = 6 * g;
        }

        // Kaya kırılınca fırlatılan parçalar ve toz saçılır.
        private void KayaKirildi(Vector3 p, Mesh m)
        {
            // A broken rock always throws 14 fragments and 10 dust puffs from the break point.
            for (int i = 0; i < 14; i++) ParcaGonder(p, true);
            for (int i = 0; i < 10; i++) toz.Emit(Toz(p, 1), 1);
        }

        private void AletHareketi(float dt, bool tus)
        {
            if (Yerde || !alet) return;
            // The equip animation lasts 1/1.6 ≈ 0.63 s. giris goes from 1 to 0, lifting the tool
            // from 0.35 below and 35° tilted into place.
            degisimAnimasyon = Mathf.MoveTowards(degisimAnimasyon, 1f, dt * 1.6f);
            float giris = 1f - Mathf.SmoothStep(0f, 1f, degisimAnimasyon);
            Vector3 pos = Vector3.down * 0.35f * giris;
            Quaternion rot = Quaternion.Euler(35f * giris, 0, 0);

            if (bilgi.tur == AletTur.Darbe)
            {
                float e = faz - Mathf.Floor(faz);
                // The first 65% of a swing smooth-steps up to 1, and the last 35% drops back
                // quadratically. At e = 0.825, (0.175/0.35)² = 0.25, so u = 0.75.
                float u = (e < 0.65f) ? Mathf.SmoothStep(0f, 1f, e / 0.65f) : 1f - Mathf.Pow((e - 0.65f) / 0.35f, 2f);
                // No swing pose while released, even though faz is still easing to its integer.
                if (!tus) u = 0f;
                rot *= Quaternion.Euler(-55f * u, 6f * u, 0);
                pos += new Vector3(0f, 0.08f * u, -0.06f * u);
            }
            else
            {
                float t = Time.time;
                float sallan = guc01 * 0.0058f;
                // Perlin noise minus 0.5 gives roughly ±0.5, so at full power the jitter is about
                // ±0.0058 per axis.
                Vector3 gerginlik = new Vector3(Mathf.PerlinNoise(t * 40f, 0) - 0.5f, Mathf.PerlinNoise(0, t * 40f) - 0.5f, 0) * sallan * 2;
                pos += gerginlik;
                pos += Vector3.back * 0.02f * guc01;
            }
            // Walking bob, scaled by the player's 0..1 walk amount.
            float adim = oyuncu.Yurume01;
            pos += new Vector3(Mathf.Sin(Time.time * 8f) * 0.012f,
                               Mathf.Abs(Mathf.Sin(Time.time * 8f)) * 0.01f, 0) * adim;
            // 1 - exp(-25·dt) gives the same smoothing speed at any frame rate.
            alet.transform.localPosition = Vector3.Lerp(alet.transform.localPosition, pos, 1f - Mathf.Exp(-dt * 25f));
            alet.transform.localRotation = Quaternion.Slerp(alet.transform.localRotation, rot, 1f - Mathf.Exp(-dt * 25f));
        }

        // Lazer ışını: ucundan hedefe çizilir.
        private void IsinCiz(bool tus)
        {
            // Drawn only for beam tools in hand while pressed, once power passes 0.05 and a tip
            // exists.
            bool ciz = bilgi.tur == AletTur.Isin && !Yerde && tus && guc01 > 0.05f && uc;
            isin.enabled = ciz;
            if (!ciz) return;
            Vector3 a = uc.position;
            // Without a target, the beam runs the full reach along the camera's forward direction.
            Vector3 b = HedefVar ? HedefNokta : kamera.transform.position + kamera.transform.forward * bilgi.erisim;
            Color c = bilgi.renk;
            c *= 1.84f; c.a = 1f;
            isin.startColor = c; isin.endColor = c;
            // Width is 0.045·guc01 with a 0.85–1.15 Perlin flicker.
            isin.widthMultiplier = (0.03f * 1.5f) * guc01 * (0.85f + 0.3f * Mathf.PerlinNoise(Time.time * 30f, 1f));
            for (int i = 0; i < isin.positionCount; i++)
            {
                // Spreads the 12 points evenly from 0 to 1, so the beam is a straight segment.
                float y = (float)i / (isin.positionCount - 1);
                Vector3 nokta = Vector3.Lerp(a, b, y);
                isin.SetPosition(i, nokta);
            }
        }

        private void Isik(float dt)
        {
            // Continuous tools glow toward 1.6 (2.6 for beam tools) times a random 0.8–1.2 each
            // frame. Impact tools only get the strike flash, which decays below.
            if (Kaziyor && bilgi.tur != AletTur.Darbe)
            {
                vurusIsik.intensity = Mathf.Lerp(vurusIsik.intensity,
                    (bilgi.tur == AletTur.Isin ? 2.6f : 1.6f) * (0.8f + 0.4f * Random.value), 1f - Mathf.Exp(-dt * 20f));
            }
            else vurusIsik.intensity = Mathf.MoveTowards(vurusIsik.intensity, 0, dt * 18f);
            // Disabled below 0.02 to skip a light that cannot be seen.
            vurusIsik.enabled = vurusIsik.intensity > 0.02f;
            // The light stays where it was when there is no target.
            if (HedefVar) vurusIsik.transform.position = HedefNokta + Vector3.up * 0.4f;
        }

        private void ParcaGonder(Vector3 kaynak, bool firlat)
        {
            // Plain fragments fly to the shared pull point in Parcalar, with no delay.
            ParcaGonder(kaynak, firlat, Vector3.zero, 0f, false);
        }
        // Kendi hedefine gecikmeli uçan parça.
        private void ParcaGonder(Vector3 kaynak, bool firlat, Vector3 hedef, float gecikme)
        {
            ParcaGonder(kaynak, firlat, hedef, gecikme, true);
        }

        private void ParcaGonder(Vector3 kaynak, bool firlat, Vector3 ozelHedef, float gecikme, bool ozel)
        {
            // Returns silently when the pool is empty or no meshes are set.
            if (bosta.Count == 0 || parcaMesh == null || parcaMesh.Length == 0) return;
            Parca d = bosta.Pop();
            d.mf.sharedMesh = parcaMesh[Random.Range(0, parcaMesh.Length)];
            d.mr.sharedMaterial = parcaMalz[Random.Range(0, parcaMalz.Length)];
            d.bas = kaynak + Random.insideUnitSphere * 0.35f;
            d.tepe = d.bas + Vector3.up * Random.Range(0.4f, 1.1f);
            // Flight lasts 0.4–0.65 s, stretched to 0.64–1.04 s for thrown fragments.
            d.sure = Random.Range(0.4f, 0.65f) * (firlat ? 1.6f : 1f);
            d.zaman = 0f;
            float boy = Random.Range(0.05f, 0.14f) * (firlat ? 1.4f : 1f);
            // Scales the mesh so its bounds diagonal equals boy. The 0.01 floor prevents division
            // by zero for a degenerate mesh.
            d.olcek = boy / Mathf.Max(0.01f, d.mf.sharedMesh.bounds.size.magnitude);
            d.donus = Random.onUnitSphere * Random.Range(200f, 720f);
            d.firlat = firlat;
            d.ozel = ozel;
            d.hedef = ozelHedef;
            if (ozel)
            {
                // Fragments with their own target arc 1.6 above the midpoint, take 0.9 s, wait for
                // gecikme via a negative zaman, and are 1.5× larger.
                d.tepe = Vector3.Lerp(d.bas, ozelHedef, 0.5f) + Vector3.up * 1.6f;
                d.sure = 0.9f;
                d.zaman = -gecikme;
                boy *= 1.5f;
                d.olcek = boy / Mathf.Max(0.01f, d.mf.sharedMesh.bounds.size.magnitude);
            }
            // Set for every fragment, but Parcalar only uses it for thrown ones.
            d.hiz = (Random.onUnitSphere + Vector3.up * 1.6f) * Random.Range(1.5f, 3.5f);
            d.t.position = d.bas;
            d.t.rotation = Random.rotation;
            d.t.localScale = Vector3.one * d.olcek;
            d.t.gameObject.SetActive(true);
            parcalar.Add(d);
        }

        // Fragman efekti: GameObject.SetActive ile partikül benzeri hareket.
        // Fırlatılanlar önce serbest düşer, sonra hedefe çekilir.
        private void Parcalar(float dt)
        {
            // Fragments fly to the tool tip in hand, otherwise to half a unit below the camera.
            Vector3 cekim = uc && !Yerde ? uc.position : kamera.transform.position + Vector3.down * 0.5f;
            // The station light decays at 7/s and switches off at 0.05 or below.
            istasyonGuc = Mathf.MoveTowards(istasyonGuc, 0, dt * 7f);
            istasyonIsik.intensity = istasyonGuc * (0.85f + 0.3f * Mathf.PerlinNoise(Time.time * 12f, 3f));
            istasyonIsik.enabled = istasyonGuc > 0.05f;
            // Iterates backwards so RemoveAt does not skip the next element.
            for (int i = parcalar.Count - 1; i >= 0; i--)
            {
                Parca d = parcalar[i];
                d.zaman += dt;
                // Clamping at 0 holds delayed fragments at the start of their curve.
                float f = Mathf.Max(0, d.zaman) / d.sure;
                Vector3 hedefNokta = d.ozel ? d.hedef : cekim;
                // Thrown fragments fly ballistically for the first 45% of their time. bas follows
                // them so the pull-in curve starts where they are.
                if (d.firlat && f < 0.45f)
                {
                    d.hiz += Physics.gravity * dt;
                    d.t.position += d.hiz * dt;
                    d.bas = d.t.position; d.tepe = d.bas + Vector3.up * 0.5f;
                }
                else
                {
                    // Tepe noktası üzerinden hedefe eğri çekim.
                    float t = Mathf.Clamp01(d.firlat ? (f - 0.45f) / 0.55f : f);
                    // Squaring makes the pull accelerate. The two lerps form a quadratic Bezier
                    // through tepe.
                    float k = t * t;
                    Vector3 ara = Vector3.Lerp(d.bas, d.tepe, k);
                    Vector3 ara2 = Vector3.Lerp(d.tepe, hedefNokta, k);
                    d.t.position = Vector3.Lerp(ara, ara2, k);
                    // Shrinks to 20% of the base scale on arrival.
                    d.t.localScale = Vector3.one * d.olcek * (1f - 0.8f * k);
                }
                d.t.Rotate(d.donus * dt, Space.Self);
                // Once the time is up, the fragment is hidden and returned to the pool for reuse.
                if (f >= 1f)
                {
                    d.t.gameObject.SetActive(false);
                    parcalar.RemoveAt(i); bosta.Push(d);
                }
            }
        }
    }
}
