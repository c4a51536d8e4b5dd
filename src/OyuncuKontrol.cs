/*
 * Moves a first-person player around a vertical shaft centred on the world origin, synthesises the
 * game's sound clips in code, and tints UI text with a vertical colour gradient. Each frame,
 * OyuncuKontrol reads keyboard and mouse, or the static Test struct when a test driver sets it
 * active. It then picks one of three movement modes: an edge exit, wall climbing or walking with
 * gravity. After that it pulls the player back if they left the shaft or sank into the fill, and
 * moves the camera for head bob and shake. Ses builds every clip once in Awake and then plays them
 * through three priority-managed one-shot sources and three looping sources.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MadenKuyusu
{
    /// <summary>
    /// Unity adds a CharacterController when this component is attached, so GetComponent in Start
    /// and Isinla has something to return.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class OyuncuKontrol : MonoBehaviour
    {
        /// <summary>
        /// Speeds are per second and are passed to CharacterController.Move after multiplying by
        /// Time.deltaTime; hassasiyet is degrees of turn per unit of mouse delta.
        /// </summary>
        public float       yurume = 5f, kosuCarp = 1.45f, ziplama = 5.5f;
        public float       yercekimi = 20f, tirmanma = 4.0f, hassasiyet = 0.09f;
        public float       gozY = 1.65f, istasyonMesafe = 4.2f;
        /// <summary>
        /// When true, movement, jumping and climbing are zeroed, but mouse look and the hint logic
        /// still run.
        /// </summary>
        public bool        Kilitli { get; set; }
        public bool        KazTusu { get; private set; }
        public Camera      kamera;

        // ---- Test sürücüsü (otomatik uçtan uca test için) ----
        public struct Girdi { public bool aktif; public Vector2 hareket;
            /// <summary>
            /// When aktif is set, every field replaces live input; yaw and pitch are copied as
            /// given, without the ±85 pitch clamp.
            /// </summary>
            public bool kaz, kos, zipla, tirman, e, g; public float yaw, pitch; }
        /// <summary>
        /// The press flags e, g and zipla are cleared after each read, so setting one fires exactly
        /// one frame.
        /// </summary>
        public static Girdi Test;

        CharacterController cc;
        float               yaw, pitch, dikeyHiz, sarsinti;
        Vector3             kamTaban;
        public string       Ipucu { get; private set; } = "";
        public bool         Kontrol { get; private set; }   // canlı girdiden ya da test sürücüsünden
        public bool         IpucuSoluk { get; private set; }
        bool                tirmaniyor, kenaraCikis;
        Vector3             cikisHedef;
        public bool         Tirmaniyor => tirmaniyor || kenaraCikis;
        public float        Yurume01 { get; private set; } // 0-1, baş sallanması için

        // Dış itmeler (çarpışma yayı gibi): yatay kısım anında uygulanmıyor;
        // harekete eklenip zamanla küçülerek gidiyor.
        Vector3             itme;
        /// <summary>
        /// The horizontal part replaces any earlier push and fades at 14 units per second while
        /// walking. The vertical part only applies on the ground and can only raise the vertical
        /// speed; for example, It(10, 3, 0) gives a 10 m/s sideways push that is gone after about
        /// 0.71 s, plus a 3 m/s hop.
        /// </summary>
        public void It(Vector3 hiz)
        {
            itme = new Vector3(hiz.x, 0, hiz.z);
            // The cc check covers calls that arrive before Start has fetched the controller.
            if (cc && cc.isGrounded) dikeyHiz = Mathf.Max(dikeyHiz, hiz.y);
            Sars(1f);
        }

        public AletEl       El { get; set; }
        public float        Yaw => yaw;

        void Start()
        {
            cc = GetComponent<CharacterController>();
            // Oyuncuyu ışın taramalarından muaf tut.
            gameObject.layer = 2;
            yaw     = transform.eulerAngles.y;
            // The camera's starting local position is the rest point that the bob and shake
            // offsets are added to each frame, so kamera must be assigned before Start.
            kamTaban = kamera.transform.localPosition;
            Imlec(!EscMenu.Acik);
        }

        public static void Imlec(bool kilit)
        {
            // A locked cursor is the condition under which Update treats live input as control;
            // see Kontrol below.
            Cursor.lockState = kilit ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible   = !kilit;
        }

        /// <summary>
        /// Shake strength only rises to the larger request and is never summed; Update lowers it at
        /// 2.5 per second.
        /// </summary>
        public void Sars(float guc) => sarsinti = Mathf.Max(sarsinti, guc);

        public void Isinla(Vector3 p, float yon, float bakisAsagi = 0)
        {
            // CharacterController'ı kapatmadan konum değiştirmek ışınlamayı geri alıyordu.
            cc = cc ? cc : GetComponent<CharacterController>();
            // The controller is switched off for the position write.
            cc.enabled = false;
            transform.position = p;
            cc.enabled = true;
            // Clearing vertical speed and both climb flags stops an old fall or edge exit from
            // continuing at the new spot.
            yaw = yon; pitch = bakisAsagi; dikeyHiz = 0; tirmaniyor = kenaraCikis = false;
            transform.rotation = Quaternion.Euler(0, yaw, 0);
        }

        /// <summary>
        /// Distance in the XZ plane only; the callers use it for radius from the shaft axis and for
        /// the tool pickup range.
        /// </summary>
        static float Yatay(Vector3 a, Vector3 b) { a.y = 0; b.y = 0; return Vector3.Distance(a, b); }

        void Update()
        {
            var o   = MadenOyun.O;
            var kb  = Keyboard.current;
            var mf  = Mouse.current;
            // With the driver active, missing keyboard or mouse devices do not stop the update.
            bool td = Test.aktif;                      // test sürücüsü girdiyi veriyor
            if (!td && (kb == null || mf == null)) return;   // girdi aygıtı yok

            // Sol tık imleci yalnız menü kapalıyken ve kilitli değilken kilitler.
            if (!td && !EscMenu.Acik && Cursor.lockState != CursorLockMode.Locked
                && mf.leftButton.wasPressedThisFrame)
                Imlec(true);
            // Live input counts as control only with the menu closed and the cursor locked, so the
            // first click only locks the cursor, and that same frame's button state still reads as
            // a dig.
            Kontrol = td || (!EscMenu.Acik && Cursor.lockState == CursorLockMode.Locked);
            Vector2 h = Vector2.zero; bool kos = false, zipla = false, tirman = false, et = false, gt = false;
            KazTusu = false;
            if (td)
            {
                h = Test.hareket; kos = Test.kos; zipla = Test.zipla; tirman = Test.tirman;
                et = Test.e; gt = Test.g; KazTusu = Test.kaz;
                yaw = Test.yaw; pitch = Test.pitch;
                Test.e = Test.g = Test.zipla = false;   // tek kare
            }
            else if (Kontrol)
            {
                Vector2 farkF = mf.delta.ReadValue();
                yaw   += farkF.x * hassasiyet;
                // Mouse-up lowers pitch because it is subtracted; the clamp keeps the view from
                // flipping past vertical.
                pitch  = Mathf.Clamp(pitch - farkF.y * hassasiyet, -85f, 85f);
                // Normal hareket.
                if (kb.wKey.isPressed) h.y++;  if (kb.sKey.isPressed) h.y--;
                // Opposite keys cancel, so each axis stays in -1..1.
                if (kb.dKey.isPressed) h.x++;  if (kb.aKey.isPressed) h.x--;
                kos = kb.leftShiftKey.isPressed; zipla = kb.spaceKey.wasPressedThisFrame;
                tirman = kb.spaceKey.isPressed;
                et = kb.eKey.wasPressedThisFrame;
                // The G key and the 1 key both act as the tool key.
                gt = kb.gKey.wasPressedThisFrame || kb.digit1Key.wasPressedThisFrame;
                // Sol tuş basılıyken kazılır.
                KazTusu = mf.leftButton.isPressed;
            }
            transform.rotation = Quaternion.Euler(0, yaw, 0);

            float carpan = 1f;

            // Hareket & yerçekimi.
            if (Kilitli) { h = Vector2.zero; zipla = false; tirman = false; }
            // The run multiplier only applies while moving forward, so with the defaults W plus
            // Shift gives 7.25 m/s and backing up with Shift stays at 5.
            float hiz = yurume * carpan * (kos && h.y > 0 ? kosuCarp : 1f);
            Vector3 hedefYon = transform.forward * h.y + transform.right * h.x;
            // Normalizing only above length 1 keeps diagonal keys (length about 1.41) at full
            // speed, while an analog test input shorter than 1 keeps its smaller speed.
            if (hedefYon.sqrMagnitude > 1f) hedefYon.Normalize();

            var pos = transform.position;
            // Radius from the shaft axis, taken from the start-of-frame position; every rescue
            // check below also uses this value.
            float yariCap = new Vector2(pos.x, pos.z).magnitude;
            // Tırmanmayı sınırla: sadece kuyu duvarında, yüzeyin altında.
            Vector3 duvarYon = new Vector3(pos.x, 0, pos.z).normalized;
            // The climbable band is a ring of radius 5.5 to 6.5 below -0.6. Once climbing has
            // begun the height limit rises to 1.2, so the climb can reach the 0.9 exit height
            // above the surface.
            bool    silindirde = yariCap < 6.5f && (pos.y < -0.6f || (tirmaniyor && pos.y < 1.2f))
                                  && yariCap > 5.5f;
            // duvarYon points outward from the axis, so facing the wall means facing outward; the
            // dot product above 0.3 allows roughly 72 degrees either side.
            bool    tirmanisKarari = Vector3.Dot(transform.forward, duvarYon) > 0.3f
                                      && h.y > 0;   // duvara bakıp ileri gitmiyorsa tırmanma

            // Duvarın tepesini geçince akıcı bir kenar çıkışı oynat.
            if (kenaraCikis)
            {
                Vector3 kalan = cikisHedef - transform.position;
                // The exit glides at no more than 3.5 m/s toward its target and ignores gravity
                // and input while it runs.
                Vector3 adim = Vector3.ClampMagnitude(kalan, 3.5f * Time.deltaTime);
                cc.Move(adim);
                // The exit ends on arrival, or once the player is more than 7.6 m from the axis,
                // which is short of the 7.9 target radius.
                if (kalan.magnitude < 0.1f || Yatay(transform.position, Vector3.zero) > 7.6f) kenaraCikis = false;
                dikeyHiz = 0;
            }
            else if (silindirde && (tirman || tirmanisKarari))
            {
                // Holding Space on the wall climbs whatever the facing; otherwise the player must
                // face the wall and press forward.
                tirmaniyor = true; dikeyHiz = 0;
                // Duvarın dışına taşarsa içeri çek.
                float sarma = yariCap - 5.95f;
                // This local is separate from the field set by It; the field keeps its value,
                // undecayed, until the walking branch runs again.
                Vector3 itme = (sarma > 0 ? -duvarYon * Mathf.Min(sarma, 2f) * 4f : Vector3.zero)
                               + transform.right * h.x * 1.2f;   // hafif yatay düzeltme
                cc.Move((Vector3.up * tirmanma + itme) * Time.deltaTime);
                // Passing 0.9 hands over to the edge exit. Its target is 7.9 m out along the same
                // direction and 0.1 above the current height, which lifts the player over the rim
                // onto the ground.
                if (transform.position.y > 0.9f)
                {
                    tirmaniyor = false; kenaraCikis = true;
                    cikisHedef = duvarYon * 7.9f + Vector3.up * (transform.position.y + 0.1f);
                }
            }
            else
            {
                tirmaniyor = false;
                // Holding a small downward speed while grounded keeps each Move pushing into the
                // floor. CharacterController only reports isGrounded after such a downward
                // contact. An upward push from It is kept.
                if (cc.isGrounded) { dikeyHiz = Mathf.Max(dikeyHiz, -2f); if (zipla) dikeyHiz = ziplama; }
                // Gravity also applies on the ground, so the hold-down speed becomes slightly more
                // negative each frame before Move.
                dikeyHiz -= yercekimi * Time.deltaTime;
                cc.Move((hedefYon * hiz + itme + Vector3.up * dikeyHiz) * Time.deltaTime);
                // İtme zamanla söner.
                itme = Vector3.MoveTowards(itme, Vector3.zero, Time.deltaTime * 14f);
            }
            // The bob weight moves toward 1 when running, 0.6 when walking and 0 when still or
            // airborne, at 4 per second; going from 0 to 0.6 takes 0.15 s.
            Yurume01 = Mathf.MoveTowards(Yurume01,
                hedefYon.sqrMagnitude > 0.01f && cc.isGrounded ? (kos ? 1f : 0.6f) * carpan : 0f, Time.deltaTime * 4);

            // Kuyu duvarının dışına, yüzeyin altına düştüyse içeri ışınla.
            if (pos.y < -0.8f && yariCap > 6.65f && yariCap < 9.5f) Isinla(new Vector3(0, pos.y, 0) + duvarYon * 5.8f, yaw, pitch);

            // Dolgunun altına düştüyse üstüne ışınla.
            var dol = FindDolgu();
            // The fill check comes first. Its else-if means the ground check below runs only when
            // no fill teleport happened this frame.
            if (dol && yariCap < 6.5f && transform.position.y < dol.Y - 3f)
                Isinla(new Vector3(pos.x, dol.Y + 1.2f, pos.z), yaw, pitch);
            // Zeminin içine gömüldüyse yüzeye çıkar.
            else if (dol && dol.gameObject.activeInHierarchy && yariCap < 6.2f && !Tirmaniyor
                     && Eylemler.O && o && !o.Bitti)
            {
                // The ground rescue also needs the player off the wall, the fill active, an
                // Eylemler instance and a game that has not finished; it lifts the player 0.15
                // above the ground height when they sit more than 0.45 below it.
                float zem = Eylemler.O.Zemin(transform.position);
                if (transform.position.y < zem - 0.45f) Isinla(new Vector3(pos.x, zem + 0.15f, pos.z), yaw, pitch);
            }

            // A fall below -53 respawns the player at a fixed point facing yaw 0 with level pitch.
            if (transform.position.y < -53) Isinla(new Vector3(0, 1, -9.6f), 0, 0);

            // Baş sallanması + sarsıntı.
            float t = Time.time;
            // The vertical term uses the absolute cosine, so it bounces twice per side sway; at
            // full weight the offsets are up to 0.025 sideways and 0.03 up.
            Vector3 sallanma = new Vector3(Mathf.Sin(t*8) * 0.025f,
                                    Mathf.Abs(Mathf.Cos(t*8)) * 0.03f, 0) * Yurume01;
            // Squaring makes weak shakes fade out faster: strength 0.5 gives only 0.25 of the full
            // offset.
            float g = sarsinti * sarsinti;
            Vector3 gurult = new Vector3(Mathf.PerlinNoise(t*14, 0.3f)-0.5f,
                Mathf.PerlinNoise(0.7f, t*14)-0.5f, 0) * g * 0.08f;
            // At 2.5 per second a full-strength shake dies out in 0.4 s.
            sarsinti = Mathf.MoveTowards(sarsinti, 0, Time.deltaTime*2.5f);
            kamera.transform.localPosition = kamTaban + sallanma + gurult;
            kamera.transform.localRotation = Quaternion.Euler(pitch + gurult.y*14, gurult.x*14, 0);

            Ipucu = "";
            IpucuSoluk = false;
            // Hints are cleared every frame, and with no MadenOyun instance they stay empty;
            // movement and camera updates have already run by then.
            if (o == null) return;

            // Aksiyon ipucu.
            Vector3 konum = transform.position;
            if (El && El.Yerde)
            {
                // The prompt and the pickup share the 2.6 m horizontal range, so the prompt shows
                // exactly where G works.
                if (Yatay(konum, El.YerdekiKonum) < 2.6f) Ipucu = "G   Aleti al";
                if (gt && Yatay(konum, El.YerdekiKonum) < 2.6f) El.Al();
            }
            else if (El && gt && cc.isGrounded && !Tirmaniyor) El.Birak();
            float yariCap2 = new Vector2(konum.x, konum.z).magnitude;
            // Tırmanma ipucu: yalnız kuyunun derininde ve bakış duvara dönükken.
            if (Ipucu.Length == 0 && !Tirmaniyor && !KazTusu && konum.y < -2.5f && yariCap2 < 6.5f && yariCap2 > 4f
                && Vector3.Dot(transform.forward, new Vector3(konum.x, 0, konum.z).normalized) > 0.5f)
            { Ipucu = "Space   Duvarda tırman"; IpucuSoluk = true; }
        }

        DolguHareket dolguOnbellek;
        /// <summary>
        /// Caches the first DolguHareket found. Unity's null check also treats a destroyed object
        /// as missing, so a destroyed or absent fill triggers a new scene search on the next call.
        /// </summary>
        DolguHareket FindDolgu()
        {
            if (!dolguOnbellek) dolguOnbellek = FindFirstObjectByType<DolguHareket>();
            return dolguOnbellek;
        }

    }

    /// <summary>
    /// Ses — kod ile üretilen sesler: ortam uğultusu, matkap motoru, parçalama.
    /// </summary>
    public class Ses : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the most recently awakened Ses is the one reached through this.
        /// </summary>
        public static Ses O { get; private set; }
        readonly Dictionary<string, AudioClip> klip = new Dictionary<string, AudioClip>();
        /// <summary>
        /// The three one-shot channels share parallel arrays: the priority and start time of the
        /// sound each is playing.
        /// </summary>
        AudioSource[] on = new AudioSource[3];
        int[] onOncelik = new int[3];
        float[] onBas = new float[3];
        AudioSource ortam, makine, alet;

        /// <summary>
        /// The fixed seed makes R and r.Next give a repeatable sequence, so the generated clips
        /// come out the same each run.
        /// </summary>
        System.Random r = new System.Random(5);
        float R() { return (float)r.NextDouble() * 2 - 1; }

        const int HZ = 44100;

        void Awake()
        {
            O = this;
            // Clips must exist before the looping sources below look them up by name.
            Uret();   // klipler
            for (int i=0;i<3;i++) on[i] = Kaynak("On"+i, false);
            ortam = Kaynak("Ortam", true); ortam.clip = klip["ortam"]; ortam.volume = 0.55f; ortam.Play();
            // The machine and tool loops start silent and keep playing; Makine and Alet only move
            // their volume, so they are meant to be called every frame.
            makine = Kaynak("Makine", true); makine.clip = klip["matkap"]; makine.volume = 0; makine.Play();
            alet = Kaynak("Alet", true); alet.clip = klip["kirici"]; alet.volume = 0; alet.Play();
        }

        AudioSource Kaynak(string ad, bool dongu)
        {
            var s = new GameObject("Ses_" + ad).AddComponent<AudioSource>();
            s.transform.SetParent(transform, false);
            s.playOnAwake = false; s.loop = dongu; s.spatialBlend = 0;   // 2B ses
            return s;
        }

        /// <summary>
        /// Unknown names are ignored. A free channel is used if there is one; otherwise the
        /// lowest-priority channel is taken, with the oldest start breaking ties.
        /// </summary>
        public void Cal(string ad, float ses = 1, int oncelik = 1, float perde = 1)
        {
            AudioClip clip;
            if (!klip.TryGetValue(ad, out clip)) return;
            // Boş kanal yoksa en düşük öncelikli, en eski sesi kes.
            int yer = -1;
            for (int i=0;i<3;i++) if (!on[i].isPlaying) { yer = i; break; }
            if (yer < 0)
            {
                int d = 0;
                for (int i=1;i<3;i++)
                    if (onOncelik[i] < onOncelik[d] || (onOncelik[i] == onOncelik[d] && onBas[i] < onBas[d])) d = i;
                // A new sound replaces a channel of equal or lower priority, but never one of
                // higher priority.
                if (onOncelik[d] > oncelik) return;   // tüm kanallar daha önemli seslerde
                yer = d;
            }
            var s = on[yer]; s.Stop(); s.clip = clip; s.volume = ses;
            s.pitch = perde; s.Play();
            onOncelik[yer] = oncelik; onBas[yer] = Time.time;
        }

        public void Makine(float guc, float perde)
        {
            // Volume moves toward half the power at 1.5 per second; pitch moves at 0.5 per second,
            // so a pitch jump from 1 to 2 takes 2 s.
            makine.volume = Mathf.MoveTowards(makine.volume, guc * 0.5f, Time.deltaTime * 1.5f);
            makine.pitch  = Mathf.MoveTowards(makine.pitch, perde, Time.deltaTime * .5f);
        }

        public void Alet(bool calis)
        {
            // Rising at 6 per second and falling at 3, the tool loop reaches 0.4 in about 0.07 s
            // and fades out in about 0.13 s.
            alet.volume = Mathf.MoveTowards(alet.volume, calis ? 0.4f : 0, Time.deltaTime * (calis ? 6 : 3));
        }

        // --- Yardımcı klip üreticiler ---
        AudioClip Klip(string ad, float[] v)
        {
            // Scales the samples in place so the loudest one sits at 0.9, which gives every clip
            // the same peak: a peak of 0.45 doubles every sample. An all-silent array is left
            // unchanged, which avoids dividing by zero.
            float mx = 0;
            foreach (var s in v) mx = Mathf.Max(mx, Mathf.Abs(s));
            if (mx > 0) for (int i=0;i<v.Length;i++) v[i] = v[i]/mx * 0.9f;   // ortak tavan
            // The clips are mono and uncompressed at HZ, and later calls with the same name
            // overwrite the stored entry.
            var c = AudioClip.Create(ad, v.Length, 1, HZ, false); c.SetData(v, 0);
            klip[ad] = c; return c;
        }

        // Testere dişi dalga
        static float Saw(float faz) { return 2f * (faz - Mathf.Floor(faz + 0.5f)); }

        void Uret()
        {
            // ── ortam: düz, uzak bir uğultu ve seyrek uzak darbeler ──
            {
            int n = HZ*8;   // 8 sn
            float[] v = new float[n];
            float y = 0;                                 // brown-gürültü
            // A small random step plus a slow decay toward zero gives drifting low-frequency noise
            // that does not wander off.
            for (int i = 0; i < n; i++) { y = (y + 0.02f * R()) * 0.997f; v[i] = y; }
            // döngü birleşimi: sondaki yarım saniye başa karıştırılır
            int x = HZ/2;
            // The first half second is faded in while the last half second fades out into it.
            // After the truncation the new last sample comes just before the sample that v[0] now
            // copies, so the loop has no seam.
            for (int i = 0; i < x; i++) { float t = (float)i / x; v[i] = v[i] * t + v[n - x + i] * (1 - t); }
            System.Array.Resize(ref v, n - x);
            // seyrek, uzak darbeler
            for (int b = 0; b < 5; b++)
            {
                // Start positions leave at least one second before the end, so each 0.2 s burst
                // always fits in the array.
                int s = r.Next(HZ/2, v.Length - HZ); float f0 = 900 + r.Next(0, 900);
                for (int i = 0; i < HZ / 5; i++)
                {
                    float t = (float)i / HZ;
                    v[s + i] += 0.05f * Mathf.Sin(2 * Mathf.PI * f0 * t * (1 + t * 2)) * Mathf.Exp(-t * 35);
                }
            }
            Klip("ortam", v);
            }
            // ── matkap: testere dişi motor + sürtünme + darbeler ──
            {
            int n = HZ*2;
            float[] v = new float[n]; float son = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                float ses = Saw(55*t)*0.6f + Saw(110*t)*0.25f + Mathf.Sin(2*Mathf.PI*27.5f*t)*0.5f;
                float darbe = Mathf.Pow(Mathf.Max(0, Mathf.Sin(2*Mathf.PI*11f*t)), 24f);
                son += (R() - son) * 0.08f;   // sürtünme tınısı
                v[i] = ses * (0.8f + 0.2f*Mathf.Sin(2*Mathf.PI*4*t)) + son*1.6f + darbe*R()*0.6f;
            }
            Klip("matkap", v);
            }
            // ── kirici (alet sesi): 24 Hz darbe + gürültü ──
            {
            int n = HZ;
            float[] v = new float[n];
            float g = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                // The fractional part of t × 24 restarts each 1/24 s, and the exponential of it
                // gives each hit a sharp attack and a fast fade.
                float dar = t * 24f - Mathf.Floor(t * 24f);   // darbe fazı
                g += (R() - g) * 0.25f;
                float darbe = Mathf.Exp(-dar*9);
                v[i] = darbe * (g*1.4f + Mathf.Sin(2*Mathf.PI*180*t)*0.4f) + Saw(48*t)*0.12f;
            }
            Klip("kirici", v);
            }
            // ── patlama: alçak gürleme ──
            {
            int n = 114659;   // ~2.6 sn
            float[] v = new float[n];
            float y = 0, kukreme = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                // zarf: 10 ms atak, ardından uzun sönüm
                float at = (t < 0.01f) ? t/0.01f : Mathf.Exp(-(t - 0.01f)*2.6f);
                // The noise smoothing factor falls from 0.5 to 0.04 over the first half second, so
                // the rumble loses its high content over time.
                float tg = Mathf.Lerp(0.5f, 0.04f, Mathf.Clamp01(t*2f));
                y += (R() - y) * tg;
                kukreme += (y - kukreme) * 0.2f;
                v[i] = ((kukreme*2.2f + Mathf.Sin(2*Mathf.PI*38f*t*(1-t*0.15f))*Mathf.Exp(-t*3.5f)*0.9f)) * at;
            }
            Klip("patlama", v);
            }
            // ── kaya: rastgele çatırtılar ──
            {
            int n = 57329;   // ~1.3 sn
            float[] v = new float[n];
            for (int d=0; d<70; d++)
            {
                // Raising a uniform value to 1.6 and scaling it by 0.85 clusters the crackle
                // starts toward the beginning; the inner loop stops at the array end.
                int s = (int)(n * Mathf.Pow((float)r.NextDouble(), 1.6f) * 0.85f);
                float f0 = 600 + r.Next(0, 2400); float a = 0.3f + (float)r.NextDouble();
                for (int i = 0; i < 900 && s + i < n; i++)
                {
                    float t = (float)i / HZ;
                    v[s+i] += a*Mathf.Sin(2*Mathf.PI*f0*t)*Mathf.Exp(-t*160)
                            + 0.3f*a*R()*Mathf.Exp(-t*300);
                }
            }
            // An overall decay is applied after the crackles are summed so that late crackles come
            // out quieter.
            for (int i=0;i<n;i++) v[i] *= Mathf.Exp(-(float)i/HZ*1.5f);
            Klip("kaya", v);
            }
            // ── gum: alçak, kısa vuruş ──
            {
            int n = HZ*6/10;   // 0.6 sn
            float[] v = new float[n]; float gul = 0;
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                gul += (R() - gul)*0.06f;
                v[i] = (Mathf.Sin(2*Mathf.PI*70*t*(1-t)) + gul*2)*Mathf.Exp(-t*9);
            }
            Klip("gum", v);
            }
            // ── demir: kısmi harmoniklerle metalik çınlama ──
            {
            int n = HZ*2;
            float[] v = new float[n];
            float[] kismi = {211f, 347f, 523f, 787f, 1123f, 1667f};
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                float top = 0;
                for (int k = 0; k < kismi.Length; k++)
                    top += Mathf.Sin(2*Mathf.PI*kismi[k]*t) * Mathf.Exp(-t*(1.2f + k*0.9f)) / (1f + k*0.4f);
                // A 20 ms burst of fading noise adds the strike at the start.
                v[i] = top + (t < 0.02f ? R()*(1 - t/0.02f) : 0);
            }
            Klip("demir", v);
            }
            // ── anahtar: iki tık + çınlama ──
            {
            int n = HZ*9/10;   // 0.9 sn
            float[] v = new float[n];
            // Two clicks start at 0 and 0.14 s; each lasts 1500 samples, well inside the 0.9 s
            // array, and the ring begins at 0.3 s.
            int[] at = {0, HZ*14/100};
            foreach (int a in at) for (int i = 0; i < 1500; i++)
            {
                float t = (float)i/HZ;
                v[a+i] += R()*Mathf.Exp(-t*240) + Mathf.Sin(2*Mathf.PI*2400*t)*Mathf.Exp(-t*90)*0.5f;
            }
            // ardından çınlama
            int k = HZ*3/10;
            for (int i = k; i < n; i++)
            {
                float t = (float)(i-k)/HZ;
                v[i] += 0.5f*(Mathf.Sin(2*Mathf.PI*1318*t)+0.5f*Mathf.Sin(2*Mathf.PI*1976*t))*Mathf.Exp(-t*6);
            }
            Klip("anahtar", v);
            }
            {
            int n = HZ*22/10;   // 2.2 sn
            float[] v = new float[n];
            float son = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                // Yavaşça yükselip sönen zarf.
                float egri = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 2.2f));
                float perde = 62f + 8f * Mathf.Sin(2f * Mathf.PI * 3f * t);   // 3 Hz dalgalanma
                son += (R()-son)*0.1f;   // gürültü
                v[i] = (Saw(perde*t)*0.7f + Saw(perde*1.51f*t)*0.3f)
                     * (0.6f + 0.4f*Mathf.Abs(son)*4f) * egri + son*egri*0.8f;
            }
            Klip("golem", v);
            }
            {
            int n = 105840;   // 2.4 sn
            float[] v = new float[n];
            float son = 0; float faz = 0;
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                // The phase is summed per sample, so the pitch can glide from 40 to 130 Hz over
                // 1.4 s with no phase jumps.
                faz += (40f + 90f*Mathf.Clamp01(t/1.4f))/HZ;
                float pencere = Mathf.Clamp01(t/0.3f) * Mathf.Exp(-Mathf.Max(0, t-1.4f)*3);
                son += (R()-son)*0.5f;
                float hava = son * Mathf.Exp(-Mathf.Abs(t-0.6f)*4)*0.5f;
                // After 1.4 s a decaying two-tone ring is added as the glide stops.
                float parla = t > 1.4f
                    ? (Mathf.Sin(2*Mathf.PI*180f*(t-1.4f)) + 0.6f*Mathf.Sin(2*Mathf.PI*431f*(t-1.4f)))
                      * Mathf.Exp(-(t-1.4f)*4) : 0;
                v[i] = Saw(faz)*0.6f*pencere + hava + parla*0.9f;
            }
            Klip("buyume", v);
            }
            {
            int n = HZ*8/10;   // 0.8 sn
            float[] v = new float[n];
            float faz = 0;
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                // The pitch rises from 70 to 198 Hz over 0.8 s through the accumulated phase,
                // under half-sine envelope.
                faz += (70 + t*160)/HZ;
                v[i] = (Saw(faz)*0.6f + Saw(faz*2)*0.2f)*Mathf.Sin(Mathf.PI*t/0.8f);
            }
            Klip("hizlan", v);
            }
            // Beton: ağır, yumuşatılmış gürültü.
            {
            int n = HZ*22/10;   // 2.2 sn
            float[] v = new float[n];
            float y = 0, yumus = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                y += (R() - y) * 0.05f; yumus += (y - yumus) * 0.3f;
                v[i] = yumus * (0.6f + 0.4f*Mathf.Sin(2*Mathf.PI*5*t)) * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t/2.2f));
            }
            Klip("beton", v);
            }
            // Ağ: kararan gürültü + yükselen alçak ton.
            {
            int n = HZ*12/10;   // 1.2 sn
            float[] v = new float[n];
            float y = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i/HZ;
                // The smoothing factor drops from 0.9 to 0.1 across the clip, so the noise starts
                // bright and grows dark.
                y += (R() - y) * Mathf.Lerp(0.9f, 0.1f, t);
                v[i] = y * Mathf.Exp(-t*2.5f) + Mathf.Sin(2*Mathf.PI*(90 + 60*t)*t)*0.3f*Mathf.Exp(-t*3);
            }
            Klip("ag", v);
            }
            // Eşik çizgisi: ince metalik tık.
            {
            int n = HZ/4;   // 0.25 sn
            float[] v = new float[n];
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                v[i] = Mathf.Sin(2*Mathf.PI*880*t)*Mathf.Exp(-t*22)
                     + 0.4f*Mathf.Sin(2*Mathf.PI*1320*t)*Mathf.Exp(-t*30);
            }
            Klip("katil", v);
            }
            // Darbe: kısa gürültü + alçak ton.
            {
            int n = 15435;   // 0.35 sn
            float[] v = new float[n];
            float y = 0;
            for (int i=0;i<n;i++)
            {
                float t = (float)i/HZ;
                y += (R() - y) * 0.35f;
                v[i] = (y*1.5f + Mathf.Sin(2*Mathf.PI*140*t)*0.6f)*Mathf.Exp(-t*20);
            }
            Klip("darbe", v);
            }
        }
    }

    /// <summary>
    /// UI metnine dikey (üst->alt) renk geçişi uygular.
    /// </summary>
    public class YaziGecis : BaseMeshEffect
    {
        public Color ust = Color.white, alt = Color.white;
        /// <summary>
        /// One static buffer is shared by all instances and refilled on each call.
        /// </summary>
        static readonly List<UIVertex> liste = new List<UIVertex>();
        public override void ModifyMesh(VertexHelper vh)
        {
            // Inactive effects and empty meshes leave the mesh untouched.
            if (!IsActive() || vh.currentVertCount == 0) return;
            // GetUIVertexStream gives a flat triangle list, which is why the result is written
            // back with AddUIVertexTriangleStream after Clear.
            liste.Clear(); vh.GetUIVertexStream(liste);
            float enAlt = float.MaxValue, enUst = float.MinValue;
            foreach (UIVertex v in liste) { enAlt = Mathf.Min(enAlt, v.position.y); enUst = Mathf.Max(enUst, v.position.y); }
            // The height range has a floor of 1, so a flat or single-line mesh does not divide by
            // zero.
            float aralik = Mathf.Max(1f, enUst - enAlt);
            for (int k = 0; k < liste.Count; k++)
            {
                UIVertex v = liste[k];
                // The lowest vertex gets alt and the highest gets ust; one halfway up gets an even
                // mix.
                Color c = Color.Lerp(alt, ust, (v.position.y - enAlt) / aralik);
                Color mevcut = v.color;
                // The gradient is multiplied into the existing colour, so vertex tints are kept
                // and alpha is left unchanged.
                if (mevcut.r > 0.5f || mevcut.g > 0.5f || mevcut.b > 0.5f)   // koyu (gölge) köşeleri olduğu gibi bırak
                    v.color = new Color(c.r * mevcut.r, c.g * mevcut.g, c.b * mevcut.b, mevcut.a);
                liste[k] = v;
            }
            vh.Clear(); vh.AddUIVertexTriangleStream(liste);
        }
    }
}
