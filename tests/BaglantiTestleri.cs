/*
 * Runs the connection layer against the address of the shared Sunucu fixture and checks what
 * reaches the game. Incoming JSON lines passed to Istemci.Isle become KKOlay events, gift
 * catalogues and downloaded images. The tests also cover code-entry results and KKAyar power
 * lookups. Each test calls Kur with the fixture address, then often waits with Bekle for
 * asynchronous work such as loading settings, checking a code or downloading an image. The nested
 * ResimSunucu serves either PNG bytes or broken bytes, so image decoding and per-address caching
 * can be observed through its request count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MadenKuyusu;
using ObneRex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Testler.Oyun;

namespace Testler
{
    /// Bağlantı kütüphanesi ve sunucunun yerine geçen program: ayarlar, lisans reddi, oyun kodu, canlı akış.
    public class BaglantiTestleri : IClassFixture<Sunucu>
    {
        /// <summary>
        /// xUnit creates the fixture once for the whole class and passes the same instance to every
        /// constructor call.
        /// </summary>
        readonly Sunucu sunucu;
        public BaglantiTestleri(Sunucu s) { sunucu = s; }

        /// <summary>
        /// Every test reads the same static instance, so a field assigned on it, such as sunucu in
        /// the code-entry test, stays set for the rest of that test.
        /// </summary>
        static KKBaglanti B => KKBaglanti.Ornek;

        [Fact]
        public void Is12_CanliAkis_SohbetHediyeVeHediyeListesiOyunaGirer()
        {
            Kur(sunucu.Adres);
            Hazir(sessiz: false);
            // The fixture server is reachable but no code has been entered. The connection
            // therefore stays in online demo: not offline demo, no licence, socket not connected.
            // Both the status and the Esc menu note ask for a code.
            Assert.True(B.Demo);
            Assert.False(B.CevrimdisiDemo);
            Assert.Null(B.Lisans);
            Assert.False(B.Istemci.Bagli);
            Assert.StartsWith("DEMO · Oyun kodu gerekli", B.SonDurum.Metin);
            Assert.Equal("Oyun kodu gerekli: kodu girince canlı yayın açılır", Metin("EscMenu_Tuval", "Satir_Oyun kodu", "Not"));

            // Collects events raised by the connection itself; the assertion below shows that each
            // one carries the name of the action it maps to.
            var gelen = new List<KKOlay>();
            B.Olay += gelen.Add;
            B.Istemci.Isle("{\"tur\":\"gift\",\"kisi\":{\"id\":\"1\",\"ad\":\"Elif\",\"avatar\":\"\"},\"hediye\":\"Rose\",\"adet\":2,\"resim\":\"\"}");
            // The chat text is padded with spaces and spelled with a dotted capital I, yet it
            // still maps to the Katil action.
            B.Istemci.Isle("{\"tur\":\"chat\",\"kisi\":{\"id\":\"2\",\"ad\":\"Kaan\"},\"metin\":\" Katıl \"}");
            Kare();
            Assert.Equal(new[] { "Hizlan", "Katil" }, gelen.Select(o => o.Aksiyon));
            // Two roses give 12 seconds of boost; a single Hizlan gift gives 6 in the other file's
            // drill test, so the quantity 2 doubles it.
            Assert.Equal(12f, KuyuDelici.O.Hizlanma, 0);
            Assert.Equal(1, Eylemler.O.KatilanSayisi);

            using var resim = new ResimSunucu();
            // The catalogue entry's image address points at the local image server and ends in
            // .png, so the download returns the 4×4 image.
            B.Istemci.Isle("{\"tur\":\"hediyeler\",\"liste\":[{\"giftName\":\"Rose\",\"giftImage\":\"" + resim.Adres + "gul.png\"}]}");
            Arayuz.O.TabloGoster();
            var satirlar = Nesne("Tuval", "Tablo").GetComponentsInChildren<Transform>().Where(t => t.name == "Satir").ToList();
            // The table has 13 rows even though the catalogue holds one entry; only row 0 is
            // checked for the downloaded image and its 6-second effect text.
            Assert.Equal(13, satirlar.Count);
            var ilk = satirlar[0].GetComponentInChildren<RawImage>();
            // The texture arrives asynchronously, so Bekle polls until it is set; a width of 4
            // confirms that it is the served PNG.
            Assert.True(Bekle(() => ilk.texture != null));
            Assert.Equal(4, ilk.texture.width);
            Assert.Equal("Makine coşar · 6 sn", satirlar[0].GetComponentsInChildren<Text>().First(t => t.name == "Y").text);

            var durumlar = new List<string>();
            B.DurumDegisti += d => durumlar.Add(d.Metin);
            // Clicking the status chip reports exactly two status texts in order: first
            // connecting, then a DEMO state, because no code is set.
            Tikla("Tuval", "Durum");
            Assert.True(Bekle(() => durumlar.Count == 2));
            Assert.Equal("Sunucuya bağlanılıyor…", durumlar[0]);
            Assert.StartsWith("DEMO", durumlar[1]);
        }

        [Fact]
        public void KodGir_SunucuHerKoduReddeder_SunucuYoksaAg()
        {
            Kur(sunucu.Adres);
            // Waits until the connection has settled in demo, which is the state the code field is
            // used from.
            Assert.True(Bekle(() => B.Demo));
            Bilesen<InputField>("Hazir_Tuval", "KodAlan").text = "MK-ABCD-1234";
            Tikla("Hazir_Tuval", "KodGir");
            var not = Bilesen<Text>("Hazir_Tuval", "Satir_Oyun kodu", "Not");
            // The check runs asynchronously and the note passes through an intermediate text
            // first, so the test waits for the final rejection.
            Assert.True(Bekle(() => not.text.StartsWith("Kod geçersiz")));
            Assert.Equal("Kod geçersiz: MK-ABCD-1234", not.text);
            Assert.Equal(EscMenu.PEMBE, not.color);
            // A rejected code leaves nothing behind: no code or licence in memory, and the kk_kod
            // preference stays empty.
            Assert.Null(B.Kod);
            Assert.Null(B.Lisans);
            Assert.Equal("", PlayerPrefs.GetString("kk_kod", ""));

            // An empty code is refused locally with the reason Kod boş, with neither Gecerli nor
            // Ag set.
            var s = Gir("");
            Assert.False(s.Gecerli || s.Ag);
            Assert.Equal("Kod boş", s.Neden);
            // Nothing listens on loopback port 1, so the request cannot connect; the result
            // reports Ag instead of a rejection.
            B.sunucu = "http://127.0.0.1:1";
            s = Gir("MK-1");
            Assert.True(s.Ag);
            Assert.False(s.Gecerli);
        }

        /// <summary>
        /// Starts KodGir, uses Bekle to assert that its task finishes, then returns the result.
        /// </summary>
        static KKKodSonucu Gir(string kod)
        {
            var t = B.KodGir(kod);
            Assert.True(Bekle(() => t.IsCompleted));
            return t.Result;
        }

        [Fact]
        public void Istemci_SohbetHediyeListesiVeBozukSatirlar()
        {
            Kur(sunucu.Adres);
            // KKAyar.AksiyonBul yields null when it has no settings, so the test waits for Ayar
            // before feeding gift lines.
            Assert.True(Bekle(() => B.Ayar != null));
            var olay = new List<KKOlay>();
            List<object> liste = null;
            B.Istemci.Olay += olay.Add;
            // Each catalogue line replaces liste with the list it received.
            B.Istemci.HediyeListesi += l => liste = l;
            B.Istemci.Isle("{\"tur\":\"chat\",\"kisi\":{\"id\":\"7\",\"ad\":\"Ece\",\"avatar\":\"http://a/b.png\"},\"metin\":\"merhaba\"}");
            B.Istemci.Isle("{\"tur\":\"gift\",\"kisi\":{\"ad\":\"Oğuz\"},\"hediye\":\"hand hearts\"}");
            B.Istemci.Isle("{\"tur\":\"gift\",\"kisi\":{\"ad\":\"Oğuz\"},\"hediye\":\"Balon\",\"adet\":3}");
            B.Istemci.Isle("bozuk {");
            B.Istemci.Isle("{\"tur\":\"begeni\"}");
            B.Istemci.Isle("{\"tur\":\"hediyeler\",\"liste\":[{\"giftName\":\"Rose\"}]}");
            // Six lines produce only three events. The broken JSON, the unknown begeni type and
            // the catalogue line raise no Olay; the catalogue goes to HediyeListesi instead.
            Assert.Equal(3, olay.Count);
            Assert.Equal(("chat", "merhaba", null, "Ece", "http://a/b.png"), (olay[0].Tur, olay[0].Metin, olay[0].Aksiyon, olay[0].Kisi.Ad, olay[0].Kisi.Avatar));
            // A gift without adet counts as 1, and hand hearts maps to Yardimci.
            Assert.Equal(("Yardimci", 1), (olay[1].Aksiyon, olay[1].Adet));
            // An unmapped gift still becomes an event: Aksiyon is null, but its name and count are
            // kept.
            Assert.Equal(((string)null, 3, "Balon"), (olay[2].Aksiyon, olay[2].Adet, olay[2].HediyeAd));
            Assert.Single(liste);
        }

        [Fact]
        public void KKAyar_GucAyardanYoksaBir_SunucuGucuOlaylaraIsler()
        {
            Kur(sunucu.Adres);
            Hazir();
            // Guc reads each action's power from settings and falls back to 1 for actions without
            // one, for unknown names and for null.
            Assert.Equal(1.5f, KKAyar.Guc("Dinamit"));
            Assert.Equal(1f, KKAyar.Guc("Hizlan"));
            Assert.Equal(1f, KKAyar.Guc("Olmayan"));
            Assert.Equal(1f, KKAyar.Guc(null));
            // The drill is disabled so that only the dynamite changes Kazilan.
            KuyuDelici.O.enabled = false;
            double k0 = MadenOyun.O.Kazilan;
            // 20 × 1,5 = 30 dinamit ister; güç 2 tura yuvarlanır, sınır 8 × 2 = 16.
            Olaylar.O.Uygula(Hediye("Dinamit", 20));
            // Each charge adds 15000, so the capped 16 charges add 16 × 15000 = 240000 within the
            // 14 seconds.
            Sure(14f);
            Assert.Equal(16 * 15000, MadenOyun.O.Kazilan - k0);
            k0 = MadenOyun.O.Kazilan;
            // 3 × 1.5 = 4.5 rounds up to 5, which is under the cap of 16, so 5 × 15000 = 75000 is
            // added.
            Olaylar.O.Uygula(Hediye("Dinamit", 3));
            Sure(6f);
            Assert.Equal(5 * 15000, MadenOyun.O.Kazilan - k0);
        }

        [Fact]
        public void KKJson_VarsayilanlarVeTurler()
        {
            // Numbers parse as double, as the 2.0 read from o.i below shows.
            var d = KKJson.Parse("{\"a\":\"x\",\"n\":1.5,\"b\":true,\"l\":[1,{\"k\":null}],\"o\":{\"i\":2}}") as Dictionary<string, object>;
            Assert.Equal("x", KKJson.Str(d, "a", "v"));
            // Str turns a non-string value into its text, so 1.5 becomes "1.5"; it returns the
            // default for a missing key or a null object.
            Assert.Equal("1.5", KKJson.Str(d, "n", "v"));
            Assert.Equal("v", KKJson.Str(d, "yok", "v"));
            Assert.Equal("v", KKJson.Str(null, "a", "v"));
            Assert.Equal(1.5, KKJson.Sayi(d, "n", 0));
            // Sayi returns the default when the stored value is a string.
            Assert.Equal(7, KKJson.Sayi(d, "a", 7));
            Assert.True(KKJson.Bool(d, "b", false));
            Assert.Equal(2, KKJson.Arr(d, "l").Count);
            // Arr and Obj check the value's shape and return null when it is the wrong kind.
            Assert.Null(KKJson.Arr(d, "o"));
            Assert.Equal(2.0, KKJson.Obj(d, "o")["i"]);
            Assert.Null(KKJson.Obj(d, "l"));
            // Malformed JSON parses to null.
            Assert.Null(KKJson.Parse("{bozuk"));
            Assert.Null(KKAyar.AksiyonBul(null, Hediye("x")));
            // AksiyonBul returns null both for null settings and for an empty gift name.
            Assert.Null(KKAyar.AksiyonBul(d, new KKOlay { HediyeAd = "" }));
        }

        [Fact]
        public void Avatar_HerAdresBirKezIndirilirBozuksaNull()
        {
            Kur(sunucu.Adres);
            Kare();
            using var r = new ResimSunucu();
            var hedef = new GameObject("H").transform;
            // Both labels request the same avatar address before either download has finished.
            var a = IsimEtiketi.Ekle(hedef, new KKKisi { Ad = "Ece", Avatar = r.Adres + "a.png" }, 2f);
            var b = IsimEtiketi.Ekle(hedef, new KKKisi { Ad = "Oğuz", Avatar = r.Adres + "a.png" }, 2f);
            var foto = a.GetComponentsInChildren<RawImage>(true).First(x => x.name == "Foto");
            // Foto becomes enabled once the image arrives, and the label's initial-letter Text is
            // then hidden.
            Assert.True(Bekle(() => foto.enabled));
            Kare();
            Assert.True(b.GetComponentsInChildren<RawImage>(true).First(x => x.name == "Foto").enabled);
            Assert.False(a.GetComponentsInChildren<Text>(true).First(t => t.text == "E").enabled);
            // One request for two labels shows that a download is shared per address.
            Assert.Equal(1, r.Istek);
            // The variable starts non-null so that the wait below proves the callback ran and
            // passed null for bytes that do not decode.
            Texture2D bozuk = new Texture2D(1, 1);
            B.Avatar(new KKKisi { Avatar = r.Adres + "bozuk" }, t => bozuk = t);
            Assert.True(Bekle(() => bozuk == null));
        }

        /// Test için küçük resim sunucusu: ".png" ile biten adrese 4×4 PNG, öbürlerine bozuk veri.
        sealed class ResimSunucu : System.IDisposable
        {
            readonly HttpListener l = new HttpListener();
            /// <summary>
            /// BosPort is called while the fields are initialised, before the constructor registers
            /// Adres as the listener prefix.
            /// </summary>
            public readonly string Adres = "http://127.0.0.1:" + BosPort() + "/";
            /// <summary>
            /// Counts every request served, whatever its path.
            /// </summary>
            public int Istek;

            public ResimSunucu()
            {
                // The PNG bytes are encoded once and reused for every .png response.
                var png = new Texture2D(4, 4).EncodeToPNG();
                l.Prefixes.Add(Adres);
                l.Start();
                // Serves requests in a background loop for as long as the listener is listening.
                Task.Run(async () =>
                {
                    while (l.IsListening)
                    {
                        HttpListenerContext c;
                        // Closing the listener makes GetContextAsync throw, and the handler ends
                        // the loop.
                        try { c = await l.GetContextAsync(); } catch (System.Exception) { return; }
                        Istek++;
                        // Any path ending in .png gets the 4×4 image; every other path gets three
                        // bytes that are not an image.
                        var v = c.Request.Url.AbsolutePath.EndsWith(".png") ? png : new byte[] { 1, 2, 3 };
                        c.Response.OutputStream.Write(v, 0, v.Length);
                        c.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Stops the listener, which also ends the serving loop.
            /// </summary>
            public void Dispose() => l.Close();
        }
    }
}
