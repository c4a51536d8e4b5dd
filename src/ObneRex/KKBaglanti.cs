/*
 * Keeps the game's link to the server. On Start it reads the saved code and asks /api/baslat for
 * settings and a license. A license, or no license meaning demo, decides whether the live stream
 * may open. The stream opens through KKIstemci only once both a license is held and YayinaHazirim
 * has been called, in whichever order those happen. Status changes go out through DurumDegisti,
 * and viewer avatars are downloaded once per URL with waiting callbacks merged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace ObneRex
{
    /// Oyunun sunucuyla bağlantısı: yayıncının ayarları, oyun kodunun lisansı, canlı akış ve izleyici
    /// resimleri. Lisans yoksa oyun demo olarak açılır, canlı akış açılmaz.
    public class KKBaglanti : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; with more than one instance, the last to wake wins.
        /// </summary>
        public static KKBaglanti Ornek { get; private set; }
        /// Sunucunun adresi; oyuncu argümanı "-sunucu <adres>" bunun yerine geçer.
        public string sunucu = "http://127.0.0.1:5290";
        const string KOD = "kk_kod";
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public KKIstemci Istemci { get; private set; }
        public Dictionary<string, object> Ayar { get; private set; }
        public Dictionary<string, object> Lisans { get; private set; }
        public string Kod { get; private set; }
        public bool Demo { get; private set; }
        public bool CevrimdisiDemo { get; private set; }
        public bool YayinaHazir { get; private set; }
        public KKDurum SonDurum { get; private set; }
        public event Action<KKDurum> DurumDegisti;
        public event Action<string> KodGerekli;
        public event Action<KKOlay> Olay;

        readonly Dictionary<string, Texture2D> resimler = new Dictionary<string, Texture2D>();
        readonly Dictionary<string, List<Action<Texture2D>>> bekleyen = new Dictionary<string, List<Action<Texture2D>>>();

        void Awake()
        {
            Ornek = this;
            var a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, "-sunucu");
            // A trailing "-sunucu" with no value after it is ignored.
            if (i >= 0 && i + 1 < a.Length) sunucu = a[i + 1];
            Istemci = new KKIstemci(this);
            Istemci.Olay += o => Olay?.Invoke(o);
            Istemci.Baglandi += () => Durum("Canlı yayın bağlandı", true);
            Istemci.Koptu += n => Durum("Canlı bağlantı koptu (" + n + ") · dokun: yeniden dene", false);
        }

        void Start()
        {
            Kod = PlayerPrefs.GetString(KOD, "");
            // An empty saved string counts as no code.
            if (Kod.Length == 0) Kod = null;
            _ = Baslat();
        }

        void OnDestroy() { Istemci?.Kapat(); }

        void Durum(string metin, bool ok)
        {
            SonDurum = new KKDurum { Metin = metin, Ok = ok };
            DurumDegisti?.Invoke(SonDurum);
        }

        string Adres(string yol) => sunucu.TrimEnd('/') + yol;

        async Task<Dictionary<string, object>> Iste(HttpMethod yontem, string yol, string kod)
        {
            // Yanıt, Unity'deki gibi sahnenin Start'larından sonra işlenir: Start'ta abone olan herkes duyar.
            await Task.Yield();
            var r = new HttpRequestMessage(yontem, Adres(yol));
            if (kod != null)
                r.Content = new StringContent(JsonSerializer.Serialize(new Dictionary<string, string> { { "kod", kod } }), Encoding.UTF8, "application/json");
            using var y = await http.SendAsync(r);
            // Any JSON object is accepted whatever the HTTP status; a non-object or unreadable
            // body throws with the status code.
            return KKJson.Parse(await y.Content.ReadAsStringAsync()) as Dictionary<string, object>
                   ?? throw new HttpRequestException("sunucu yanıtı okunamadı: " + (int)y.StatusCode);
        }

        /// Ayarları ve kayıtlı kodun lisansını sunucudan ister; yanıt yoksa çevrimdışı demo.
        async Task Baslat()
        {
            Durum("Sunucuya bağlanılıyor…", false);
            Dictionary<string, object> y;
            // With no code the query becomes "kod=" with an empty value.
            try { y = await Iste(HttpMethod.Get, "/api/baslat?kod=" + Uri.EscapeDataString(Kod ?? ""), null); }
            catch (Exception)
            {
                // Any failure lands here; Ayar and Lisans keep whatever values they had before.
                Demo = CevrimdisiDemo = true;
                Durum("Sunucuya ulaşılamadı · çevrimdışı demo · dokun: yeniden dene", false);
                return;
            }
            CevrimdisiDemo = false;
            Ayar = KKJson.Obj(y, "ayar");
            // A missing or non-object "lisans" reads as null and takes the demo path.
            LisansUygula(KKJson.Obj(y, "lisans"), KKJson.Str(y, "mesaj", ""));
        }

        /// Lisans yoksa demo (canlı akışsız); deneme lisansı demo ama canlı akışlı; tam lisans demo değil.
        void LisansUygula(Dictionary<string, object> lisans, string mesaj)
        {
            Lisans = lisans;
            if (lisans == null)
            {
                Demo = true;
                KodGerekli?.Invoke(mesaj);
                Durum("DEMO · " + mesaj, true);
                return;
            }
            Demo = KKJson.Bool(lisans, "deneme", false);
            Durum("Bağlı: " + KKJson.Str(lisans, "kullanici", ""), true);
            // The stream opens here only if the broadcast was already marked ready; otherwise
            // YayinaHazirim opens it later.
            if (YayinaHazir) CanliAc();
        }

        void CanliAc()
        {
            // Baglan closes any earlier stream first, so calling this again restarts the stream
            // rather than adding one.
            _ = Istemci.Baglan(http, Adres("/api/canli?kod=" + Uri.EscapeDataString(Kod ?? "")));
        }

        /// Yayın başladı: lisans varsa canlı akış açılır.
        public void YayinaHazirim()
        {
            YayinaHazir = true;
            if (Lisans != null) CanliAc();
        }

        /// Durum şeridine dokunuldu: lisans yoksa sunucuya yeniden sorulur, kopan akış yeniden açılır.
        public void DurumSeridineDokunuldu()
        {
            if (Lisans == null) _ = Baslat();
            else if (YayinaHazir && !Istemci.Bagli) CanliAc();
        }

        /// Kodu sunucuya sorar; geçerliyse kaydedip uygular.
        public async Task<KKKodSonucu> KodGir(string kod)
        {
            Dictionary<string, object> y;
            try { y = await Iste(HttpMethod.Post, "/api/kod", kod); }
            catch (Exception) { return new KKKodSonucu { Ag = true }; }
            var s = new KKKodSonucu { Gecerli = KKJson.Bool(y, "gecerli", false), Neden = KKJson.Str(y, "neden", null) };
            var lisans = KKJson.Obj(y, "lisans");
            // An invalid answer or a missing license changes nothing: no code is saved and the
            // current license stays.
            if (!s.Gecerli || lisans == null) { s.Gecerli = false; return s; }
            s.Demo = KKJson.Bool(lisans, "deneme", false);
            Kod = kod;
            PlayerPrefs.SetString(KOD, kod);
            PlayerPrefs.Save();
            CevrimdisiDemo = false;
            // The null message is never shown, since the license here is non-null.
            LisansUygula(lisans, null);
            return s;
        }

        /// İzleyicinin resmini her adres için bir kez indirir; olmazsa null verir.
        public void Avatar(KKKisi k, Action<Texture2D> geri)
        {
            string url = k?.Avatar;
            if (string.IsNullOrEmpty(url)) { geri?.Invoke(null); return; }
            if (resimler.TryGetValue(url, out var t)) { geri?.Invoke(t); return; }
            // A second request for a URL still downloading only queues its callback; for example,
            // two calls before the download ends cause one download and two callbacks.
            if (bekleyen.TryGetValue(url, out var l)) { l.Add(geri); return; }
            bekleyen[url] = new List<Action<Texture2D>> { geri };
            _ = Indir(url);
        }

        async Task Indir(string url)
        {
            Texture2D t = null;
            try
            {
                var b = await http.GetByteArrayAsync(url);
                t = new Texture2D(2, 2);
                // LoadImage replaces the 2×2 placeholder size; if it fails, the result is null.
                if (!t.LoadImage(b)) t = null;
            }
            catch (Exception) { t = null; }
            // Failures are cached as null too, so that URL is never downloaded again.
            resimler[url] = t;
            var l = bekleyen[url];
            // Removed before the callbacks run, so a callback that asks for the same URL is
            // answered from the cache.
            bekleyen.Remove(url);
            foreach (var g in l) g?.Invoke(t);
        }
    }
}
