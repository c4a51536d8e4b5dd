/*
 * Holds the state of one mining round: a target tonnage (Toplam), the amount dug so far (Kazilan)
 * and the current tool level, plus three settings read from PlayerPrefs in Awake. Kaz adds scaled
 * tonnage capped at what remains, and GeriDoldur takes back a share of Toplam capped at what was
 * dug. YeniTur zeroes the dug amount, advances the round and resets the tool to level 0, keeping
 * YeniTurda true only while that reset's AletDegisti handlers run. The setters round, clamp and
 * persist each setting, and the static O points at the instance that last ran Awake.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Darbe shares value 0 with Vurus, so the two compare equal; Motor is 1 and Isin is 2.
    /// </summary>
    public enum AletTur { Vurus, Motor, Darbe = Vurus, Isin = 2 }

    /// Maden oyununun oyun durumu (tek sahne, kalıcı nesne).
    public class MadenOyun : MonoBehaviour
    {
        /// <summary>
        /// These bounds are applied both when loading in Awake and in the setters below.
        /// </summary>
        public const double TOPLAM_VARSAYILAN = 1_000_000;
        public const double TOPLAM_EN_AZ = 10_000;
        public const double TOPLAM_EN_COK = 1_000_000_000;
        public const float BEKLEME_EN_AZ = 10f;
        public const float BEKLEME_EN_COK = 15f;

        /// <summary>
        /// Indexed by AletSeviye; its length sets the upper clamp in AletAyarla, and aletPrefablar
        /// is sized to match.
        /// </summary>
        public static readonly AletBilgi[] ALETLER =
        {
            new AletBilgi { ad = "Paslı Kazma",   tur = AletTur.Vurus, guc = 45,  erisim = 4.5f, renk = new Color(1f, 0.78f, 0.45f) },
            new AletBilgi { ad = "Buharlı Delici", tur = AletTur.Motor, guc = 75,  erisim = 5.0f, renk = new Color(1f, 0.72f, 0.35f) },
            new AletBilgi { ad = "Çift Uçlu Kırıcı", tur = AletTur.Motor, guc = 110, erisim = 5.2f, renk = new Color(1f, 0.60f, 0.30f) },
            new AletBilgi { ad = "Hidrolik Kırıcı", tur = AletTur.Motor, guc = 160, erisim = 5.5f, renk = new Color(1f, 0.68f, 0.30f) },
            new AletBilgi { ad = "Döner Testere",   tur = AletTur.Motor, guc = 230, erisim = 5.8f, renk = new Color(1f, 0.85f, 0.50f) },
        };

        public const float KUYU_R = 6.5f;
        public const float KUYU_DERIN = 45f;

        /// <summary>
        /// Assigned in Awake; if several instances wake, the last one wins.
        /// </summary>
        public static MadenOyun O { get; private set; }

        /// Madene bırakılan tonaj — toplam bu değere göre ölçeklenir.
        public double Toplam { get; private set; } = TOPLAM_VARSAYILAN;

        /// Bombanın iki tur arası bekleme süresi (sn, 10–15).
        public float BeklemeSuresi { get; private set; } = 12f;

        public int TurNo { get; private set; } = 1;

        public int AletSeviye { get; private set; }
        public event Action<int, int> AletDegisti;
        public bool YeniTurda { get; private set; }

        /// <summary>
        /// Safe to index because AletAyarla keeps AletSeviye within 0..ALETLER.Length-1.
        /// </summary>
        public AletBilgi Alet => ALETLER[AletSeviye];
        public GameObject[] aletPrefablar = new GameObject[5];
        public GameObject AletPrefab => aletPrefablar[AletSeviye];
        public bool HediyeEylemleri { get; private set; } = true;

        /// <summary>
        /// Math.Max(1, adet) makes zero or negative counts still move one step, e.g. AletAlcalt(0)
        /// at level 2 goes to 1.
        /// </summary>
        public bool AletGelistir(int adet = 1) => AletAyarla(AletSeviye + Math.Max(1, adet));

        public bool AletAlcalt(int adet = 1) => AletAyarla(AletSeviye - Math.Max(1, adet));

        public bool AletAyarla(int s)
        {
            // Out-of-range requests land on an end, e.g. AletGelistir(3) at level 3 sets 4; at
            // level 4 it returns false with no event.
            s = Mathf.Clamp(s, 0, ALETLER.Length - 1);
            if (s == AletSeviye)
                return false;

            var eski = AletSeviye;
            AletSeviye = s;
            // Fired after the field changes, so handlers reading Alet see the new tool.
            AletDegisti?.Invoke(eski, s);
            return true;
        }

        public double Kazilan { get; private set; }
        public double Kalan => Math.Max(0, Toplam - Kazilan);
        public bool Bitti => Kazilan >= Toplam;

        void Awake()
        {
            O = this;
            // A missing or unparsable saved string keeps the 1,000,000 default; parsed values are
            // rounded, then clamped.
            if (double.TryParse(PlayerPrefs.GetString("mk_toplam", ""),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out var t))
                Toplam = Math.Clamp(Math.Round(t), TOPLAM_EN_AZ, TOPLAM_EN_COK);
            BeklemeSuresi = Mathf.Clamp(PlayerPrefs.GetFloat("mk_bekleme", 12f),
                BEKLEME_EN_AZ, BEKLEME_EN_COK);
            HediyeEylemleri = PlayerPrefs.GetInt("mk_hediye", 1) == 1;
        }

        /// Kaydedilmiş toplamı dışarıdan zorla (ayar gelince). Yuvarlayıp kelepçeler.
        public void ToplamAyarla(double ton, bool kaydet = true)
        {
            Toplam = Math.Clamp(Math.Round(ton), TOPLAM_EN_AZ, TOPLAM_EN_COK);
            if (kaydet)
            {
                // The "R" format with the invariant culture round-trips the value through the
                // invariant parse in Awake.
                PlayerPrefs.SetString("mk_toplam",
                    Toplam.ToString("R", CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
        }

        /// Kaydedilmiş beklemeyi dışarıdan zorla (ayar gelince). Tam saniyeye yuvarlar.
        public void BeklemeAyarla(float sn)
        {
            // Rounds before clamping, e.g. 12.6 becomes 13 and 20 becomes 15.
            BeklemeSuresi = Mathf.Clamp(Mathf.Round(sn), BEKLEME_EN_AZ, BEKLEME_EN_COK);
            PlayerPrefs.SetFloat("mk_bekleme", BeklemeSuresi);
            PlayerPrefs.Save();
        }

        public void HediyeEylemleriAyarla(bool acik)
        {
            HediyeEylemleri = acik;
            PlayerPrefs.SetInt("mk_hediye", acik ? 1 : 0);
            PlayerPrefs.Save();
        }

        public void YeniTur()
        {
            Kazilan = 0;
            TurNo++;
            // AletDegisti handlers see YeniTurda true for this reset; if the level was already 0,
            // no event fires.
            YeniTurda = true;
            AletAyarla(0);
            YeniTurda = false;
            YeniTurBasladi?.Invoke();
        }

        public event Action YeniTurBasladi;
        public event Action<double> GeriDoldu;

        /// Sahne ölçeği: toplam 1.000.000 t iken 1; her zaman orantılı.
        public float Olcek => (float)(Toplam / TOPLAM_VARSAYILAN);
        /// <summary>
        /// Fraction dug times 43.5; half dug gives 21.75. Toplam is clamped to at least 10,000, so
        /// the division never sees zero.
        /// </summary>
        public float Derinlik => (float)(Math.Min(Kazilan, Toplam) / Toplam) * (KUYU_DERIN - 1.5f);

        /// Darbeden gelen toprağı (1.0 = vur baş); ölçek ve toplamla orantılı.
        /// Verilen kadar kazar. İşlenen miktarı döner.
        public double Kaz(double ton1m)
        {
            if (Bitti || ton1m <= 0) return 0;
            // E.g. ton1m 2 at Olcek 0.01 digs 0.02, but never more than Kalan.
            var islenen = Math.Min(ton1m * Olcek, Kalan);
            Kazilan += islenen;
            return islenen;
        }

        /// Hatalı darbe: kazılanın bir oranı toprağa geri yığılır; miktarı döner.
        public double GeriDoldur(double oran)
        {
            if (Bitti || oran <= 0) return 0;
            // The share is of Toplam, not Kazilan: Toplam 1,000,000 and oran 0.01 give 10,000,
            // capped at Kazilan; the event fires only for a positive amount.
            var miktar = Math.Min(Toplam * oran, Kazilan);
            Kazilan -= miktar;
            if (miktar > 0) GeriDoldu?.Invoke(miktar);
            return miktar;
        }

        /// Sadece Editör menüsünden — % sayaç önizlemesi.
        public void TestKazilan(double ton) => Kazilan = Math.Clamp(ton, 0, Toplam);
    }
}
