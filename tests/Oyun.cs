/*
 * Builds the game scene the way startup does, then lets tests step frames, game time and real
 * time, find objects by name, press keys, click buttons and make viewers and gift events. Kur must
 * run first in every test, and Hazir waits for the connection to settle into demo mode before
 * pressing the ready button. Sunucu runs the separate KKSunucu program on a free local port for
 * tests that need a live server. Tests run one at a time, as the assembly attribute sets, because
 * the scene, prefs file and static flags are shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using MadenKuyusu;
using ObneRex;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testler
{
    /// Testlerin oyunu sürdüğü yer: sahneyi başlangıcın kurduğu gibi kurar, kareleri çalıştırır.
    static class Oyun
    {
        /// <summary>
        /// Walks up from the test binaries' folder until one holds MadenKuyusu.sln.
        /// </summary>
        public static readonly string Kok = KokBul();
        /// <summary>
        /// A prefs file per process in the temp folder, so test runs in separate processes keep
        /// separate settings.
        /// </summary>
        static readonly string ayar = Path.Combine(Path.GetTempPath(), "mk_test_" + Environment.ProcessId, "prefs.json");

        static string KokBul()
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "MadenKuyusu.sln"))) d = d.Parent;
            return d.FullName;
        }

        /// Derleme yapılandırması (Debug/Release): yan projelerin çıktısı için.
        public static string Yapi => new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        /// Sahneyi kurar; verilen sunucu yoksa (varsayılan kapalı port) oyun çevrimdışı demo açılır.
        public static void Kur(string sunucu = "http://127.0.0.1:1", bool ayarSil = true)
        {
            // PlayerPrefs is pointed at the temp file before the scene is built; deleting it gives
            // defaults, while ayarSil false keeps what an earlier Kur in the same test saved.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", ayar);
            if (ayarSil && File.Exists(ayar)) File.Delete(ayar);
            // Static switches outlive the previous test's scene, so they are reset here.
            OyuncuKontrol.Test = default;
            Olaylar.DisOlaylariYoksay = false;
            Dongu.Sifirla();
            // With vSync off each KareCalistir returns without waiting for a display refresh, so
            // Sure runs quickly.
            QualitySettings.vSyncCount = 0;
            Baslangic.SahneKur();
            // Set after SahneKur, once the connection object exists.
            KKBaglanti.Ornek.sunucu = sunucu;
        }

        public static void Kare(int n = 1) { for (int i = 0; i < n; i++) Dongu.KareCalistir(); }

        /// Oyun zamanında sn saniye ilerletir.
        public static void Sure(float sn)
        {
            // Frames run until game time passes the target, so the last frame may overshoot a
            // little.
            float son = Time.time + sn;
            while (Time.time < son) Dongu.KareCalistir();
        }

        /// Koşul tutana dek (gerçek zamanla en çok sn saniye) kare çalıştırır; ağ yanıtları için.
        /// Ağ gerçek zamanla yanıt verir: beklerken kareler de gerçek zamanla akar (vSync), yoksa oyun
        /// zamanı öne geçer ve 8 sn'lik tablo gibi süreli nesneler yanıt gelmeden silinir.
        public static bool Bekle(Func<bool> kosul, float sn = 10)
        {
            // The time limit is measured in real time, apart from game time.
            var s = Stopwatch.StartNew();
            int vSync = QualitySettings.vSyncCount;
            QualitySettings.vSyncCount = 1;
            try
            {
                while (!kosul())
                {
                    if (s.Elapsed.TotalSeconds > sn) return false;
                    Dongu.KareCalistir();
                }
                return true;
            }
            finally { QualitySettings.vSyncCount = vSync; }
        }

        /// Bağlantının kararını bekler, YAYINA HAZIRIM'a basar; sessizken demo izleyiciler susar.
        public static void Hazir(bool sessiz = true)
        {
            Assert.True(Bekle(() => KKBaglanti.Ornek.Demo));
            Olaylar.DisOlaylariYoksay = sessiz;
            Tikla("Hazir_Tuval", "Hazir");
            Sure(1.1f);
        }

        /// Adı verilen nesne; sonraki adlar sırayla onun altında aranır.
        public static GameObject Nesne(params string[] yol)
        {
            // The first name is searched among all objects, inactive ones too; First throws when
            // any name is missing, failing the test.
            var g = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Select(t => t.gameObject).First(x => x.name == yol[0]);
            foreach (var ad in yol.Skip(1))
                g = g.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).First(x => x.name == ad);
            return g;
        }

        public static T Bilesen<T>(params string[] yol) => Nesne(yol).GetComponent<T>();
        public static string Metin(params string[] yol) => Bilesen<Text>(yol).text;
        public static void Tikla(params string[] yol) => Bilesen<Button>(yol).onClick.Invoke();

        /// Adı verilen etkin nesnelerin sayısı.
        public static int Say(string ad) =>
            UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == ad);

        /// <summary>
        /// Press, one frame, optional hold for sn seconds of game time, release, then another frame
        /// so both edges reach the game.
        /// </summary>
        public static void Bas(ButtonControl t, float sn = 0)
        {
            t.Press();
            Kare();
            if (sn > 0) Sure(sn);
            t.Release();
            Kare();
        }

        /// <summary>
        /// Id is the lowercased name, so names differing only in case share an Id.
        /// </summary>
        public static KKKisi Kisi(string ad) => new KKKisi { Id = ad.ToLowerInvariant(), Ad = ad, Avatar = "" };
        /// <summary>
        /// Defaults: one unit, sender Elif, gift Rose; tests vary mainly the action.
        /// </summary>
        public static KKOlay Hediye(string aksiyon, int adet = 1, string ad = "Elif") =>
            new KKOlay { Tur = "gift", Kisi = Kisi(ad), Adet = adet, HediyeAd = "Rose", HediyeResim = "", Aksiyon = aksiyon };
        public static KKOlay Katil(string ad) =>
            new KKOlay { Tur = "chat", Kisi = Kisi(ad), Metin = "katıl", Aksiyon = "Katil" };

        /// <summary>
        /// Port 0 lets the OS choose a free loopback port; the listener stops so the server can
        /// bind it.
        /// </summary>
        public static int BosPort()
        {
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int p = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }
    }

    /// Oyunun sunucusunun yerine geçen programı boş bir portta çalıştırır.
    public sealed class Sunucu : IDisposable
    {
        public readonly string Adres = "http://127.0.0.1:" + Oyun.BosPort();
        readonly Process p;

        public Sunucu()
        {
            // The server DLL comes from the same build configuration as the tests.
            string dll = Path.Combine(Oyun.Kok, "stubs", "KKSunucu", "bin", Oyun.Yapi, "net10.0", "KKSunucu.dll");
            p = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Adres}")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output is read asynchronously so the redirected pipes never fill and stall the
            // child.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            using var h = new HttpClient();
            var s = Stopwatch.StartNew();
            while (true)
            {
                // Polls /api/baslat every 100 ms; refused connections arrive through Result as
                // AggregateException and are retried, for up to 30 seconds.
                try { if (h.GetAsync(Adres + "/api/baslat").Result.IsSuccessStatusCode) return; }
                catch (AggregateException) { }
                if (s.Elapsed.TotalSeconds > 30) throw new TimeoutException("sunucu açılmadı: " + dll);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Kills the whole process tree; an InvalidOperationException from Kill is ignored.
            try { p.Kill(true); } catch (InvalidOperationException) { }
            p.Dispose();
        }
    }
}
