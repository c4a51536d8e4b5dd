/*
 * Xunit tests that drive the real scene frame by frame and pin down the game's rules: how the
 * saved total is read and clamped, how digging, refilling and the tool level move, and how gift
 * events become cards and effects. They also cover joiners, the drill boost, layers, the pause
 * menu, player movement and ground fill. Most tests call Kur and then Hazir from Oyun, switch the
 * drill off so only the action under test changes Kazilan, and advance time with Sure or Kare
 * before asserting.
 */
using System.Collections.Generic;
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
    /// İşlerin dayandığı kurallar: oyun durumu, olaylar, eylemler, matkap, katmanlar, menü, hareket, dolgu.
    public class KuralTestleri
    {
        /// <summary>
        /// Builds a bare MadenOyun on a new object; the first test makes a fresh one per case so
        /// each reads the pref set just before it.
        /// </summary>
        static MadenOyun YeniOyun()
        {
            var o = new GameObject("M").AddComponent<MadenOyun>();
            return o;
        }

        [Fact]
        public void MadenOyun_KayitliToplamYuvarlanirKelepcelenirBozuksaVarsayilan()
        {
            Kur();
            // Each pair is a saved mk_toplam string and the expected total: 2500000.6 rounds to
            // 2,500,001, 5 is raised to the 10,000 floor, 5e12 is cut to the 1e9 ceiling and
            // unreadable text falls back to 1e6.
            foreach (var (kayit, beklenen) in new[] { ("2500000.6", 2_500_001d), ("5", 10_000d), ("5e12", 1e9), ("abc", 1e6) })
            {
                PlayerPrefs.SetString("mk_toplam", kayit);
                Assert.Equal(beklenen, YeniOyun().Toplam);
            }
            var o = YeniOyun();
            // The wait is rounded to whole seconds, 12.6 giving 13, and capped at 15.
            o.BeklemeAyarla(12.6f);
            Assert.Equal(13f, o.BeklemeSuresi);
            o.BeklemeAyarla(20f);
            Assert.Equal(15f, o.BeklemeSuresi);
        }

        [Fact]
        public void MadenOyun_KazToplamlaOlceklenirKalanlaGeriDoldurKazilanlaSinirli()
        {
            Kur();
            var o = YeniOyun();
            o.ToplamAyarla(2_000_000, false);
            // With a total of 2,000,000 a dig of 100 removes 200, and a negative dig removes
            // nothing.
            Assert.Equal(200, o.Kaz(100));
            Assert.Equal(0, o.Kaz(-5));
            // With 1,999,950 dug only 50 remain, so the dig is cut to 50, the well counts as
            // finished and later digs return 0.
            o.TestKazilan(1_999_950);
            Assert.Equal(50, o.Kaz(100));
            Assert.True(o.Bitti);
            Assert.Equal(0, o.Kaz(100));

            o.ToplamAyarla(1_000_000, false);
            o.TestKazilan(4000);
            double dolan = 0;
            o.GeriDoldu += m => dolan = m;
            // On a total of 1,000,000 a rate of 0.01 would be 10,000, but the refill is capped at
            // the 4000 dug, and GeriDoldu receives the same amount.
            Assert.Equal(4000, o.GeriDoldur(0.01));
            Assert.Equal(4000, dolan);
            Assert.Equal(0, o.Kazilan);
            // Marker value: a refill with nothing dug returns 0 and must not raise GeriDoldu, so
            // dolan stays -1.
            dolan = -1;
            Assert.Equal(0, o.GeriDoldur(0.01));
            Assert.Equal(-1, dolan);
        }

        [Fact]
        public void MadenOyun_AletUclardaDururYeniTurSifirlar()
        {
            Kur();
            var o = YeniOyun();
            var olay = new List<(int, int, bool)>();
            // Each event records the old level, the new level and whether a new round was in
            // progress at that moment.
            o.AletDegisti += (e, y) => olay.Add((e, y, o.YeniTurda));
            // Raising by 10 stops at the top level 4, so a further raise fails; lowering then
            // takes 4 to 3.
            Assert.True(o.AletGelistir(10));
            Assert.False(o.AletGelistir());
            Assert.True(o.AletAlcalt(0));
            Assert.Equal(3, o.AletSeviye);
            bool sonra = false;
            // Checked inside the handler: by the time YeniTurBasladi fires, the level is already 0
            // and YeniTurda is cleared.
            o.YeniTurBasladi += () => sonra = o.AletSeviye == 0 && !o.YeniTurda;
            o.TestKazilan(500);
            o.YeniTur();
            // The reset to 0 is reported while YeniTurda is still true; afterwards the round
            // number is 2 and the dug amount 0.
            Assert.Equal(new[] { (0, 4, false), (4, 3, false), (3, 0, true) }, olay);
            Assert.True(sonra);
            Assert.Equal(2, o.TurNo);
            Assert.Equal(0, o.Kazilan);
        }

        [Fact]
        public void Olaylar_AdetGucleCarpilirTurBasinaSinirlanirTekrarlarAralikli()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            double k0 = MadenOyun.O.Kazilan;
            Olaylar.O.Uygula(Hediye("Dinamit", 20));
            Sure(1f);
            // A gift of 20 shows only two dynamite objects after one second, and over the next
            // eight seconds exactly eight blasts of 15,000 land.
            Assert.Equal(2, Say("Ek_Dinamit(Clone)"));
            Sure(8f);
            Assert.Equal(8 * 15000, MadenOyun.O.Kazilan - k0);
            // A count of 0 still brings one more blast within three seconds, making nine.
            Olaylar.O.Uygula(Hediye("Dinamit", 0));
            Sure(3f);
            Assert.Equal(9 * 15000, MadenOyun.O.Kazilan - k0);
        }

        [Fact]
        public void Olaylar_AtanmamisEylemKartsiz_HediyeEylemleriKapalikenYalnizKart()
        {
            Kur();
            Hazir();
            var kartlar = new List<string>();
            Olaylar.O.Bildirim += (k, r, a, e) => kartlar.Add(e);
            // An unknown action, a null action and a null event are all ignored without a card.
            Olaylar.O.Uygula(Hediye("Bilinmeyen"));
            Olaylar.O.Uygula(Hediye(null));
            Olaylar.O.Uygula(null);
            Assert.Empty(kartlar);
            // With gift actions off, known actions still raise their card with its display text,
            // but no mole appears and the tool level stays 0.
            MadenOyun.O.HediyeEylemleriAyarla(false);
            Olaylar.O.Uygula(Hediye("Kostebek"));
            Olaylar.O.Uygula(Hediye("AletGelistir"));
            Sure(1f);
            Assert.Equal(new[] { "Köstebek", "Alet gelişir" }, kartlar);
            Assert.Equal(0, Say("Canli_Kostebek(Clone)"));
            Assert.Equal(0, MadenOyun.O.AletSeviye);
        }

        [Fact]
        public void Eylemler_KatilTekrariReddederOnIkiyiAsincaEnEskiGider()
        {
            Kur();
            Hazir();
            var e = Eylemler.O;
            Assert.False(e.Katil(null));
            // A joiner without an Id is accepted once by name, and the repeat is refused.
            Assert.True(e.Katil(new KKKisi { Ad = "adsiz" }));
            Assert.False(e.Katil(new KKKisi { Ad = "adsiz" }));
            // Twelve more joiners pass the limit of twelve, so after the frame the oldest, the
            // nameless one, is gone and twelve miners remain.
            for (int i = 0; i < 12; i++) Assert.True(e.Katil(Kisi("k" + i)));
            Kare();
            Assert.Equal(12, e.KatilanSayisi);
            Assert.Equal(12, Say("Canli_Madenci(Clone)"));
            // Having been dropped, the nameless joiner can join again, while k11, still present,
            // is refused.
            Assert.True(e.Katil(new KKKisi { Ad = "adsiz" }));
            Assert.False(e.Katil(Kisi("k11")));
        }

        [Fact]
        public void KuyuDelici_HizlanmaOtuzSaniyedeDururSonAsamadaBuyutHizlandirir()
        {
            Kur();
            Hazir();
            var d = KuyuDelici.O;
            // One unit, then two more three seconds later, leave 15; ten units hit the 30 cap;
            // twenty seconds later a zero count still lifts it to 16.
            d.Hizlan(1);
            Sure(3f);
            d.Hizlan(2);
            Assert.Equal(15f, d.Hizlanma, 1);
            d.Hizlan(10);
            Assert.Equal(30f, d.Hizlanma);
            Sure(20f);
            d.Hizlan(0);
            Assert.Equal(16f, d.Hizlanma, 1);

            var asamalar = new List<int>();
            d.AsamaDegisti += a => asamalar.Add(a);
            // A large growth jumps straight to stage 5 and raises AsamaDegisti only once.
            d.Buyut(10);
            Assert.Equal(5, d.Asama);
            float h = d.Hizlanma;
            // At the last stage, growing keeps the stage and adds 24 to the boost instead, still
            // capped at 30.
            d.Buyut(1);
            Assert.Equal(5, d.Asama);
            Assert.Equal(Mathf.Min(30f, h + 24f), d.Hizlanma);
            Assert.Equal(new[] { 5 }, asamalar);
        }

        [Fact]
        public void KatmanAcici_KatmanlarYuzeyleAcilirDipDolguYerlesinceAcilir()
        {
            Kur();
            Hazir();
            var k = Object.FindFirstObjectByType<KatmanAcici>();
            KuyuDelici.O.enabled = false;
            // -1 means no wait is running.
            Assert.Equal(-1f, k.BeklemeOrani);
            // Half dug plus eight seconds opens three layers; layer 2's lights reach intensity 3
            // while layer 3's root stays inactive.
            MadenOyun.O.TestKazilan(MadenOyun.O.Toplam * 0.5);
            Sure(8f);
            Assert.Equal(3, k.AcikSayisi);
            Assert.All(k.katmanlar[2].isiklar, l => Assert.Equal(3f, l.intensity));
            Assert.False(k.katmanlar[3].kok.activeSelf);

            // With everything dug, the bottom is not open on the first frame and opens only within
            // the next 600 frames.
            MadenOyun.O.TestKazilan(MadenOyun.O.Toplam);
            Kare();
            Assert.False(k.DipAcik);
            for (int i = 0; i < 600 && !k.DipAcik; i++) Kare();
            Assert.True(k.DipAcik);
            // Half the wait after the bottom opens, the ratio reads 0.5 to one decimal.
            Sure(MadenOyun.O.BeklemeSuresi / 2);
            Assert.Equal(0.5f, k.BeklemeOrani, 1);
        }

        [Fact]
        public void Menu_TonajEnAzEnCokNotlariHazirDegerlerVeBosYazi()
        {
            Kur();
            Hazir();
            Bas(Keyboard.current.escapeKey);
            var alan = Bilesen<InputField>("EscMenu_Tuval", "TonAlan");
            var not = Bilesen<Text>("EscMenu_Tuval", "Satir_Kuyunun tonu", "Not");
            // Dots are thousands separators: 5.000 is raised to the 10,000 minimum with a pink
            // note.
            alan.text = "5.000";
            Tikla("EscMenu_Tuval", "Uygula");
            Assert.Equal(10_000, MadenOyun.O.Toplam);
            Assert.Equal(("En az 10.000 ton", EscMenu.PEMBE), (not.text, not.color));
            // Ending the edit applies the value too: two billion is cut to the 1e9 maximum.
            alan.onEndEdit.Invoke("2.000.000.000");
            Assert.Equal(1e9, MadenOyun.O.Toplam);
            Assert.Equal("En çok 1.000.000.000 ton", not.text);

            // A preset sets the total, turns its own label white and leaves the other labels in
            // another colour.
            Tikla("EscMenu_Tuval", "Hazir3");
            Assert.Equal(1e8, MadenOyun.O.Toplam);
            Assert.Equal(Color.white, Bilesen<Text>("EscMenu_Tuval", "Hazir3", "Yazi").color);
            Assert.NotEqual(Color.white, Bilesen<Text>("EscMenu_Tuval", "Hazir0", "Yazi").color);
            // Letters are rejected on entry, and applying an empty field writes the current total
            // back in dotted form.
            alan.text = "abc";
            Assert.Equal("", alan.text);
            Tikla("EscMenu_Tuval", "Uygula");
            Assert.Equal("100.000.000", alan.text);

            // With 5e7 dug, choosing Hazir2 shows the note that the dug amount has passed that
            // value.
            MadenOyun.O.TestKazilan(5e7);
            Tikla("EscMenu_Tuval", "Hazir2");
            Assert.Equal("Kazılan ton bu değeri geçti: kuyu boşaldı sayılır", not.text);
        }

        [Fact]
        public void Hareket_DuvardanTirmanipKenardanCikarDusunceGeriGelir()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            var o = Object.FindFirstObjectByType<OyuncuKontrol>();
            // A quarter dug and eight seconds let the pit form before the player is placed just
            // above the floor near the wall, turned 180 degrees.
            MadenOyun.O.TestKazilan(MadenOyun.O.Toplam * 0.25);
            Sure(8f);
            float z = Eylemler.O.Zemin(new Vector3(0, 0, -4.8f));
            o.Isinla(new Vector3(0, z + 0.3f, -5.7f), 180f);
            Kare(2);
            Assert.Equal("Space   Duvarda tırman", o.Ipucu);
            Keyboard.current.wKey.Press();
            bool tirmandi = false;
            // Holds W until the player is beyond 7.5 from the axis and above -0.5, for at most 600
            // frames, noting whether climbing showed on any frame.
            for (int i = 0; i < 600 && !(Yatay(o) > 7.5f && o.transform.position.y > -0.5f); i++) { Kare(); tirmandi |= o.Tirmaniyor; }
            Keyboard.current.wKey.Release();
            Assert.True(tirmandi);
            Assert.True(Yatay(o) > 7.5f && o.transform.position.y > -0.5f);

            // A point 8 out at depth -5 is pulled back to 5.8 from the axis.
            o.Isinla(new Vector3(8, -5, 0), 0);
            Kare();
            Assert.Equal(5.8f, Yatay(o), 1);
            // Falling far below the floor brings the player back above it while the horizontal
            // distance of 2 is kept.
            o.Isinla(new Vector3(0, -60, -2), 0);
            Kare();
            Assert.True(o.transform.position.y > z - 3f);
            Assert.Equal(2f, Yatay(o), 1);
        }

        /// <summary>
        /// Horizontal distance from the vertical axis through the world origin.
        /// </summary>
        static float Yatay(OyuncuKontrol o) => new Vector2(o.transform.position.x, o.transform.position.z).magnitude;

        [Fact]
        public void Dolgu_CukurDuzelirKayaKirilipYenidenBuyur()
        {
            Kur();
            Hazir();
            KuyuDelici.O.enabled = false;
            var d = Object.FindFirstObjectByType<DolguHareket>();
            var p = new Vector3(0, 0, -3);
            // A 0.5 dig at p leaves the floor between -0.9 and -0.8 after 0.3 seconds; five
            // seconds later it has refilled by about 0.3.
            d.Cukurlas(p, 0.5f);
            Sure(0.3f);
            float y0 = Eylemler.O.Zemin(p);
            Assert.InRange(y0, -0.9f, -0.8f);
            Sure(5f);
            Assert.InRange(Eylemler.O.Zemin(p) - y0, 0.25f, 0.35f);

            var kaya = d.kayalar[0];
            var olcek = kaya.localScale;
            int kirilan = 0;
            d.KayaKirildi += (v, m) => kirilan++;
            // Tiny digs at the rock are repeated, at most 500, until it deactivates; KayaKirildi
            // must fire at least once.
            for (int i = 0; i < 500 && kaya.gameObject.activeSelf; i++) d.Cukurlas(kaya.position, 0.01f);
            Assert.False(kaya.gameObject.activeSelf);
            Assert.True(kirilan >= 1);
            // After 63 seconds the rock is active again at its original scale.
            Sure(63f);
            Assert.True(kaya.gameObject.activeSelf);
            Assert.Equal(olcek, kaya.localScale);

            // Derin çukurun kenarına düşen yeni kazı çukuru sığlaştırmaz.
            var q = new Vector3(0, 0, 3);
            d.Cukurlas(q, 1.2f);
            Sure(0.3f);
            float derin = Eylemler.O.Zemin(q);
            d.Cukurlas(q + new Vector3(1.4f, 0, 0), 0.05f);
            Sure(0.3f);
            Assert.InRange(Eylemler.O.Zemin(q) - derin, 0f, 0.05f);
        }
    }
}
