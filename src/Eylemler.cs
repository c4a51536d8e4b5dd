/*
 * Spawns and animates viewer-triggered events around a mining shaft centred on the world origin.
 * Each event starts as a coroutine from a public method that takes a KKKisi. Placement relies on
 * shared helpers: BosNokta picks a floor point clear of the drill head and the player, Zemin and
 * ZeminUst raycast for the fill surface and rock tops, and AltPay lifts models so their lowest
 * renderer rests on the ground. Digging events call MadenOyun.O.Kaz and filling events call
 * GeriDoldur while KuyuAcik holds. The cage and golem each keep one live instance that repeat
 * requests extend instead of duplicating, and Ag ends a golem by setting golemGidiyor before
 * lifting it away.
 */
using System.Collections;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// İzleyicilerin (KKKisi) tetiklediği kuyu olayları: köstebek, yardımcı madenci, keçi, kafes/anahtar,
    /// dinamit, beton, golem, ağ ve kuyu kenarında bekleyen katılımcılar.
    /// </summary>
    public class Eylemler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Other scripts reach the component through this property, and a later Awake
        /// on another instance replaces it.
        /// </summary>
        public static Eylemler O { get; private set; }

        public GameObject kostebekPf;
        public GameObject keciPf;
        public GameObject madenciPf, dinamitPf, betonPf, kafesPf, anahtarPf, agPf, golemPf;

        /// <summary>
        /// The shared scene references: dolgu is dented by digging events through null-conditional
        /// calls, katman supplies Yuzey and DipAcik, oyuncu is the target of the goat, cage and
        /// blast, and el is locked together with the player while caged.
        /// </summary>
        public DolguHareket dolgu;
        public KatmanAcici katman;
        public OyuncuKontrol oyuncu;
        public AletEl el;

        /// <summary>
        /// Dig and refill amounts are rates multiplied by Time.deltaTime each frame. A full mole
        /// run digs 450 × 20 = 9000 and a full helper run digs 300 × 30 = 9000, while dynamite digs
        /// 15000 in one call. Concrete refills 0.02 in total, and the golem refills 0.004 per
        /// second, so 0.1 over its base 25 s life.
        /// </summary>
        const float KOSTEBEK_SN = 20f;
        const float KOSTEBEK_HIZ = 450f;
        const float MADENCI_SN = 30f;
        const float MADENCI_HIZ = 300f;
        const float DINAMIT_TON = 15000f;
        const double BETON_ORAN = 0.02;
        const double GOLEM_ORAN_SN = 0.004;
        /// <summary>
        /// The cage lasts 12 s, and repeat requests can push its end at most 45 s past the time of
        /// the request.
        /// </summary>
        const float KAFES_SN = 12f;
        const float KAFES_EN_COK = 45f;
        /// <summary>
        /// Lazily found DolguHareket and a cache of its rocks' renderers, used only by ZeminUst.
        /// </summary>
        DolguHareket dolguH;
        Renderer[] kayaR;
        /// <summary>
        /// The current cage object, or null when there is none. kafesBitis is the Time.time at
        /// which the cage lifts itself.
        /// </summary>
        GameObject kafes;
        float kafesBitis;

        void Awake() { O = this; }
        /// <summary>
        /// True only while the game object exists and has not finished, katman is set, and the
        /// bottom is not open. Event methods refuse to start when it is false, and the dig and
        /// refill loops stop as soon as it turns false.
        /// </summary>
        bool KuyuAcik { get { return MadenOyun.O && !MadenOyun.O.Bitti && katman && !katman.DipAcik; } }

        /// <summary>Noktanın altındaki kuyu dolgusunun yüksekliği; dolgu bulunamazsa yüzey.</summary>
        public float Zemin(Vector3 p)
        {
            // Casts down from 6 above the surface for 20 units and ignores triggers. Only a
            // collider named KuyuDolgu counts, so rocks or characters standing on the fill do not
            // change the result.
            foreach (RaycastHit h in Physics.RaycastAll(new Vector3(p.x, (katman ? katman.Yuzey : 0f) + 6f, p.z),
                                                        Vector3.down, 20f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                if (h.collider.name == "KuyuDolgu") return h.point.y;
            // Without a fill hit, the result is the surface height, or 0 when katman is missing.
            return katman ? katman.Yuzey : 0f;
        }

        /// <summary>Yukarıdan inmede (bas/ayak) kaya üstüne de basılabilsin diye: zemin + çevredeki kayaların en üstü.</summary>
        public float ZeminUst(Vector3 p)
        {
            // Starts from the fill height and raises it to the upper part of any rock under the
            // point, so that feet and bases can land on rocks.
            float t = Zemin(p);
            if (!dolguH) dolguH = Object.FindFirstObjectByType<DolguHareket>();
            if (dolguH && dolguH.kayalar != null)
            {
                // The renderer cache is rebuilt whenever the rock array changes length. Null rocks
                // leave null entries, and the loop below skips them.
                if (kayaR == null || kayaR.Length != dolguH.kayalar.Length)
                {
                    kayaR = new Renderer[dolguH.kayalar.Length];
                    for (int i = 0; i < kayaR.Length; i++)
                        kayaR[i] = dolguH.kayalar[i] ? dolguH.kayalar[i].GetComponent<Renderer>() : null;
                }
                foreach (Renderer kr in kayaR)
                {
                    if (!kr || !kr.gameObject.activeInHierarchy) continue;
                    Bounds b = kr.bounds;
                    // The footprint test uses 80% of each half-extent so that points at a rock's
                    // edge stay on the fill. The height used is 75% of the way from the centre to
                    // the top: a rock centred at y = -3 with half-height 1 gives -2.25.
                    if (Mathf.Abs(p.x - b.center.x) < b.extents.x * 0.8f &&
                        Mathf.Abs(p.z - b.center.z) < b.extents.z * 0.8f)
                        t = Mathf.Max(t, b.center.y + b.extents.y * 0.75f);
                }
            }
            return t;
        }

        /// <summary>Kuyu dibinde delici kafasından ve oyuncudan uzak, boş bir nokta.</summary>
        public Vector3 BosNokta(float oyuncudanEnAz = 2.5f, float yaricap = 4.8f)
        {
            // Samples up to 24 points in a disc of radius yaricap around the origin. Clearance is
            // the smaller of the distance to the drill head minus its radius minus 1.2, and the
            // distance to the player minus oyuncudanEnAz. The first point with clearance above 0.5
            // wins, otherwise the best point seen is kept. For example, with the head at (1,0),
            // radius 1 and the player far away, a candidate at (4,0) has clearance 3 − 1 − 1.2 =
            // 0.8 and is taken.
            Vector3 birak = Vector3.zero; float en = -1;
            KuyuDelici dl = KuyuDelici.O;
            for (int i = 0; i < 24; i++)
            {
                Vector2 c = Random.insideUnitCircle * yaricap;
                Vector3 aday = new Vector3(c.x, 0, c.y);
                float boslugu = 99;
                if (dl) boslugu = Mathf.Min(boslugu, Vector2.Distance(c, new Vector2(dl.KafaAlt.x, dl.KafaAlt.z)) - dl.KafaYaricap - 1.2f);
                if (oyuncu) boslugu = Mathf.Min(boslugu, Vector2.Distance(c, new Vector2(oyuncu.transform.position.x, oyuncu.transform.position.z)) - oyuncudanEnAz);
                if (boslugu > 0.5f) { birak = aday; en = boslugu; break; }
                // Because en starts at -1, a sample whose clearance is -1 or lower is never kept.
                // If every sample is that cramped, birak stays at the origin.
                if (boslugu > en) { birak = aday; en = boslugu; }
            }
            // Only x and z come from the sampling. The height is the fill surface at that spot.
            birak.y = Zemin(birak);
            return birak;
        }

        /// <summary>Prefab'daki en altaki çokgenli şeyin zeminin ne kadar üstünde olduğu (her biri farklı boyut).</summary>
        static float AltPay(GameObject g)
        {
            // Finds the lowest bottom among enabled renderers, skipping particle renderers, and
            // returns how far the pivot sits above it, never less than 0. A pivot at y = 0 with
            // the lowest bound at -0.4 gives 0.4, which callers add upward. With no such renderer
            // the result is 0.
            float alt = float.MaxValue;
            foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
                if (!(r is ParticleSystemRenderer) && r.enabled) alt = Mathf.Min(alt, r.bounds.min.y);
            return alt == float.MaxValue ? 0f : Mathf.Max(0f, g.transform.position.y - alt);
        }

        /// <summary>
        /// Moves only the height, interpolated between y0 and y1 by k, and keeps x and z. The rise,
        /// sink and landing animations are built on it.
        /// </summary>
        static void Gomul(Transform t, float y0, float y1, float k)
        {
            Vector3 q = t.position; q.y = Mathf.Lerp(y0, y1, k); t.position = q;
        }

        /// <summary>Prefab'daki ilk animasyonu sürekli oynatır (kazma, çırpınma).</summary>
        static Animation Anim(GameObject g, float hiz)
        {
            // Loops the default clip of the first Animation found in the children at the given
            // speed. The component is returned even when it has no clip, in which case nothing
            // plays.
            Animation an = g.GetComponentInChildren<Animation>();
            if (an && an.clip) { an.wrapMode = WrapMode.Loop; an[an.clip.name].speed = hiz; an.Play(an.clip.name); }
            return an;
        }

        /// <summary>Tüm renderer'larda gölge düşürmeyi açar.</summary>
        static void Golge(GameObject g)
        {
            foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        // ------------------------------------------------------------ TOPRAĞI KAZAR
        public void Kostebek(KKKisi k)
        {
            // Returns without spawning anything when the shaft is not open.
            if (!KuyuAcik) return;
            StartCoroutine(KostebekAkis(k));
        }
        IEnumerator KostebekAkis(KKKisi k)
        {
            Vector3 oturur = BosNokta();
            GameObject kostebek = Instantiate(kostebekPf, oturur, Quaternion.Euler(0, Random.Range(0, 360f), 0));
            kostebek.transform.localScale = Vector3.one * 2.2f;
            Golge(kostebek);
            Anim(kostebek, 1.6f);
            IsimEtiketi et = IsimEtiketi.Ekle(kostebek.transform, k, 1.1f, 1f);
            Efektler ef = Efektler.O;
            // toprağın altından çıkması
            for (float t = 0; t < 1; t += Time.deltaTime / 0.9f)
            {
                float z0 = Zemin(oturur);
                Gomul(kostebek.transform, z0 - 0.8f, z0, Mathf.SmoothStep(0, 1, t));
                if (Random.value < 0.5f) ef?.Toz(kostebek.transform.position, 2, 0.6f);
                yield return null;
            }
            Ses.O?.Cal("kaya", 0.7f, 1, 1f);
            float sure = 0, cukur = 0;
            // Digs every frame until 20 s pass or the shaft closes. Every 0.35 s it dents the fill
            // 0.5 ahead of the mole, and it turns 12° per second.
            while (sure < KOSTEBEK_SN && KuyuAcik)
            {
                sure += Time.deltaTime; cukur += Time.deltaTime;
                MadenOyun.O.Kaz(KOSTEBEK_HIZ * Time.deltaTime);
                Vector3 ag = kostebek.transform.position + kostebek.transform.forward * 0.5f;
                if (cukur > 0.35f)
                {
                    cukur = 0; dolgu?.Cukurlas(ag, 0.08f);
                    ef?.Toz(ag, 3, 0.5f);
                    ef?.Parcalar(ag, 2, 0.5f, 0.6f);
                    if (Random.value < 0.25f) Ses.O?.Cal("darbe", 0.35f, 0, 1.4f);
                }
                Vector3 q = kostebek.transform.position;
                // Follows the falling floor at up to 3 units per second instead of snapping, so
                // the mole does not jump.
                q.y = Mathf.MoveTowards(q.y, Zemin(q), Time.deltaTime * 3f);
                kostebek.transform.position = q;
                kostebek.transform.Rotate(0, 12f * Time.deltaTime, 0);
                yield return null;
            }
            // Sinks 0.9 below wherever it stopped, while the name tag fades over the same 0.9 s.
            float y0 = kostebek.transform.position.y;
            et.Sondur(0.9f);
            for (float t = 0; t < 1; t += Time.deltaTime / 0.9f)
            {
                Gomul(kostebek.transform, y0, y0 - 0.9f, t);
                if (Random.value < 0.5f) ef?.Toz(kostebek.transform.position + Vector3.up * 0.3f, 2, 0.6f);
                yield return null;
            }
            Destroy(kostebek);
        }

        // ------------------------------------------------------------ YARDIMCI EKİP
        public void Yardimci(KKKisi k)
        {
            if (!KuyuAcik) return;
            StartCoroutine(YardimciAkis(k));
        }
        IEnumerator YardimciAkis(KKKisi k)
        {
            Vector3 oturur = BosNokta();
            // Faces the direction from the landing point toward the shaft axis with random jitter
            // up to 0.4, then keeps only the yaw so the miner stands upright.
            Quaternion ayak = Quaternion.LookRotation((new Vector3(-oturur.x, 0, -oturur.z)).normalized + Random.insideUnitSphere * 0.4f);
            ayak = Quaternion.Euler(0, ayak.eulerAngles.y, 0);
            GameObject gor = Instantiate(madenciPf, oturur + Vector3.up * 6f, ayak);
            Golge(gor);
            Anim(gor, 0.9f);
            IsimEtiketi et = IsimEtiketi.Ekle(gor.transform, k, 2.2f, 1f);
            Efektler ef = Efektler.O;
            // yukarıdan inmesi
            for (float t = 0; t < 1; t += Time.deltaTime / 1.4f)
            {
                float z0 = Zemin(oturur);
                // The ease-out 1 − (1 − t)² slows the descent from 6 above the floor as the miner
                // lands.
                Gomul(gor.transform, z0 + 6f, z0, 1 - (1 - t) * (1 - t));
                yield return null;
            }
            ef?.Toz(gor.transform.position, 10, 0.8f);
            Ses.O?.Cal("gum", 0.5f, 1, 1f);
            float sure = 0, vurus = 0;
            while (sure < MADENCI_SN && KuyuAcik)
            {
                sure += Time.deltaTime; vurus += Time.deltaTime;
                MadenOyun.O.Kaz(MADENCI_HIZ * Time.deltaTime);
                Vector3 q = gor.transform.position;
                q.y = Mathf.MoveTowards(q.y, Zemin(q), Time.deltaTime * 3f);
                gor.transform.position = q;
                // Time builds up in vurus. Each time it passes this interval, the miner makes one
                // pick strike: a 0.1 dent 0.9 ahead, chips, dust and sparks, and a sound 35% of
                // the time.
                if (vurus > 0.97222227f)
                {
                    vurus = 0;
                    Vector3 ag = gor.transform.position + gor.transform.forward * 0.9f;
                    dolgu?.Cukurlas(ag, 0.1f);
                    ef?.Parcalar(ag, 4, 0.55f, 0.7f);
                    ef?.Toz(ag, 3, 0.4f);
                    ef?.Kivilcim(ag + Vector3.up * 0.1f, 5, new Color(1, 0.7f, 0.3f));
                    if (Random.value < 0.35f) Ses.O?.Cal("darbe", 0.4f, 0, 1f);
                }
                yield return null;
            }
            et.Sondur(1.2f);
            float y0 = gor.transform.position.y;
            // Rises 8 units with t² acceleration over 1.6 s, then is destroyed.
            for (float t = 0; t < 1; t += Time.deltaTime / 1.6f)
            {
                Gomul(gor.transform, y0, y0 + 8f, t * t);
                yield return null;
            }
            Destroy(gor);
        }

        // ------------------------------------------------------------ KEÇİ
        // Oyuncunun önünde belirir, koşup çarpar, sonra uzaklaşıp küçülerek kaybolur.
        public void Keci(KKKisi k)
        {
            // Needs only a player. The goat also works outside the shaft and after the game ends.
            if (!oyuncu) return;
            StartCoroutine(KeciAkis(k));
        }
        IEnumerator KeciAkis(KKKisi k)
        {
            Vector3 ben = oyuncu.transform.position;
            Vector3 baktigi = oyuncu.transform.forward; baktigi.y = 0; baktigi.Normalize();
            // The sideways direction is flipped at random, so the goat appears slightly to the
            // left or right.
            Vector3 yan = Vector3.Cross(Vector3.up, baktigi) * (Random.value < 0.5f ? -1 : 1);
            // Spawns 6 units from the player, mostly ahead: forward × 2.2 plus side × 0.55,
            // normalized.
            Vector3 yer = ben + (baktigi * 2.2f + yan * 0.55f).normalized * 6f;
            // The player counts as inside the shaft when within 6.5 horizontally of the origin and
            // below y = -0.6.
            bool kuyuda = new Vector2(ben.x, ben.z).magnitude < 6.5f && ben.y < -0.6f;
            if (kuyuda)
            {
                // kuyu içindeyse kuyunun sınırında, kaya üstüne de basabilecek yükseklikte
                Vector2 u = new Vector2(yer.x, yer.z);
                // Inside the shaft, the spawn point is clamped to radius 5.7 so the goat starts
                // within the walls, standing on fill or rock.
                if (u.magnitude > 5.7f) u = u.normalized * 5.7f;
                yer = new Vector3(u.x, 0, u.y);
                yer.y = ZeminUst(yer);
            }
            else if (Physics.Raycast(yer + Vector3.up * 3f, Vector3.down, out RaycastHit z1, 8f)) yer.y = z1.point.y;
            else yer.y = ben.y;
            GameObject keci = Instantiate(keciPf, yer, Quaternion.LookRotation(Duz(ben - yer)));
            // modelin alt kenarı zemine otursun diye gerçek pay ölçülür
            float kAlt = AltPay(keci);
            // Raises the goat by its measured bottom offset, and the tag offset below is reduced
            // by the same amount to compensate.
            keci.transform.position += Vector3.up * kAlt;
            Golge(keci);
            Anim(keci, 2.6f);
            IsimEtiketi et = IsimEtiketi.Ekle(keci.transform, k, 1.7f - kAlt, 1f);
            Efektler.O?.Toz(yer, 8, 0.6f);
            float t0 = Time.time;
            // oyuncuya koş
            while (Time.time - t0 < 4f)
            {
                Vector3 d = Duz(oyuncu.transform.position - keci.transform.position);
                if (d.magnitude < 1.3f) break;
                keci.transform.rotation = Quaternion.Slerp(keci.transform.rotation, Quaternion.LookRotation(d.normalized), Time.deltaTime * 8f);
                Vector3 p = keci.transform.position + keci.transform.forward * 6.5f * Time.deltaTime;
                p.y = kuyuda ? Mathf.MoveTowards(keci.transform.position.y, ZeminUst(p) + kAlt, 4f * Time.deltaTime)
                             : (Physics.Raycast(p + Vector3.up * 2f, Vector3.down, out RaycastHit z2, 5f) ? z2.point.y + kAlt : p.y);
                keci.transform.position = p;
                if (Random.value < 0.3f) Efektler.O?.Toz(p, 1, 0.3f);
                yield return null;
            }
            // çarp
            Vector3 firlat = Duz(oyuncu.transform.position - keci.transform.position).normalized;
            // The push is 11 along the flat approach direction plus 4 up. If the goat stands
            // exactly on the player, the direction is zero and only the upward part remains.
            oyuncu.It(firlat * 11f + Vector3.up * 4.5f);
            Ses.O?.Cal("gum", 1f, 1, 0.9f);
            Efektler.O?.Toz(oyuncu.transform.position, 6, 0.5f);
            // Turns to face away from the player, then walks off at 5 units per second for 2.4 s
            // while its tag fades.
            keci.transform.rotation = Quaternion.LookRotation(-firlat);
            t0 = Time.time;
            et.Sondur(2.4f);
            while (Time.time - t0 < 2.4f)
            {
                Vector3 p = keci.transform.position + keci.transform.forward * 5f * Time.deltaTime;
                p.y = kuyuda ? Mathf.MoveTowards(keci.transform.position.y, ZeminUst(p) + kAlt, 4f * Time.deltaTime)
                             : (Physics.Raycast(p + Vector3.up * 2f, Vector3.down, out RaycastHit z3, 5f) ? z3.point.y + kAlt : p.y);
                // kuyunun sınırında döner, dışarı çıkmaz
                if (kuyuda && Duz(p).magnitude > 5.8f) keci.transform.Rotate(0, 140f * Time.deltaTime, 0);
                else keci.transform.position = p;
                yield return null;
            }
            // Shrinks to zero scale over 0.5 s, then is destroyed.
            for (float t = 0; t < 1; t += Time.deltaTime / 0.5f)
            {
                keci.transform.localScale = Vector3.one * (1 - t);
                Efektler.O?.Toz(keci.transform.position, 1, 0.5f);
                yield return null;
            }
            Destroy(keci);
        }
        /// <summary>
        /// Flattens a vector onto the horizontal plane by zeroing y.
        /// </summary>
        static Vector3 Duz(Vector3 v) { v.y = 0; return v; }

        // ------------------------------------------------------------ KAFES
        public bool KafesVar => kafes;
        public void Kafes(KKKisi k)
        {
            if (!oyuncu) return;
            // A repeat request adds 12 s, capped at 45 s from now. With 5 s left, the end becomes
            // min(now + 45, now + 17) = now + 17.
            if (kafes) { kafesBitis = Mathf.Min(Time.time + KAFES_EN_COK, kafesBitis + KAFES_SN); Ses.O?.Cal("demir", 0.6f, 1, 1.1f); return; }
            StartCoroutine(KafesAkis(k));
        }
        public void Anahtar(KKKisi k)
        {
            // A key does nothing when no cage is present.
            if (!kafes) return;
            StartCoroutine(KafesKaldir(true));
        }
        /// <summary>
        /// Guards KafesKaldir so that a key and the timeout cannot both run the removal at once.
        /// </summary>
        bool kalkiyor = false;
        IEnumerator KafesAkis(KKKisi k)
        {
            // kafes is set at once, so requests arriving during the drop already extend the timer
            // instead of spawning a second cage.
            kafes = Instantiate(kafesPf);
            Golge(kafes);
            IsimEtiketi.Ekle(kafes.transform, k, 2.7f);
            kafesBitis = Time.time + KAFES_SN;
            // yukarıdan oyuncunun üstüne iner
            for (float t = 0; t < 1; t += Time.deltaTime / 0.55f)
            {
                Vector3 b = oyuncu.transform.position;
                // Drops from 7 above the player to the player's position with t² acceleration over
                // 0.55 s, following the player each frame.
                kafes.transform.position = b + Vector3.up * Mathf.Lerp(7f, 0f, t * t);
                yield return null;
            }
            // Stops before locking anything if the cage has already been removed.
            if (!kafes) yield break;
            // Locks the player and the hand tool. Only KafesKaldir unlocks them again.
            oyuncu.Kilitli = true;
            if (el) el.Kilitli = true;
            oyuncu.Sars(0.8f);
            Ses.O?.Cal("demir", 1f, 2, 1f);
            Efektler.O?.Toz(oyuncu.transform.position, 14, 1f);
            // süre dolana kadar oyuncuyu izler, sonra kendiliğinden kalkar
            while (kafes && Time.time < kafesBitis)
            {
                kafes.transform.position = oyuncu.transform.position;
                yield return null;
            }
            // The timeout path runs the removal inline without a key.
            if (kafes) yield return KafesKaldir(false);
        }
        IEnumerator KafesKaldir(bool anahtarla)
        {
            if (kalkiyor || !kafes) yield break;
            kalkiyor = true;
            // Keeps its own reference so the lift and destroy act on this cage, even though kafes
            // is only cleared at the very end.
            GameObject bu = kafes;
            if (anahtarla)
            {
                // anahtar yukarıdan oyuncunun önüne süzülür, döner ve kaybolur
                GameObject an = Instantiate(anahtarPf);
                Golge(an);
                // The key's target is 1.15 above the cage base and 0.75 ahead of the player's flat
                // facing. Its start point is 3 higher plus a random unit offset, so each key
                // arrives from a different side.
                Vector3 hedef = bu.transform.position + Vector3.up * 1.15f + Duz(oyuncu.transform.forward).normalized * 0.75f;
                Vector3 bas = hedef + Vector3.up * 3f + Random.onUnitSphere;
                for (float t = 0; t < 1; t += Time.deltaTime / 0.7f)
                {
                    an.transform.position = Vector3.Lerp(bas, hedef, Mathf.SmoothStep(0, 1, t));
                    // LookRotation(up) points the key's forward axis upward, and the z rotation
                    // turns it once around that axis during the 0.7 s flight.
                    an.transform.rotation = Quaternion.LookRotation(Vector3.up) * Quaternion.Euler(0, 0, t * 360f);
                    yield return null;
                }
                Ses.O?.Cal("anahtar", 1f, 2, 1f);
                Efektler.O?.Kivilcim(hedef, 30, new Color(1, 0.85f, 0.4f));
                // After the sparks, the key spins at 400° per second for 0.5 s, then is destroyed.
                for (float t = 0; t < 1; t += Time.deltaTime / 0.5f)
                {
                    an.transform.Rotate(0, 0, 400f * Time.deltaTime, Space.Self);
                    yield return null;
                }
                Destroy(an);
            }
            // tuşlar geri gelir — anahtar çıkmadan da, kafes 12sn'de kendini çözse oyuncu kilitli kalırdı
            if (oyuncu) { oyuncu.Kilitli = false; if (el) el.Kilitli = false; }
            Vector3 y0 = bu.transform.position;
            // Fades every name tag under the cage, then lifts the cage 9 units with t²
            // acceleration over 0.9 s.
            foreach (IsimEtiketi e in bu.GetComponentsInChildren<IsimEtiketi>()) e.Sondur(0.6f);
            Ses.O?.Cal("demir", 0.5f, 1, 1.3f);
            for (float t = 0; t < 1; t += Time.deltaTime / 0.9f)
            {
                bu.transform.position = y0 + Vector3.up * (t * t * 9f);
                yield return null;
            }
            Destroy(bu);
            // Cleared only after the destroy, so the next Kafes call spawns a fresh cage and the
            // guard reopens.
            kafes = null; kalkiyor = false;
        }

        // ------------------------------------------------------------ DİNAMİT
        public void Dinamit(KKKisi k)
        {
            if (!KuyuAcik) return;
            StartCoroutine(DinamitAkis(k));
        }
        IEnumerator DinamitAkis(KKKisi k)
        {
            // Asks for at least 4 units of clearance from the player.
            Vector3 dus = BosNokta(4.0f);
            GameObject bomba = Instantiate(dinamitPf);
            // Tries the direct child path first, then a deep search that includes inactive
            // objects. The crate part is hidden so only the dynamite drops.
            Transform sandik = bomba.transform.Find("Dinamit_Sandik") ?? FindChild(bomba.transform, "Dinamit_Sandik");
            if (sandik) sandik.gameObject.SetActive(false);
            bomba.transform.localScale = Vector3.one * 2.4f;
            Golge(bomba);
            IsimEtiketi.Ekle(bomba.transform, k, 1.2f, 0.8f);
            // Falls from 9 above the landing point with t² acceleration over 0.8 s while tumbling.
            Vector3 bas = dus + Vector3.up * 9f;
            for (float t = 0; t < 1; t += Time.deltaTime / 0.8f)
            {
                bomba.transform.position = Vector3.Lerp(bas, dus, t * t);
                bomba.transform.rotation = Quaternion.Euler(t * 300f, t * 90f, 0);
                yield return null;
            }
            bomba.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360f), 0);
            Ses.O?.Cal("gum", 0.4f, 0, 1f);
            // ~1.6sn fitil yanar
            for (float t = 0; t < 1.6f; t += Time.deltaTime)
            {
                if (Random.value < 0.6f) Efektler.O?.Kivilcim(bomba.transform.position + Vector3.up * 0.55f, 3, new Color(1, 0.6f, 0.2f));
                yield return null;
            }
            // The position is saved before the destroy. If the shaft closed during the fuse, the
            // bomb vanishes with no blast and no dig.
            Vector3 p = bomba.transform.position;
            Destroy(bomba);
            if (!KuyuAcik) yield break;
            Efektler.O?.Patlama(p, 1.3f);
            Ses.O?.Cal("patlama", 1f, 2, 1f);
            MadenOyun.O.Kaz(DINAMIT_TON);
            if (dolgu)
            {
                // Makes one 1.2 crater at the blast, then four 0.6 dents at random points within
                // 1.6 of it.
                dolgu.Cukurlas(p, 1.2f);
                for (int i = 0; i < 4; i++) dolgu.Cukurlas(p + Random.insideUnitSphere * 1.6f, 0.6f);
            }
            // yakındaki oyuncu sarsılır, çok yakınsa itilir
            if (oyuncu)
            {
                float uz = Vector3.Distance(oyuncu.transform.position, p);
                // Shake strength is clamp01(1.4 − d/14). It is full up to d = 5.6, 0.4 at d = 14,
                // and zero from d = 19.6.
                oyuncu.Sars(Mathf.Clamp01(1.4f - uz / 14f));
                // Within 3.2 the player is also pushed 7 away horizontally and 3 up.
                if (uz < 3.2f) oyuncu.It(Duz(oyuncu.transform.position - p).normalized * 7f + Vector3.up * 3f);
            }
        }
        /// <summary>
        /// Searches the whole hierarchy, the root and inactive children included, and returns the
        /// first transform with that name, or null.
        /// </summary>
        static Transform FindChild(Transform k, string ad)
        {
            foreach (Transform t in k.GetComponentsInChildren<Transform>(true))
                if (t.name == ad) return t;
            return null;
        }

        // ------------------------------------------------------------ BETON
        public void Beton(KKKisi k)
        {
            if (!KuyuAcik) return;
            StartCoroutine(BetonAkis(k));
        }
        IEnumerator BetonAkis(KKKisi k)
        {
            // Asks for 3 units from the player within a 4-unit disc.
            Vector3 yer = BosNokta(3f, 4f);
            GameObject p = Instantiate(betonPf);
            Transform par = FindChild(p.transform, "Beton_Yigin");
            if (par) par.gameObject.SetActive(false);
            p.transform.localScale = Vector3.one * 2.2f;
            Golge(p);
            IsimEtiketi et = IsimEtiketi.Ekle(p.transform, k, 3.2f, 0.9f);
            float z0 = Zemin(yer);
            // The mixer descends from 12 above the floor to 3.2 above it over 1.6 s.
            Vector3 ust = new Vector3(yer.x, z0 + 12f, yer.z), alt = new Vector3(yer.x, z0 + 3.2f, yer.z);
            for (float t = 0; t < 1; t += Time.deltaTime / 1.6f)
            {
                p.transform.position = Vector3.Lerp(ust, alt, Mathf.SmoothStep(0, 1, t));
                yield return null;
            }
            Ses.O?.Cal("beton", 1f, 1, 1f);
            Efektler ef = Efektler.O;
            // Pours for 2.2 s while wobbling. Each frame refills BETON_ORAN × dt / 2.2, so the
            // total is about 0.02.
            for (float t = 0; t < 2.2f; t += Time.deltaTime)
            {
                p.transform.rotation = Quaternion.Euler(Mathf.Sin(t * 9) * 3f, 0, Mathf.Sin(t * 7) * 3f);
                double pay = BETON_ORAN * Time.deltaTime / 2.2f;
                MadenOyun.O.GeriDoldur(pay);
                Vector3 ag = p.transform.position + Vector3.down * 0.4f;
                // Grey dust appears at random points along the line from the mixer to the floor,
                // suggesting a falling stream.
                ef?.Toz(Vector3.Lerp(ag, new Vector3(yer.x, Zemin(yer), yer.z), Random.value), 3, 0.25f, new Color(0.58f, 0.57f, 0.55f, 0.85f));
                yield return null;
            }
            ef?.Toz(new Vector3(yer.x, Zemin(yer), yer.z), 20, 1.5f, new Color(0.6f, 0.6f, 0.58f, 0.8f));
            et.Sondur(1.3f);
            Vector3 y0 = p.transform.position;
            for (float t = 0; t < 1; t += Time.deltaTime / 1.3f)
            {
                // Rises 10 units with t² acceleration over 1.3 s, then is destroyed.
                p.transform.position = Vector3.Lerp(y0, y0 + Vector3.up * 10f, t * t);
                yield return null;
            }
            Destroy(p);
        }

        // ------------------------------------------------------------ GOLEM — kuyuyu geri doldurur
        public bool GolemVar => golem && !golemGidiyor;
        public void Golem(KKKisi k)
        {
            if (!KuyuAcik) return;
            // A repeat request adds 15 s, capped at 60 s from now, and is ignored while the golem
            // is leaving. With 20 s left, the end becomes min(now + 60, now + 35) = now + 35.
            if (golem) { if (!golemGidiyor) golemBitis = Mathf.Min(Time.time + 60f, golemBitis + 15f); return; }
            StartCoroutine(GolemAkis(k));
        }
        /// <summary>
        /// golem is the live instance, golemBitis its end time, and golemGidiyor marks that it is
        /// leaving, either sinking on its own or being taken by a net.
        /// </summary>
        GameObject golem; float golemBitis; bool golemGidiyor;

        IEnumerator GolemAkis(KKKisi k)
        {
            Vector3 oturur = BosNokta(4.5f, 3.6f);
            // Faces the player, or the origin when there is no player, using yaw only.
            Quaternion ayak = Quaternion.LookRotation(Duz(oyuncu ? oyuncu.transform.position - oturur : -oturur).normalized);
            golem = Instantiate(golemPf, oturur + Vector3.down * 4f, ayak);
            float gAlt = AltPay(golem);
            golemGidiyor = false;
            Golge(golem);
            // The coroutine works on its own copy g, because Ag can take the golem and null the
            // field while this coroutine is still running.
            GameObject g = golem;
            IsimEtiketi et = IsimEtiketi.Ekle(g.transform, k, 5.4f - gAlt, 1f);

            // Maps each renderer-less transform named with the Golem_ prefix to its rest rotation.
            // Yuru then applies swing angles on top of that rest pose.
            Dictionary<string, (Transform t, Quaternion baz)> eklem = new Dictionary<string, (Transform, Quaternion)>();
            foreach (Transform t in g.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("Golem_") && !t.GetComponent<Renderer>()) eklem[t.name] = (t, t.localRotation);
            // An orange point light parented in front of the chest starts at zero intensity and is
            // faded up during the rise.
            Light isik = new GameObject("GolemIsik").AddComponent<Light>();
            isik.transform.SetParent(g.transform, false);
            isik.transform.localPosition = new Vector3(0, 2.6f, 0.8f);
            isik.type = LightType.Point; isik.color = new Color(1, 0.42f, 0.1f); isik.range = 9f; isik.intensity = 0;
            isik.shadows = LightShadows.None;

            // ömür 25 sn; yeni istekle uzar
            golemBitis = Time.time + 25f;
            Ses.O?.Cal("golem", 1f, 2, 1f);
            oyuncu?.Sars(0.7f);
            Efektler ef = Efektler.O;
            // yerden çıkar
            for (float t = 0; t < 1 && g; t += Time.deltaTime / 2.2f)
            {
                float z = Zemin(oturur);
                Gomul(g.transform, z - 4f, z + gAlt, Mathf.SmoothStep(0, 1, t));
                isik.intensity = t * 14f;
                ef?.Toz(new Vector3(oturur.x, z, oturur.z), 3, 1.4f);
                if (Random.value < 0.3f) ef?.Ates(new Vector3(oturur.x, z + 0.3f, oturur.z), 1, 0.8f);
                // Uses a slow, small walk during the rise.
                Yuru(eklem, Time.time * 0.5f, 0.3f);
                yield return null;
            }
            // yerinde yürür, kuyuyu yavaşça doldurur
            float adim = 0, kukre = 0;
            // The loop ends on timeout, when the shaft closes, when Ag marks the golem as leaving,
            // or when it is destroyed.
            while (g && !golemGidiyor && Time.time < golemBitis && KuyuAcik)
            {
                adim += Time.deltaTime;
                MadenOyun.O.GeriDoldur(GOLEM_ORAN_SN * Time.deltaTime);
                Vector3 p = g.transform.position;
                p.y = Mathf.MoveTowards(p.y, Zemin(p) + gAlt, Time.deltaTime * 2f);
                g.transform.position = p;
                // Turns slowly toward the player. The tiny forward term keeps LookRotation from
                // getting a zero vector when the player stands at the same x and z.
                if (oyuncu) g.transform.rotation = Quaternion.Slerp(g.transform.rotation,
                    Quaternion.LookRotation(Duz(oyuncu.transform.position - p).normalized + Vector3.forward * 0.001f), Time.deltaTime);
                // One full walk cycle takes 2 s of loop time.
                float frekans = adim / 2f;
                Yuru(eklem, frekans, 1f);
                isik.intensity = 12f + 4f * Mathf.Sin(Time.time * 7f);
                // adım sarsıntısı
                if (Mathf.Repeat(frekans, 0.5f) < Mathf.Repeat(frekans - Time.deltaTime / 2f, 0.5f))
                {
                    oyuncu?.Sars(0.35f);
                    ef?.Toz(p, 8, 1.2f);
                    ef?.Kivilcim(p + Vector3.up * 1.5f, 10, new Color(1, 0.45f, 0.1f));
                    Ses.O?.Cal("gum", 0.8f, 1, 0.7f);
                }
                kukre += Time.deltaTime;
                // Growls every 8 s while walking.
                if (kukre > 8f) { kukre = 0; Ses.O?.Cal("golem", 0.8f, 1, 0.9f); }
                if (Random.value < 0.15f) ef?.Ates(p + Vector3.up * Random.Range(1f, 3f), 1, 0.6f);
                yield return null;
            }
            // If a net took the golem, or the golem is gone, Ag handles the exit and this
            // coroutine stops.
            if (!g || golemGidiyor) yield break;
            // Marking the golem as leaving makes GolemVar false, so further requests neither
            // extend it nor let a net grab it.
            golemGidiyor = true;
            // süre doldu: yere gömülür
            et.Sondur(2f);
            float y0 = g.transform.position.y;
            for (float t = 0; t < 1; t += Time.deltaTime / 2.2f)
            {
                // Sinks 4.5 with t² acceleration over 2.2 s as the light fades, then is destroyed.
                Gomul(g.transform, y0, y0 - 4.5f, t * t);
                isik.intensity = (1 - t) * 12f;
                ef?.Toz(new Vector3(g.transform.position.x, y0, g.transform.position.z), 2, 1.4f);
                yield return null;
            }
            Destroy(g);
            // Clears the field only if it still points at this golem, so a newer golem is not
            // forgotten.
            if (golem == g) golem = null;
        }
        /// <summary>
        /// Sets each named joint to its rest rotation times an offset. Joints missing from the
        /// dictionary are skipped. kalkis = sin(2π·faz) × 25 × genlik: legs swing in opposite
        /// directions, each knee bends by 1.2 × its leg's backswing, and the arms counter-swing at
        /// 0.7. At faz = 0.25 and genlik = 1, kalkis is 25: the left leg goes +25, the right leg
        /// −25, the right knee −30 and the left knee 0.
        /// </summary>
        static void Yuru(Dictionary<string, (Transform t, Quaternion baz)> e, float faz, float genlik)
        {
            void D(string ad, Vector3 aci)
            {
                if (e.TryGetValue(ad, out var q)) q.t.localRotation = q.baz * Quaternion.Euler(aci);
            }
            float kalkis = Mathf.Sin(faz * Mathf.PI * 2) * 25f * genlik;
            D("Golem_BacakSol", new Vector3(kalkis, 0, 0));
            D("Golem_BacakSag", new Vector3(-kalkis, 0, 0));
            D("Golem_DizSol", new Vector3(-Mathf.Max(0, -kalkis) * 1.2f, 0, 0));
            D("Golem_DizSag", new Vector3(-Mathf.Max(0, kalkis) * 1.2f, 0, 0));
            D("Golem_OmuzSol", new Vector3(-kalkis * 0.7f, 0, -8f * genlik));
            D("Golem_OmuzSag", new Vector3(kalkis * 0.7f, 0, 8f * genlik));
            D("Golem_DirsekSol", new Vector3(-25f * genlik, 0, 0));
            D("Golem_DirsekSag", new Vector3(-25f * genlik, 0, 0));
            D("Golem_Govde", new Vector3(8f * genlik, Mathf.Sin(faz * Mathf.PI * 2) * 4f * genlik, 0));
            D("Golem_Bas", new Vector3(-6f * genlik, 0, 0));
        }

        // ------------------------------------------------------------ AĞ — golemi (varsa) yukarı çeker
        public void Ag(KKKisi k)
        {
            // Has no KuyuAcik check. Without a golem the net drops on an empty spot and lifts
            // nothing.
            StartCoroutine(AgAkis(k));
        }
        IEnumerator AgAkis(KKKisi k)
        {
            // Grabs the golem only when it is not already leaving, so a golem that is sinking is
            // left alone.
            GameObject g = GolemVar ? golem : null;
            if (g) golemGidiyor = true; // golem artık kendi gidişini başlatmaz
            // Without a golem, the net lands on a point at least 2 from the player.
            Vector3 nokta = g ? g.transform.position : BosNokta(2f);
            GameObject agg = Instantiate(agPf);
            agg.transform.localScale = Vector3.one * (g ? 2.6f : 1.4f);
            Golge(agg);
            IsimEtiketi.Ekle(agg.transform, k, g ? 11.5f : 6.2f, 0.9f);
            Vector3 ust = nokta + Vector3.up * 18f;
            Ses.O?.Cal("ag", 1f, 2, 1f);
            for (float t = 0; t < 1; t += Time.deltaTime / 1.3f)
            {
                // Drops from 18 above over 1.3 s and ends 0.3 below a golem's position so it wraps
                // the golem.
                agg.transform.position = Vector3.Lerp(ust, nokta + Vector3.down * (g ? 0.3f : 0), Mathf.SmoothStep(0, 1, t));
                yield return null;
            }
            Efektler.O?.Toz(nokta, 16, 1.6f);
            // ağın bir şeyler yaptığı hissedilsin
            if (g)
            {
                Ses.O?.Cal("golem", 0.9f, 2, 1.15f);
                oyuncu?.Sars(0.6f);
                foreach (IsimEtiketi e in g.GetComponentsInChildren<IsimEtiketi>(true)) e.Sondur(1.5f);
            }
            // Waits half a second before the lift.
            yield return new WaitForSeconds(0.5f);
            // yukarı çekilir
            Vector3 a0 = agg.transform.position;
            Vector3 g0 = g ? g.transform.position : Vector3.zero;
            // Net and golem rise together by t² × 26 over 2.6 s, and the golem spins at 40° per
            // second.
            for (float t = 0; t < 1; t += Time.deltaTime / 2.6f)
            {
                float d = t * t * 26f;
                agg.transform.position = a0 + Vector3.up * d;
                if (g) { g.transform.position = g0 + Vector3.up * d; g.transform.Rotate(0, 40f * Time.deltaTime, 0); }
                yield return null;
            }
            // Clears the field only if no newer golem has replaced this one.
            if (g) { Destroy(g); if (golem == g) golem = null; }
            Destroy(agg);
        }

        // ------------------------------------------------------------ KATILANLAR — kuyu kenarında bekleyen madenciler
        const int KATIL_EN_COK = 12;
        readonly List<(string id, GameObject go)> katilan = new List<(string, GameObject)>();
        public int KatilanSayisi => katilan.Count;

        public bool Katil(KKKisi k)
        {
            if (k == null) return false;
            // Uses Ad when Id is null. A repeat of an id already in the list returns false and
            // spawns nothing.
            string id = k.Id ?? k.Ad;
            foreach (var (kid, _) in katilan)
                if (kid == id) return false;
            // At the cap, the oldest miner is destroyed and dropped to make room.
            if (katilan.Count >= KATIL_EN_COK) { Destroy(katilan[0].go); katilan.RemoveAt(0); }
            float aci = 0;
            // Angles are 15 + 15k for k from 0 to 23, which gives 15 to 360. Angles between 50 and
            // 130 are skipped, as is anything within 10° of a multiple of 60. That leaves 15
            // slots: 15, 30, 45, 135, 150, 165, 195, 210, 225, 255, 270, 285, 315, 330 and 345.
            for (int i = 0; i < 40; i++)
            {
                aci = 15f + Random.Range(0, 24) * 15f;
                if (aci > 50f && aci < 130f) continue;
                if (Mathf.Abs(Mathf.DeltaAngle(aci, Mathf.Round(aci / 60f) * 60f)) < 10f) continue;
                // A slot is taken if an existing miner is within 1.2. Neighbouring slots on the
                // 7.75 ring are about 2.0 apart, so only the same slot clashes. After 40 failed
                // tries the last angle drawn is used as is.
                bool dolu = false;
                foreach (var (_, go) in katilan)
                    if (go && Vector3.Distance(go.transform.position, Yer(aci)) < 1.2f) dolu = true;
                if (!dolu) break;
            }
            Vector3 yer = Yer(aci);
            // Faces the shaft centre at reduced scale.
            GameObject m = Instantiate(madenciPf, yer, Quaternion.LookRotation(Duz(-yer).normalized));
            m.transform.localScale = Vector3.one * 0.85f;
            Golge(m);
            // A random speed and a random start time keep the miners from animating in step.
            Animation an = Anim(m, Random.Range(0.35f, 0.5f));
            if (an && an.clip) an[an.clip.name].time = Random.value * an.clip.length;
            IsimEtiketi.Ekle(m.transform, k, 1.95f, 0.8f);
            katilan.Add((id, m));
            Efektler.O?.Toz(yer, 5, 0.5f);
            Ses.O?.Cal("katil", 0.35f, 0, 1f);
            return true;
        }

        /// <summary>Kuyu kenarındaki halkada verilen açıdaki zemin noktası.</summary>
        static Vector3 Yer(float aci)
        {
            // Places the point on a ring of radius 7.75 around the origin. A ray from y = 4 down 8
            // units, ignoring triggers, gives its ground height, or 0 when it hits nothing.
            float r = 7.75f, rad = aci * Mathf.Deg2Rad;
            Vector3 p = new Vector3(Mathf.Cos(rad) * r, 2f, Mathf.Sin(rad) * r);
            p.y = Physics.Raycast(p + Vector3.up * 2f, Vector3.down, out RaycastHit h, 8f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                ? h.point.y : 0f;
            return p;
        }
    }
}
