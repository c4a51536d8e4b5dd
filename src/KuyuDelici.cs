/*
 * Drives the drill tower: it swaps between five stage prefabs, keeps the drill head on the surface
 * the layer opener reports, and turns time spent there into digging. Kur instantiates a stage and
 * measures its head, Yerlestir places the head and stacks pipes to the tip. Update moves the head,
 * runs motor sound and spinning parts, digs, carves the fill and spawns effects. Buyut and Hizlan
 * raise the stage or add double-speed time, and a new round rebuilds stage 1 from the top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Kuyuyu kazan matkap kulesi. Beş aşaması var; büyüdükçe kazı hızı artıyor.
    /// </summary>
    public class KuyuDelici : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last tower to wake is the one other code reaches.
        /// </summary>
        public static KuyuDelici O { get; private set; }
        public DolguHareket dolgu;
        public KatmanAcici katman;

        /// <summary>Aşama değişince yeni aşamayla çağrılır.</summary>
        public Action<int> AsamaDegisti;

        /// <summary>Beş aşamanın prefabları, sırayla.</summary>
        public GameObject[] asamaPrefab = new GameObject[5];
        public int Asama { get; private set; } = 1;
        /// <summary>Aşamaların görünen adları.</summary>
        public static readonly string[] AD = { "EL MATKABI", "ÜÇ AYAKLI SONDAJ", "ÇİFT MATKAPLI KULE", "DİŞLİ TAÇLI DELİCİ", "TÜNEL KAZI KAFASI" };
        /// <summary>
        /// Dig amount per second for each stage, indexed by Asama - 1; a boost doubles it.
        /// </summary>
        static readonly float[] HIZ = { 250, 800, 2500, 7000, 18000 };

        /// <summary>Kazıyı iki katına çıkaran hızlanmanın kalan süresi.</summary>
        public float Hizlanma { get; private set; }          // kalan süre
        public bool Hizli => Hizlanma > 0f;
        /// <summary>
        /// Each boost unit adds 6 seconds; the remaining time is capped at 30.
        /// </summary>
        const float HIZLANMA_SN = 6f, HIZLANMA_EN_COK = 30f;

        public float SonBuyume { get; private set; } = -10;

        readonly List<Transform> borular = new List<Transform>();
        DonenParca[] donenler = new DonenParca[0];
        float kaziSayac, efektSayac, guc01;
        GameObject ornek;
        Transform bas, uc, boruSablon;
        float altOfset, basY;
        Vector3 basXZ;
        public Vector3 KafaAlt { get; private set; }
        /// <summary>Matkap başının yatay yarıçapı.</summary>
        public float KafaYaricap { get; private set; }

        void Awake() { O = this; }
        void Start()
        {
            Kur(1, true);
            // Needs MadenOyun.O by Start; each new round clears the boost and rebuilds stage 1
            // from the top.
            MadenOyun.O.YeniTurBasladi += () => { Hizlanma = 0; Kur(1, true); };
        }

        static Transform Bul(Transform k, string son)
        {
            // Checks the root and every descendant, inactive ones included, returning the first
            // name ending with the suffix, or null.
            foreach (var t in k.GetComponentsInChildren<Transform>(true))
                if (t.name.EndsWith(son)) return t;
            return null;
        }

        void Kur(int a, bool yukaridan)
        {
            a = Mathf.Clamp(a, 1, 5);
            // Read before the old instance is destroyed so a growth can keep the same depth.
            float eskiY = ornek ? basY : float.NaN;
            if (ornek) Destroy(ornek);
            borular.Clear();
            Asama = a;
            ornek = Instantiate(asamaPrefab[a - 1], transform);
            ornek.transform.localPosition = Vector3.zero;

            string on = "Delici_" + a;
            // Each stage prefab needs parts named Delici_N_Bas, Delici_N_Uc and Delici_N_Boru for
            // its stage N.
            bas = Bul(ornek.transform, on + "_Bas");
            uc = Bul(ornek.transform, on + "_Uc");
            boruSablon = Bul(ornek.transform, on + "_Boru");
            donenler = ornek.GetComponentsInChildren<DonenParca>(true);
            basXZ = new Vector3(uc.position.x, 0, uc.position.z);
            bas.position = new Vector3(basXZ.x, bas.position.y, basXZ.z);

            // Başın alt ucunu ve yarıçapını renderer sınırlarından ölçüyoruz.
            var boyutlar = bas.GetComponentsInChildren<Renderer>(true);
            // Needs at least one renderer under the head. altOfset is the drop from the head pivot
            // to its lowest bound; the radius is the larger horizontal extent.
            var bb = boyutlar[0].bounds;
            foreach (var r in boyutlar) bb.Encapsulate(r.bounds);
            altOfset = bas.position.y - bb.min.y;
            KafaYaricap = Mathf.Max(bb.extents.x, bb.extents.z);

            // Bütün parçalar gölge düşürsün.
            foreach (var r in ornek.GetComponentsInChildren<Renderer>(true))
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

            // Boru şablonu gizleniyor, kopyaları kullanılıyor.
            boruSablon.gameObject.SetActive(false);

            // Yukarıdan başlıyorsa ucun altından, değilse eski yükseklikten devam ediliyor.
            basY = yukaridan || float.IsNaN(eskiY) ? uc.position.y - 1.2f : eskiY;
            Yerlestir();
        }

        float HedefY()
        {
            float h = uc.position.y - 1.2f;
            // While digging, the target is capped at surface + altOfset - GOM, so the head bottom
            // sits 0.3 under the surface: Yuzey -4 with altOfset 0.5 gives a pivot at -3.8.
            // Otherwise the head returns to 1.2 below the tip.
            if (katman && !katman.DipAcik && MadenOyun.O && !MadenOyun.O.Bitti)
                h = Mathf.Min(h, katman.Yuzey + altOfset - GOM);
            return h;
        }

        // Matkap başı yüzeyin biraz altına gömülüyor.
        const float GOM = 0.3f;

        void Yerlestir()
        {
            bas.position = new Vector3(basXZ.x, basY, basXZ.z);
            KafaAlt = new Vector3(basXZ.x, basY - altOfset, basXZ.z);

            // Borular baştan uca kadar uzanır.
            float yukseklik = Mathf.Max(0f, uc.position.y - basY);
            // One pipe per started metre: tip at 0 and basY -3.4 give height 3.4, four pipes, and
            // the top one scaled to 0.4.
            int gereken = Mathf.CeilToInt(yukseklik);
            while (borular.Count < gereken)
            {
                // Surplus pipes are hidden below, not destroyed; Kur empties the list.
                var b = Instantiate(boruSablon.gameObject, ornek.transform, true).transform;
                b.gameObject.SetActive(true);
                borular.Add(b);
            }
            for (int i = 0; i < borular.Count; i++)
            {
                var b = borular[i];
                bool ic = i < gereken;
                if (b.gameObject.activeSelf != ic) b.gameObject.SetActive(ic);
                if (!ic) continue;

                // Her boru bir metre; üst üste diziliyor.
                float dolgun = Mathf.Min(1f, yukseklik - i);    // en üstteki kesilmiş olabilir
                b.position = new Vector3(basXZ.x, basY + i, basXZ.z);
                b.localScale = boruSablon.localScale;
                if (dolgun < 0.999f)
                {
                    // Dünyanın yukarı yönüne denk gelen yerel eksen kısaltılıyor.
                    var eksen = b.InverseTransformDirection(Vector3.up);
                    var mutlak = new Vector3(Mathf.Abs(eksen.x), Mathf.Abs(eksen.y), Mathf.Abs(eksen.z));
                    var s = b.localScale;
                    if (mutlak.x >= mutlak.y && mutlak.x >= mutlak.z) s.x *= dolgun;
                    else if (mutlak.y >= mutlak.z) s.y *= dolgun;
                    else s.z *= dolgun;
                    b.localScale = s;
                }
            }
        }

        // ---------- Hızlanma ----------

        public void Hizlan(int adet)
        {
            // adet below 1 counts as 1; with 27 seconds left, Hizlan(1) gives min(30, 33) = 30.
            Hizlanma = Mathf.Min(HIZLANMA_EN_COK, Hizlanma + HIZLANMA_SN * Mathf.Max(1, adet));
            Efektler.O?.Kivilcim(KafaAlt + Vector3.up * .6f, 40, new Color(1f, .65f, .25f));
            Ses.O?.Cal("hizlan", .7f, 1, 0.9f + Asama * .05f);
        }

        // ---------- Seviye ----------

        public void Buyut(int adet)
        {
            // At the last stage each requested growth becomes four boost units.
            if (Asama >= 5) { Hizlan(adet * 4); return; }      // son aşamada büyüme yerine hızlanma
            // Keeps the current depth and moves up at least one stage, at most to 5.
            Kur(Mathf.Min(5, Asama + Mathf.Max(1, adet)), false);
            SonBuyume = Time.time;
            var e = Efektler.O;
            if (e)
            {
                e.Toz(KafaAlt + Vector3.up * 1.5f, 80, KafaYaricap + 1.5f, new Color(.45f, .4f, .35f, .7f));
                e.Kivilcim(uc.position, 120, new Color(1f, .75f, .35f));
                e.Isik(uc.position + Vector3.down * 2, new Color(1f, .7f, .35f), 40f, 30f, 1.2f);
            }
            FindFirstObjectByType<OyuncuKontrol>()?.Sars(0.9f);
            Ses.O?.Cal("buyume", 1f, 2, 1f);
            AsamaDegisti?.Invoke(Asama);
        }

        // ---------- Her kare ----------

        void Update()
        {
            var m = MadenOyun.O;
            if (!m || !ornek) return;
            float dt = Time.deltaTime;
            Hizlanma = Mathf.Max(0f, Hizlanma - dt);

            // Baş hedef yüksekliğe doğru kayıyor; yukarıdaysa uzaklıkla hızlanıyor.
            float hedef = HedefY();
            // Descending, speed is 0.8 per unit of gap but at least 2.2, so 10 units above gives 8
            // per second; rising is a flat 4.
            float hiz = basY > hedef ? Mathf.Max(2.2f, (basY - hedef) * 0.8f) : 4f;
            basY = Mathf.MoveTowards(basY, hedef, hiz * dt);
            Yerlestir();

            // Hedefe yakınsa ve dip açılmadıysa kazıyor.
            bool kazi = Mathf.Abs(basY - hedef) < 0.6f && katman && !katman.DipAcik && !m.Bitti;
            // Dip açılınca makine duruyor.
            bool tahrik = !katman || !katman.DipAcik;
            // Digging needs the head within 0.6 of its target; motor power eases at 1.5 per second
            // toward 1 while digging, 0.35 idle, 0 once the bottom is open.
            float hedefG = tahrik ? (kazi ? 1f : 0.35f) : 0f;
            guc01 = Mathf.MoveTowards(guc01, hedefG, dt * 1.5f);
            var hC = Hizli ? 1.8f : 1f;
            foreach (var d in donenler) d.hizCarpani = guc01 * hC;
            Ses.O?.Makine(guc01 * (0.45f + 0.11f * Asama) * (Hizli ? 1.25f : 1f),
                          (1.3f - 0.09f * Asama) * (Hizli ? 1.25f : 1f));
            if (!kazi) return;

            float h = (Hizlanma > 0f ? 2f : 1f);
            // Stage 2 with a boost digs 800 × 2 = 1600 per second, times this frame's dt.
            m.Kaz(HIZ[Asama - 1] * h * dt);

            kaziSayac += dt;
            efektSayac += dt * (1f + Asama * 0.6f) * h;

            // Every quarter second of digging the fill is dented under the head, wider at higher
            // stages; from stage 3 three more dents land at random points 0.7 of the radius out.
            if (kaziSayac > 0.25f && dolgu)
            {
                kaziSayac = 0f;
                dolgu.Cukurlas(KafaAlt, 0.1f + Asama * 0.03f);
                if (Asama >= 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        float a = UnityEngine.Random.value * Mathf.PI * 2;
                        dolgu.Cukurlas(KafaAlt + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * KafaYaricap * .7f, 0.08f);
                    }
                }
            }

            var ef = Efektler.O;
            // The counter fills faster at higher stages and under a boost; each 0.12 pays for one
            // burst, so a long frame can spawn several.
            while (ef && efektSayac > .12f)
            {
                efektSayac -= .12f;
                float aci = UnityEngine.Random.value * Mathf.PI * 2;
                var nokta = KafaAlt + new Vector3(Mathf.Cos(aci), 0.25f, Mathf.Sin(aci)) * (KafaYaricap * .85f);
                ef.Toz(nokta, 2, 0.4f + Asama * 0.15f);
                ef.Parcalar(nokta, Hizli ? 2 : 1, 0.55f + 0.08f * Asama, .7f + .15f * Asama);
                if (UnityEngine.Random.value < (Hizli ? .8f : .35f))
                    ef.Kivilcim(nokta, 6 + Asama * 2, new Color(1f, .62f, .25f));
            }

            OyuncuyuIt();
        }

        /// <summary>Matkap başının içine giren oyuncuyu dışarı iter.</summary>
        void OyuncuyuIt()
        {
            var pk = FindFirstObjectByType<OyuncuKontrol>();
            if (!pk) return;

            Vector3 p = pk.transform.position;
            Vector3 d = new Vector3(p.x - basXZ.x, 0, p.z - basXZ.z);
            float mesafe = KafaYaricap + 0.45f;
            // The head counts as a cylinder widened by 0.45; a player taken as 1.8 tall is pushed
            // only when overlapping it between the head bottom and 0.5 above the pivot.
            if (d.magnitude > mesafe) return;
            if (p.y > basY + 0.5f) return;         // başın üstünde
            if (p.y + 1.8f < KafaAlt.y) return;    // başın altında
            if (d.sqrMagnitude < .01f) d = new Vector3(-basXZ.x, 0, -basXZ.z);

            // Just 0.1 beyond the widened radius, clamped to 5.9 from the world origin and at
            // least 0.3 above the head bottom; a player on the axis moves toward the origin.
            Vector3 hedef = new Vector3(basXZ.x, 0, basXZ.z) + d.normalized * (mesafe + .1f);
            // Merkezden 5.9 birimden öteye itilmiyor.
            var yatay = new Vector2(hedef.x, hedef.z);
            if (yatay.magnitude > 5.9f) yatay = yatay.normalized * 5.9f;
            hedef = new Vector3(yatay.x, Mathf.Max(p.y, KafaAlt.y + 0.3f), yatay.y);
            pk.Isinla(hedef, pk.Yaw, 0);
        }

        /// <summary>Aşamayı doğrudan kurar.</summary>
        public void TestAsama(int a) { Kur(a, false); AsamaDegisti?.Invoke(Asama); }
    }
}
