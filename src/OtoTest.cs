/*
 * Runs the game through scripted scenarios when it is started with -ototest followed by an output
 * folder. Synthetic chat and gift events go straight into Olaylar. The player is steered through
 * the static OyuncuKontrol.Test input and the Isinla teleport. Screenshots, frame sequences and a
 * text log are saved into that folder. Start picks one coroutine from the command-line flags, and
 * each scenario then runs as a timed sequence of waits, events, view changes and captures before
 * calling Application.Quit. Helpers such as Agiz, Kuyuya and Hedefle set position and view, Hediye
 * logs and applies an event, and Cek and Yaz both write into the folder Start stores in klasor.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Senaryoları otomatik çalıştırır ve adımların ekran görüntülerini klasöre yazar.
    /// `-ototest <klasor>` ile devreye girer; olaylar doğrudan olay akışına verilir.
    /// Bitince oyun kapanır.
    /// </summary>
    public class OtoTest : MonoBehaviour
    {
        /// <summary>
        /// Player the scenarios teleport with Isinla. Its Yaw, Kilitli, Tirmaniyor and kamera are
        /// read, and Hedefle measures its aim from that camera.
        /// </summary>
        public OyuncuKontrol oyuncu;
        /// <summary>
        /// Only its Kilitli flag is read, and it is logged while the player is caged.
        /// </summary>
        public AletEl el;
        /// <summary>
        /// Output folder taken from the -ototest argument; it must be set before Yaz or Cek runs.
        /// </summary>
        private string klasor;
        /// <summary>
        /// The whole log is kept in memory so that Yaz can rewrite ototest.txt in full on every
        /// call.
        /// </summary>
        StringBuilder gunluk = new StringBuilder();

        /// <summary>
        /// Returns the argument that follows the first occurrence of the flag, or null when the
        /// flag is missing or is the last argument; for "game -ototest out", Arg("-ototest") gives
        /// "out".
        /// </summary>
        static string Arg(string ad)
        {
            string[] a = System.Environment.GetCommandLineArgs();
            int i = System.Array.IndexOf(a, ad);
            return i >= 0 && i + 1 < a.Length ? a[i + 1] : null;
        }
        /// <summary>
        /// True when the flag appears anywhere on the command line, whether or not a value follows
        /// it.
        /// </summary>
        static bool Var(string ad) { return System.Array.IndexOf(System.Environment.GetCommandLineArgs(), ad) >= 0; }

        void Start()
        {
            klasor = Arg("-ototest");
            // Without a folder value the component disables itself and no scenario starts.
            if (string.IsNullOrEmpty(klasor)) { enabled = false; return; }
            Directory.CreateDirectory(klasor);
            // The frame-rate cap and vsync are lifted so that frame pacing does not throttle
            // scenarios or FPS measurements. The well total is set before any scenario reads it.
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 0;
            MadenOyun.O.ToplamAyarla(1000000, false);
            // Flags are tested left to right and the first one present wins, so -ototest-reklam
            // outranks -ototest-fps and so on; when none is given the main Senaryo runs.
            StartCoroutine(Var("-ototest-reklam") ? ReklamSenaryo() : Var("-ototest-fps") ? FpsOlc() : Var("-ototest-menu") ? MenuSenaryo() : Var("-ototest-baglanti") ? BaglantiSenaryo() : Var("-ototest-video") ? VideoSenaryo() : Var("-ototest-kapak") ? KapakSenaryo() : Var("-ototest-duvar") ? DuvarSenaryo() : Var("-ototest-alet") ? AletSenaryo() : Senaryo());
        }

        void Yaz(string s)
        {
            // Each line is prefixed with Time.time to one decimal. The file is rewritten from the
            // whole buffer, so it holds the complete log up to that moment even if the process
            // quits right after.
            string satir = string.Format("[{0:0.0}] {1}", Time.time, s);
            gunluk.AppendLine(satir);
            Debug.Log("DRAVOLIN OtoTest " + satir);
            File.WriteAllText(Path.Combine(klasor, "ototest.txt"), gunluk.ToString());
        }

        /// <summary>
        /// Yaw in degrees from one point to another, computed as atan2(x, z), with height ignored.
        /// 0 faces +z and 90 faces +x; from the origin to (1, 0, 0) it returns 90.
        /// </summary>
        static float YonA(Vector3 from, Vector3 to) { Vector3 d = to - from; return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg; }

        /// <summary>Oyuncu girdisini ver. Yön ve eğim belirtilmezse olduğu gibi kalır.</summary>
        void Girdi(Vector2 hareket = default, bool kaz = false, float? yaw = null, float? pitch = null)
        {
            // Marks the test input active. Movement and digging are always overwritten and default
            // to standing still and not digging, so any call also cancels a dig started by Kaz;
            // yaw and pitch change only when given.
            OyuncuKontrol.Test.aktif = true;
            OyuncuKontrol.Test.hareket = hareket;
            OyuncuKontrol.Test.kaz = kaz;
            if (yaw != null) OyuncuKontrol.Test.yaw = yaw.Value;
            if (pitch != null) OyuncuKontrol.Test.pitch = pitch.Value;
        }

        // Deliğin kenarına geçip ona dönük hale getirir.
        void Agiz(float aci, float pitch)
        {
            // A point on a circle of radius 7 around the origin at angle aci, raised 0.9, with yaw
            // facing the centre. For aci 0 the point is (0, 0.9, 7) and YonA gives 180. The same
            // yaw and pitch also go into Girdi, so the test input does not turn the view back.
            Vector3 o = new Vector3(Mathf.Sin(aci * Mathf.Deg2Rad), 0f, Mathf.Cos(aci * Mathf.Deg2Rad)) * 7f + Vector3.up * 0.9f;
            float y = YonA(o, Vector3.zero);
            oyuncu.Isinla(o, y, pitch);
            Girdi(Vector2.zero, false, y, pitch);
        }

        /// <summary>
        /// Turns digging on and only waits; it never turns digging off, so the caller must clear
        /// Test.kaz or call Girdi afterwards.
        /// </summary>
        IEnumerator Kaz(float sure) { OyuncuKontrol.Test.kaz = true; yield return new WaitForSeconds(sure); }

        // Test için sahte olay; katılım sohbet, diğerleri hediye olarak gelir.
        ObneRex.KKOlay Olay(string aksiyon, string ad, int adet = 1)
        {
            // The id is the lower-cased name, so names that differ only in case share one id.
            var k = new ObneRex.KKKisi { Id = ad.ToLowerInvariant(), Ad = ad, Avatar = "" };
            // A join arrives as a chat event tagged with the "Katil" action. Any other action
            // becomes a gift with the given count, a fixed gift name and an empty image.
            if (aksiyon == "Katil") return new ObneRex.KKOlay { Tur = "chat", Kisi = k, Metin = "katıl", Aksiyon = "Katil" };
            return new ObneRex.KKOlay { Tur = "gift", Kisi = k, Adet = adet, HediyeAd = "Rose", HediyeResim = "", Aksiyon = aksiyon };
        }

        // Olayı günlüğe yazar ve doğrudan olay akışına verir.
        void Hediye(string aksiyon, string ad, int adet = 1)
        {
            Yaz($"olay {aksiyon} x{adet} ({ad})");
            // The event skips any live connection and is applied directly through
            // Olaylar.O.Uygula.
            Olaylar.O.Uygula(Olay(aksiyon, ad, adet));
        }

        IEnumerator Cek(string ad)
        {
            // Capturing at the end of the frame means the image contains the fully rendered frame.
            yield return new WaitForEndOfFrame();
            // Kare çözünürlüğü ekrandan bağımsız kalsın: yükseklik ~1920 piksel.
            int kat = Mathf.Max(1, Mathf.RoundToInt(1920f / Screen.height));
            ScreenCapture.CaptureScreenshot(Path.Combine(klasor, ad + ".png"), kat);
            Yaz("kare " + ad + $" ({Screen.width}x{Screen.height} x{kat})");
            // One extra frame passes before the scenario continues.
            yield return null;
        }

        static Transform Bul(string onEk)
        {
            // Returns the first root object, one with no parent, whose name starts with the
            // prefix, or null if there is none. With SortMode.None the search order is
            // unspecified, so when several objects match, any one of them may be returned.
            foreach (var b in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (b.name.StartsWith(onEk) && b.parent == null) return b;
            return null;
        }

        IEnumerator Bak(string onEk, float yukseklik, float bekle)
        {
            var t = Bul(onEk);
            // Aims the view yukseklik above the found object. When nothing matches it only logs,
            // and it still waits the full time.
            if (t) Hedefle(t.position + Vector3.up * yukseklik); else Yaz("bulunamadı: " + onEk);
            yield return new WaitForSeconds(bekle);
        }

        void Kuyuya(Vector3 xz)
        {
            // The player stands 0.3 above the ground height Eylemler reports at that x,z, so the y
            // of the argument is ignored.
            float z = Eylemler.O.Zemin(xz) + 0.3f;
            Vector3 p = new Vector3(xz.x, z, xz.z);
            Vector3 m = KuyuDelici.O.KafaAlt;
            // Faces the machine's KafaAlt point horizontally; the input then sets pitch -5, which
            // by Hedefle's sign convention tilts the view slightly up.
            float y = YonA(p, m);
            oyuncu.Isinla(p, y, 0f);
            Girdi(Vector2.zero, false, y, -5f);
        }

        IEnumerator Senaryo()
        {
            var o = MadenOyun.O; var md = KuyuDelici.O;
            Yaz("başladı; ekran " + Screen.width + "x" + Screen.height);

            // Keeps the current yaw with a small downward pitch and waits 3 s before the first
            // shot.
            Girdi(Vector2.zero, false, oyuncu.Yaw, 8f);
            yield return new WaitForSeconds(3f);
            yield return Cek("01_baslangic");

            // Delik kenarına geç, dönük dur
            Agiz(200, 38);
            yield return new WaitForSeconds(0.5f);
            // Digs at the rim for 3.5 s. The capture is taken before digging is switched off, so
            // it shows the dig in progress.
            yield return Kaz(3.5f);
            yield return Cek("02_kazma");
            OyuncuKontrol.Test.kaz = false;
            Yaz($"kazma: kazılan {o.Kazilan:0} t");

            // beş katılım
            foreach (var kisi in new[] { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06" })
            { Hediye("Katil", kisi); yield return new WaitForSeconds(0.6f); }
            // A second join from a name that already joined; the effect is visible in the
            // 03_katilanlar shot.
            Hediye("Katil", "zeynep.yt"); // tekrar yazan
            yield return new WaitForSeconds(1.5f);
            Agiz(270, 12);
            yield return new WaitForSeconds(1.2f);
            yield return Cek("03_katilanlar");

            // Kuyuya geç
            Kuyuya(new Vector3(-2.5f, 0, -2.5f));
            yield return new WaitForSeconds(2.5f);
            yield return Cek("04_kuyuda_makine");
            // Speed-up gift with a count of 5.
            Hediye("Hizlan", "Elif", 5);
            yield return new WaitForSeconds(1.2f);
            yield return Cek("05_hizlan");

            yield return new WaitForSeconds(4f);
            Hediye("Kostebek", "Burak");
            // After the mole gift, Bak looks 0.4 above the first root object named with that
            // prefix and holds for 2.5 s before the shot.
            yield return Bak("Canli_Kostebek", 0.4f, 2.5f);
            yield return Cek("06_kostebek");

            yield return new WaitForSeconds(3f);
            Hediye("Yardimci", "Ceren");
            yield return new WaitForSeconds(0.3f);
            yield return Bak("Canli_Madenci", 1f, 2.6f);
            yield return Cek("07_yardimci_madenci");

            yield return new WaitForSeconds(3f);
            Hediye("Dinamit", "Selin");
            yield return Bak("Ek_Dinamit", 0f, 2.35f);
            yield return Cek("08_dinamit");
            yield return new WaitForSeconds(0.4f);
            yield return Cek("08b_dinamit_sonra");

            yield return new WaitForSeconds(4f);
            Hediye("Beton", "Deniz");
            yield return Bak("Ek_Beton", -1f, 2.4f);
            yield return Cek("09_beton");

            yield return new WaitForSeconds(4f);
            Kuyuya(new Vector3(-2.5f, 0, -2.5f));
            Hediye("Keci", "Oğuz");
            yield return new WaitForSeconds(0.9f);
            yield return Cek("10_keci_geliyor");
            yield return new WaitForSeconds(1.2f);
            yield return Cek("10b_keci_tosladi");

            yield return new WaitForSeconds(4f);
            Kuyuya(new Vector3(-2.5f, 0, -2.5f));
            yield return new WaitForSeconds(0.5f);
            Hediye("Kafes", "Ece_");
            yield return new WaitForSeconds(1.5f);
            yield return Cek("11_kafes");
            // kafesteyken yürümeyi ve kazmayı dene
            OyuncuKontrol.Test.hareket = new Vector2(0, 1);
            OyuncuKontrol.Test.kaz = true;
            // Records the position, then tries to walk forward and dig for 2 s while caged. The
            // logged distance, KafesVar and el.Kilitli show whether the cage blocks both.
            Vector3 b0 = oyuncu.transform.position;
            yield return new WaitForSeconds(2f);
            Yaz($"kafeste: yürüme {Vector3.Distance(b0, oyuncu.transform.position):0.00} m, kafes {Eylemler.O.KafesVar}, alet kilitli {el.Kilitli}");
            OyuncuKontrol.Test.hareket = Vector2.zero;
            OyuncuKontrol.Test.kaz = false;

            Hediye("Anahtar", "Kaan");
            yield return new WaitForSeconds(0.9f);
            yield return Cek("12_anahtar");
            yield return new WaitForSeconds(2f);
            // After the key gift the cage flag and the player lock are logged again.
            Yaz($"anahtar sonrası: kafes {Eylemler.O.KafesVar}, kilitli {oyuncu.Kilitli}");

            // Golem için oyuncu kuyuya gelsin
            Kuyuya(new Vector3(2.5f, 0, -3.5f));
            // Tonnage before the golem, compared after roughly 2.6 + 0.6 + 4 s of waits.
            double g0 = o.Kazilan;
            Hediye("Golem", "Mert06");
            yield return new WaitForSeconds(2.6f);
            yield return Bak("Ek_Golem", 2.5f, 0.6f);
            yield return Cek("13_golem");
            yield return new WaitForSeconds(4f);
            Yaz($"golem 7 sn: kazılan {g0:0} → {o.Kazilan:0}");

            // After the net gift, GolemVar is logged 3 s later.
            Hediye("Ag", "aylin");
            yield return new WaitForSeconds(1.5f);
            yield return Bak("Ek_Golem", 3f, 0.3f);
            yield return Cek("14_ag");
            yield return new WaitForSeconds(3f);
            Yaz($"ağ sonrası golem var: {Eylemler.O.GolemVar}");

            Agiz(270, -6);
            // Four machine upgrades, to stages 2 through 5. After each upgrade the view follows
            // the machine upward, 2 + k × 1.6 above it and 1 back, so 5.2 up at k = 2 and 10 up at
            // k = 5.
            for (int k = 2; k <= 5; k++)
            {
                Hediye("Buyut", "Emre_34");
                yield return new WaitForSeconds(2.2f);
                Hedefle(md.transform.position + Vector3.up * (2f + k * 1.6f) + Vector3.back * 1f);
                yield return new WaitForSeconds(2.8f);
                yield return Cek("15_asama" + k);
            }
            Kuyuya(new Vector3(-3.5f, 0, -2.5f));
            yield return new WaitForSeconds(3f);
            yield return Cek("16_asama5_kuyuda");

            Arayuz.O.TabloGoster();
            yield return new WaitForSeconds(0.5f);
            yield return Cek("17_nasil_oynanir");

            yield return new WaitForSeconds(8f);
            Agiz(200, 30);
            // kuyu boşalana kadar makineyi hızlı tut
            float tb = Time.time;
            while (!o.Bitti && Time.time - tb < 240f)
            {
                // Sends a speed-up only when the machine is not already fast, and checks every 5
                // s.
                if (!KuyuDelici.O.Hizli) Hediye("Hizlan", "Selin", 5);
                yield return new WaitForSeconds(5f);
            }
            Yaz($"kuyu boşaldı: {Time.time - tb:0} sn, kazılan {o.Kazilan:0}/{o.Toplam:0}");
            yield return new WaitForSeconds(3f);
            yield return Cek("18_kuyu_bosaldi");

            while (o.TurNo < 2 && Time.time - tb < 300f) yield return null;
            yield return new WaitForSeconds(3f);
            yield return Cek("19_yeni_kuyu");
            Yaz($"yeni kuyu: tur {o.TurNo}, makine aşaması {md.Asama}, kazılan {o.Kazilan:0}");

            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            // Every scenario ends by quitting the application.
            Application.Quit();
        }

        /// <summary>
        /// Returns the vector with its height zeroed; Vector3 is a struct, so the caller's value is
        /// not changed.
        /// </summary>
        static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

        // Merkez çevresinde, r yarıçaplı çember üzerinde bir nokta.

        static Vector3 KP(float a, float z, float r = 6.5f)
        {
            // The angle is measured from +x toward +z: a = 0 gives (r, z, 0) and a = 90 gives (0,
            // z, r). Here z is the height.
            float x = a * Mathf.Deg2Rad;

            return new Vector3(r * Mathf.Cos(x), z, r * Mathf.Sin(x));
        }

        void Hedefle(Vector3 hedef)
        {
            // Aims from the camera, not the feet. Pitch is minus the elevation angle, so a target
            // above gives a negative pitch: a target 1 up and 1 across gives -45.
            var o = oyuncu.kamera.transform.position;
            var d = hedef - o;
            float y = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float p = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
            Girdi(Vector2.zero, false, y, p);
        }

        // ---------------------------------------------------------------
        IEnumerator BaglantiSenaryo()
        {
            // The connection instance may be absent. The subscription and every later read are
            // guarded for that case.
            var b = ObneRex.KKBaglanti.Ornek;
            var sayac = new Dictionary<string, int>();
            if (b) b.Olay += ev =>
            {
                // Events are counted by type; gifts are also keyed by gift name and mapped action,
                // with "-" when no action is mapped.
                string k = ev.Tur + (ev.Tur == "gift" ? ":" + ev.HediyeAd + "→" + (ev.Aksiyon ?? "-") : "");
                sayac[k] = sayac.TryGetValue(k, out int n) ? n + 1 : 1;
            };
            Agiz(200, 30);
            // Four 12 s intervals, 48 s in total, each one logging the connection state and saving
            // shots b1 to b4.
            for (int t = 1; t <= 4; t++)
            {
                yield return new WaitForSeconds(12f);
                // Kod is only reported as present or absent.
                Yaz($"bağlantı {t * 12} sn: demo {b?.Demo}, çevrimdışı {b?.CevrimdisiDemo}, hazır {b?.YayinaHazir}, durum '{b?.SonDurum?.Metin}', kod {(string.IsNullOrEmpty(b?.Kod) ? "yok" : "var")}");
                yield return Cek("b" + t);
            }
            foreach (var kv in sayac) Yaz($"olay {kv.Key}: {kv.Value}");
            // Shows how many joins and which machine stage the connection events produced.
            Yaz($"katılan {Eylemler.O.KatilanSayisi}, makine aşaması {KuyuDelici.O.Asama}");
            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        // ---------------------------------------------------------------

        /// <summary>Olay dizisini oynatır ve kareleri video için kaydeder.</summary>
        IEnumerator VideoSenaryo()
        {
            var md = KuyuDelici.O;
            // Set before the local joins are fed in.
            Olaylar.DisOlaylariYoksay = true;
            // Katılımcılar kayıttan önce gelsin.
            foreach (var k in new[] { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif" })
                Hediye("Katil", k);
            // The joins are applied first, and the player is then placed on the fill 4 s before
            // recording starts.
            Kuyuya(new Vector3(-3.6f, 0, -4.2f));
            yield return new WaitForSeconds(4f);
            Yaz("kayıt başlasın");
            // With captureFramerate 30, game time advances exactly 1/30 s per rendered frame
            // whatever the real speed. Each wait below is therefore a fixed frame count; 5 s is
            // 150 frames.
            Time.captureFramerate = 30;
            // kayit must be true before Kaydet starts, because its loop exits as soon as it reads
            // false.
            kayit = true;
            StartCoroutine(Kaydet());

            // Kazma kayıt boyunca sürer; her olaydan sonra 5-6 sn izlenir.
            OyuncuKontrol.Test.kaz = true;
            // Paired by index with kim; both arrays hold 11 entries.
            string[] sira = { "Hizlan", "AletGelistir", "Kostebek", "Buyut", "AletGelistir", "Dinamit",
                              "Keci", "Buyut", "Golem", "AletGelistir", "Yardimci" };
            string[] kim = { "Elif", "Kaan", "Burak", "Emre_34", "Deniz", "Selin", "Oğuz", "Emre_34", "Mert06", "Kaan", "Ceren" };
            for (int i = 0; i < sira.Length; i++)
            {
                // Only the speed-up event is sent with a count of 5.
                Hediye(sira[i], kim[i], sira[i] == "Hizlan" ? 5 : 1);
                // Bakış makinenin üstüne ya da olayın nesnesine yumuşak döner.
                float t0 = Time.time, sure = i % 2 == 0 ? 5f : 6f;
                while (Time.time - t0 < sure)
                {
                    // The default aim point rises 0.8 above KafaAlt per machine stage, starting at
                    // 2.5.
                    Vector3 it = md.KafaAlt + Vector3.up * (2.5f + md.Asama * 0.8f);
                    var he = sira[i] == "Kostebek" ? Bul("Canli_Kostebek") : sira[i] == "Golem" ? Bul("Ek_Golem")
                           : sira[i] == "Yardimci" ? Bul("Canli_Madenci") : sira[i] == "Dinamit" ? Bul("Ek_Dinamit") : null;
                    // When the event's object exists, the aim moves 70% of the way toward a point
                    // 1 above it.
                    if (he) it = Vector3.Lerp(it, he.position + Vector3.up * 1f, 0.7f);
                    // The eye point is 1.65 above the player's feet.
                    Vector3 gz = oyuncu.transform.position + Vector3.up * 1.65f;
                    float y = YonA(gz, it);
                    Vector3 fr = it - gz;
                    float p = -Mathf.Atan2(fr.y, new Vector2(fr.x, fr.z).magnitude) * Mathf.Rad2Deg;
                    // Turning is rate-limited: yaw moves at most 40°/s from the player's current
                    // yaw, and pitch moves 25°/s from the last test pitch toward a target clamped
                    // to -35..40.
                    OyuncuKontrol.Test.yaw = Mathf.MoveTowardsAngle(oyuncu.Yaw, y, 40f * Time.deltaTime);
                    OyuncuKontrol.Test.pitch = Mathf.MoveTowards(OyuncuKontrol.Test.pitch, Mathf.Clamp(p, -35f, 40f), 25f * Time.deltaTime);
                    yield return null;
                }
            }
            OyuncuKontrol.Test.kaz = false;
            // Kaydet reads kayit only before each wait, so it can still write one more frame after
            // this.
            kayit = false;
            Time.captureFramerate = 0;
            Yaz("bitti; " + kareNo + " kare");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        /// <summary>
        /// kareNo counts and names the frames Kaydet writes; kayit keeps Kaydet's loop running.
        /// </summary>
        int kareNo; bool kayit;

        IEnumerator Kaydet()
        {
            var son = new WaitForEndOfFrame();
            // Reads the folder from -ototest again and writes frames into its kare subfolder.
            string k = Path.Combine(Arg("-ototest"), "kare");
            Directory.CreateDirectory(k);
            while (kayit)
            {
                yield return son;
                // Each frame is captured at double size, saved as JPEG quality 92 with a
                // five-digit number, and then destroyed, so textures do not pile up.
                var t = ScreenCapture.CaptureScreenshotAsTexture(2);
                File.WriteAllBytes(Path.Combine(k, $"v_{kareNo++:00000}.jpg"), t.EncodeToJPG(92));
                Object.Destroy(t);
            }
        }

        // ---------------------------------------------------------------
        // Duvar senaryosu: kazı %25/50/80'e gelince duvara tırmanma denenir.
        IEnumerator DuvarSenaryo()
        {
            Olaylar.DisOlaylariYoksay = true;
            var o = MadenOyun.O;
            yield return new WaitForSeconds(2f);
            int n = 0;
            foreach (double oran in new[] { 0.25, 0.5, 0.8 })
            {
                // Sets the mined amount to 25%, 50% and then 80% of the total. The 8 s wait gives
                // the pit time to update before measuring.
                o.TestKazilan(o.Toplam * oran);
                yield return new WaitForSeconds(8);
                // Fill height near the wall at (0, -4.8), used to place the player.
                float z = Eylemler.O.Zemin(new Vector3(0, 0, -4.8f));
                Yaz($"--- %{oran * 100:0}: derinlik {o.Derinlik:0.0} m, dolgu zemini y {z:0.00}");
                // Duvara yakın dur; önce düz, sonra yukarı bak.
                Vector3 p = new Vector3(0, z + 0.3f, -5.7f);
                oyuncu.Isinla(p, 180f, 0f);
                Girdi(Vector2.zero, false, 180f, 0f);
                yield return new WaitForSeconds(1f);
                yield return Cek("d" + (++n) + "_duvar_duz");
                // A pitch of -45 looks up the wall.
                Girdi(Vector2.zero, false, 180f, -45f);
                yield return new WaitForSeconds(0.5f);
                yield return Cek("d" + n + "_duvar_yukari");
                // Genel görünüm: kuyu ve oyuncu birlikte
                oyuncu.Isinla(new Vector3(0, z + 0.3f, 3.5f), 180f, 0f);
                Girdi(Vector2.zero, false, 180f, 10f);
                yield return new WaitForSeconds(1f);
                yield return Cek("d" + n + "_genel");

                oyuncu.Isinla(p, 180f, 0f);
                // Back at the wall the player walks forward with the view tilted up 10° and the
                // tirman flag set.
                Girdi(new Vector2(0, 1), false, 180f, -10f);
                OyuncuKontrol.Test.tirman = true;
                // Kuyudan çıkana ya da 20 sn dolana kadar izle
                float t0 = Time.time, enYuksek = -999f;
                string iz = "";
                while (Time.time - t0 < 20f)
                {
                    float y = oyuncu.transform.position.y; enYuksek = Mathf.Max(enYuksek, y);
                    // True on the frame where the elapsed time crosses a whole second: 2.01 with a
                    // deltaTime of 0.02 gives 2 against 1. So the trace gets about one height per
                    // second, marked T while Tirmaniyor is true.
                    if (Mathf.FloorToInt(Time.time - t0) != Mathf.FloorToInt(Time.time - t0 - Time.deltaTime))
                        iz += $"{y:0.0}{(oyuncu.Tirmaniyor ? "T" : "")} ";
                    // The player counts as out once they are more than 7.5 m from the centre axis
                    // horizontally and above -0.5.
                    if (Yatay(oyuncu.transform.position) > 7.5f && y > -0.5f) break;
                    yield return null;
                }
                OyuncuKontrol.Test.tirman = false;
                Girdi(Vector2.zero, false, 180f, 0f);
                var son = oyuncu.transform.position;
                Yaz($"tırmanma {Time.time - t0:0.0} sn: son {son}, r {Yatay(son):0.0}, en yüksek y {enYuksek:0.0}, çıktı {Yatay(son) > 7.5f && son.y > -0.5f}; iz: {iz}");
                yield return Cek("d" + n + "_tirmanma_sonu");
            }
            // Geri dolgu: dolgu yükselirken oyuncu altında kalmamalı.
            float yuksek = Eylemler.O.Zemin(new Vector3(-2f, 0, -2f));
            // Backfill check: the player stands on the fill at (-2, -2), GeriDoldur(0.06) runs,
            // and for 5 s the smallest gap between the player and the ground under them is
            // tracked. A negative value means the player sank below the rising fill.
            oyuncu.Isinla(new Vector3(-2f, yuksek + 0.2f, -2f), 180f, 20f);
            Girdi(Vector2.zero, false, 180f, 20f);
            yield return new WaitForSeconds(1.5f);
            o.GeriDoldur(0.06);
            float enDerin = 99f, zi = 0f;
            while (zi < 5f)
            {
                float fark = oyuncu.transform.position.y - Eylemler.O.Zemin(oyuncu.transform.position);
                enDerin = Mathf.Min(enDerin, fark);
                yield return null; zi += Time.deltaTime;
            }
            float son2 = Eylemler.O.Zemin(oyuncu.transform.position);
            // The player counts as on top when their y is above the final ground height minus 0.3.
            Yaz($"dolgu yükseldi: zemin {yuksek:0.00} → {son2:0.00}, oyuncu y {oyuncu.transform.position.y:0.00}, en derin gömülme {enDerin:0.00} m, üstte {oyuncu.transform.position.y > son2 - 0.3f}");
            yield return Cek("d4_dolgu_yukseldi");
            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        /// <summary>
        /// Horizontal distance from the vertical axis through the origin; for (3, 5, 4) it is 5.
        /// </summary>
        static float Yatay(Vector3 v) { return new Vector2(v.x, v.z).magnitude; }

        // ---------------------------------------------------------------
        // Alet senaryosu: her aletin kazma hızı ve cevherlerin görünümü.
        IEnumerator AletSenaryo()
        {
            // Set before any synthetic event is sent.
            Olaylar.DisOlaylariYoksay = true;
            var o = MadenOyun.O;
            yield return new WaitForSeconds(2.5f);
            Agiz(200, 38);
            yield return new WaitForSeconds(0.5f);
            // her aletle 2.5 sn kazma hızı
            for (int s = 0; s < 5; s++)
            {
                // Level 0 is measured as it is; every later pass upgrades first and takes a shot
                // 0.6 s after the upgrade. The tonnage mined during 2.5 s of digging includes the
                // machine's share.
                if (s > 0) { Hediye("AletGelistir", "Kaan"); yield return new WaitForSeconds(0.6f); yield return Cek($"a{s}_gelisti_an"); }
                double k0 = o.Kazilan;
                OyuncuKontrol.Test.kaz = true;
                yield return new WaitForSeconds(2.5f);
                // The shot is named after ALETLER[s].ad with spaces turned into underscores.
                // Indexes 0 to 4 mean the list must hold at least five entries.
                yield return Cek($"a{s}_{MadenOyun.ALETLER[s].ad.Replace(' ', '_')}");
                OyuncuKontrol.Test.kaz = false;
                Yaz($"alet {o.AletSeviye} {o.Alet.ad}: 2,5 sn'de {o.Kazilan - k0:0} t (makine dahil)");
                yield return new WaitForSeconds(1f);
            }
            // geliştir en üstte: alet kaybolmamalı
            Hediye("AletGelistir", "Kaan"); yield return new WaitForSeconds(0.3f);
            // Logs the level after an upgrade beyond the top, then after one downgrade, five more
            // downgrades and two upgrades, to show how the level stays within bounds.
            Yaz($"en üstte gelişir: seviye {o.AletSeviye}");
            Hediye("AletAlcalt", "Ece_"); yield return new WaitForSeconds(0.7f);
            yield return Cek("a6_geriledi");
            Yaz($"geriler: seviye {o.AletSeviye}");
            for (int i = 0; i < 5; i++) { Hediye("AletAlcalt", "Ece_"); yield return new WaitForSeconds(0.4f); }
            Yaz($"5 kez geriler: seviye {o.AletSeviye}");
            Hediye("AletGelistir", "Kaan"); Hediye("AletGelistir", "Kaan"); yield return new WaitForSeconds(0.5f);
            Yaz($"2 gelişir: seviye {o.AletSeviye}");
            // el görünmesin, kamera serbest kalsın
            oyuncu.enabled = false;
            var kam = oyuncu.kamera.transform;
            foreach (var r in kam.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

            // önce hangi cevherler mağarada?
            var set = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name.StartsWith("Cevher_Kristal_")).OrderBy(t => t.name).ToList();
            Yaz($"cevher kümeleri (mağara): {set.Count}");
            int ci = 0;
            foreach (var t in set.Take(10))
            {
                float k = t.lossyScale.x;
                // d points horizontally from the ore toward the centre axis. The camera sits 3.2 ×
                // scale along d and 1 × scale up, looking at the ore: an ore at (10, 0, 0) with
                // scale 1 gives a camera at (6.8, 1, 0).
                var d = -new Vector3(t.position.x, 0, t.position.z).normalized;
                kam.position = t.position + d * 3.2f * k + Vector3.up * 1f * k;
                kam.rotation = Quaternion.LookRotation(t.position - kam.position, Vector3.up);
                yield return new WaitForSeconds(0.6f);
                yield return Cek($"c{++ci}_{t.name}");
            }
            // Jumps to 72% mined and waits 9 s so the layer-4 ores can appear.
            o.TestKazilan(o.Toplam * 0.72);
            yield return new WaitForSeconds(9f);
            // kazı ilerleyince 4. katmanın cevherleri açığa çıkmalı
            var acik = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(m => m.name.StartsWith("Cevher_K4_")).OrderBy(v => v.name).ToList();
            Yaz($"4. katman cevherleri (açık): {acik.Count}");
            foreach (var t in acik.Take(2))
            {
                float k = t.lossyScale.x;
                var d = -new Vector3(t.position.x, 0, t.position.z).normalized;
                // Layer-4 ores use a distance of 2.6 × scale and a fixed height of 0.6; ci
                // continues the numbering from the crystal shots.
                kam.position = t.position + d * 2.6f * k + Vector3.up * 0.6f;
                kam.rotation = Quaternion.LookRotation(t.position - kam.position, Vector3.up);
                yield return new WaitForSeconds(0.6f);
                yield return Cek($"c{++ci}_{t.name}");
            }
            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }
        IEnumerator MenuSenaryo()
        {
            // Shows the start panel and captures it, hides it, then opens the Esc menu and
            // captures it before closing it; each shot is taken 0.5 s after the change.
            Yaz("menü denemesi; ekran " + Screen.width + "x" + Screen.height);
            yield return new WaitForSeconds(2.5f);
            EscMenu.O.TestBaslangic(true);     // yayına hazırım
            yield return new WaitForSeconds(0.5f);
            yield return Cek("m1_yayina_hazirim");
            EscMenu.O.TestBaslangic(false);
            EscMenu.O.Ac(true);                 // Esc menüsü
            yield return new WaitForSeconds(0.5f);
            yield return Cek("m2_esc_menu");
            EscMenu.O.Ac(false);
            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        IEnumerator FpsOlc()
        {
            var o = MadenOyun.O;
            yield return new WaitForSeconds(3f);
            // Heavy load: machine stage 5, twelve joins, a golem and a speed-up, all sent before
            // the measurement starts.
            KuyuDelici.O.TestAsama(5); // en ağır ana sahne
            for (int i = 0; i < 12; i++) Hediye("Katil", "izleyici" + i);
            Hediye("Golem", "Mert06"); Hediye("Hizlan", "Elif", 5);
            Agiz(200, 36);
            yield return new WaitForSeconds(3f);
            var sureler = new List<float>();
            // Real time and unscaled delta are used so the result does not depend on timeScale.
            float t0 = Time.realtimeSinceStartup;
            OyuncuKontrol.Test.kaz = true;
            int k = 0;
            while (Time.realtimeSinceStartup - t0 < 20f)
            {
                float g = Time.realtimeSinceStartup - t0;
                // The yaw drifts at 20·sin(0.5g) °/s, swinging back and forth over a period of 4π
                // ≈ 12.6 s.
                OyuncuKontrol.Test.yaw += Mathf.Sin(g * 0.5f) * 20f * Time.unscaledDeltaTime;
                // An event fires each time g passes k × 5: just after 0 it sends a mole (k = 1),
                // after 5 a dynamite, after 10 a mole and after 15 a dynamite, four events in all.
                if (g > k * 5f) { k++; Hediye(k % 2 == 0 ? "Dinamit" : "Kostebek", "olcum"); }
                sureler.Add(Time.unscaledDeltaTime);
                yield return null;
            }
            OyuncuKontrol.Test.kaz = false;
            sureler.Sort();
            // Average FPS is 1 over the mean frame time; a mean of 0.0125 s gives 80.
            float ort = 0; foreach (var v in sureler) ort += v; ort /= sureler.Count;
            // The frame times are sorted ascending, so index 0.99 × count marks the slowest 1%:
            // with 1200 frames it reads index 1188.
            float p1 = sureler[Mathf.Min(sureler.Count - 1, (int)(sureler.Count * 0.99f))];
            Yaz($"FPS ölçümü {Screen.width}x{Screen.height}: ortalama {1f / ort:0} fps, en kötü %1 {1f / p1:0} fps, {sureler.Count} kare; GPU {SystemInfo.graphicsDeviceName}, CPU {SystemInfo.processorType}");
            yield return Cek("fps_kare");
            Application.Quit();
        }

        // ---------------------------------------------------------------
        // Reklam kaydı: olaylar komut satırından gelir, zamanı gelince uygulanır; sonda oyun kapanır.

        /// <summary>Reklam kaydı sürerken açık.</summary>
        public static bool ReklamKipi;

        /// <summary>
        /// Parses with the invariant culture, so "0.5" reads as 0.5 in any locale; a missing or
        /// unparsable value gives the default.
        /// </summary>
        static float ArgF(string ad, float vars) { return float.TryParse(Arg(ad), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : vars; }
        /// <summary>
        /// A missing or empty value gives the default.
        /// </summary>
        static string ArgS(string ad, string vars) { var s = Arg(ad); return string.IsNullOrEmpty(s) ? vars : s; }

        /// <summary>
        /// rKlasor is the frame folder, rSayac numbers the frames and rKaydet gates writing.
        /// </summary>
        string rKlasor; int rSayac; bool rKaydet;

        IEnumerator ReklamYaz()
        {
            var son = new WaitForEndOfFrame();
            // The -kare value is truncated and clamped to 1..4: "2.7" becomes 2 and "9" becomes 4.
            int kare = Mathf.Clamp((int)ArgF("-kare", 2), 1, 4);
            while (true)
            {
                yield return son;
                // Runs every frame until the program quits, and writes only while rKaydet is true.
                if (!rKaydet) continue;
                // büyütme katsayısıyla alınan ekran görüntüsü
                var t = ScreenCapture.CaptureScreenshotAsTexture(kare);
                File.WriteAllBytes(Path.Combine(rKlasor, $"k_{rSayac++:00000}.jpg"), t.EncodeToJPG(94));
                Object.Destroy(t);
            }
        }

        IEnumerator ReklamSenaryo()
        {
            string sahne = Arg("-ototest-reklam");
            // The value after -ototest-reklam names the subfolder, with -ek appended to it.
            rKlasor = Path.Combine(klasor, sahne + ArgS("-ek", ""));
            ReklamKipi = true;
            Directory.CreateDirectory(rKlasor);
            Olaylar.DisOlaylariYoksay = true;
            var o = MadenOyun.O; var md = KuyuDelici.O;
            // Video için sabit 30 kare/sn.
            Time.captureFramerate = 30;
            // The writer starts now but idles until recording begins.
            StartCoroutine(ReklamYaz());
            // Katılımcılar önce gelsin.
            foreach (var k in new[] { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif" })
                Hediye("Katil", k);
            int al = (int)ArgF("-alet", 0);
            // -alet sets the number of tool upgrades; -asama changes the machine stage only when
            // it is above 1.
            for (int i = 0; i < al; i++) o.AletGelistir(1);
            int hedefAsama = (int)ArgF("-asama", 1);
            if (hedefAsama > 1) md.TestAsama(hedefAsama);
            float kalan = ArgF("-kalan", -1);
            // Mines so that kalan remains: with a Toplam of 1000 and -kalan 50 it sets 950.
            if (kalan >= 0) o.TestKazilan(o.Toplam - kalan);
            string yer = ArgS("-yer", "kuyu");
            float aci = ArgF("-aci", 200), pitchV = ArgF("-pitch", 30);
            // Waits 6 s instead of 3 when -kalan was given.
            yield return new WaitForSeconds(kalan >= 0 ? 6f : 3f);
            // "agiz" places the player on the rim; any other value places them on the fill at
            // -x/-z.
            if (yer == "agiz") Agiz(aci, pitchV); else Kuyuya(new Vector3(ArgF("-x", -3.6f), 0, ArgF("-z", -4.2f)));
            yield return new WaitForSeconds(1.5f);
            DEMOgizle();
            if (ArgF("-elgizle", 0) > 0)
                foreach (var r in oyuncu.kamera.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

            // -olay: ';' ile ayrılmış "saniye:aksiyon:kişi:adet" ya da "saniye:aksiyon:kişi".
            var olaylar = new List<(float t, string tur, string kisi, int adet)>();
            // "3.5:Dinamit:a:2;8:Keci:b" yields (3.5, Dinamit, a, 2) and (8, Keci, b, 1). Parts
            // with fewer than three fields are skipped.
            foreach (var par in ArgS("-olay", "").Split(';'))
            {
                var p = par.Split(':');
                if (p.Length >= 3)
                {
                    // A failed parse leaves the time at 0, so that event fires as soon as the loop
                    // starts; a missing or bad count becomes 1.
                    float.TryParse(p[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s);
                    olaylar.Add((s, p[1], p[2], p.Length > 3 && int.TryParse(p[3], out int n) ? n : 1));
                }
            }
            // Sorting by time lets the loop fire the events with one forward-moving index.
            olaylar.Sort((a, b) => a.t.CompareTo(b.t));

            // -once: kayıt başlamadan önce beklenen süre.
            float once = ArgF("-once", 1f), sure = ArgF("-sure", 6f);
            // -yavas is clamped to 0.1..1 and applied as timeScale once recording starts.
            float yavas = Mathf.Clamp(ArgF("-yavas", 1f), 0.1f, 1f);
            bool bitisModu = ArgF("-bitis", 0) > 0;   // kayıt, kuyunun dibi açıldıktan sonra biter
            bool kaz = ArgF("-kaz", 1) > 0;
            // The view follows the machine by default, but on the rim the default is empty, which
            // turns steering off.
            string bak = ArgS("-bak", yer == "agiz" ? "" : "makine");
            OyuncuKontrol.Test.kaz = kaz;
            float bas = Time.time, t0 = 0;
            bool basladi = false; int oi = 0;

            float dipT = -1;
            var katman = Object.FindFirstObjectByType<KatmanAcici>();
            while (true)
            {
                // Kayıt başlayınca zaman yavaşlar; r kayıt zamanını yavaşlamadan bağımsız sayar.
                float r = basladi ? once + (Time.time - t0) / yavas : Time.time - bas;
                if (!basladi && r >= once)
                {
                    basladi = true; t0 = Time.time;
                    rKaydet = true;
                    Time.timeScale = yavas;
                    Yaz($"reklam kayıt başladı ({sahne}) kalan {o.Kalan:0}");
                }
                // Every event whose time has passed is fired, several in one frame if needed.
                while (oi < olaylar.Count && r >= olaylar[oi].t)
                { var e = olaylar[oi++]; Hediye(e.tur, e.kisi, e.adet); }
                // bakış, bakılan noktaya sürekli yumuşak döner
                if (!string.IsNullOrEmpty(bak))
                {
                    Vector3 it = md.KafaAlt + Vector3.up * (2.5f + md.Asama * 0.8f);
                    // Any value other than "makine" is used as a name prefix for Bul, and the aim
                    // moves 75% toward -bakY above that object.
                    if (bak != "makine") { var he = Bul(bak); if (he) it = Vector3.Lerp(it, he.position + Vector3.up * ArgF("-bakY", 1), 0.75f); }
                    Vector3 gz = oyuncu.transform.position + Vector3.up * 1.65f;
                    float y = YonA(gz, it);
                    Vector3 fr = it - gz;
                    float p = -Mathf.Atan2(fr.y, new Vector2(fr.x, fr.z).magnitude) * Mathf.Rad2Deg;
                    OyuncuKontrol.Test.yaw = Mathf.MoveTowardsAngle(oyuncu.Yaw, y, ArgF("-donus", 40) * Time.deltaTime);
                    OyuncuKontrol.Test.pitch = Mathf.MoveTowards(OyuncuKontrol.Test.pitch, Mathf.Clamp(p, -35, 40), 25f * Time.deltaTime);
                }
                // Repeated every frame so that labels enabled later are hidden as well.
                DEMOgizle();
                // Diagnostics are dumped at most every 0.5 s of game time; rTani holds the time of
                // the last dump.
                if (Time.time - rTani > 0.5f) { rTani = Time.time;
                    // Only with -arayuztani: logs every active Text with its parent and name,
                    // text, alpha and font, then each IsimEtiketi's screen position from the
                    // player camera, its target and its scale.
                    if (ArgF("-arayuztani", 0) > 0) { // canlı arayüz metinleri ve üzerindeki etiketler
                    var by = new StringBuilder("arayüz:");
                    foreach (var tx in Object.FindObjectsByType<UnityEngine.UI.Text>(FindObjectsSortMode.None))
                        if (tx.isActiveAndEnabled) by.Append($" [{tx.transform.parent?.name}/{tx.name} <{tx.text}> {tx.color.a:0.0} font {(tx.font ? tx.font.name : "YOK")}]");
                    Yaz(by.ToString() + " ipucu=" + oyuncu.Ipucu);
                    var cc = new StringBuilder("etiketler:");
                    foreach (var e in Object.FindObjectsByType<IsimEtiketi>(FindObjectsSortMode.None))
                    { var sp = oyuncu.kamera.WorldToScreenPoint(e.transform.position);
                      cc.Append($" [{e.name} ekran({sp.x:0},{sp.y:0},{sp.z:0.0}) hedef {(e.hedef ? e.hedef.name : "YOK")} hedefAktif {(e.hedef ? e.hedef.gameObject.activeInHierarchy : false)} ölçek {e.transform.localScale.x:0.0000}]"); }
                    Yaz(cc.ToString()); }
                    // Whatever that flag says, the object found with the -tani prefix is checked
                    // and the bounds of its renderers are logged.
                    var kec = Bul(ArgS("-tani", "Canli_Keci"));
                    if (kec)
                    {
                        // The first renderer's bounds are used as the start value; a default
                        // Bounds would also take in the origin. Particle renderers are skipped.
                        var bb = new Bounds(); bool ilk = true; int acik = 0;
                        foreach (var rd in kec.GetComponentsInChildren<Renderer>())
                        {
                            if (rd is ParticleSystemRenderer) continue;
                            if (rd.enabled && rd.gameObject.activeInHierarchy) acik++;
                            if (ilk) { bb = rd.bounds; ilk = false; } else bb.Encapsulate(rd.bounds);
                        }
                        Yaz($"tanı {kec.name} pivot y {kec.position.y:0.00} alt {bb.min.y:0.00} üst {bb.max.y:0.00} zemin {Eylemler.O.Zemin(kec.position):0.00} moloz {Eylemler.O.ZeminUst(kec.position):0.00} açık renderer {acik}");
                        // ekranda nerede
                        var mesh = kec.GetComponentInChildren<Renderer>();
                        var sp = oyuncu.kamera.WorldToScreenPoint(mesh ? mesh.bounds.center : kec.position);
                        Yaz($"keçi {kec.position} sınır {(mesh ? mesh.bounds.size : Vector3.zero)} açık {(mesh ? mesh.enabled && mesh.gameObject.activeInHierarchy : false)} ekran {sp} zemin {Eylemler.O.Zemin(kec.position):0.00} üst {Eylemler.O.ZeminUst(kec.position):0.00} oyuncu {oyuncu.transform.position}");
                    }
                }
                if (bitisModu)
                {
                    // Keeps the machine fast unless -hizlan is 0.
                    if (!KuyuDelici.O.Hizli && ArgF("-hizlan", 1) > 0) Hediye("Hizlan", "Selin", 5);
                    // Notes the first frame on which the bottom is open.
                    if (dipT < 0 && katman && katman.DipAcik) { dipT = Time.time; Yaz("dip açıldı"); }
                    // -bitissonra is in video seconds and is multiplied by yavas to compare with
                    // game time: 8 at 0.5 means 4 game seconds, which is 8 video seconds.
                    if (dipT > 0 && Time.time - dipT >= ArgF("-bitissonra", 8) * yavas) break;
                    // Stops 120 video seconds after recording began if the bottom never opened.
                    if (basladi && r > once + 120) { Yaz("kuyu boşalmadı"); break; }
                }
                else if (basladi && r >= once + sure) break;
                yield return null;
            }
            rKaydet = false;
            // Normal time is restored before the short wait, so the quit delay is not slowed down.
            Time.timeScale = 1f;
            Yaz($"reklam kayıt bitti: {rSayac} kare, kalan {o.Kalan:0}");
            yield return new WaitForSeconds(0.3f);
            Application.Quit();
        }

        /// <summary>
        /// Game time of the last diagnostic dump; it starts at 0, so the first dump comes once more
        /// than 0.5 s has passed.
        /// </summary>
        float rTani;

        // -------------------------------------------------------------------
        // Reklam videosunda DEMO etiketi görünmesin.
        void DEMOgizle()
        {
            // Also searches inactive objects. Any Text exactly equal to "DEMO" is disabled, and a
            // parent named Durum is deactivated too.
            foreach (var t in Object.FindObjectsByType<UnityEngine.UI.Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.text == "DEMO") { t.enabled = false; if (t.transform.parent && t.transform.parent.name == "Durum") t.transform.parent.gameObject.SetActive(false); }
        }

        IEnumerator KapakSenaryo()
        {
            // Set before the synthetic events are sent.
            Olaylar.DisOlaylariYoksay = true;
            var md = KuyuDelici.O;
            // katılım, ardından makineyi üç kez büyüt
            foreach (var k in new[] { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif", "Burak", "Selin" })
                Hediye("Katil", k);
            // The machine is upgraded three times, 2.5 to 3 s apart, then three more gifts are
            // sent together.
            yield return new WaitForSeconds(1);
            Hediye("Buyut", "Emre_34"); yield return new WaitForSeconds(2.5f);
            Hediye("Buyut", "Emre_34"); yield return new WaitForSeconds(2.5f);
            Hediye("Buyut", "Emre_34"); yield return new WaitForSeconds(3);
            Hediye("Hizlan", "Elif", 5); Hediye("Kostebek", "Burak"); Hediye("Yardimci", "Ceren");
            yield return new WaitForSeconds(3);
            // arayüz çizilmesin: kapak temiz gelir
            foreach (var c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                if (c.renderMode != RenderMode.WorldSpace) c.enabled = false;
            // eller görünmesin
            foreach (var r in oyuncu.kamera.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            // Numbers the cover shots; each angle in acilar is a rim position for Agiz.
            int sh = 0;
            float[] acilar = { 200, 235, 165 };
            foreach (var aci in acilar)
            {
                Agiz(aci, 0);
                // göz hizasından makinenin üstüne bak
                Vector3 g = oyuncu.transform.position + Vector3.up * 1.65f;
                Vector3 h = md.KafaAlt + Vector3.up * 2.5f;
                // Aims at a point 2.5 above KafaAlt; subtracting 8 from that pitch tilts the view
                // 8° further up.
                Girdi(Vector2.zero, false, YonA(g, h), -Mathf.Atan2((h - g).y, new Vector2((h - g).x, (h - g).z).magnitude) * Mathf.Rad2Deg - 8f);
                yield return new WaitForSeconds(1.5f);
                yield return Cek("kapak_" + (++sh));
            }
            Hediye("Dinamit", "Selin"); Agiz(200, 0);
            // patlamaya bak
            Vector3 g2 = oyuncu.transform.position + Vector3.up * 1.65f;
            Vector3 h2 = md.KafaAlt + Vector3.up * 2.5f;
            Girdi(Vector2.zero, false, YonA(g2, h2), -Mathf.Atan2((h2 - g2).y, new Vector2((h2 - g2).x, (h2 - g2).z).magnitude) * Mathf.Rad2Deg - 8f);
            // The shot is taken 2.45 s after the dynamite gift.
            yield return new WaitForSeconds(2.45f);
            yield return Cek("kapak_patlama");
            Yaz("bitti");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }
    }
}
