/*
 * Opens scene layers one by one as the surface descends, fading in each layer's lights, and runs
 * the end of a round. Yuzey combines the fill's movement with the game's depth. Once the game is
 * finished and the fill has reached full depth, the fill is released and sunk. After the game's
 * wait time, YeniTurBaslat moves the player out of the well, resets game and fill, and closes the
 * layers again.
 */
using System;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Yüzey indikçe katmanlar sırayla açılıyor ve ışıkları yanıyor. Dibe inilince
    /// dolgu aşağı çekiliyor, bekleme süresi dolunca yeni tur başlıyor.
    /// </summary>
    public class KatmanAcici : MonoBehaviour
    {
        /// <summary>Yüzey tepe + onAcilma seviyesine inince bu katman açılıyor.</summary>
        [Serializable]
        public class Katman
        {
            public string ad;
            public GameObject kok;
            public float tepe;
            public Light[] isiklar;
            /// <summary>
            /// Target intensity for the light at the same index in isiklar, so it needs at least as
            /// many entries.
            /// </summary>
            public float[] guc;
        }

        public DolguHareket dolgu;
        public Katman[] katmanlar;

        /// <summary>Etkinken dikey eksen çevresinde dönen elmas.</summary>
        public Transform elmas;
        public float elmasHiz = 36;

        public float yuzeyBaslangic = -0.35f;
        public float onAcilma = 1.0f;
        public float yanmaSuresi = 2.5f;

        public bool DipAcik { get; private set; }
        public int AcikSayisi { get; private set; }
        public Action<int> KatmanAcildi;
        public Action DipAcildi;
        public Action YeniTurOldu;
        float dolguY0, dipT = -1;
        /// <summary>
        /// Time each layer opened, or -1 while closed.
        /// </summary>
        float[] acilis;

        void Start()
        {
            // Fill height at start, the reference Yuzey and the bottom check measure from.
            dolguY0 = dolgu ? dolgu.Y : 0;
            acilis = new float[katmanlar.Length];
            for (int i = 0; i < katmanlar.Length; i++)
            {
                acilis[i] = -1;
                katmanlar[i].kok.SetActive(false);
            }
        }

        /// <summary>Yüzeyin şu anki yüksekliği.</summary>
        public float Yuzey
        {
            get
            {
                var d = dolgu ? dolgu.Y : 0f;
                // The higher estimate wins: with yuzeyBaslangic -0.35, a fill dropped by 2 and
                // depth 3 give -2.35 and -3.35, so -2.35.
                return Mathf.Max(yuzeyBaslangic + (d - dolguY0), yuzeyBaslangic - (MadenOyun.O ? MadenOyun.O.Derinlik : 0));
            }
        }

        void Update()
        {
            var yuzey = Yuzey;

            for (int i = 0; i < katmanlar.Length; i++)
            {
                var k = katmanlar[i];
                if (acilis[i] < 0)
                {
                    // Opens once the surface is at or below tepe + onAcilma; with tepe -5 and
                    // onAcilma 1 that is -4.
                    if (yuzey > k.tepe + onAcilma) continue;
                    acilis[i] = Time.time;
                    k.kok.SetActive(true);
                    // Işıklar sıfırdan başlıyor, geri kalanı burada yumuşatılıp veriliyor.
                    foreach (var l in k.isiklar) if (l) l.intensity = 0;
                    AcikSayisi++;
                    var o = FindFirstObjectByType<OyuncuKontrol>();
                    // No shake in the first second after load, so layers already uncovered at
                    // start open quietly.
                    if (o && Time.timeSinceLevelLoad > 1f) o.Sars(0.6f);
                    KatmanAcildi?.Invoke(i);
                }
                var t = Mathf.Clamp01((Time.time - acilis[i]) / yanmaSuresi);
                // Skipping begins one second after the ramp ends, so the last writes use full
                // intensity without flicker.
                if (t >= 1f && acilis[i] + yanmaSuresi + 1f < Time.time) continue;  // tam yanmış, boşuna güncellenmesin
                // Smoothstep easing, multiplied by a 0.75 to 1 Perlin flicker while still ramping.
                var e = t * t * (3 - 2 * t);
                if (t < 1f) e *= 0.75f + 0.25f * Mathf.PerlinNoise(Time.time * 9f, i);
                for (int j = 0; j < k.isiklar.Length; j++)
                    if (k.isiklar[j]) k.isiklar[j].intensity = k.guc[j] * e;
            }

            // Dibe inince dolgu çekiliyor.
            var m = MadenOyun.O;
            // Fires once, when the game is over and the fill sits within 0.05 of its start height
            // minus the full depth.
            if (!DipAcik && m && m.Bitti && dolgu && Mathf.Abs(dolgu.Y - (dolguY0 - m.Derinlik)) < 0.05f)
            {
                DipAcik = true;
                dipT = Time.time;
                dolgu.enabled = false;     // kendi hareketi dursun, çekilsin
                var pk = FindFirstObjectByType<OyuncuKontrol>();
                if (pk) pk.Sars(1f);
                DipAcildi?.Invoke();
            }
            if (dipT > 0 && dolgu && dolgu.gameObject.activeSelf)
            {
                var t = (Time.time - dipT) / 2.2f;
                var p = dolgu.transform.position;
                // Sink speed grows from 0.6 to 3.0 units per second over 2.2 seconds; then the
                // fill object is deactivated.
                p.y -= Time.deltaTime * (0.6f + t * 2.4f);   // yukarı değil aşağı
                dolgu.transform.position = p;
                if (t >= 1) dolgu.gameObject.SetActive(false);
            }
            if (DipAcik && m && Time.time - dipT >= m.BeklemeSuresi)
                YeniTurBaslat();

            if (elmas && elmas.gameObject.activeInHierarchy)
                elmas.Rotate(Vector3.up, elmasHiz * Time.deltaTime, Space.World);
        }

        /// <summary>Dip açıkken yeni tura kalan sürenin oranı (1'den 0'a); dip kapalıysa -1.</summary>
        public float BeklemeOrani
        {
            get
            {
                if (!DipAcik || !MadenOyun.O) return -1;
                // With a 10-second wait and 4 seconds elapsed this gives 0.6.
                return Mathf.Clamp01(1 - (Time.time - dipT) / MadenOyun.O.BeklemeSuresi);
            }
        }

        void YeniTurBaslat()
        {
            var m = MadenOyun.O;

            var pk = FindFirstObjectByType<OyuncuKontrol>();
            if (pk)
            {
                var poz = pk.transform.position;
                // Within 7.1 units of the vertical axis or below -0.5 counts as inside the well.
                if (new Vector2(poz.x, poz.z).magnitude < 7.1f || poz.y < -.5f)
                {
                    // Kuyunun içindeyse kenara, kuyuya bakacak biçimde ışınlanıyor.
                    var ic = new Vector3(poz.x, 0, poz.z);
                    if (ic.sqrMagnitude < .01f) ic = Vector3.back;
                    var poz2 = ic.normalized * 8.7f + Vector3.up * .6f;
                    // The player lands 8.7 units out along their own direction from the axis, 0.6
                    // up, turned toward the axis; exactly on the axis uses Vector3.back.
                    pk.Isinla(poz2, Mathf.Atan2(-ic.x, -ic.z) * Mathf.Rad2Deg, 20f);
                }
                pk.Sars(0.8f);
            }

            // Update calls this only while MadenOyun.O exists.
            m.YeniTur();
            if (dolgu) dolgu.Sifirla();
            DipAcik = false;
            dipT = -1;
            AcikSayisi = 0;
            for (int i = 0; i < katmanlar.Length; i++)
            {
                acilis[i] = -1;
                katmanlar[i].kok.SetActive(false);
            }
            YeniTurOldu?.Invoke();
        }
    }
}
