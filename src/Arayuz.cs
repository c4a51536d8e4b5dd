/*
 * Builds and runs the on-screen overlay UI. Start creates a screen-space canvas and builds every
 * widget in code: the counter card with its segmented bar, the crosshair, the hint box, the
 * banner, the empty-well card, the chip and the status strip. It also subscribes to game and
 * connection events. The event handlers only store text and a timestamp (Afis) or spawn a
 * notification card (BildirimEkle). Update, which reads MadenOyun.O every frame, does the easing,
 * fading, stacking and removal. Visibility is driven by Time.time stamps kept in fields, so a
 * widget shows for as long as the current time is inside its window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ObneRex;

namespace MadenKuyusu
{
    public class Arayuz : MonoBehaviour
    {
        /// <summary>
        /// Supplies the hint text and its faded flag; Update checks it before use, so it may be
        /// left unset.
        /// </summary>
        public OyuncuKontrol oyuncu;
        /// <summary>
        /// When unset or without a target, the crosshair keeps its small, dim idle look.
        /// </summary>
        public AletEl el;

        /// <summary>
        /// Used both as the number of bar segments and as the font size of the two small counter
        /// labels, so changing it changes both.
        /// </summary>
        private const int SEG = 26;
        static readonly Color PEMBE = EscMenu.PEMBE, MAVI = EscMenu.MAVI;
        /// <summary>
        /// Extra palette colours; KREM is the default text colour and GRI marks secondary or faded
        /// text.
        /// </summary>
        static readonly Color ACIK_MAVI = new Color(0.45f, 0.9f, 1f), KREM = new Color(1f, 0.97f, 1f), GRI = new Color(0.80f, 0.76f, 0.88f);
        static readonly Color KUTU = new Color(0.075f, 0.045f, 0.095f, 0.84f);
        static readonly Color YOL = new Color(0.17f, 0.11f, 0.22f, 0.95f);
        /// <summary>
        /// Turkish formatting puts a dot between thousands and uses a comma for decimals, e.g.
        /// 12500 shows as "12.500" and a depth of 3.5 as "3,5".
        /// </summary>
        static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");

        Font yazi, kalin;
        Transform tuval;
        Text tonT, derinT, ipucuT, afisUstT, afisAltT, durumT, demoT;
        RectTransform ipucuKutu, afis, nisan, durumKutu, cipKutu, tablo;
        Image nisanImg;
        /// <summary>
        /// The start values are chosen so nothing shows at load: Time.time minus -10 is already
        /// past the banner's 2.8 s window, and minus -100 is past the chip's 96 s interval, so the
        /// first chip appears as soon as the stream is live; -1 means no pending hide or end time.
        /// </summary>
        float afisZaman = -10f, durumGizle = -1f, cipZaman = -100f, tabloBitis = -1f;
        string afisUst = "", afisAlt = "";
        /// <summary>
        /// The value shown on the counter, eased toward MadenOyun.Kazilan rather than jumping to
        /// it.
        /// </summary>
        double gosterilenTon;
        /// <summary>
        /// Kazilan as of the previous frame, used to get the per-frame increase in SayacGuncelle.
        /// </summary>
        double oncekiKazilan;
        /// <summary>
        /// hiz is the smoothed increase per second, hizSeviye the 0..1 bar level derived from it,
        /// and vurgu and parlama are impulses that are set to 1 by a big jump and then decay to 0.
        /// </summary>
        float hiz, hizSeviye, vurgu, parlama;
        RectTransform sayacKart, sayacSar;
        Image haleP, haleM, parP, parM;
        Image[] seg;
        YaziGecis tonGecis;
        /// <summary>
        /// Maps a gift name (lower-cased, spaces removed) to its image URL; filled by HediyeListesi
        /// and read by TabloGoster.
        /// </summary>
        readonly Dictionary<string, string> hediyeResim = new Dictionary<string, string>();
        RectTransform bosaldi, bosaldiDolgu;
        KatmanAcici katman;
        Text cipT;

        /// <summary>
        /// Set in Awake, so other objects can reach the instance from their own Start.
        /// </summary>
        public static Arayuz O { get; private set; }

        /// Binlik ayraçlı sayı: 1.000 / 12.500 / 1.250.000
        public static string Sayi(double x) { return x.ToString("#,0", TR); }

        public static int NasilOynanir
        {
            // Kept in PlayerPrefs under "mk_nasil" with a default of 0; the setter saves at once.
            get { return PlayerPrefs.GetInt("mk_nasil", 0); }
            set { PlayerPrefs.SetInt("mk_nasil", value); PlayerPrefs.Save(); }
        }
        /// Oyuncu ekranda "nasıl yapılacağı" yazılarını kapattıysa false.
        public static bool EkranYazilari
        {
            // Defaults to 1, so on-screen instructions are shown until the player turns them off.
            get { return PlayerPrefs.GetInt("mk_yazi", 1) == 1; }
            set { PlayerPrefs.SetInt("mk_yazi", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        void Awake() { O = this; }

        void Start()
        {
            // Falls back to the built-in font if the bundled bold font is missing, and uses the
            // bold font for regular text if only that one loaded.
            kalin = Resources.Load<Font>("Yazi/Figtree-ExtraBold");
            yazi = Resources.Load<Font>("Yazi/Figtree-SemiBold");
            if (!kalin) kalin = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (!yazi) yazi = kalin;

            // Sort order 10 draws this canvas above overlay canvases that have a lower order.
            var c = new GameObject("Tuval").AddComponent<Canvas>();
            c.transform.SetParent(transform, false);
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 10;
            var cs = c.gameObject.AddComponent<CanvasScaler>();
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1080, 1920);
            // Matching height only means that all positions and sizes below are in units of a
            // 1920-high portrait screen, whatever the width.
            cs.matchWidthOrHeight = 1f;
            c.gameObject.AddComponent<GraphicRaycaster>();
            Transform t = c.transform;
            tuval = t;

            // Built first, so that every widget created later is a later sibling and draws on top
            // of the counter.
            SayacKur(t);

            demoT = Yazi(t, "Demo", "DEMO", 30, TextAnchor.MiddleLeft, PEMBE, new Vector2(0, 1), new Vector2(60, -320), new Vector2(300, 40));

            // A small square at the screen centre; Update recolours and resizes it.
            nisan = Kutu(t, "Nisan", new Vector2(.5f, .5f), Vector2.zero, new Vector2(10, 10), new Color(1, 1, 1, .8f));
            nisan.pivot = new Vector2(.5f, .5f);
            nisanImg = nisan.GetComponent<Image>();

            // Hidden while there is no hint; Update widens it to fit the text, with 360 as the
            // minimum width.
            ipucuKutu = Kart(t, "Ipucu", new Vector2(.5f, 1), new Vector2(0, -1130), new Vector2(760, 76), KUTU);
            ipucuT = Yazi(ipucuKutu, "Yazi", "", 36, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, .5f), Vector2.zero, new Vector2(740, 70));

            // A fully transparent holder, so only the two banner texts show.
            afis = Kutu(t, "Afis", new Vector2(.5f, 1), new Vector2(0, -590), new Vector2(900, 170), new Color(0, 0, 0, 0));
            afisUstT = Yazi(afis, "Ust", "", 34, TextAnchor.MiddleCenter, MAVI, new Vector2(.5f, 1), new Vector2(0, 0), new Vector2(900, 50));
            afisAltT = Yazi(afis, "Alt", "", 70, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, 1), new Vector2(0, -50), new Vector2(1000, 100));
            Neon(afisAltT);

            // Sits at the same spot as the banner; Update hides the banner while this card is
            // active.
            bosaldi = Kart(t, "Bosaldi", new Vector2(.5f, 1), new Vector2(0, -590), new Vector2(940, 178), KUTU, true);
            Yazi(bosaldi, "Baslik", "KUYU BOŞALDI", 84, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, 1), new Vector2(0, -6), new Vector2(940, 96));
            Yazi(bosaldi, "Alt", "Kuyu yeniden doluyor", 30, TextAnchor.MiddleCenter, GRI, new Vector2(.5f, 1), new Vector2(0, -100), new Vector2(940, 36), false);
            RectTransform yol = Kutu(bosaldi, "Yol", new Vector2(.5f, 1), new Vector2(0, -148), new Vector2(640, 16), YOL);
            bosaldiDolgu = Kutu(yol, "Dolgu", new Vector2(0, .5f), Vector2.zero, new Vector2(640, 16), Color.white);
            // A 256x1 gradient from PEMBE to MAVI; because it is stretched over the fill, the
            // whole gradient shows at any fill width.
            var gecis = new Texture2D(256, 1, TextureFormat.RGBA32, false); gecis.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < 256; i++) gecis.SetPixel(i, 0, Color.Lerp(PEMBE, MAVI, i / 255f)); gecis.Apply();
            bosaldiDolgu.GetComponent<Image>().sprite = Sprite.Create(gecis, new Rect(0, 0, 256, 1), new Vector2(.5f, .5f));
            bosaldi.gameObject.SetActive(false);
            // May be absent; Update then treats the wait ratio as -1 and keeps the card hidden.
            katman = FindFirstObjectByType<KatmanAcici>();

            cipKutu = Kart(t, "Cip", new Vector2(.5f, 1), new Vector2(0, -1196), new Vector2(240, 58), KUTU);
            cipT = Yazi(cipKutu, "Yazi", "Yaz: katıl", 32, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, .5f), Vector2.zero, new Vector2(240, 58), false);
            cipKutu.gameObject.SetActive(false);

            // The status strip gets raycastTarget back, unlike the widgets Kutu and Yazi create,
            // so it can take taps.
            durumKutu = Kart(t, "Durum", new Vector2(.5f, 1), new Vector2(0, -1050), new Vector2(620, 54), KUTU);
            durumKutu.GetComponent<Image>().raycastTarget = true;
            // KKBaglanti.Ornek is looked up again at tap time, so a tap after the connection
            // object is gone does nothing.
            durumKutu.gameObject.AddComponent<Button>().onClick.AddListener(() => KKBaglanti.Ornek?.DurumSeridineDokunuldu());
            durumT = Yazi(durumKutu, "Yazi", "", 28, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, .5f), Vector2.zero, new Vector2(600, 50), false);
            durumKutu.gameObject.SetActive(false);

            var mo = MadenOyun.O;
            // Each handler only stores the banner text; Update shows it for 2.8 s.
            mo.YeniTurBasladi += () => Afis("KUYU  " + mo.TurNo, "YENİDEN DOLDU");
            // Indexes AD with a - 1, so stage numbers reaching this handler start at 1.
            if (KuyuDelici.O) KuyuDelici.O.AsamaDegisti += a => Afis("KUYU DELİCİ BÜYÜDÜ", KuyuDelici.AD[a - 1]);
            // No banner during a new-turn change or in the first second after the level loads; y >
            // e selects "improved" over "worsened".
            mo.AletDegisti += (e, y) => { if (!mo.YeniTurda && Time.timeSinceLevelLoad >= 1f) Afis(y > e ? "ALET GELİŞTİ" : "ALET GERİLEDİ", MadenOyun.ALETLER[y].ad.ToUpper(TR)); };
            if (Olaylar.O != null) Olaylar.O.Bildirim += BildirimEkle;

            var kk = KKBaglanti.Ornek;
            if (kk)
            {
                // An OK status hides itself 3 s later; any other status stays until replaced, and
                // empty or null text hides the strip at once.
                kk.DurumDegisti += d =>
                {
                    durumT.text = d.Metin ?? "";
                    durumKutu.gameObject.SetActive(!string.IsNullOrEmpty(d.Metin));
                    durumGizle = d.Ok ? Time.time + 3.0f : -1f;
                };
                // Replays the last status, which may have arrived before this subscription
                // existed.
                if (kk.SonDurum != null) { durumT.text = kk.SonDurum.Metin ?? ""; durumKutu.gameObject.SetActive(!string.IsNullOrEmpty(durumT.text)); durumGizle = kk.SonDurum.Ok ? Time.time + 3.0f : -1f; }
                // Hediye → kaz yazıları: anahtar ad + resim, açılışta çekilir.
                if (kk.Istemci != null)
                    kk.Istemci.HediyeListesi += l =>
                    {
                        // Entries that are not dictionaries are skipped; a name such as "Rose
                        // Gift" is stored under "rosegift", and a later entry with the same key
                        // overwrites an earlier one.
                        foreach (var o in l)
                        {
                            var m = o as Dictionary<string, object>;
                            if (m != null) hediyeResim[KKJson.Str(m, "giftName", "").ToLowerInvariant().Replace(" ", "")] = KKJson.Str(m, "giftImage", "");
                        }
                    };
            }
            // Both start at the current Kazilan, so the counter does not roll up from 0 and the
            // first frame's increase is 0.
            gosterilenTon = mo.Kazilan;
            oncekiKazilan = mo.Kazilan;
        }

        /// <summary>
        /// Shown only by Update, which measures its 2.8 s window from afisZaman.
        /// </summary>
        void Afis(string ust, string alt) { afisZaman = Time.time; afisUst = ust; afisAlt = alt; }

        /// <summary>
        /// With neon set, two copies in PEMBE and MAVI, 6 units larger and offset diagonally, are
        /// moved behind an opaque inner panel at sibling index 2, and the card's own image is made
        /// clear, so only the coloured edges show; children added later draw above the inner panel.
        /// </summary>
        RectTransform Kart(Transform e, string ad, Vector2 capa, Vector2 konum, Vector2 boyut, Color renk, bool neon = false)
        {
            // Kenarları yumuşak yuvarlatılmış kart.
            RectTransform k = Kutu(e, ad, capa, konum, boyut, renk);
            Yuvarla(k.GetComponent<Image>(), 2.4f);
            if (neon)
            {
                RectTransform p = Kutu(k, "KenarPembe", new Vector2(.5f, .5f), new Vector2(-4, 4), boyut + new Vector2(6, 6), PEMBE);
                Yuvarla(p.GetComponent<Image>(), 2.4f);
                RectTransform m = Kutu(k, "KenarMavi", new Vector2(.5f, .5f), new Vector2(4, -4), boyut + new Vector2(6, 6), MAVI);
                Yuvarla(m.GetComponent<Image>(), 2.4f);
                p.pivot = m.pivot = new Vector2(.5f, .5f);
                p.SetAsFirstSibling(); m.SetAsFirstSibling();
                RectTransform ic = Kutu(k, "Ic", new Vector2(.5f, .5f), Vector2.zero, boyut, new Color(.06f, .035f, .08f, 1f));
                ic.pivot = new Vector2(.5f, .5f);
                Yuvarla(ic.GetComponent<Image>(), 2.4f);
                ic.SetSiblingIndex(2);
                k.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            }
            return k;
        }

        /// <summary>
        /// Uses the shared rounded sprite as a sliced image; a larger multiplier gives tighter
        /// corners, so 8 is much rounder-edged than 1.6 is soft.
        /// </summary>
        static void Yuvarla(Image im, float carp) { im.sprite = EscMenu.Yuvarlak(); im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = carp; }

        static Sprite parilti;
        /// <summary>
        /// Made once and cached in a static field. Alpha depends on the distance from a central 8x8
        /// square, divided by 60 and cubed after inverting: the centre gets alpha 1, and a pixel at
        /// the middle of the left edge (distance 59.5, d about 0.99) is almost clear.
        /// </summary>
        static Sprite Parilti()
        {
            if (parilti) return parilti;
            var tx = new Texture2D(128, 128, TextureFormat.RGBA32, false); tx.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    float gx = Mathf.Max(0f, Mathf.Abs(x + .5f - 64f) - 4f), gy = Mathf.Max(0f, Mathf.Abs(y + .5f - 64f) - 4f);
                    float d = Mathf.Sqrt(gx * gx + gy * gy) / 60f;
                    float a = Mathf.Clamp01(1f - d); a = a * a * a;
                    tx.SetPixel(x, y, new Color(1, 1, 1, a));
                }
            tx.Apply();
            // The 60-pixel borders on each side leave an 8-pixel middle, so slicing stretches the
            // flat core and keeps the soft falloff.
            parilti = Sprite.Create(tx, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(60, 60, 60, 60));
            return parilti;
        }

        static void Neon(Text t)
        {
            // Outline derives from Shadow, so this removes both effects that Yazi added before the
            // neon ones go on.
            foreach (var s in t.GetComponents<Shadow>()) Destroy(s);
            var gv = t.gameObject.AddComponent<Outline>(); gv.effectColor = new Color(.12f, .02f, .16f, .9f); gv.effectDistance = new Vector2(2, -2);
            var gp = t.gameObject.AddComponent<Shadow>(); gp.effectColor = new Color(PEMBE.r, PEMBE.g, PEMBE.b, .85f); gp.effectDistance = new Vector2(-3, -4);
            var gm = t.gameObject.AddComponent<Shadow>(); gm.effectColor = new Color(MAVI.r, MAVI.g, MAVI.b, .7f); gm.effectDistance = new Vector2(3, -6);
        }

        void SayacKur(Transform k)
        {
            // A transparent wrapper whose scale pulses in SayacGuncelle; every part of the counter
            // is its child.
            sayacSar = Kutu(k, "Sayac", new Vector2(.5f, 1), new Vector2(0, -306), new Vector2(740, 262), new Color(0, 0, 0, 0));
            sayacSar.pivot = new Vector2(.5f, .5f);
            // The pivot has been moved to the centre, so the position is set again: a centre at
            // -437 with height 262 puts the top edge back at -306.
            sayacSar.anchoredPosition = new Vector2(0, -437);
            // Arkadaki parıltılar
            parP = Kutu(sayacSar, "ParPembe", new Vector2(.5f, .5f), new Vector2(-150, 0), new Vector2(620, 372), PEMBE).GetComponent<Image>();
            // The two glows are drawn first, behind the edge copies and the card, so they show
            // only as light around it.
            parM = Kutu(sayacSar, "ParMavi", new Vector2(.5f, .5f), new Vector2(150, 0), new Vector2(620, 372), MAVI).GetComponent<Image>();
            foreach (var im in new[] { parP, parM }) { im.sprite = Parilti(); im.type = Image.Type.Sliced; im.pixelsPerUnitMultiplier = .45f; im.rectTransform.pivot = new Vector2(.5f, .5f); }
            // Kenarlardan taşan, ikiye bölünmüş pembe-mavi şerit
            haleP = Kutu(sayacSar, "KenarPembe", new Vector2(.5f, .5f), new Vector2(-5, 5), new Vector2(748, 270), PEMBE).GetComponent<Image>();
            // Edge copies 8 units larger than the card and offset diagonally, in the same way as
            // Kart's neon edges.
            haleM = Kutu(sayacSar, "KenarMavi", new Vector2(.5f, .5f), new Vector2(5, -5), new Vector2(748, 270), MAVI).GetComponent<Image>();
            foreach (var im in new[] { haleP, haleM }) { Yuvarla(im, 1.6f); im.rectTransform.pivot = new Vector2(.5f, .5f); }
            // Yuvarlatılmış koyu zemin
            sayacKart = Kutu(sayacSar, "Kart", new Vector2(.5f, .5f), Vector2.zero, new Vector2(740, 262), new Color(.045f, .025f, .065f, .97f));
            sayacKart.pivot = new Vector2(.5f, .5f);
            Yuvarla(sayacKart.GetComponent<Image>(), 1.6f);
            // Dolu üst şerit - "bu bir sayaç"
            Kutu(sayacKart, "Cizgi", new Vector2(.5f, 1), new Vector2(0, -16), new Vector2(620, 4), Color.white).GetComponent<Image>().sprite = EscMenu.Gecis();

            Yazi(sayacKart, "TonAd", "T O N   K A Z I L A C A K", SEG, TextAnchor.MiddleCenter, MAVI, new Vector2(.5f, 1), new Vector2(0, -26), new Vector2(740, 34));
            tonT = Yazi(sayacKart, "Ton", "0", 118, TextAnchor.MiddleCenter, KREM, new Vector2(.5f, 1), new Vector2(0, -52), new Vector2(740, 124));
            Neon(tonT);
            // YaziGecis receives two colours; SayacGuncelle changes alt each frame.
            tonGecis = tonT.gameObject.AddComponent<YaziGecis>();
            tonGecis.ust = Color.white;
            tonGecis.alt = new Color(1f, .82f, .95f);

            // Dolu/boş, parıltılı enerji çubuğu
            const float serW = 560f, serDy = 18f, bosluk = 5f;
            // (560 - 5 * 25) / 26 gives about 16.7 units per segment; with an 8-unit start offset
            // the last segment ends at 568, leaving 8 units inside the 576-wide strip on each
            // side.
            float segGen = (serW - bosluk * (SEG - 1)) / SEG;
            RectTransform serit = Kutu(sayacKart, "Serit", new Vector2(.5f, 1), new Vector2(0, -182), new Vector2(serW + 16, serDy + 12), YOL);
            Yuvarla(serit.GetComponent<Image>(), 4f);
            seg = new Image[SEG];
            for (int i = 0; i < SEG; i++)
            {
                RectTransform u = Kutu(serit, "S" + i, new Vector2(0, .5f), new Vector2(8f + i * (segGen + bosluk), 0), new Vector2(segGen, serDy), Color.white);
                u.pivot = new Vector2(0, .5f);
                Yuvarla(u.GetComponent<Image>(), 8f);
                seg[i] = u.GetComponent<Image>();
            }
            derinT = Yazi(sayacKart, "Derin", "", SEG, TextAnchor.MiddleCenter, GRI, new Vector2(.5f, 0), new Vector2(0, 10), new Vector2(740, 34), false);
        }

        /// <summary>
        /// Turns the change in Kazilan since the last frame into bar level and effects. A drop
        /// counts as 0, and a gain of more than 120 in one frame fires the full pulse and glow.
        /// </summary>
        void SayacGuncelle(MadenOyun o, float dt)
        {
            double ani = o.Kazilan - oncekiKazilan; oncekiKazilan = o.Kazilan;
            if (ani < 0) ani = 0;
            if (ani > 120) { vurgu = 1f; parlama = 1f; }      // büyük bir kazma - sayaç çok zıplar
            float ham = dt > 0 ? (float)(ani / dt) : 0f;       // Ton/sn
            // Frame-rate independent smoothing that closes about 63% of the gap in a third of a
            // second.
            hiz = Mathf.Lerp(hiz, ham, 1f - Mathf.Exp(-dt * 3f));
            // Maps rate to 0..1: 260 per second gives about 0.63 and 520 per second about 0.86.
            // The level rises at up to 3 per second and falls at 0.9 per second.
            float hedef = 1f - Mathf.Exp(-hiz / 260f);
            hizSeviye = Mathf.MoveTowards(hizSeviye, hedef, dt * (hedef > hizSeviye ? 3f : .9f));
            vurgu = Mathf.MoveTowards(vurgu, 0f, dt * 3.5f);
            parlama = Mathf.MoveTowards(parlama, 0f, dt * 1.4f);

            float tt = Time.time;
            // Number of lit segments on each side of the middle, with a slight wobble that grows
            // with the level.
            float dolu = hizSeviye * 13f + Mathf.Sin(tt * 11f) * .35f * hizSeviye;
            for (int i = 0; i < SEG; i++)
            {
                float konum = i / (SEG - 1f);
                // Distance of the segment centre from the bar middle, 13 being half of the current
                // 26 segments: segment 12 gives 0.5 and segment 0 gives 12.5.
                float d = Mathf.Abs(i + .5f - 13f);
                // Lights the bar outward from the middle: with dolu at 6.5, segments 6 to 19 are
                // fully lit and segment 5 is off.
                float doluluk = Mathf.Clamp01(dolu - d + 1f);
                Color pal = Color.Lerp(PEMBE, MAVI, konum);
                Color bos = new Color(.26f, .16f, .32f, 1f);
                // Unlit segments keep a faint travelling shimmer between 0.02 and 0.14 of their
                // palette colour.
                float sol = .08f + .06f * Mathf.Sin(tt * 2.2f - d * .5f);
                // Lit segments take their place on the pink-to-blue gradient and whiten by up to
                // 25% while the pulse lasts.
                Color ic = Color.Lerp(Color.Lerp(bos, pal, sol), Color.Lerp(pal, Color.white, .25f * vurgu), doluluk);
                seg[i].color = ic;
            }
            // Glow strength grows with the level and the glow impulse; the pink and blue glows
            // pulse in opposite phase.
            float ha = .12f + .22f * hizSeviye + .3f * parlama;
            float nabiz = Mathf.Sin(tt * 1.6f) * .5f + .5f;
            parP.color = new Color(PEMBE.r, PEMBE.g, PEMBE.b, ha * (.7f + .3f * nabiz));
            parM.color = new Color(MAVI.r, MAVI.g, MAVI.b, ha * (.7f + .3f * (1f - nabiz)));
            float fp = .75f + .25f * Mathf.Max(hizSeviye, parlama);
            haleP.color = new Color(PEMBE.r, PEMBE.g, PEMBE.b, fp);
            haleM.color = new Color(MAVI.r, MAVI.g, MAVI.b, fp);

            // Quadratic in vurgu, so the pulse peaks at 4.5% larger and fades quickly.
            float sc = 1f + .045f * vurgu * vurgu;
            sayacSar.localScale = Vector3.one * sc;
            tonGecis.alt = Color.Lerp(new Color(1f, .82f, .95f), new Color(.75f, .95f, 1f), parlama);
            // Rebuilds the text vertices each frame, even when Ata left the number unchanged.
            if (tonT.canvasRenderer) tonT.SetVerticesDirty();
        }

        /// <summary>
        /// Anchor and pivot are the same point, so konum is that point's offset from its anchor;
        /// raycasting is off.
        /// </summary>
        RectTransform Kutu(Transform e, string ad, Vector2 capa, Vector2 konum, Vector2 boyut, Color renk)
        {
            var g = new GameObject(ad, typeof(RectTransform), typeof(Image));
            var r = (RectTransform)g.transform; r.SetParent(e, false);
            r.anchorMin = r.anchorMax = capa; r.pivot = capa; r.anchoredPosition = konum; r.sizeDelta = boyut;
            var im = g.GetComponent<Image>(); im.color = renk; im.raycastTarget = false;
            return r;
        }

        /// <summary>
        /// Text overflows sideways, so the given width is nominal and callers measure
        /// preferredWidth to size their boxes; the bold font is the default.
        /// </summary>
        Text Yazi(Transform e, string ad, string metin, int boy, TextAnchor hiza, Color renk, Vector2 capa, Vector2 konum, Vector2 boyut, bool kalinMi = true)
        {
            var g = new GameObject(ad, typeof(RectTransform));
            var r = (RectTransform)g.transform; r.SetParent(e, false);
            r.anchorMin = r.anchorMax = capa; r.pivot = capa; r.anchoredPosition = konum; r.sizeDelta = boyut;
            var t = g.AddComponent<Text>();
            t.font = kalinMi ? kalin : yazi; t.fontSize = boy; t.alignment = hiza; t.color = renk; t.text = metin;
            t.horizontalOverflow = HorizontalWrapMode.Overflow; t.verticalOverflow = VerticalWrapMode.Truncate;
            t.raycastTarget = false;
            var gv = g.AddComponent<Outline>();
            gv.effectColor = new Color(0, 0, 0, .75f); gv.effectDistance = new Vector2(2, -2);
            var gl = g.AddComponent<Shadow>();
            gl.effectColor = new Color(0, 0, 0, .6f); gl.effectDistance = new Vector2(0, -4);
            return t;
        }

        /// <summary>
        /// Starts fully transparent and turns visible only when the texture arrives through
        /// KKBaglanti.Ornek.Avatar. The callback checks ri because the card may be destroyed first,
        /// and an empty URL leaves the image transparent.
        /// </summary>
        RawImage Resim(Transform e, string url, Vector2 konum, float boy, bool daire)
        {
            GameObject g = new GameObject("Resim", typeof(RectTransform), typeof(RawImage));
            RectTransform r = (RectTransform)g.transform; r.SetParent(e, false);
            r.pivot = new Vector2(0, .5f); r.anchorMin = r.anchorMax = new Vector2(0, .5f);
            r.anchoredPosition = konum; r.sizeDelta = new Vector2(boy, boy);
            RawImage ri = g.GetComponent<RawImage>();
            ri.raycastTarget = false; ri.color = new Color(1, 1, 1, 0);
            if (!string.IsNullOrEmpty(url) && KKBaglanti.Ornek)
                KKBaglanti.Ornek.Avatar(new KKKisi { Avatar = url }, t =>
                {
                    if (ri && t) { ri.texture = t; ri.color = Color.white; }
                });
            return ri;
        }

        readonly List<Bil> bildirimler = new List<Bil>();
        /// <summary>
        /// One live notification: its card, the count text (null when none), its spawn time and the
        /// group used for fading.
        /// </summary>
        class Bil { public RectTransform r; public Text adet; public float t; public CanvasGroup g; }

        /// <summary>
        /// Builds one notification card. The oldest card is dropped first when four exist, so at
        /// most four are kept. Parts are laid out left to right by adding up preferredWidth. A
        /// positive count gets a blue stripe, the gift image and an arrow; otherwise a pink stripe
        /// and plain grey text.
        /// </summary>
        void BildirimEkle(KKKisi k, string resim, int adet, string eylem)
        {
            if (!tuval) return;
            if (bildirimler.Count >= 4) { Destroy(bildirimler[0].r.gameObject); bildirimler.RemoveAt(0); }
            // Spawned at y -560, which Update recognises so that it snaps the card straight to its
            // stack slot.
            RectTransform b = Kart(tuval, "Bildirim", new Vector2(0, 1), new Vector2(40, -560), new Vector2(620, 76), KUTU);
            RectTransform serit = Kutu(b, "Serit", new Vector2(0, .5f), new Vector2(0, 0), new Vector2(6, 56), adet > 0 ? MAVI : PEMBE);
            serit.pivot = new Vector2(0, .5f); Yuvarla(serit.GetComponent<Image>(), 10f);
            CanvasGroup cg = b.gameObject.AddComponent<CanvasGroup>();

            // Kullanıcı avatarı: resim yoksa isminin ilk harfi
            GameObject fg = new GameObject("Foto", typeof(RectTransform), typeof(Image), typeof(Mask));
            RectTransform f = (RectTransform)fg.transform; f.SetParent(b, false);
            f.pivot = new Vector2(0, .5f); f.anchorMin = f.anchorMax = new Vector2(0, .5f);
            f.anchoredPosition = new Vector2(14, 0); f.sizeDelta = new Vector2(58, 58);
            Yuvarla(fg.GetComponent<Image>(), .82f); fg.GetComponent<Image>().color = PEMBE;
            // The initial is taken before truncation; an empty or missing name shows "?".
            string d = k?.Ad ?? "";
            Yazi(f, "Harf", d.Length > 0 ? d.Substring(0, 1).ToUpperInvariant() : "?", 34, TextAnchor.MiddleCenter, Color.white, new Vector2(.5f, .5f), Vector2.zero, new Vector2(58, 58));
            // Avatar varsa yuvarlak maskenin içine harfin üstüne basılır.
            if (k != null && !string.IsNullOrEmpty(k.Avatar)) Resim(f, k.Avatar, Vector2.zero, 58f, true);
            // Names over 14 characters are cut to 13 plus an ellipsis, so a 20-character name
            // shows as 14.
            if (d.Length > 14) d = d.Substring(0, 13) + "…";
            Text t0 = Yazi(b, "Ad", "@" + d, 30, TextAnchor.MiddleLeft, KREM, new Vector2(0, .5f), new Vector2(80, 0), new Vector2(260, 60));
            float x = 80 + t0.preferredWidth + 14;
            Text adetT = null;
            if (adet > 0)
            {
                Resim(b, resim, new Vector2(x, 0), 52, false); x += 58;
                if (adet > 1) { adetT = Yazi(b, "Adet", "×" + adet, 30, TextAnchor.MiddleLeft, PEMBE, new Vector2(0, .5f), new Vector2(x, 0), new Vector2(90, 60)); x += adetT.preferredWidth + 10; }
                Text e0 = Yazi(b, "Eylem", "→ " + eylem, 30, TextAnchor.MiddleLeft, ACIK_MAVI, new Vector2(0, .5f), new Vector2(x, 0), new Vector2(300, 60)); x += e0.preferredWidth + 18;
            }
            else { Text e0 = Yazi(b, "Eylem", eylem, 28, TextAnchor.MiddleLeft, GRI, new Vector2(0, .5f), new Vector2(x, 0), new Vector2(200, 60), false); x += e0.preferredWidth + 18; }
            // Width follows the content, up to 980.
            b.sizeDelta = new Vector2(Mathf.Min(980, x), 76);
            bildirimler.Add(new Bil { r = b, adet = adetT, t = Time.time, g = cg });
        }

        /// Nasıl Oynanır - 8 sn. Eylem adları ayarlardan, resimler hediye listesinden.
        public void TabloGoster()
        {
            // Only one table at a time; calling again rebuilds it and restarts the 8 s timer.
            if (tablo) Destroy(tablo.gameObject);
            KKBaglanti kk = KKBaglanti.Ornek;
            Dictionary<string, object> ayar = kk ? kk.Ayar : null;
            List<(string ad, string hediye)> eylemler = new List<(string, string)>();
            var hs = KKJson.Arr(ayar, "hediyeler");
            if (hs != null) foreach (var o in hs)
                {
                    var h = o as Dictionary<string, object>; if (h == null) continue;
                    string ak = KKJson.Str(h, "aksiyon", ""); string hd = KKJson.Str(h, "hediye", "");
                    // Keeps the first gift listed for each action and skips entries without an
                    // action.
                    if (ak.Length > 0 && !eylemler.Exists(s => s.ad == ak)) eylemler.Add((ak, hd));
                }
            Dictionary<string, object> yz = KKJson.Obj(ayar, "rehberYazilari");
            int n = eylemler.Count;
            // 70 for the title, 64 per row of two entries and 70 for the footer, e.g. 5 actions
            // give 3 rows and a height of 332.
            float hh = 70 + 64 * Mathf.CeilToInt(n / 2f) + 70;
            tablo = Kart(tuval, "Tablo", new Vector2(.5f, 1), new Vector2(0, -590), new Vector2(900, hh), KUTU, true);
            Yazi(tablo, "Baslik", "NASIL OYNANIR", 34, TextAnchor.MiddleCenter, MAVI, new Vector2(.5f, 1), new Vector2(0, -14), new Vector2(900, 44));
            for (int i = 0; i < n; i++)
            {
                var (ak, hd) = eylemler[i];
                // Even entries go in the left column and odd ones in the right, filling row by
                // row.
                float sx = (i % 2 == 0) ? 40 : 470;
                float sy = -78 - 64 * (i / 2);
                // Uses the same key normalisation as HediyeListesi; an unknown gift leaves
                // hedResim null, so its image stays transparent.
                hediyeResim.TryGetValue(hd.ToLowerInvariant().Replace(" ", ""), out string hedResim);
                RectTransform s = Kart(tablo, "Satir", new Vector2(0, 1), new Vector2(sx, sy), new Vector2(400, 56), new Color(1, 1, 1, .05f));
                Resim(s, hedResim, new Vector2(6, 0), 48, false);
                // The rehberYazilari text for the action is looked up first, with the EYLEM_AD
                // name, or the raw action name, passed as the fallback.
                Yazi(s, "Y", KKJson.Str(yz, ak, Olaylar.EYLEM_AD.TryGetValue(ak, out string eAd) ? eAd : ak), 30, TextAnchor.MiddleLeft, KREM, new Vector2(0, .5f), new Vector2(64, 0), new Vector2(330, 52), false);
            }
            Yazi(tablo, "Yorum", "Yaz: katıl", 30, TextAnchor.MiddleCenter, GRI, new Vector2(.5f, 0), new Vector2(0, 14), new Vector2(900, 44), false);
            // Update destroys the table at this time; while it is up, the banner and chip stay
            // hidden.
            tabloBitis = Time.time + 8f;
        }

        /// Sadece metin değişince yaz.
        static void Ata(Text t, string s) { if (t.text != s) t.text = s; }

        /// <summary>
        /// Does nothing until Start has built the widgets and MadenOyun.O exists.
        /// </summary>
        void Update()
        {
            var o = MadenOyun.O; if (!o || tonT == null) return;
            float dt = Time.deltaTime;
            // Eases at a rate of 8 per second: a jump from 0 to 1000 at 60 fps moves the display
            // about 125 in the first frame, and it snaps once within 1.
            gosterilenTon += (o.Kazilan - gosterilenTon) * (1f - Mathf.Exp(-dt * 8f));
            if (Math.Abs(o.Kazilan - gosterilenTon) < 1) gosterilenTon = o.Kazilan;
            // Hedefe kalan Ton: gösterim hedefin altına inince eksi olmasın
            Ata(tonT, Sayi(Math.Max(0, Math.Ceiling(o.Toplam - gosterilenTon))));
            Ata(derinT, "DERİNLİK   " + o.Derinlik.ToString("0.0", TR) + " m");
            SayacGuncelle(o, dt);

            KKBaglanti kk = KKBaglanti.Ornek;
            // The demo label shows only for a demo connection and not in OtoTest.ReklamKipi.
            demoT.enabled = kk && kk.Demo && !OtoTest.ReklamKipi;

            bool hh = el && el.HedefVar;
            nisanImg.color = hh ? new Color(MAVI.r, MAVI.g, MAVI.b, .95f) : new Color(1, 1, 1, .45f);
            nisan.sizeDelta = Vector2.one * (hh ? 14 : 9);

            string ipucu = oyuncu ? oyuncu.Ipucu : "";
            ipucuKutu.gameObject.SetActive(!string.IsNullOrEmpty(ipucu));
            Ata(ipucuT, ipucu);
            ipucuT.color = (oyuncu && oyuncu.IpucuSoluk) ? GRI : KREM;
            ipucuKutu.sizeDelta = new Vector2(Mathf.Max(360, ipucuT.preferredWidth + 70), 76);
            // -1 means no wait is running; while a wait runs, the fill is 640 times the ratio.
            float kb = katman ? katman.BeklemeOrani : -1f;
            bosaldi.gameObject.SetActive(kb >= 0f);
            if (kb >= 0f)
            {
                bosaldiDolgu.sizeDelta = new Vector2(640 * kb, 16);
                // h reaches 1 once (1 - kb) * BeklemeSuresi hits 0.35; until then the card eases
                // from 1.25 down to normal size.
                float h = Mathf.Min(1f, (1f - kb) * o.BeklemeSuresi / .35f);
                bosaldi.localScale = Vector3.one * Mathf.SmoothStep(1.25f, 1f, h);
            }
            // The banner lives 2.8 s: it pops from 1.4 to normal size in the first 0.25 s and
            // fades out between 2.2 and 2.8 s.
            float ya = Time.time - afisZaman;
            bool tabloVar = tablo && Time.time < tabloBitis;
            afis.gameObject.SetActive(ya < 2.8f && kb < 0f && !tabloVar);
            if (ya < 2.8f)
            {
                Ata(afisUstT, afisUst); Ata(afisAltT, afisAlt);
                afis.localScale = Vector3.one * (ya < .25f ? Mathf.SmoothStep(1.4f, 1f, ya / .25f) : 1f);
                float a = 1f - Mathf.Clamp01((ya - 2.2f) / .6f);
                afisUstT.color = new Color(MAVI.r, MAVI.g, MAVI.b, a);
                afisAltT.color = new Color(KREM.r, KREM.g, KREM.b, a);
            }

            if (tablo && Time.time >= tabloBitis) { Destroy(tablo.gameObject); tablo = null; }
            // Walks backwards so removals keep the indices valid. The count text hides after 2.5
            // s, and the card fades from 5 s and is destroyed at 5.6 s.
            for (int i = bildirimler.Count - 1; i >= 0; i--)
            {
                var bl = bildirimler[i];
                float a = Time.time - bl.t;
                if (bl.adet && a > 2.5f && bl.adet.enabled) bl.adet.enabled = false;
                bl.g.alpha = 1f - Mathf.Clamp01((a - 5f) / .6f);
                if (a > 5.6f) { Destroy(bl.r.gameObject); bildirimler.RemoveAt(i); }
            }
            // The newest card takes -760 and each older one sits 86 lower. A card still at -560
            // jumps straight to its slot; the others slide there at a rate of 12 per second.
            for (int i = 0; i < bildirimler.Count; i++)
            {
                var r = bildirimler[bildirimler.Count - 1 - i].r;
                float hedefY = -760f - i * 86f;
                var p = r.anchoredPosition;
                r.anchoredPosition = new Vector2(p.x, Mathf.Lerp(p.y == -560f ? hedefY : p.y, hedefY, 1f - Mathf.Exp(-dt * 12f)));
            }

            bool canli = kk && kk.YayinaHazir;
            // While live with on-screen text enabled, the chip comes back every 96 s and stays for
            // 6 s.
            if (canli && EkranYazilari && Time.time - cipZaman > 96f) cipZaman = Time.time;
            cipKutu.gameObject.SetActive(canli && EkranYazilari && Time.time - cipZaman < 6f && !tabloVar);
            // Carries out the 3 s auto-hide scheduled for OK statuses.
            if (durumGizle > 0 && Time.time > durumGizle) { durumKutu.gameObject.SetActive(false); durumGizle = -1; }
            // Sized to the text, with 260 as the minimum width, only while the strip is visible.
            if (durumKutu.gameObject.activeSelf) durumKutu.sizeDelta = new Vector2(Mathf.Max(260, durumT.preferredWidth + 60), 54);
        }
    }
}
