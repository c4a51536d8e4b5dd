/*
 * Builds two screen-space overlay canvases entirely in code: a pause menu for settings and a ready
 * screen shown before the broadcast starts. Awake loads fonts and the saved volume and makes sure
 * an EventSystem exists. Start builds both canvases, hides the menu, and hooks the connection's
 * code-required message. It then either skips the ready screen under automation or shows it. While
 * Baslangic is true, Update only refreshes the ready screen's status; after that, Esc toggles the
 * menu. Sliders, fields and choice buttons write into MadenOyun, Arayuz, AudioListener and
 * PlayerPrefs, and DegerleriYaz reads the current values back into the labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObneRex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace MadenKuyusu
{
    /// <summary>
    /// Duraklayan menü. Esc basınca açılır, Esc ile geri döner. Ses, bekleme süresi ve
    /// kuyunun tonu buradan ayarlanır.
    /// Her şey kodla kurulur, yalnızca yazı tipi Resources'tan gelir.
    /// </summary>
    public class EscMenu : MonoBehaviour
    {
        /// <summary>
        /// True while the pause menu or the ready screen is up. It is set by Ac, Start,
        /// TestBaslangic and YayinaHazirim, and is static so other code can read it without a
        /// reference.
        /// </summary>
        public static bool Acik { get; private set; }

        Font kalin, normal;
        GameObject kok;
        /// <summary>
        /// Labels filled after construction. Most writers check them first, because they are null
        /// until Kur or HazirKur has run.
        /// </summary>
        Text sesT, beklemeT, durumT, tonNotT, kodNotT, hazirDurumT, hazirKodNotT;
        InputField kodAlan, hazirKodAlan, tonAlan;
        /// <summary>
        /// Repaint actions for every choice row on both canvases. Each SecimSatiri call adds one,
        /// and any choice click runs all of them, so the same setting shown on the other canvas
        /// repaints too.
        /// </summary>
        readonly List<Action> secimYenile = new();
        Slider sesS, beklemeS;
        /// <summary>
        /// Backgrounds of the five preset tonnage buttons, in the same order as the value array
        /// that DegerleriYaz compares against.
        /// </summary>
        Image[] hazirDugme;
        GameObject hazirKok;
        /// <summary>
        /// Default volume, used only until Awake reads the saved value.
        /// </summary>
        float ses = 0.8f;

        public static readonly Color PEMBE = new Color(1f, 0.30f, 0.70f);
        public static readonly Color MAVI = new Color(0.28f, 0.86f, 1f);
        static readonly Color KART = new Color(0.075f, 0.045f, 0.095f, 1f);
        static readonly Color SATIR = new Color(0.125f, 0.085f, 0.155f, 1f);
        static readonly Color KENAR = new Color(0.26f, 0.19f, 0.32f);
        static readonly Color DUGME = new Color(0.170f, 0.120f, 0.210f, 1f);
        static readonly Color SECILI = new Color(0.070f, 0.360f, 0.460f, 1f);
        static readonly Color GRI = new Color(0.74f, 0.71f, 0.80f);
        static readonly Color SOLUK = new Color(0.56f, 0.53f, 0.62f);
        static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Points at the instance that ran Awake last, so other components can reach the menu
        /// without a reference.
        /// </summary>
        public static EscMenu O { get; private set; }

        void Awake()
        {
            O = this;
            kalin = Resources.Load<Font>("Yazi/Figtree-ExtraBold");
            normal = Resources.Load<Font>("Yazi/Figtree-SemiBold");
            // Falls back to the built-in font when the bundled one is missing. The normal weight
            // then falls back to the bold one, so both fields always hold a font.
            if (!kalin) kalin = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (!normal) normal = kalin;

            // The same key is written by the volume slider's callback, so the level persists
            // across runs.
            ses = PlayerPrefs.GetFloat("mk_ses", 0.8f);
            AudioListener.volume = ses;

            // Oyunun kendi UI'ı EventSystem bekliyor, yoksa tıklama da tuş da çalışmaz
            if (!FindFirstObjectByType<EventSystem>())
                new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        }

        void Start()
        {
            // Kur and HazirKur must run before anything that touches the labels or hazirKok.
            // Ac(false) then hides the menu canvas.
            Kur();
            HazirKur();
            Ac(false);
            var bk = KKBaglanti.Ornek;
            // The handler writes the connection's message into both code note labels in pink. A
            // null message clears them, and each label is checked because either canvas may be
            // gone.
            if (bk) bk.KodGerekli += m =>
            {
                if (hazirKodNotT) { hazirKodNotT.text = m ?? ""; hazirKodNotT.color = PEMBE; }
                if (kodNotT) { kodNotT.text = m ?? ""; kodNotT.color = PEMBE; }
            };

            // Otomasyon oyunu hazır sayılmaz, kuyu ve sayaç o başlamadan çalışır
            if (OyuncuKontrol.Test.aktif || Array.IndexOf(Environment.GetCommandLineArgs(), "-ototest") >= 0)
            {
                // Automation skips the ready screen entirely and starts the broadcast state at
                // once.
                YayinaHazirim();
            }
            else
            {
                // Shows the ready screen and marks the UI as open. This runs after Ac(false), so
                // its Imlec(false) call overrides the Imlec(true) that Ac made.
                Baslangic = true;
                Acik = true;
                hazirKok.SetActive(true);
                OyuncuKontrol.Imlec(false);
            }
        }

        /// <summary>
        /// Starts true and stays true until YayinaHazirim or TestBaslangic clears it. While true,
        /// Esc is ignored.
        /// </summary>
        public static bool Baslangic { get; private set; } = true;

        /// <summary>Botlar hazır ekranını görür. Yayın açıldığında Baslangic false ve hazır
        /// ekranı kapalı olmalı.</summary>
        public void TestBaslangic(bool goster)
        {
            // Lets tests show or hide the ready screen directly. Showing it also fills the status
            // line at once instead of waiting for the next Update.
            Baslangic = goster;
            Acik = goster;
            if (hazirKok) hazirKok.SetActive(goster);
            if (goster) HazirDurumYaz();
        }

        public void YayinaHazirim()
        {
            // Leaves the ready state and hides its canvas, then tells the connection the streamer
            // is ready.
            Baslangic = false;
            if (hazirKok) hazirKok.SetActive(false);
            Acik = false;
            KKBaglanti.Ornek?.YayinaHazirim();
            // Passes the same value to Imlec that closing the menu does.
            if (!OyuncuKontrol.Test.aktif) OyuncuKontrol.Imlec(true);
            // A value of 1 corresponds to the "KISA" choice, so the how-to-play table appears as
            // soon as the broadcast starts.
            if (Arayuz.NasilOynanir == 1) Arayuz.O?.TabloGoster();
        }

        void Update()
        {
            // Keyboard.current is null when no keyboard is present, so the Esc check guards
            // against it.
            var klv = Keyboard.current;
            if (Baslangic)
            {
                // During the ready phase the status text is rebuilt every frame, because the
                // connection's code or license may arrive at any time.
                HazirDurumYaz();
                return;
            }
            // Esc toggles the menu only outside test mode. Tests drive it through Ac or
            // TestAyarla.
            if (klv != null && klv.escapeKey.wasPressedThisFrame && !OyuncuKontrol.Test.aktif)
                Ac(!Acik);
            if (Acik) DurumYaz();   // Oyun bu arada bittiyse etiket güncellensin
        }

        public void Ac(bool ac)
        {
            // Sets the flag before touching the canvas, so anything reading Acik during the
            // refresh already sees the new state.
            Acik = ac;
            if (kok) kok.SetActive(ac);
            if (ac)
            {
                // Values are refreshed on each open, because game settings may have changed
                // elsewhere while the menu was hidden.
                DegerleriYaz();
                // Clears the UI selection so no button or field starts out focused when the menu
                // opens.
                EventSystem.current?.SetSelectedGameObject(null);
            }
            if (!OyuncuKontrol.Test.aktif) OyuncuKontrol.Imlec(!ac);
        }


        /// <summary>
        /// Sprites built lazily on first use and cached statically, so every image on both canvases
        /// shares one texture each.
        /// </summary>
        static Sprite yuvarlak, gecis;

        /// <summary>Yuvarlak köşeli kare, kenarı alpha ile yumuşatılmış; dilimlenerek kullanılır.</summary>
        internal static Sprite Yuvarlak()
        {
            // Draws a 64 by 64 white square whose alpha fades out at rounded corners of radius 24.
            if (yuvarlak) return yuvarlak;

            const int ek = 64, k = 24;
            var t = new Texture2D(ek, ek, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < ek; y++)
                for (int x = 0; x < ek; x++)
                {
                    // r and r2 are how far the pixel centre lies beyond the inner 24–40 band on
                    // each axis, or 0 inside it. For pixel (32,32) both are 0, so alpha is 1. For
                    // pixel (0,0) both are 23.5, d is about 33.2 and alpha clamps to 0.
                    float r = Mathf.Max(0f, Mathf.Max(k - x - 0.5f, x + 0.5f - (ek - k)));
                    float r2 = Mathf.Max(0f, Mathf.Max(k - y - 0.5f, y + 0.5f - (ek - k)));
                    float d = Mathf.Sqrt(r * r + r2 * r2);
                    // Alpha is 24 minus distance plus 0.5, clamped. This gives about a one-pixel
                    // soft edge, e.g. d = 24 yields 0.5.
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(k - d + 0.5f)));
                }
            t.Apply();

            // The 24-pixel border on every side lets Sliced images stretch the middle while
            // keeping corners intact. A larger pixelsPerUnitMultiplier in Resim draws those
            // corners smaller.
            yuvarlak = Sprite.Create(t, new Rect(0, 0, ek, ek), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.Tight, new Vector4(k, k, k, k));
            return yuvarlak;
        }

        /// <summary>Soldan sağa pembe→mavi geçiş.</summary>
        internal static Sprite Gecis()
        {
            if (gecis) return gecis;
            var t = new Texture2D(256, 4, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < 256; x++)
            {
                // Dividing by 255 makes column 0 pure pink and column 255 pure blue. Every row of
                // a column gets the same colour.
                var c = Color.Lerp(PEMBE, MAVI, x / 255f);
                for (int y = 0; y < 4; y++) t.SetPixel(x, y, c);
            }
            t.Apply();
            gecis = Sprite.Create(t, new Rect(0, 0, 256, 4), new Vector2(0.5f, 0.5f));
            return gecis;
        }

        // Dikdörtgen iskelesi: konum kutunun üst ortasına göre.
        static RectTransform Dik(Transform e, string ad, Vector2 capa, Vector2 konum, Vector2 boyut)
        {
            // Anchors collapse to the single point capa, and the pivot is horizontally centred
            // with its y equal to capa.y. With capa (0,1) and konum (450,-58), the box centre sits
            // 450 right of the parent's left edge and its top 58 below the parent's top. With
            // capa.y = 0, konum is measured up from the bottom.
            var rt = new GameObject(ad, typeof(RectTransform)).transform as RectTransform;
            // worldPositionStays is false, so the anchor and position values apply in the parent's
            // local space.
            rt.SetParent(e, false);
            rt.anchorMin = rt.anchorMax = capa;
            rt.pivot = new Vector2(0.5f, capa.y);
            rt.anchoredPosition = konum;
            rt.sizeDelta = boyut;
            return rt;
        }

        static Image Resim(Transform e, string ad, Vector2 capa, Vector2 konum, Vector2 boyut, Color renk, bool yuv = true, float pikselCarp = 2.0f)
        {
            var rt = Dik(e, ad, capa, konum, boyut);
            var im = rt.gameObject.AddComponent<Image>();
            im.color = renk;
            // Decorative images do not block clicks. Callers that need hits, such as buttons,
            // fields, the curtain and slider parts, switch this back on.
            im.raycastTarget = false;
            if (yuv)
            {
                im.sprite = Yuvarlak();
                im.type = Image.Type.Sliced;
                im.pixelsPerUnitMultiplier = pikselCarp;
            }
            return im;
        }

        static Image GecisResim(Transform e, string ad, Vector2 capa, Vector2 konum, Vector2 boyut)
        {
            var rt = Dik(e, ad, capa, konum, boyut);
            var im = rt.gameObject.AddComponent<Image>();
            im.sprite = Gecis();
            im.raycastTarget = false;
            return im;
        }

        Text Yazi(Transform e, string ad, string metin, int boy, TextAnchor hiza, Color renk,
                  Vector2 capa, Vector2 konum, Vector2 boyut, bool kalinMi = true)
        {
            var rt = Dik(e, ad, capa, konum, boyut);
            var t = rt.gameObject.AddComponent<Text>();
            // Font gerekirse kalin / normal olarak gelir.
            t.font = kalinMi ? kalin : normal;
            t.fontSize = boy; t.alignment = hiza; t.color = renk; t.text = metin;
            // Overflow in both directions means the text is never wrapped or clipped by its box.
            // The box size only sets the reference for alignment.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.raycastTarget = false;
            return t;
        }

        Button Dugme(Transform e, string ad, string metin, Vector2 capa, Vector2 konum, Vector2 boyut,
                     bool neon, int boy, Action tik)
        {
            // Neon buttons use a white rounded image as a mask over a full-size gradient child.
            // Plain buttons are a flat DUGME-coloured rounded image.
            Image arka;
            if (neon)
            {
                // Neon düğme maskeli degrade dolgu kullanır.
                arka = Resim(e, ad, capa, konum, boyut, Color.white, true);
                arka.gameObject.AddComponent<Mask>().showMaskGraphic = true;
                GecisResim(arka.transform, "Gecis", new Vector2(0.5f, 0.5f), Vector2.zero, boyut).rectTransform.pivot = new Vector2(0.5f, 0.5f);
            }
            else arka = Resim(e, ad, capa, konum, boyut, DUGME, true);

            arka.raycastTarget = true;
            var b = arka.gameObject.AddComponent<Button>();
            var renkler = b.colors;
            // A white normal tint keeps the image's own colour. With colorMultiplier 1.2, the
            // above-one highlight brightens on hover and the 0.8 press colour darkens on click.
            renkler.normalColor = Color.white;
            renkler.highlightedColor = new Color(1.15f, 1.15f, 1.15f);
            renkler.pressedColor = new Color(0.8f, 0.8f, 0.8f);
            renkler.colorMultiplier = 1.2f;
            b.colors = renkler;
            // The background is the target graphic. SecimSatiri and the preset row cast it back to
            // Image to recolour buttons for selection.
            b.targetGraphic = arka;
            b.onClick.AddListener(() => tik());

            // The label matches the button size with a centred pivot. Neon labels are white with a
            // drop shadow, plain ones grey.
            var y = Yazi(arka.transform, "Yazi", metin, boy, TextAnchor.MiddleCenter, neon ? Color.white : GRI,
                         new Vector2(0.5f, 0.5f), Vector2.zero, boyut);
            y.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            if (neon)
            {
                var g = y.gameObject.AddComponent<Shadow>();
                g.effectColor = new Color(0.2f, 0f, 0.25f, 0.55f);
                g.effectDistance = new Vector2(0, -3);
            }
            return b;
        }

        /// <summary>Dolgulu çubuk. Tutamak dolgunun sağ ucunda durur.</summary>
        Slider Cubuk(Transform e, Vector2 konum, float genislik, float min, float maks, bool tam, float deger, Action<float> degis)
        {
            // Builds a 44-high container with a 14-high rounded track. The track takes raycasts so
            // clicking anywhere on it moves the value.
            var rt = Dik(e, "Cubuk", new Vector2(0.5f, 1f), konum, new Vector2(genislik, 44f));
            var yol = Resim(rt, "Yol", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(genislik, 14f), new Color(0.22f, 0.17f, 0.27f, 1f), true, 3.4f);
            yol.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            yol.raycastTarget = true;

            var dolAlan = Dik(rt, "DolguAlan", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            dolAlan.anchorMin = new Vector2(0f, 0.5f); dolAlan.anchorMax = new Vector2(1f, 0.5f);
            dolAlan.pivot = new Vector2(0.5f, 0.5f);
            dolAlan.sizeDelta = new Vector2(0, 14);
            // The Slider resizes this fill image. Because it masks a gradient that always stays
            // full track width and anchored left, growing the fill reveals more of the gradient
            // instead of stretching it.
            var dol = Resim(dolAlan, "Dolgu", new Vector2(0, 0.5f), Vector2.zero, Vector2.zero, Color.white, true, 3.4f);
            // The white fill itself stays invisible and only clips the gradient.
            dol.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            var dolG = GecisResim(dol.transform, "Gecis", new Vector2(0, 0.5f), Vector2.zero, new Vector2(genislik, 14f));
            dolG.rectTransform.pivot = new Vector2(0, 0.5f);

            // Tutamak alanı iki uçtan içeri alınır, tutamak uçlarda taşmasın.
            var tutAlan = Dik(rt, "TutamakAlan", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            tutAlan.anchorMin = Vector2.zero; tutAlan.anchorMax = Vector2.one;
            // Insetting 16 units on each side keeps the handle centre that far from the track ends
            // at minimum and maximum.
            tutAlan.offsetMin = new Vector2(16, 0); tutAlan.offsetMax = new Vector2(-16, 0);
            var hale = Resim(tutAlan, "Hale", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(52, 52), new Color(0.16f, 0.42f, 0.55f, 1f), true, 0.92f);
            hale.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var tut = Resim(hale.transform, "Tutamak", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(34, 34), Color.white, true, 1.4f);
            tut.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            tut.raycastTarget = true;

            var s = rt.gameObject.AddComponent<Slider>();
            s.fillRect = dol.rectTransform;
            s.handleRect = hale.rectTransform;
            s.targetGraphic = tut;
            s.direction = Slider.Direction.LeftToRight;
            s.minValue = min; s.maxValue = maks; s.wholeNumbers = tam;
            // Setting the start value without notification keeps construction from firing the
            // callbacks. Otherwise they would save volume or change the wait time.
            s.SetValueWithoutNotify(deger);
            hale.rectTransform.sizeDelta = new Vector2(52, 8);
            // Fires on every change, including each step while dragging.
            s.onValueChanged.AddListener(v => degis(v));
            return s;
        }

        void Kur()
        {
            var cgo = new GameObject("EscMenu_Tuval");
            // Sorting order 40 keeps this canvas below the ready canvas at 45. With match set to
            // 1, scaling follows screen height against the 1920 reference.
            var can = cgo.AddComponent<Canvas>();
            cgo.transform.SetParent(transform, false);
            can.renderMode = RenderMode.ScreenSpaceOverlay;
            can.sortingOrder = 40;
            var scaler = cgo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080, 1920);
            scaler.matchWidthOrHeight = 1f;
            cgo.AddComponent<GraphicRaycaster>();
            kok = cgo;

            // Karartma
            var perde = Resim(can.transform, "Perde", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Color(0.02f, 0.0f, 0.04f, 0.70f), false, 2f);
            perde.rectTransform.anchorMin = Vector2.zero; perde.rectTransform.anchorMax = Vector2.one; perde.rectTransform.sizeDelta = Vector2.zero;
            // The full-screen curtain takes raycasts, so while the menu is open, clicks cannot
            // reach UI behind it.
            perde.raycastTarget = true;

            // Two tinted halos offset 8 units opposite ways, then a border and the card, stepping
            // 928, 924 and 920 wide. Each layer therefore shows as a thin rim around the next.
            var hPembe = Resim(can.transform, "HalePembe", new Vector2(0.5f, 0.5f), new Vector2(-8, 8), new Vector2(928f, 1668f),
                               new Color(PEMBE.r, PEMBE.g, PEMBE.b, 0.85f), true, 0.65f);
            var hMavi = Resim(can.transform, "HaleMavi", new Vector2(0.5f, 0.5f), new Vector2(8, -8), new Vector2(928f, 1668f),
                              new Color(MAVI.r, MAVI.g, MAVI.b, 0.85f), true, 0.65f);
            hPembe.rectTransform.pivot = hMavi.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            Resim(can.transform, "Kenar", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(924f, 1664f), KENAR, true, 0.7f).rectTransform.pivot = new Vector2(0.5f, 0.5f);

            var kart = Resim(can.transform, "Kart", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(920f, 1660f), KART, true, 0.7f);
            kart.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var dk = kart.transform;

            GecisResim(dk, "UstCizgi", new Vector2(0.5f, 1f), new Vector2(0, -26), new Vector2(800f, 6f));
            var rozetCer = Resim(dk, "Rozet", new Vector2(0.5f, 1f), new Vector2(-356, -62), new Vector2(92f, 92f), Color.white, true, 1.4f);
            // The badge's rounded white image masks its gradient, and the letters sit on top.
            rozetCer.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            GecisResim(rozetCer.transform, "Gecis", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(92f, 92f)).rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var kk = Yazi(rozetCer.transform, "KK", "KK", 44, TextAnchor.MiddleCenter, Color.white, new Vector2(0.5f, 0.5f), new Vector2(0, 2), new Vector2(92f, 92f), true);
            kk.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            Yazi(dk, "Baslik", "MADEN KUYUSU", 64, TextAnchor.MiddleLeft, Color.white,
                 new Vector2(0, 1), new Vector2(450f, -58f), new Vector2(560f, 72f));
            var altB = Yazi(dk, "AltBaslik", "AYARLAR", 24, TextAnchor.MiddleLeft, MAVI,
                            new Vector2(0, 1), new Vector2(452f, -128f), new Vector2(560f, 30f));
            var outl = altB.gameObject.AddComponent<Outline>();
            outl.effectColor = new Color(MAVI.r, MAVI.g, MAVI.b, 0.25f);

            // Sağ üste, alt başlıkla aynı çizgiye.
            durumT = Yazi(dk, "Durum", "", 24, TextAnchor.MiddleRight, SOLUK,
                          new Vector2(1f, 1f), new Vector2(-480f, -128f), new Vector2(460f, 30f), false);
            // The pivot moves to the top-right after creation, so the new position puts the
            // label's right edge 44 units in from the card's right side.
            durumT.rectTransform.pivot = new Vector2(1f, 1f);
            durumT.rectTransform.anchoredPosition = new Vector2(-44f, -128f);

            // Running vertical cursor that Satir lowers by each row height plus 16. Rows start at
            // -196, -380, -564, -870, -1136 and -1322, then the controls text sits at -1328.
            float y = -196f;

            // ---------- Ses ----------
            var satSes = Satir(dk, ref y, 168f, "Oyun sesi", "Bütün oyun sesleri", out sesT);
            // Volume runs continuously from 0 to 1. Each change applies to the AudioListener, is
            // saved under the same key Awake reads, and relabels the row.
            sesS = Cubuk(satSes, new Vector2(0, -102f), 760f, 0f, 1f, false, ses,
                delegate(float v)
                {
                    ses = v;
                    AudioListener.volume = v;
                    PlayerPrefs.SetFloat("mk_ses", v);
                    DegerleriYaz();
                });

            // ---------- Bekleme ----------
            var satB = Satir(dk, ref y, 168f, "Yeni kuyu bekleme süresi", "Kuyu tamamen kazılınca yeniden dolmadan önce", out beklemeT);
            // Wait time moves in whole seconds between MadenOyun's limits. It starts at 12 when no
            // game instance exists yet.
            beklemeS = Cubuk(satB, new Vector2(0, -102f), 760f, MadenOyun.BEKLEME_EN_AZ, MadenOyun.BEKLEME_EN_COK, true,
                MadenOyun.O ? MadenOyun.O.BeklemeSuresi : 12f,
                v =>
                {
                    MadenOyun.O.BeklemeAyarla(v);
                    DegerleriYaz();
                });
            Yazi(satB, "Uc1", "10 sn", 20, TextAnchor.MiddleLeft, SOLUK, new Vector2(0, 1), new Vector2(80f, -138f), new Vector2(80f, 24f), false);
            Yazi(satB, "Uc2", "15 sn", 20, TextAnchor.MiddleRight, SOLUK, new Vector2(1, 1), new Vector2(-80f, -138f), new Vector2(80f, 24f), false);

            // ---------- Ton ----------
            var satT = Satir(dk, ref y, 290f, "Kuyunun tonu", "Oyun bu tondan geriye sayar · en çok 1 milyar", out _);
            Resim(satT, "TonKenar", new Vector2(0.5f, 1), new Vector2(-70f, -84f), new Vector2(624f, 82f), new Color(0.14f, 0.50f, 0.62f), true, 1.5f);
            var tonAlanImg = Resim(satT, "TonAlan", new Vector2(0.5f, 1), new Vector2(-70f, -86f), new Vector2(620f, 78f), new Color(0.035f, 0.02f, 0.05f), true, 1.5f);
            tonAlanImg.raycastTarget = true;
            tonAlan = tonAlanImg.gameObject.AddComponent<InputField>();
            var tonMetin = Yazi(tonAlanImg.transform, "Metin", "", 40, TextAnchor.MiddleLeft, Color.white,
                                new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(570, 70));
            tonMetin.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            tonMetin.supportRichText = false;
            tonAlan.textComponent = tonMetin;
            tonAlan.targetGraphic = tonAlanImg;
            tonAlan.characterLimit = 13; tonAlan.lineType = InputField.LineType.SingleLine;
            tonAlan.selectionColor = new Color(PEMBE.r, PEMBE.g, PEMBE.b, 0.45f);
            tonAlan.caretColor = MAVI;
            // Yalnız rakam ve nokta yazılır; nokta okunurken atılır
            tonAlan.onValidateInput = (_, _, c) => (char.IsDigit(c) || c == '.') ? c : '\0';
            // Committing the field parses it with Coz. Unparseable text becomes -1, which
            // TonUygula treats as a request to restore the displayed value.
            tonAlan.onEndEdit.AddListener(s => TonUygula(Coz(s)));
            Dugme(satT, "Uygula", "UYGULA", new Vector2(0.5f, 1), new Vector2(310f, -86f), new Vector2(170f, 78f),
                true, 26, () => TonUygula(Coz(tonAlan.text)));

            string[] adlar = { "100 BİN", "1 MİLYON", "10 MİLYON", "100 MİLYON", "1 MİLYAR" };
            double[] deger = { 100_000, 1_000_000, 10_000_000, 100_000_000, 1_000_000_000 };
            hazirDugme = new Image[5];
            const float sol = 24f, ara = 12f;
            // Five buttons share 840 minus 24 margins and four 12 gaps. That gives (840 - 48 - 48)
            // / 5 = 148.8 each, with centres 160.8 apart, from 98.4 to 741.6.
            float gen = (840f - 2 * sol - 4 * ara) / 5f;

            for (int i = 0; i < 5; i++)
            {
                // Copied per iteration so each button's closure keeps its own preset value rather
                // than a shared loop variable.
                double d = deger[i];
                var d2 = Dugme(satT, "Hazir" + i, adlar[i], new Vector2(0f, 1), new Vector2(sol + gen / 2f + i * (gen + ara), -186f),
                    new Vector2(gen, 58f), false, 22, () => TonUygula(d));
                // Kept so DegerleriYaz can highlight the preset matching the current total.
                hazirDugme[i] = (Image)d2.targetGraphic;
            }
            tonNotT = Yazi(satT, "Not", "", 21, TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, -250f),
                           new Vector2(820f, 26f), false);

            // ---------- Yayın ayarları ----------
            var satY = Satir(dk, ref y, 250f, "Yayın ayarları", "", out _);
            // Index 0 means on. The reader maps the boolean to that index, and the writer maps it
            // back.
            SecimSatiri(satY, -66f, "Hediye eylemleri", new[] { "AÇIK", "KAPALI" },
                () => MadenOyun.O.HediyeEylemleri ? 0 : 1, i => MadenOyun.O.HediyeEylemleriAyarla(i == 0));
            // The index is stored directly, 0 for off and 1 for short, which is the value
            // YayinaHazirim checks.
            SecimSatiri(satY, -130f, "Nasıl oynanır", new[] { "KAPALI", "KISA" },
                () => Arayuz.NasilOynanir, i => Arayuz.NasilOynanir = i);

            // Closes the menu first, so the table shows over the game rather than under the
            // curtain.
            Dugme(satY, "Goster", "GÖSTER", new Vector2(1, 1), new Vector2(-94f, -130f), new Vector2(140f, 52f),
                false, 22, () => { Ac(false); Arayuz.O?.TabloGoster(); });
            SecimSatiri(satY, -194f, "Ekran yazıları", new[] { "AÇIK", "KAPALI" },
                () => Arayuz.EkranYazilari ? 0 : 1, i => Arayuz.EkranYazilari = i == 0);

            // ---------- Oyun kodu ----------
            var satK = Satir(dk, ref y, 170f, "Oyun kodu", "Satın aldığın kod · yazınca sunucu denetler", out _);
            kodAlan = KodAlani(satK, new Vector2(-110f, -84f), 540f);
            Dugme(satK, "KodGir", "KODU GİR", new Vector2(0.5f, 1), new Vector2(290f, -84f), new Vector2(210f, 70f),
                true, 24, () => KodGir(kodAlan, kodNotT));
            kodNotT = Yazi(satK, "Not", "", 21, TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, -140f),
                           new Vector2(820f, 26f), false);

            // Adds a small gap before the two control hint lines placed under the last row.
            y -= 6f;
            Yazi(dk, "Kontrol1", "WASD yürü  ·  Shift koş  ·  Space zıpla / duvarda tırman", 22,
                 TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, y), new Vector2(860f, 28f), false);
            Yazi(dk, "Kontrol2", "Sol tık kaz  ·  G aleti bırak / al  ·  Esc menü", 22,
                 TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, y - 32f), new Vector2(860f, 28f), false);

            // DEVAM closes the menu through Ac, so the cursor and Acik are restored. ÇIKIŞ quits
            // the application.
            Dugme(dk, "Devam", "DEVAM", new Vector2(0.5f, 0f), new Vector2(-104f, 74f), new Vector2(560f, 104f),
                true, 40, () => Ac(false));
            Dugme(dk, "Cikis", "ÇIKIŞ", new Vector2(0.5f, 0f), new Vector2(298f, 74f), new Vector2(200f, 104f),
                false, 30, () => Application.Quit());
            Yazi(dk, "Alt", "Esc: menü", 20, TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 0f), new Vector2(0, 26f), new Vector2(920f, 26f), false);
        }

        // ---------- Satırdaki seçim düğmesi ----------
        void SecimSatiri(Transform e, float y, string ad, string[] secenek, Func<int> oku, Action<int> yaz)
        {
            // The label sits on the left. Buttons are placed from the row's centre, at 20, 170 and
            // so on for each option.
            Yazi(e, "SAd_" + ad, ad, 26, TextAnchor.MiddleLeft, GRI, new Vector2(0f, 1f), new Vector2(224f, y), new Vector2(400f, 52f), false);
            const float gen = 140f, ara = 10f;
            var imler = new Image[secenek.Length];
            // Reads the current value through oku and paints that option selected, all others
            // plain. A value outside the options leaves none selected.
            Action boya = () =>
            {
                int s = oku();
                for (int i = 0; i < imler.Length; i++)
                {
                    imler[i].color = i == s ? SECILI : DUGME;
                    imler[i].GetComponentInChildren<Text>(true).color = i == s ? Color.white : GRI;
                }
            };
            for (int i = 0; i < secenek.Length; i++)
            {
                // Copied so each button's closure writes its own index.
                int j = i;
                var d = Dugme(e, "S_" + ad + i, secenek[i], new Vector2(0.5f, 1f), new Vector2(2 * ara + i * (gen + ara), y), new Vector2(gen, 52f),
                    false, 22, () => { yaz(j); secimYenile.ForEach(f => f()); });
                imler[i] = (Image)d.targetGraphic;
            }
            secimYenile.Add(boya);
            // Paints the initial state right away, using the setting's value at build time.
            boya();
        }

        InputField KodAlani(Transform e, Vector2 konum, float gen)
        {
            // The border box is 4 wider and 4 taller and sits 2 higher, leaving a 2-unit coloured
            // rim around the dark field.
            Resim(e, "KodKenar", new Vector2(0.5f, 1f), konum + new Vector2(0, 2), new Vector2(gen + 4f, 74f),
                  new Color(0.14f, 0.50f, 0.62f), true, 1.5f);
            var nes = Resim(e, "KodAlan", new Vector2(0.5f, 1f), konum, new Vector2(gen, 70f),
                            new Color(0.035f, 0.02f, 0.05f), true, 1.5f);
            nes.raycastTarget = true;
            var a = nes.gameObject.AddComponent<InputField>();
            var m = Yazi(nes.transform, "Metin", "", 34, TextAnchor.MiddleLeft, Color.white,
                         new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(gen - 40f, 62f));
            m.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            m.supportRichText = false;
            // Placeholder showing the expected code shape. The InputField shows it only while the
            // field is empty.
            var y = Yazi(nes.transform, "Yer", "MK-XXXX-XXXX", 34, TextAnchor.MiddleLeft, SOLUK,
                         new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(gen - 40f, 62f), false);
            y.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            a.textComponent = m; a.placeholder = y; a.targetGraphic = nes;
            a.characterLimit = 24; a.lineType = InputField.LineType.SingleLine;
            a.caretColor = MAVI; a.selectionColor = new Color(PEMBE.r, PEMBE.g, PEMBE.b, 0.45f);
            return a;
        }

        async void KodGir(InputField alan, Text not)
        {
            var bk = KKBaglanti.Ornek;
            // Surrounding spaces are trimmed. With no connection or an empty code, the method
            // returns without touching the note.
            string kod = (alan.text ?? "").Trim();
            if (!bk || kod.Length == 0) return;
            not.color = SOLUK; not.text = "Denetleniyor…";
            KKKodSonucu s = await bk.KodGir(kod);
            // The label is rechecked after the await, because its object may have been destroyed
            // while the server was answering.
            if (!not) return;
            // A network failure is reported first. Otherwise a valid code shows a demo or full
            // acceptance and clears the field without firing events, and an invalid one shows the
            // server's reason.
            if (s.Ag) { not.color = PEMBE; not.text = "İnternet bağlantısı yok, yeniden dene"; }
            else if (s.Gecerli)
            {
                not.color = MAVI; not.text = s.Demo ? "Deneme kodu kabul edildi" : "Kod kabul edildi";
                alan.SetTextWithoutNotify("");
            }
            else { not.color = PEMBE; not.text = s.Neden ?? ""; }
        }

        /// <summary>Oyun açılınca yayından önce gösterilen hazır ekranı: oyun kodu ve yayın
        /// ayarları burada da seçilir.</summary>
        void HazirKur()
        {
            var cgo = new GameObject("Hazir_Tuval");
            var can = cgo.AddComponent<Canvas>();
            cgo.transform.SetParent(transform, false);
            can.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 45 draws this screen above the pause menu canvas.
            can.sortingOrder = 45;
            var sc = cgo.AddComponent<CanvasScaler>();
            sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            sc.referenceResolution = new Vector2(1080, 1920);
            sc.matchWidthOrHeight = 1f;
            cgo.AddComponent<GraphicRaycaster>();
            hazirKok = cgo;

            var perde = Resim(can.transform, "Perde", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Color(0.02f, 0.0f, 0.04f, 0.60f), false, 2f);
            perde.rectTransform.anchorMin = Vector2.zero; perde.rectTransform.anchorMax = Vector2.one; perde.rectTransform.sizeDelta = Vector2.zero;
            // The curtain blocks clicks on the game behind the ready screen.
            perde.raycastTarget = true;   // arkası altından tıklanmasın
            var hPembe = Resim(can.transform, "HalePembe", new Vector2(0.5f, 0.5f), new Vector2(-8, 8), new Vector2(928f, 1008f),
                               new Color(PEMBE.r, PEMBE.g, PEMBE.b, 0.85f), true, 0.65f);
            var hMavi = Resim(can.transform, "HaleMavi", new Vector2(0.5f, 0.5f), new Vector2(8, -8), new Vector2(928f, 1008f),
                              new Color(MAVI.r, MAVI.g, MAVI.b, 0.85f), true, 0.65f);
            hPembe.rectTransform.pivot = hMavi.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var kart = Resim(can.transform, "Kart", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(920f, 1000f), KART, true, 0.7f);
            kart.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var dk = kart.transform;

            GecisResim(dk, "UstCizgi", new Vector2(0.5f, 1f), new Vector2(0, -26), new Vector2(800f, 6f));

            Yazi(dk, "Baslik", "MADEN KUYUSU", 72, TextAnchor.MiddleCenter, Color.white,
                 new Vector2(0.5f, 1f), new Vector2(0, -60f), new Vector2(920f, 84f));
            hazirDurumT = Yazi(dk, "Durum", "", 26, TextAnchor.MiddleCenter, MAVI,
                               new Vector2(0.5f, 1f), new Vector2(0, -150f), new Vector2(920f, 32f), false);

            // Rows start at -206 and -392 on this shorter card, so the closing note lands at -614.
            float y = -206f;
            var satK = Satir(dk, ref y, 170f, "Oyun kodu", "Kod yoksa oyun DEMO olarak açılır", out _);
            hazirKodAlan = KodAlani(satK, new Vector2(-110f, -84f), 540f);
            Dugme(satK, "KodGir", "KODU GİR", new Vector2(0.5f, 1), new Vector2(290f, -84f), new Vector2(210f, 70f),
                true, 24, () => KodGir(hazirKodAlan, hazirKodNotT));
            hazirKodNotT = Yazi(satK, "Not", "", 21, TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, -140f),
                                new Vector2(820f, 26f), false);

            var satY = Satir(dk, ref y, 200f, "Yayın ayarları", "", out _);
            // These rows register further repaint actions in the shared list, so the ready screen
            // and pause menu stay in step for the same settings.
            SecimSatiri(satY, -66f, "Hediye eylemleri", new[] { "AÇIK", "KAPALI" },
                () => MadenOyun.O.HediyeEylemleri ? 0 : 1, i => MadenOyun.O.HediyeEylemleriAyarla(i == 0));
            SecimSatiri(satY, -130f, "Nasıl oynanır", new[] { "KAPALI", "KISA" },
                () => Arayuz.NasilOynanir, i => Arayuz.NasilOynanir = i);

            Yazi(dk, "Not", "Diğer ayarlar oyunda Esc menüsünde", 22,
                 TextAnchor.MiddleCenter, SOLUK, new Vector2(0.5f, 1), new Vector2(0, y - 6f), new Vector2(860f, 28f), false);
            // The ready button calls YayinaHazirim, which hides this canvas and leaves the ready
            // state.
            Dugme(dk, "Hazir", "YAYINA HAZIRIM", new Vector2(0.5f, 0f), new Vector2(0, 74f), new Vector2(620f, 120f),
                true, 46, YayinaHazirim);

            // Built hidden. Start shows it unless automation skips the ready phase.
            hazirKok.SetActive(false);
        }

        void HazirDurumYaz()
        {
            var bk = KKBaglanti.Ornek;
            if (!hazirDurumT || !bk) return;
            // Demo mode wins. Otherwise the code is shown, or a connecting message while none has
            // arrived yet.
            string d = bk.Demo ? "DEMO · sahte izleyicilerle" : (bk.Kod != null ? "Kod: " + bk.Kod : "Bağlanıyor…");
            // With a license outside demo mode, a non-empty "kullanici" value from it replaces the
            // text with the connected user's name.
            if (bk.Lisans != null && !bk.Demo)
            {
                string k = KKJson.Str(bk.Lisans, "kullanici", "");
                if (k.Length > 0) d = "Bağlı: " + k;
            }
            // Assigns only on change, since Update calls this every frame during the ready phase.
            if (hazirDurumT.text != d) hazirDurumT.text = d;
        }

        /// <summary>Bir ayar satırı: başlık ve silik açıklama alt alta, değer küçük etiket olarak sağda.</summary>
        RectTransform Satir(Transform p, ref float y, float boy, string ad, string aciklama, out Text deger)
        {
            // Every row is 840 wide, with its top at the current cursor and a short gradient
            // marker on its left edge.
            var kut = Resim(p, "Satir_" + ad, new Vector2(0.5f, 1f), new Vector2(0f, y), new Vector2(840f, boy), SATIR, true, 1.4f);
            var satir = kut.rectTransform;
            var isaret = GecisResim(satir, "Isaret", new Vector2(0f, 1f), new Vector2(3, -22), new Vector2(6f, 52f));
            isaret.rectTransform.pivot = new Vector2(0, 1);
            Yazi(satir, "Ad", ad, 32, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(254f, -20f), new Vector2(460, 40), true);
            Yazi(satir, "Aciklama", aciklama, 21, TextAnchor.MiddleLeft, SOLUK, new Vector2(0, 1), new Vector2(324f, -58f), new Vector2(600, 26), false);
            // The value label on the right is handed back through deger. Rows that discard it
            // still create an empty one.
            deger = Yazi(satir, "Deger", "", 34, TextAnchor.MiddleRight, MAVI, new Vector2(1, 1), new Vector2(-134f, -20f), new Vector2(220, 40), true);
            // Advances the cursor by the row height plus a 16-unit gap. A 168-high row at -196
            // moves the cursor to -380.
            y -= boy + 16f;
            return satir;
        }

        /// <summary>"1.234.567" ya da "1,234,567" gibi yazıdan rakamları alıp sayı çıkarır; rakam yoksa -1.</summary>
        static double Coz(string s)
        {
            var r = new System.Text.StringBuilder();
            // Every non-digit is dropped, so "1.234.567" and "1,234,567" both become 1234567,
            // while "2,5" becomes 25.
            foreach (char c in s ?? "") if (char.IsDigit(c)) r.Append(c);
            // An input with no digits, or a null input, returns -1.
            return r.Length > 0 && double.TryParse(r.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out double v) ? v : -1;
        }

        void TonUygula(double t)
        {
            if (!MadenOyun.O) return;
            // A negative value means the field held no digits. Refreshing the values puts the
            // current total back into the field.
            if (t < 0) { DegerleriYaz(); return; }
            // The value is passed to the game even when it is outside the limits. The notes below
            // then report the limit in pink.
            MadenOyun.O.ToplamAyarla(t, true);
            DegerleriYaz();
            tonNotT.color = SOLUK;
            if (t > MadenOyun.TOPLAM_EN_COK) { tonNotT.text = "En çok 1.000.000.000 ton"; tonNotT.color = PEMBE; }
            else if (t < MadenOyun.TOPLAM_EN_AZ) { tonNotT.text = "En az 10.000 ton"; tonNotT.color = PEMBE; }
            else tonNotT.text = MadenOyun.O.Bitti ? "Kazılan ton bu değeri geçti: kuyu boşaldı sayılır"
                                                  : "Uygulandı: sayaç " + Arayuz.Sayi(MadenOyun.O.Kalan) + " ton gösteriyor";
        }

        /// <summary>Menüdeki değerleri oyunun güncel ayarlarından yazar.</summary>
        void DegerleriYaz()
        {
            var o = MadenOyun.O;
            // Nothing is written until the labels exist and a game instance is present.
            if (!sesT || !o) return;
            // Volume at or below 0.005 reads as off in pink. Otherwise it is a rounded percentage,
            // e.g. 0.8 gives "%80".
            sesT.text = ses <= 0.005f ? "Kapalı" : "%" + Mathf.RoundToInt(ses * 100f);
            sesT.color = ses <= 0.005f ? PEMBE : MAVI;
            beklemeT.text = Mathf.RoundToInt(o.BeklemeSuresi) + " sn";
            // The field is not overwritten while focused, so a value being typed survives
            // refreshes.
            if (!tonAlan.isFocused) tonAlan.SetTextWithoutNotify(Arayuz.Sayi(o.Toplam));

            double[] deger = { 100_000, 1_000_000, 10_000_000, 100_000_000, 1_000_000_000 };
            for (int i = 0; i < hazirDugme.Length; i++)
            {
                // A preset is highlighted when the total is within 0.5 of it, e.g. a total of
                // 1,000,000 lights the second button.
                bool secili = Math.Abs(o.Toplam - deger[i]) < 0.5;
                hazirDugme[i].color = secili ? SECILI : DUGME;
                hazirDugme[i].GetComponentInChildren<Text>(true).color = secili ? Color.white : GRI;
            }

            // Also repaints every choice row and the round label, so one call brings the whole
            // menu up to date.
            foreach (var f in secimYenile) f();
            DurumYaz();
        }

        void DurumYaz()
        {
            var o = MadenOyun.O;
            if (!durumT || !o) return;
            // Shows the current round number and assigns only when it changes, since Update calls
            // this every frame while the menu is open.
            string d = "KUYU " + o.TurNo;
            if (durumT.text != d) durumT.text = d;
        }

        /// <summary>Otomatik test için: menüye dokunmadan değer ver.</summary>
        public void TestAyarla(float yeniSes, float bekleme, double ton)
        {
            // Setting value directly fires the slider callbacks whenever the value changes, so
            // volume is saved and the wait time applied as if dragged.
            sesS.value = yeniSes;
            beklemeS.value = bekleme;
            // Fills the tonnage field with an invariant-culture number and applies it directly,
            // without going through Coz.
            tonAlan.SetTextWithoutNotify(ton.ToString(CultureInfo.InvariantCulture));
            TonUygula(ton);
        }
    }
}
