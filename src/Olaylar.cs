/*
 * Turns incoming chat and gift events into game actions. Events from KKBaglanti.Ornek reach Geldi,
 * which drops them while DisOlaylariYoksay is set or during the offline demo, then calls Uygula.
 * Uygula handles a chat join through Eylemler. For a gift, it maps the action key to display text,
 * raises Bildirim, and dispatches to KuyuDelici, Eylemler or MadenOyun; it spreads repeated
 * Dinamit, Kostebek, Yardimci, Beton and Keci actions over time with the Sirala coroutine. Update
 * runs a demo that builds synthetic events from a fixed cycle and sends them through the same
 * Uygula, pausing for 20 s after a real gift.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;

namespace MadenKuyusu
{
    /// TikTok olayı → eylem (bombaya etki et).
    public class Olaylar : MonoBehaviour
    {
        /// <summary>
        /// Gifts whose action is not a key here are dropped in Uygula before Bildirim; the values
        /// are the text passed to Bildirim.
        /// </summary>
        public static readonly Dictionary<string, string> EYLEM_AD = new Dictionary<string, string> {
            { "Hizlan", "Makine coşar" }, { "Buyut", "Makine büyür" }, { "Dinamit", "Dinamit" },
            { "Kostebek", "Köstebek" }, { "Yardimci", "Madenci" }, { "Beton", "Beton" },
            { "Keci", "Keçi" }, { "Kafes", "Kafes" }, { "Anahtar", "Anahtar" },
            { "Golem", "Golem" },
            { "Ag", "Vinç ağı" },
            { "AletGelistir", "Alet gelişir" },
            { "AletAlcalt", "Alet geriler" },
        };
        public static Olaylar O { get; private set; }
        /// <summary>
        /// Arguments are the person, gift image, count and display text; joins pass an empty image
        /// and count 0.
        /// </summary>
        public Action<KKKisi, string, int, string> Bildirim;
        /// <summary>
        /// Checked in Geldi and Update; direct calls to Uygula still run.
        /// </summary>
        public static bool DisOlaylariYoksay;   // menü korsanı açıkken gerçek CANLI olaylar bitmesin
        void Awake() { O = this; }

        void Start()
        {
            var b = KKBaglanti.Ornek;
            // Subscribes once in Start; if Ornek is missing then, events from it are never
            // received.
            if (b) b.Olay += Geldi;
        }

        void OnDestroy()
        {
            var b = KKBaglanti.Ornek;
            if (b) b.Olay -= Geldi;
        }

        void Geldi(KKOlay o)
        {
            var b = KKBaglanti.Ornek;
            if (DisOlaylariYoksay) return;            // menü açık — canlı olaya dokunma
            if (b && b.CevrimdisiDemo) return; // kendi demomuz Uygula'ya doğrudan çağırır
            // Recording the time makes Update pause the demo for 20 s.
            if (o.Tur == "gift") sonSunucuHediye = Time.time;   // gerçek akış geldiyse demo kapansın
            Uygula(o);
        }

        // Bir olayı (chat ya da gift) doğrudan uygular — canlı akış da demo da buradan geçer.
        public void Uygula(KKOlay o)
        {
            if (o == null) return;

            if (o.Tur == "chat")
            {
                // Bildirim fires only when Katil returns true, so a repeated join produces
                // nothing.
                if (o.Aksiyon == "Katil" && Eylemler.O && Eylemler.O.Katil(o.Kisi))
                    Bildirim?.Invoke(o.Kisi, "", 0, "katıldı");
                return; // zaten katılmış → sessiz
            }

            if (o.Tur != "gift") return;

            string ak = o.Aksiyon;
            int adet = Mathf.Clamp(o.Adet, 1, 999);
            float guc = KKAyar.Guc(ak);
            // E.g. 3 gifts at guc 1.5 give ceil(4.499) = 5; the 0.001 stops a float product just
            // above a whole number from rounding up, and Max keeps at least 1.
            int kat = Mathf.Max(1, Mathf.CeilToInt(adet * guc - 0.001f));
            // E.g. guc 1.5 gives 2, which raises the 4*tur and 8*tur caps below.
            int tur = Mathf.CeilToInt(guc);          // gücü 1 aşan her hediye = 1 EK tur (dahil 2,3,4...)
            string ad = ak != null && EYLEM_AD.TryGetValue(ak, out var n) ? n : null;
            var oyun = MadenOyun.O;
            if (ad == null) return;
            Bildirim?.Invoke(o.Kisi, o.HediyeResim, adet, ad);
            // Kapalıysa hiçbir hediye eylemi çalışmaz (afiş/ses yukarıda kaldı).
            if (oyun && !oyun.HediyeEylemleri) return;
            switch (ak)
            {
                case "Hizlan":   KuyuDelici.O?.Hizlan(kat); break;
                case "Buyut":    KuyuDelici.O?.Buyut(kat); break;
                case "Anahtar":  Eylemler.O?.Anahtar(o.Kisi); break;
                // With kat 10 and tur 1, four cages are made.
                case "Kafes":    for (int i = 0; i < Mathf.Min(kat, 4 * tur); i++) Eylemler.O?.Kafes(o.Kisi); break;
                // The first call is unconditional and the loop starts at 1, so one golem appears
                // even when the cap is 0.
                case "Golem":    Eylemler.O?.Golem(o.Kisi);
                                 for (int i = 1; i < Mathf.Min(kat, 4 * tur); i++) Eylemler.O?.Golem(o.Kisi); break;
                case "Ag":       Eylemler.O?.Ag(o.Kisi); break;
                // Tool gifts move one level whatever the count.
                case "AletGelistir": oyun?.AletGelistir(); break;
                case "AletAlcalt":   oyun?.AletAlcalt(); break;
                // Capped at 8*tur, e.g. kat 20 and tur 2 give 16; several Sirala coroutines can
                // run at once.
                default:         StartCoroutine(Sirala(ak, o.Kisi, Mathf.Min(kat, 8 * tur))); break;
            }
        }

        /// <summary>
        /// Starting at -100 leaves the 20 s pause inactive at startup.
        /// </summary>
        float sonSunucuHediye = -100f;
        /// <summary>
        /// The first demo event comes about 5 s after Update's conditions hold.
        /// </summary>
        float demoSaat = 5f;
        readonly Queue<(string ak, KKKisi k, float h)> sira = new Queue<(string, KKKisi, float)>();
        static readonly string[] AD = { "zeynep.yt","Emre_34","aylin","Kaan","Mert06","Elif","Burak","Ceren","Selin","Deniz","Oğuz","Ece_" };
        // Demo döngüsü: eylemler bu sırayla dönülür.
        static readonly string[] DEMO_SIRA = {
            "katil", "Hizlan", "katil", "Dinamit", "Kostebek", "Hizlan",
            "Buyut", "katil", "Yardimci", "Keci", "Hizlan", "Beton", "Buyut", "Kafes", "Anahtar",
            "katil", "Dinamit", "Golem", "Ag", "Hizlan", "Buyut", "Kostebek",
            "katil", "Yardimci", "Dinamit", "Buyut", "Hizlan", "Keci",
            "katil", "AletGelistir", "Kostebek", "AletGelistir", "Hizlan", "AletAlcalt", "Dinamit", "AletGelistir",
            "katil",
        };
        /// <summary>
        /// Every DEMO_SIRA entry other than "katil" must be a key here, or the lookup in Update
        /// throws.
        /// </summary>
        static readonly Dictionary<string, string> DEMO_HEDIYE = new Dictionary<string, string> {
            { "Hizlan","Rose" }, { "Dinamit","Perfume" }, { "Kostebek","Doughnut" },
            { "Yardimci","Hand Hearts" }, { "Beton","Confetti" }, { "Keci","Finger Heart" },
            { "Kafes","Game Controller" }, { "Anahtar","Hat and Mustache" }, { "Buyut","Rosa" },
            { "Golem","Sunglasses" }, { "Ag","Corgi" }, { "AletGelistir","GG" }, { "AletAlcalt","Ice Cream Cone" }
        };
        /// <summary>
        /// Wraps through the modulo in Update.
        /// </summary>
        int demoSira;   // bak: Update içindeki demo eylem döngüsü

        // Demo: bağlanıp da olay gelmiyorsa ara sıra eylem üret (ses/efekt akışı dolu kalsın).
        void Update()
        {
            var b = KKBaglanti.Ornek;
            if (!b || !b.YayinaHazir || !b.Demo || DisOlaylariYoksay) return;
            // Outside the offline demo, synthetic gifts wait 20 s after the last real one.
            if (!b.CevrimdisiDemo && Time.time - sonSunucuHediye < 20f) return;
            demoSaat -= Time.deltaTime;
            if (demoSaat > 0) return;
            // The next event comes after a random 4–8 s.
            demoSaat = UnityEngine.Random.Range(4f, 8f);
            string ak = DEMO_SIRA[demoSira++ % DEMO_SIRA.Length];
            string ad = AD[UnityEngine.Random.Range(0, AD.Length)];
            var k = new KKKisi { Id = ad.ToLowerInvariant() + UnityEngine.Random.Range(0, 9999), Ad = ad, Avatar = "" };
            if (ak == "katil") { Uygula(new KKOlay { Tur = "chat", Kisi = k, Metin = "katıl", Aksiyon = "Katil" }); return; }
            // Once KuyuDelici.O.Asama reaches 5, Buyut is replaced by Hizlan.
            if (ak == "Buyut" && KuyuDelici.O && KuyuDelici.O.Asama >= 5) ak = "Hizlan";
            // Int Random.Range excludes the upper bound, so Hizlan counts run 1–5.
            var o = new KKOlay { Tur = "gift", Kisi = k, Adet = (ak == "Hizlan" ? UnityEngine.Random.Range(1, 6) : 1), HediyeAd = DEMO_HEDIYE[ak], HediyeResim = "" };
            // A configured mapping for the gift takes precedence; the demo key is only the
            // fallback.
            o.Aksiyon = KKAyar.AksiyonBul(b.Ayar, o) ?? ak;       // atanmış eylemi koru
            Uygula(o);
        }

        IEnumerator Sirala(string ak, KKKisi k, int n)
        {
            for (int i = 0; i < n; i++)
            {
                switch (ak)
                {
                    case "Dinamit":  Eylemler.O?.Dinamit(k); break;
                    case "Kostebek": Eylemler.O?.Kostebek(k); break;
                    case "Yardimci": Eylemler.O?.Yardimci(k); break;
                    case "Beton":    Eylemler.O?.Beton(k); break;
                    case "Keci":     Eylemler.O?.Keci(k); break;
                }
                // Waits 3.5 s after each Keci and 0.7 s otherwise, so 4 Keci take about 14 s.
                yield return new WaitForSeconds(ak == "Keci" ? 3.5f : 0.7f);
            }
        }
    }
}
