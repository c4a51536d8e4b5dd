/*
 * Drives the whole game through its startup scene, one test per feature. Each test calls Kur
 * first, and most then call Hazir. The game is advanced with Kare, Sure and Bas while Input System
 * devices and UI objects are driven by name. Assertions target singletons such as MadenOyun.O,
 * KuyuDelici.O and Olaylar.O, or scene objects looked up by name. Many tests disable KuyuDelici so
 * that only the action under test changes Kazilan. Gifts and joins go straight in through
 * Olaylar.O.Uygula, without the connection. The last test starts the built game as a separate
 * process and checks the files it writes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MadenKuyusu;
using ObneRex;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Testler.Oyun;

namespace Testler
{
    /// ../shared/JOBS.md'deki her iş için bir test, oyunun başlangıcın kurduğu sahnesi üzerinden.
    public class IsTestleri
    {
        [Fact]
        public void Is01_HazirEkrani_YayinaHazirimKapatirVeTabloyuGosterir()
        {
            // Yanıt vermeyen bir sunucu: bağlantı kurulur, bağlantı kesilene dek karar gelmez.
            var dinle = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            dinle.Start();
            // The game is pointed at the port the operating system chose for the listener, read
            // back from LocalEndpoint.
            Kur("http://127.0.0.1:" + ((System.Net.IPEndPoint)dinle.LocalEndpoint).Port);
            Kare();
            Assert.True(EscMenu.Acik);
            Assert.Equal("MADEN KUYUSU", Metin("Hazir_Tuval", "Kart", "Baslik"));
            // While the accepted connection stays open, the status remains Bağlanıyor… over these
            // frames.
            using (var istemci = dinle.AcceptTcpClient())
            {
                Kare(10);
                Assert.Equal("Bağlanıyor…", Metin("Hazir_Tuval", "Kart", "Durum"));
            }
            // Disposing the client and stopping the listener drops the connection, and the status
            // then falls back to demo with simulated viewers.
            dinle.Stop();
            Assert.True(Bekle(() => Metin("Hazir_Tuval", "Kart", "Durum") == "DEMO · sahte izleyicilerle"));
            Assert.NotNull(Bilesen<InputField>("Hazir_Tuval", "KodAlan"));
            // This ready-screen toggle switches HediyeEylemleri off.
            Tikla("Hazir_Tuval", "S_Hediye eylemleri1");
            Assert.False(MadenOyun.O.HediyeEylemleri);
            Tikla("Hazir_Tuval", "S_Nasıl oynanır1");

            // Confirming hides the ready canvas, leaves the menu state, sets YayinaHazir and shows
            // exactly one table.
            Tikla("Hazir_Tuval", "Hazir");
            Kare();
            Assert.False(Nesne("Hazir_Tuval").activeSelf);
            Assert.False(EscMenu.Acik);
            Assert.True(KKBaglanti.Ornek.YayinaHazir);
            Assert.Equal(1, Say("Tablo"));
            Assert.Equal("NASIL OYNANIR", Metin("Tuval", "Tablo", "Baslik"));
        }

        [Fact]
        public void Is02_EscMenusu_AyarlarUygulanirVeYenidenAcilistaKalir()
        {
            Kur();
            Hazir();
            // Esc opens the menu and frees the cursor; Dongu.Hatalar staying at 0 shows that
            // opening it raised no errors.
            Bas(Keyboard.current.escapeKey);
            Assert.True(EscMenu.Acik);
            Assert.True(Nesne("EscMenu_Tuval").activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.Equal(0, Dongu.Hatalar);
            Assert.Equal("KUYU 1", Metin("EscMenu_Tuval", "Kart", "Durum"));

            var cubuklar = Nesne("EscMenu_Tuval").GetComponentsInChildren<Slider>(true);
            // The sliders are told apart by their range: the one with maximum 1 drives master
            // volume, and the one with minimum 10 drives the wait time.
            cubuklar.Single(s => s.maxValue == 1).value = 0.3f;
            cubuklar.Single(s => s.minValue == 10).value = 14;
            Assert.Equal(0.3f, AudioListener.volume);
            Assert.Equal(14f, MadenOyun.O.BeklemeSuresi);
            // After Uygula, the dotted input 2.500.000 is read as 2,500,000.
            Bilesen<InputField>("EscMenu_Tuval", "TonAlan").text = "2.500.000";
            Tikla("EscMenu_Tuval", "Uygula");
            Assert.Equal(2_500_000, MadenOyun.O.Toplam);
            Tikla("EscMenu_Tuval", "S_Hediye eylemleri1");
            Tikla("EscMenu_Tuval", "S_Ekran yazıları1");
            Tikla("EscMenu_Tuval", "S_Nasıl oynanır1");
            Assert.False(Arayuz.EkranYazilari);

            // Goster closes the menu and opens the table.
            Tikla("EscMenu_Tuval", "Goster");
            Kare();
            Assert.False(EscMenu.Acik);
            Assert.Equal(1, Say("Tablo"));
            Bas(Keyboard.current.escapeKey);
            Tikla("EscMenu_Tuval", "Devam");
            Assert.False(Nesne("EscMenu_Tuval").activeSelf);

            // Cikis only sets Dongu.CikisIstendi. The second Kur with ayarSil false starts again
            // without clearing settings, so each value changed above must come back.
            Tikla("EscMenu_Tuval", "Cikis");
            Kare();
            Assert.True(Dongu.CikisIstendi);
            Kur(ayarSil: false);
            Kare();
            Assert.Equal(0.3f, AudioListener.volume);
            Assert.Equal(14f, MadenOyun.O.BeklemeSuresi);
            Assert.Equal(2_500_000, MadenOyun.O.Toplam);
            Assert.False(MadenOyun.O.HediyeEylemleri);
            Assert.Equal(1, Arayuz.NasilOynanir);
            Assert.False(Arayuz.EkranYazilari);
        }

        [Fact]
        public void Is03_OyunKodu_BosAlanHicbirSeyYapmaz_SunucuYoksaAgHatasi()
        {
            // With no address given to Kur, no server answers, so the code check below ends as a
            // network error.
            Kur();
            Assert.True(Bekle(() => KKBaglanti.Ornek.Demo));
            // Clicking with an empty field leaves the note blank, whereas calling KodGir with an
            // empty string returns Kod boş.
            Tikla("Hazir_Tuval", "KodGir");
            Assert.Equal("", Metin("Hazir_Tuval", "Satir_Oyun kodu", "Not"));
            Bilesen<InputField>("Hazir_Tuval", "KodAlan").text = "MK-1234-5678";
            Tikla("Hazir_Tuval", "KodGir");
            // The note switches to Denetleniyor… as soon as the button is clicked, before the
            // asynchronous check resolves.
            Assert.Equal("Denetleniyor…", Metin("Hazir_Tuval", "Satir_Oyun kodu", "Not"));
            Assert.True(Bekle(() => Metin("Hazir_Tuval", "Satir_Oyun kodu", "Not") != "Denetleniyor…"));
            var not = Bilesen<Text>("Hazir_Tuval", "Satir_Oyun kodu", "Not");
            // A network failure is shown in pink and leaves the game in demo.
            Assert.Equal("İnternet bağlantısı yok, yeniden dene", not.text);
            Assert.Equal(EscMenu.PEMBE, not.color);
            Assert.True(KKBaglanti.Ornek.Demo);
        }

        [Fact]
        public void Is04_Hareket_YurumeKosmaZiplamaBakis()
        {
            Kur();
            Hazir();
            var o = Object.FindFirstObjectByType<OyuncuKontrol>();
            var kb = Keyboard.current;
            var p0 = o.transform.position;
            // Holding S for one second moves the player about 5 units toward −z.
            Bas(kb.sKey, 1f);
            float yuru = p0.z - o.transform.position.z;
            Assert.InRange(yuru, 4.5f, 5.5f);

            // A 2000-pixel mouse delta turns the yaw to 180°; Mathf.Repeat keeps the angle within
            // 0–360 for the comparison.
            Mouse.current.delta.MoveBy(new Vector2(2000, 0));
            Kare(2);
            Assert.Equal(180f, Mathf.Repeat(o.Yaw, 360f), 1);

            // After the 180° turn, W also walks toward −z; with Shift held, one second covers
            // about 7 units instead of 5.
            kb.leftShiftKey.Press();
            p0 = o.transform.position;
            Bas(kb.wKey, 1f);
            kb.leftShiftKey.Release();
            Assert.InRange(p0.z - o.transform.position.z, 6.8f, 7.7f);

            float y0 = o.transform.position.y, enYuksek = y0;
            // The peak height is recorded over 20 frames of holding space; the jump must rise
            // 0.5–0.9 and land back on y0 within a second.
            kb.spaceKey.Press();
            for (int i = 0; i < 20; i++) { Kare(); enYuksek = Mathf.Max(enYuksek, o.transform.position.y); }
            kb.spaceKey.Release();
            Assert.InRange(enYuksek - y0, 0.5f, 0.9f);
            Sure(1f);
            Assert.Equal(y0, o.transform.position.y, 2);

            // Yerde dururken yukarı itilen oyuncu havalanır.
            o.It(Vector3.up * 4.5f);
            // The peak is reset to ground height before the upward push.
            enYuksek = y0;
            for (int i = 0; i < 20; i++) { Kare(); enYuksek = Mathf.Max(enYuksek, o.transform.position.y); }
            Assert.InRange(enYuksek - y0, 0.3f, 0.6f);
            Sure(1f);

            // Derinde duvara doğru itilen oyuncu kuyunun içinde, dolgunun üstünde kalır.
            KuyuDelici.O.enabled = false;
            // Kazilan is set to 20% of Toplam, which moves the fill surface. The player is then
            // placed half a unit above it, 4.5 from the axis, and pushed outward and upward.
            MadenOyun.O.TestKazilan(MadenOyun.O.Toplam * 0.2);
            Sure(3f);
            var dolgu = Object.FindFirstObjectByType<DolguHareket>();
            o.Isinla(new Vector3(0, dolgu.Y + 0.5f, 4.5f), 0);
            o.It(Vector3.forward * 11f + Vector3.up * 4.5f);
            float enUzak = 0;
            // Tracks the largest horizontal distance from the shaft axis over 90 frames; despite
            // an 11-unit outward push, it must stay between 5.5 and 6.1.
            for (int i = 0; i < 90; i++) { Kare(); enUzak = Mathf.Max(enUzak, new Vector2(o.transform.position.x, o.transform.position.z).magnitude); }
            Assert.InRange(enUzak, 5.5f, 6.1f);
            var p = o.transform.position;
            Assert.True(o.GetComponent<CharacterController>().isGrounded);
            // A ray cast from one unit above the player, 1.1 long, must hit the KuyuDolgu
            // collider, which shows the player ended on the fill.
            Assert.True(Physics.Raycast(p + Vector3.up, Vector3.down, out RaycastHit zemin, 1.1f));
            Assert.Equal("KuyuDolgu", zemin.collider.name);
        }

        [Fact]
        public void Is05_ElleKazma_KazmaYediOndaBirSaniyedeBirVurur()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            var o = Object.FindFirstObjectByType<OyuncuKontrol>();
            var el = Object.FindFirstObjectByType<AletEl>();
            o.Isinla(new Vector3(0, 0.2f, -7), 0, 38);
            // Half a second lets the player settle before the baseline is read.
            Sure(0.5f);
            double k0 = MadenOyun.O.Kazilan;
            Bas(Mouse.current.leftButton, 1.5f);
            Assert.True(el.HedefVar);
            // At one hit per 0.7 s, a 1.5 s hold lands two hits, at 0.7 s and 1.4 s, adding 2 × 45
            // × 0.7 = 63 to Kazilan.
            Assert.Equal(k0 + 2 * 45 * 0.7, MadenOyun.O.Kazilan, 3);

            // G drops the tool and the hint then offers to pick it up; pressing G again takes it
            // back.
            Bas(Keyboard.current.gKey);
            Assert.True(el.Yerde);
            Assert.Equal("G   Aleti al", o.Ipucu);
            Bas(Keyboard.current.gKey);
            Assert.False(el.Yerde);

            // With Kilitli set, the same 1.5 s hold digs nothing.
            el.Kilitli = true;
            k0 = MadenOyun.O.Kazilan;
            Bas(Mouse.current.leftButton, 1.5f);
            Assert.Equal(k0, MadenOyun.O.Kazilan);
        }

        [Fact]
        public void Is06_AletSeviyesi_HediyeyleGelisirElindeYenidenKurulur()
        {
            Kur();
            Hazir();
            // One AletGelistir gift raises the level to 1, swaps the held Alet_0 model for Alet_1
            // and shows a banner.
            Olaylar.O.Uygula(Hediye("AletGelistir"));
            Kare();
            Assert.Equal(1, MadenOyun.O.AletSeviye);
            Assert.Equal(1, Say("Alet_1(Clone)"));
            Assert.Equal(0, Say("Alet_0(Clone)"));
            Assert.Equal("ALET GELİŞTİ", Metin("Tuval", "Afis", "Ust"));
            Assert.Equal("BUHARLI DELİCİ", Metin("Tuval", "Afis", "Alt"));

            // Motorlu alet kazarken ışın çizmez, vuruş ışığı motorun gücünde (1.6 ±%20) kalır.
            KuyuDelici.O.enabled = false;
            Object.FindFirstObjectByType<OyuncuKontrol>().Isinla(new Vector3(0, 0.2f, -7), 0, 38);
            Sure(0.5f);
            var isik = Bilesen<Light>("VurusIsigi");
            float enParlak = 0;
            Mouse.current.leftButton.Press();
            for (int i = 0; i < 90; i++)
            {
                Kare();
                // Checked on every frame of the 90-frame hold: the beam renderer must never switch
                // on.
                Assert.False(Bilesen<LineRenderer>("Isin").enabled);
                enParlak = Mathf.Max(enParlak, isik.intensity);
            }
            Mouse.current.leftButton.Release();
            // The upper bound 1.92 is 1.6 × 1.2.
            Assert.InRange(enParlak, 1.2f, 1.92f);

            // AletAlcalt takes the tool back to level 0.
            Olaylar.O.Uygula(Hediye("AletAlcalt"));
            Kare();
            Assert.Equal(0, MadenOyun.O.AletSeviye);
            Assert.Equal("ALET GERİLEDİ", Metin("Tuval", "Afis", "Ust"));
        }

        [Fact]
        public void Is07_Matkap_KendiKazarHizlanirBuyur()
        {
            Kur();
            Hazir();
            // The first three seconds are skipped before the baseline is taken.
            Sure(3f);
            var d = KuyuDelici.O;
            double k0 = MadenOyun.O.Kazilan;
            Sure(1f);
            // Without a boost, the drill adds about 250 per second.
            Assert.InRange(MadenOyun.O.Kazilan - k0, 240, 260);
            Assert.True(Say("Delici_1_Boru(Clone)") > 0);
            Assert.InRange(d.KafaAlt.y, -1.2f, -0.2f);

            // Hizlan sets Hizlanma to 6 and roughly doubles the rate, to about 500 per second.
            Olaylar.O.Uygula(Hediye("Hizlan"));
            Assert.Equal(6f, d.Hizlanma);
            k0 = MadenOyun.O.Kazilan;
            Sure(1f);
            Assert.InRange(MadenOyun.O.Kazilan - k0, 490, 510);

            // Buyut moves the drill to stage 2.
            Olaylar.O.Uygula(Hediye("Buyut"));
            Kare();
            Assert.Equal(2, d.Asama);
            Assert.Equal("KUYU DELİCİ BÜYÜDÜ", Metin("Tuval", "Afis", "Ust"));
            Assert.Equal("ÜÇ AYAKLI SONDAJ", Metin("Tuval", "Afis", "Alt"));

            var o = Object.FindFirstObjectByType<OyuncuKontrol>();
            // A player placed 0.3 from the drill head's centre must be pushed out to at least the
            // head radius plus 0.45.
            o.Isinla(d.KafaAlt + new Vector3(0.3f, 0.2f, 0), 0);
            Kare();
            var p = o.transform.position;
            Assert.True(new Vector2(p.x, p.z).magnitude >= d.KafaYaricap + 0.45f);
        }

        [Fact]
        public void Is08_KuyuVeTurlar_DipAcilirBeklemedenSonraYeniTur()
        {
            Kur();
            Hazir();
            var o = MadenOyun.O;
            var k = Object.FindFirstObjectByType<KatmanAcici>();
            var oy = Object.FindFirstObjectByType<OyuncuKontrol>();
            // The wait is set to 10 s; the 3 + 7.2 = 10.2 s of steps after the bottom opens exceed
            // it.
            o.BeklemeAyarla(10);
            Assert.Equal(1, k.AcikSayisi);
            oy.Isinla(new Vector3(2, 0, 2), 0);
            // Marking the whole total as dug opens the layers; the loop polls for up to 30 s until
            // the bottom opens with all 5 layers open.
            o.TestKazilan(o.Toplam);
            for (int i = 0; i < 60 && !k.DipAcik; i++) Sure(0.5f);
            Assert.True(k.DipAcik);
            Assert.Equal(5, k.AcikSayisi);
            Kare();
            Assert.True(Nesne("Tuval", "Bosaldi").activeSelf);
            Sure(3f);
            // Three seconds after the bottom opens, the fill object is gone.
            Assert.False(Object.FindFirstObjectByType<DolguHareket>());

            Sure(7.2f);
            // Round 2 has started: Kazilan is reset, the bottom is closed and the fill is back.
            Assert.Equal(2, o.TurNo);
            Assert.Equal(0, o.Kazilan);
            Assert.False(k.DipAcik);
            Assert.Equal("KUYU  2", Metin("Tuval", "Afis", "Ust"));
            Assert.Equal("YENİDEN DOLDU", Metin("Tuval", "Afis", "Alt"));
            // The player started 2.83 from the axis and must now be more than 7.1 from it and
            // above −0.5.
            var p = oy.transform.position;
            Assert.True(new Vector2(p.x, p.z).magnitude > 7.1f && p.y > -0.5f);
            Assert.True(Object.FindFirstObjectByType<DolguHareket>());
        }

        [Fact]
        public void Is09_Katilim_MadenciKenardaDururTekrarYoksayilir()
        {
            Kur();
            Hazir();
            var kartlar = new List<string>();
            // Collects the fourth Bildirim argument, the action text shown on the notification
            // card.
            Olaylar.O.Bildirim += (k, r, a, e) => kartlar.Add(e);
            Olaylar.O.Uygula(Katil("zeynep.yt"));
            // The same name joining twice produces one joiner, one card, one label and one miner.
            Olaylar.O.Uygula(Katil("zeynep.yt"));
            Kare();
            Assert.Equal(1, Eylemler.O.KatilanSayisi);
            Assert.Equal(new[] { "katıldı" }, kartlar);
            Assert.Equal(1, Say("Etiket_zeynep.yt"));
            var m = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name == "Canli_Madenci(Clone)");
            // The miner stands at ground level, 7.75 from the axis.
            Assert.Equal(7.75f, new Vector2(m.position.x, m.position.z).magnitude, 2);
            Assert.Equal(0f, m.position.y, 2);
            Assert.Equal("katıldı", Metin("Tuval", "Bildirim", "Eylem"));
        }

        [Fact]
        public void Is10_HediyeEylemleri_HerEylemKendiNesnesiniGetirir()
        {
            Kur();
            Hazir();
            // All eleven actions are applied at once, and each must spawn exactly one object of
            // its own kind.
            foreach (var a in new[] { "Kostebek", "Yardimci", "Keci", "Beton", "Kafes", "Golem", "Ag", "Dinamit", "Hizlan", "Buyut", "AletGelistir" })
                Olaylar.O.Uygula(Hediye(a));
            Sure(1f);
            foreach (var ad in new[] { "Canli_Kostebek", "Canli_Madenci", "Canli_Keci", "Ek_Beton", "Ek_Kafes", "Ek_Golem", "Ek_Ag", "Ek_Dinamit" })
                Assert.Equal(1, Say(ad + "(Clone)"));
            // The player is locked after this batch and is unlocked three seconds after Anahtar,
            // once no cage remains.
            Assert.True(Object.FindFirstObjectByType<OyuncuKontrol>().Kilitli);
            Assert.True(KuyuDelici.O.Hizli);
            Assert.Equal(2, KuyuDelici.O.Asama);
            Assert.Equal(1, MadenOyun.O.AletSeviye);
            // Only four notification cards are on screen even though eleven actions were applied;
            // five gifts in Is13 also give four.
            Assert.Equal(4, Say("Bildirim"));

            Olaylar.O.Uygula(Hediye("Anahtar"));
            Sure(3f);
            Assert.False(Eylemler.O.KafesVar);
            Assert.False(Object.FindFirstObjectByType<OyuncuKontrol>().Kilitli);
        }

        [Fact]
        public void Is11_DemoIzleyiciler_DortSekizSaniyedeBirOlay()
        {
            Kur();
            Hazir(sessiz: false);
            var olaylar = new List<string>();
            Olaylar.O.Bildirim += (k, r, a, e) => olaylar.Add(e);
            // Over 40 s, at one event every 4–8 s, between 40 / 8 = 5 and 40 / 4 = 10 cards are
            // expected; the first one is a join.
            Sure(40f);
            Assert.InRange(olaylar.Count, 5, 10);
            Assert.Equal("katıldı", olaylar[0]);
            Assert.True(Eylemler.O.KatilanSayisi >= 2);
        }

        [Fact]
        public void Is13_Arayuz_SayacDerinlikKartlarVeTablo()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            // With nothing dug, the counter shows the full 1.000.000 with dot grouping.
            MadenOyun.O.TestKazilan(0);
            Sure(3f);
            Assert.Equal("1.000.000", Metin("Tuval", "Ton"));
            Assert.True(Bilesen<Text>("Tuval", "Demo").enabled);
            Assert.True(Nesne("Tuval", "Cip").activeSelf);
            Assert.True(Nesne("Tuval", "Durum").activeSelf);
            Assert.False(Nesne("Tuval", "Bosaldi").activeSelf);

            // 1,000,000 − 12,345.4 = 987,654.6 is shown as 987.655, and the depth is shown with a
            // comma decimal.
            MadenOyun.O.TestKazilan(12345.4);
            Sure(3f);
            Assert.Equal("987.655", Metin("Tuval", "Ton"));
            Assert.Equal("DERİNLİK   0,5 m", Metin("Tuval", "Derin"));

            // Five senders each give Hizlan ×2; only four cards show, each reads ×2, and all of
            // them are gone within 6 s.
            foreach (var ad in new[] { "a", "b", "c", "d", "e" }) Olaylar.O.Uygula(Hediye("Hizlan", 2, ad));
            Kare();
            Assert.Equal(4, Say("Bildirim"));
            Assert.Equal("×2", Metin("Tuval", "Bildirim", "Adet"));
            Sure(6f);
            Assert.Equal(0, Say("Bildirim"));

            Arayuz.O.TabloGoster();
            Kare();
            Assert.Equal(1, Say("Tablo"));
            // The table closes on its own after about 8 s.
            Sure(8.1f);
            Assert.Equal(0, Say("Tablo"));
        }

        [Fact]
        public void Is14_Ses_UcKanalOncelikSirasiylaMakineGucuyleAcilir()
        {
            Kur();
            Hazir();
            Sure(2f);
            var makine = Bilesen<AudioSource>("Ses", "Ses_Makine");
            // After 2 s, the machine loop is audible while the tool channel stays silent.
            Assert.True(makine.isPlaying && makine.volume > 0.05f);
            Assert.Equal(0f, Bilesen<AudioSource>("Ses", "Ses_Alet").volume);

            var kanal = Enumerable.Range(0, 3).Select(i => Bilesen<AudioSource>("Ses", "Ses_On" + i)).ToArray();
            // Three priority-2 patlama sounds fill all three one-shot channels.
            for (int i = 0; i < 3; i++) Ses.O.Cal("patlama", 1, 2);
            Assert.All(kanal, k => Assert.Equal("patlama", k.clip.name));
            // A priority-1 sound cannot take a channel from priority-2 sounds, but a priority-3
            // sound replaces exactly one of them.
            Ses.O.Cal("katil", 1, 1);
            Assert.All(kanal, k => Assert.Equal("patlama", k.clip.name));
            Ses.O.Cal("demir", 1, 3);
            Assert.Equal(1, kanal.Count(k => k.clip.name == "demir"));
            // After 3 s a channel is free again, so even a priority-0 sound gets one.
            Sure(3f);
            Ses.O.Cal("katil", 1, 0);
            Assert.Equal(1, kanal.Count(k => k.clip.name == "katil"));
        }

        [Fact]
        public void Is15_Efektler_PatlamaEtiketDonenParcaSu()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            // An explosion starts all four particle systems, spawns debris and switches on a
            // light; the debris is gone after 3 s.
            Efektler.O.Patlama(new Vector3(0, -0.35f, 0));
            Kare();
            foreach (var ad in new[] { "EfToz", "EfDuman", "EfKivilcim", "EfAtes" })
                Assert.True(Bilesen<ParticleSystem>("Efektler", ad).particleCount > 0, ad);
            Assert.True(Say("EfParca") > 0);
            Assert.Contains(Nesne("Efektler").GetComponentsInChildren<Light>(), l => l.enabled);
            Sure(3f);
            Assert.Equal(0, Say("EfParca"));

            var hedef = new GameObject("Hedef").transform;
            var et = IsimEtiketi.Ekle(hedef, Kisi("Ece"), 2f);
            Kare();
            var kam = Camera.main.transform.position;
            // The label's forward axis must point along the camera-to-label direction, with a dot
            // product above 0.999.
            Assert.True(Vector3.Dot(et.transform.forward, (et.transform.position - kam).normalized) > 0.999f);
            // Sondur(1) fades the label, so halfway through the fade the alpha is about 0.5.
            et.Sondur(1f);
            Sure(0.5f);
            Assert.Equal(0.5f, et.GetComponent<CanvasGroup>().alpha, 1);
            Object.Destroy(hedef.gameObject);
            Kare(2);
            // Destroying the target removes the label within two frames; Assert.False relies on
            // Unity's destroyed-object check.
            Assert.False(et);

            var donen = Nesne("Delici_Asama_1(Clone)").GetComponentInChildren<DonenParca>();
            var r0 = donen.transform.localRotation;
            Kare();
            // The rotating part changes its rotation every frame, and the water's _BaseMap offset
            // keeps increasing in y.
            Assert.NotEqual(r0.eulerAngles, donen.transform.localRotation.eulerAngles);
            var su = Bilesen<MeshRenderer>("AkanSu").material;
            var o0 = su.GetTextureOffset(Shader.PropertyToID("_BaseMap"));
            Kare();
            Assert.True(su.GetTextureOffset(Shader.PropertyToID("_BaseMap")).y > o0.y);
        }

        [Fact]
        public void Is15_YaziGecis_AltKoseAltRengiUstKoseUstRengiAlir()
        {
            Kur();
            var g = new GameObject("Y").AddComponent<Text>().gameObject.AddComponent<YaziGecis>();
            g.ust = Color.white; g.alt = new Color(1, 0, 0);
            var vh = new VertexHelper();
            // A 5×10 quad whose vertices are white except for the black bottom-right one.
            foreach (var (x, y, c) in new[] { (0, 0, Color.white), (0, 10, Color.white), (5, 10, Color.white), (5, 0, Color.black) })
                vh.AddVert(new UIVertex { position = new Vector3(x, y), color = c });
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
            g.ModifyMesh(vh);
            var l = new List<UIVertex>();
            vh.GetUIVertexStream(l);
            // The stream order is vertices 0,1,2,2,3,0. The bottom vertex at y 0 takes the alt red
            // and the top one at y 10 takes the ust white. Vertex 3, at l[4], stays black, which
            // is consistent with tinting by multiplication.
            Assert.Equal(new Color32(255, 0, 0, 255), l[0].color);
            Assert.Equal(new Color32(255, 255, 255, 255), l[1].color);
            Assert.Equal(new Color32(0, 0, 0, 255), l[4].color);
        }

        [Fact]
        public void Is16_OtomatikCalisma_MenuSenaryosuBittiYazipKapanir()
        {
            // A unique temporary folder per run keeps the output files and preferences separate.
            string klasor = Path.Combine(Path.GetTempPath(), "mk_ototest_" + System.Guid.NewGuid().ToString("N"));
            string dll = Path.Combine(Kok, "src", "bin", Yapi, "net10.0", "MadenKuyusu.dll");
            // -sunucu points at loopback port 1, where nothing answers.
            var bilgi = new ProcessStartInfo("dotnet", $"\"{dll}\" -ototest \"{klasor}\" -ototest-menu -sunucu http://127.0.0.1:1")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Points the child process's preferences at a file inside the temporary folder.
            bilgi.Environment["UNITY_PLAYERPREFS"] = Path.Combine(klasor, "prefs.json");
            using var p = Process.Start(bilgi);
            // Standard output is read to the end before waiting on the process.
            p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(120_000));
            Assert.Equal(0, p.ExitCode);
            // The log's last line must end with bitti, and the saved menu screenshot must decode
            // at 1080×1920.
            var satirlar = File.ReadAllLines(Path.Combine(klasor, "ototest.txt"));
            Assert.EndsWith("bitti", satirlar.Last());
            var t = new Texture2D(2, 2);
            Assert.True(t.LoadImage(File.ReadAllBytes(Path.Combine(klasor, "m2_esc_menu.png"))));
            Assert.Equal((1080, 1920), (t.width, t.height));
        }
    }
}
