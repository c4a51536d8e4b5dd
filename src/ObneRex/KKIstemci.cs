/*
 * Reads the live stream as one JSON object per line from a long GET request and turns each line
 * into events through Isle. Baglan owns the cancellation source: a new call cancels the previous
 * stream, which then ends without raising Koptu.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObneRex
{
    /// Canlı akışın istemcisi: sunucunun satır satır JSON akışını okur, sohbeti, hediyeleri ve hediye
    /// listesini olaya çevirir. Akış oyunun iş parçacığında okunur, olaylar orada doğar.
    public class KKIstemci
    {
        static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        readonly KKBaglanti baglanti;
        CancellationTokenSource iptal;

        public bool Bagli { get; private set; }
        public event Action<List<object>> HediyeListesi;
        public event Action<KKOlay> Olay;
        public event Action Baglandi;
        /// Akış açılamadı ya da koptu; nedeni verilir.
        public event Action<string> Koptu;

        public KKIstemci(KKBaglanti b) { baglanti = b; }

        public async Task Baglan(HttpClient http, string adres)
        {
            // The old stream's token is cancelled before a new source replaces it.
            Kapat();
            var tok = (iptal = new CancellationTokenSource()).Token;
            string neden;
            try
            {
                using var yanit = await http.GetAsync(adres, HttpCompletionOption.ResponseHeadersRead, tok);
                if (!yanit.IsSuccessStatusCode)
                    neden = KKJson.Str(KKJson.Parse(await yanit.Content.ReadAsStringAsync(tok)) as Dictionary<string, object>, "neden", yanit.ReasonPhrase);
                else
                {
                    Bagli = true;
                    Baglandi?.Invoke();
                    using var akis = new StreamReader(await yanit.Content.ReadAsStreamAsync(tok));
                    string satir;
                    while ((satir = await akis.ReadLineAsync(tok)) != null) Isle(satir);
                    neden = "akış bitti";
                }
            }
            catch (OperationCanceledException) when (tok.IsCancellationRequested) { return; }
            catch (Exception e) { neden = e.Message; }
            Bagli = false;
            if (!tok.IsCancellationRequested) Koptu?.Invoke(neden);
        }

        public void Kapat()
        {
            iptal?.Cancel();
            Bagli = false;
        }

        /// Akışın bir satırı: {"tur":"chat"|"gift"|"hediyeler", ...}.
        public void Isle(string satir)
        {
            var m = KKJson.Parse(satir) as Dictionary<string, object>;
            string tur = KKJson.Str(m, "tur", "");
            // A missing list gives an empty list, so subscribers never receive null.
            if (tur == "hediyeler") { HediyeListesi?.Invoke(KKJson.Arr(m, "liste") ?? new List<object>()); return; }
            if (tur != "chat" && tur != "gift") return;
            var k = KKJson.Obj(m, "kisi");
            var o = new KKOlay
            {
                Tur = tur,
                Kisi = new KKKisi { Id = KKJson.Str(k, "id", null), Ad = KKJson.Str(k, "ad", ""), Avatar = KKJson.Str(k, "avatar", "") }
            };
            if (tur == "chat")
            {
                o.Metin = KKJson.Str(m, "metin", "");
                // "katıl" yazan izleyici kuyu kenarına katılır.
                if (o.Metin.Trim().ToLower(TR) == "katıl") o.Aksiyon = "Katil";
            }
            else
            {
                o.HediyeAd = KKJson.Str(m, "hediye", "");
                o.HediyeResim = KKJson.Str(m, "resim", "");
                // The count is truncated to int and is 1 when missing or not a number.
                o.Adet = (int)KKJson.Sayi(m, "adet", 1);
                // The Unity bool test on baglanti gives null settings when the owner is gone, and
                // then no action matches.
                o.Aksiyon = KKAyar.AksiyonBul(baglanti ? baglanti.Ayar : null, o);
            }
            Olay?.Invoke(o);
        }
    }
}
