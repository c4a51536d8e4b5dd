// Unity API'sinin yerine geçen düz kütüphane (stand-in). Unity bulunamadığı için oyunun kodu bu kütüphaneyle
// derlenir ve çalışır: yalnızca oyunun çağırdığı tür ve üyeler, Unity'nin ad alanları ve adlarıyla.
// Bu dosya kare döngüsüdür: yaşam döngüsü (Awake, OnEnable, Start, Update, eşyordamlar, LateUpdate,
// kare sonu, yok etme), zaman, Application, PlayerPrefs ve Debug. Çizim, ses çıkışı, ağ oyunu, editör ve
// sahne dosyaları yoktur; Dongu (başlangıcın ve testlerin sürdüğü döngü) Unity'nin değil, bu kütüphanenin
// kendi kapısıdır.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    /// Oyunun kare döngüsü: Unity'nin oyuncu döngüsünün yerine geçer.
    public static class Dongu
    {
        internal static readonly List<GameObject> nesneler = new List<GameObject>();
        static readonly List<MonoBehaviour> davranislar = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> baslayacak = new List<MonoBehaviour>();
        static readonly List<Coroutine> esyordamlar = new List<Coroutine>();
        static readonly List<Object> silinecek = new List<Object>();
        static Baglam baglam = new Baglam();
        static readonly Stopwatch saat = Stopwatch.StartNew();
        static double sonGercek;

        /// Application.Quit çağrıldı mı.
        public static bool CikisIstendi { get; internal set; }
        /// Yakalanıp günlüğe yazılan hataların sayısı (Unity de hatayı yazıp sürer).
        public static int Hatalar { get; internal set; }

        /// Application.Quit gelene kadar kare çalıştırır.
        public static void Calistir()
        {
            while (!CikisIstendi) KareCalistir();
        }

        /// Bir kare: zaman ilerler, girdi okunur, Start, Update, eşyordamlar, bekleyen görevler,
        /// LateUpdate, arayüz yenileme, kare sonu eşyordamları ve yok etmeler.
        public static void KareCalistir()
        {
            if (SynchronizationContext.Current != baglam) SynchronizationContext.SetSynchronizationContext(baglam);
            double bas = saat.Elapsed.TotalSeconds;
            Time.unscaledDeltaTime = (float)(bas - sonGercek);
            sonGercek = bas;
            float adim = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : 1f / 60f;
            Time.frameCount++;
            // Unity measures deltaTime from real frame time when captureFramerate is 0. This stub
            // always steps 1/60 s (or 1/captureFramerate) times timeScale; only unscaledDeltaTime
            // is measured.
            Time.deltaTime = adim * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            InputSystem.InputSystem.KareBasi();

            Baslat();
            foreach (var m in davranislar.ToArray())
                if (m.update != null && m.basladi && m.isActiveAndEnabled) Cagir(m.update);
            Surdur(false);
            while (baglam.kuyruk.TryDequeue(out var is_)) Cagir(() => is_.Item1(is_.Item2));
            Baslat();
            foreach (var m in davranislar.ToArray())
                if (m.lateUpdate != null && m.basladi && m.isActiveAndEnabled) Cagir(m.lateUpdate);
            UI.Graphic.Yenile();
            Surdur(true);
            SilmeleriIsle();
            if (CikisIstendi) PlayerPrefs.Save();

            // Unity's vSync waits for the display refresh; this stub simply sleeps out the rest of
            // a 1/60 s slot.
            if (QualitySettings.vSyncCount > 0)
            {
                double kalan = bas + 1.0 / 60 - saat.Elapsed.TotalSeconds;
                if (kalan > 0) Thread.Sleep(TimeSpan.FromSeconds(kalan));
            }
        }

        /// Sahneyi boşaltır ve zamanı, ayarları baştan alır: oyunun yeniden açılması gibi.
        public static void Sifirla()
        {
            foreach (var g in nesneler.ToArray()) if (g.transform.parent == null) NesneSil(g);
            nesneler.Clear(); davranislar.Clear(); baslayacak.Clear(); esyordamlar.Clear(); silinecek.Clear();
            baglam = new Baglam();
            SynchronizationContext.SetSynchronizationContext(baglam);
            Time.Sifirla();
            CikisIstendi = false;
            Hatalar = 0;
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;
            AudioListener.volume = 1f;
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            InputSystem.InputSystem.Sifirla();
            PlayerPrefs.Yukle();
        }

        internal static void Hata(Exception e)
        {
            Hatalar++;
            Debug.LogException(e);
        }

        static void Cagir(Action a)
        {
            try { a(); } catch (Exception e) { Hata(e); }
        }

        // ---------- Kayıt ve bulma ----------
        internal static void Kaydet(MonoBehaviour m)
        {
            if (m.kayitli) return;
            m.kayitli = true;
            m.Bagla();
            if (m.update != null || m.lateUpdate != null) davranislar.Add(m);
        }

        internal static IEnumerable<Object> Bul(Type tur, bool pasifDahil)
        {
            foreach (var g in nesneler.ToArray())
            {
                if (g.yokEdildi || (!pasifDahil && !g.activeInHierarchy)) continue;
                if (tur == typeof(GameObject)) { yield return g; continue; }
                foreach (var b in g.bilesenler.ToArray())
                    if (!b.yokEdildi && tur.IsInstanceOfType(b)) yield return b;
            }
        }

        // ---------- Yaşam döngüsü ----------
        /// Nesne hiyerarşide etkin oldu ya da etkinliği bitti: alt ağaçta Awake/OnEnable ya da OnDisable.
        internal static void EtkinlikDegisti(GameObject g, bool etkin)
        {
            foreach (var b in g.bilesenler.ToArray())
            {
                if (b.yokEdildi) continue;
                if (etkin) Etkinlestir(b);
                else if (b is MonoBehaviour m)
                {
                    if (m.enabled && m.uyandi && m.onDisable != null) Cagir(m.onDisable);
                    Durdur(m);
                }
            }
            foreach (var c in g.transform.cocuklar.ToArray())
                if (c.go.activeSelf) EtkinlikDegisti(c.go, etkin);
        }

        internal static void Etkinlestir(Component b)
        {
            if (!(b is MonoBehaviour m)) return;
            if (!m.uyandi)
            {
                m.uyandi = true;
                if (m.awake != null) Cagir(m.awake);
            }
            if (m.enabled && !m.yokEdildi && m.gameObject.activeInHierarchy)
            {
                if (m.onEnable != null) Cagir(m.onEnable);
                if (!m.basladi && !baslayacak.Contains(m)) baslayacak.Add(m);
            }
        }

        internal static void AcikDegisti(MonoBehaviour m, bool acik)
        {
            if (!m.uyandi) return;
            if (acik) Etkinlestir(m);
            else if (m.onDisable != null) Cagir(m.onDisable);
        }

        static void Baslat()
        {
            while (baslayacak.Count > 0)
            {
                var l = baslayacak.ToArray();
                baslayacak.Clear();
                foreach (var m in l)
                {
                    if (m.basladi || m.yokEdildi) continue;
                    if (!m.isActiveAndEnabled) continue;
                    m.basladi = true;
                    if (m.start != null) Cagir(m.start);
                }
            }
        }

        // ---------- Eşyordamlar ----------
        internal static Coroutine Baslat(MonoBehaviour sahip, IEnumerator e)
        {
            var c = new Coroutine { sahip = sahip };
            c.yigin.Push(e);
            Ilerle(c);
            if (!c.bitti) esyordamlar.Add(c);
            return c;
        }

        internal static void Durdur(MonoBehaviour m)
        {
            foreach (var c in esyordamlar) if (c.sahip == (object)m) c.bitti = true;
            esyordamlar.RemoveAll(c => c.bitti);
        }

        static void Ilerle(Coroutine c)
        {
            while (true)
            {
                var ust = c.yigin.Peek();
                bool devam;
                try { devam = ust.MoveNext(); }
                catch (Exception e) { Hata(e); c.bitti = true; return; }
                if (!devam)
                {
                    c.yigin.Pop();
                    if (c.yigin.Count == 0) { c.bitti = true; return; }
                    continue;
                }
                var y = ust.Current;
                if (y is IEnumerator alt) { c.yigin.Push(alt); continue; }
                c.bekle = y;
                c.kare = Time.frameCount;
                if (y is WaitForSeconds w) c.zaman = Time.time + w.sure;
                return;
            }
        }

        static void Surdur(bool kareSonu)
        {
            foreach (var c in esyordamlar.ToArray())
            {
                if (c.bitti) continue;
                if (!c.sahip || !c.sahip.gameObject.activeInHierarchy) { c.bitti = true; continue; }
                bool hazir = c.bekle switch
                {
                    WaitForEndOfFrame _ => kareSonu,
                    WaitForSeconds _ => !kareSonu && Time.frameCount > c.kare && Time.time >= c.zaman,
                    Coroutine alt => !kareSonu && alt.bitti,
                    _ => !kareSonu && Time.frameCount > c.kare,
                };
                if (hazir) Ilerle(c);
            }
            esyordamlar.RemoveAll(c => c.bitti);
        }

        // ---------- Yok etme ----------
        internal static void YokEt(Object o)
        {
            if (!o.yokEdildi && !silinecek.Contains(o)) silinecek.Add(o);
        }

        static void SilmeleriIsle()
        {
            while (silinecek.Count > 0)
            {
                var l = silinecek.ToArray();
                silinecek.Clear();
                foreach (var o in l)
                {
                    if (o.yokEdildi) continue;
                    if (o is GameObject g) { g.transform.SetParent(null, false); NesneSil(g); }
                    else if (o is Component b && !(b is Transform)) { BilesenSil(b, b.gameObject.activeInHierarchy); b.gameObject.bilesenler.Remove(b); }
                    else o.yokEdildi = true;
                }
            }
        }

        static void NesneSil(GameObject g)
        {
            bool aktif = g.activeInHierarchy;
            foreach (var c in g.transform.cocuklar.ToArray()) NesneSil(c.go);
            foreach (var b in g.bilesenler.ToArray()) BilesenSil(b, aktif);
            g.yokEdildi = true;
            nesneler.Remove(g);
        }

        static void BilesenSil(Component b, bool aktif)
        {
            if (b is MonoBehaviour m)
            {
                if (aktif && m.enabled && m.uyandi && m.onDisable != null) Cagir(m.onDisable);
                if (m.uyandi && m.onDestroy != null) Cagir(m.onDestroy);
                Durdur(m);
                davranislar.Remove(m);
                baslayacak.Remove(m);
            }
            b.yokEdildi = true;
        }

        /// Beklenen görevlerin devamı döngünün iş parçacığında, kare içinde çalışır (Unity'deki gibi).
        sealed class Baglam : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> kuyruk = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object s) => kuyruk.Enqueue((d, s));
            public override void Send(SendOrPostCallback d, object s) => d(s);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int captureFramerate { get; set; }
        static readonly Stopwatch gercek = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)gercek.Elapsed.TotalSeconds;

        internal static void Sifirla()
        {
            time = deltaTime = timeSinceLevelLoad = 0; frameCount = 0;
            timeScale = 1f; captureFramerate = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Stored only and never read by the loop, whereas Unity caps the frame rate to it when
        /// vSyncCount is 0.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        /// Döngü bu karenin sonunda durur; PlayerPrefs kaydedilir.
        public static void Quit() { Dongu.CikisIstendi = true; }
    }

    public static class QualitySettings
    {
        /// 0'dan büyükken döngü gerçek zamana uyar (saniyede 60 kare); 0'da bekleme olmadan koşar.
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub, unlike Unity, which reports the real screen size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        /// <summary>
        /// Only stored in this stub; no cursor is locked or hidden, as Unity would do.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed text in this stub, unlike Unity, which names the actual graphics device.
        /// </summary>
        public static string graphicsDeviceName => "yok (çizim yapılmıyor)";
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogWarning(object m) => Console.Error.WriteLine("UYARI: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    /// Ayarlar bir dosyada durur (UNITY_PLAYERPREFS ortam değişkeni başka bir dosyayı gösterebilir);
    /// Save ile ve oyundan çıkarken yazılır.
    public static class PlayerPrefs
    {
        sealed class Kayit
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }
        static Kayit k;

        static string Yol()
        {
            var y = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
            if (!string.IsNullOrEmpty(y)) return y;
            var kok = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (string.IsNullOrEmpty(kok)) kok = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
            var urun = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Unity";
            return Path.Combine(kok, "unity3d", urun, "prefs.json");
        }

        internal static void Yukle()
        {
            k = new Kayit();
            try { if (File.Exists(Yol())) k = JsonSerializer.Deserialize<Kayit>(File.ReadAllText(Yol())) ?? new Kayit(); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs okunamadı: " + e.Message); }
        }
        static Kayit K { get { if (k == null) Yukle(); return k; } }

        public static int GetInt(string a, int v = 0) => K.Int.TryGetValue(a, out var d) ? d : v;
        public static float GetFloat(string a, float v = 0) => K.Float.TryGetValue(a, out var d) ? d : v;
        public static string GetString(string a, string v = "") => K.String.TryGetValue(a, out var d) ? d : v;
        public static void SetInt(string a, int d) { Sil(a); K.Int[a] = d; }
        public static void SetFloat(string a, float d) { Sil(a); K.Float[a] = d; }
        public static void SetString(string a, string d) { Sil(a); K.String[a] = d; }
        static void Sil(string a) { K.Int.Remove(a); K.Float.Remove(a); K.String.Remove(a); }

        public static void Save()
        {
            var y = Yol();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(y)));
            File.WriteAllText(y, JsonSerializer.Serialize(K));
        }
    }
}
