/*
 * Builds a world-space UI label at runtime that floats above a target, showing a round photo slot
 * with an initial and a shortened name. Ekle creates the object and calls Kur, which assembles the
 * canvas, background, masked circle and texts. The avatar texture arrives later through a callback
 * and replaces the initial. Each LateUpdate follows the target, turns and rescales toward the main
 * camera, applies any fade, and destroys the label once the target is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using ObneRex;

namespace MadenKuyusu
{
    /// <summary>
    /// Sahnedeki bir insanın üstünde asılı duran etiket: profil fotoğrafı + ad.
    /// </summary>
    public class IsimEtiketi : MonoBehaviour
    {
        public Transform hedef;
        public float yukseklik = 2f;
        public float olcek = 1f;

        RectTransform kok;
        RawImage foto;
        Text ad, harf;
        CanvasGroup grup;
        /// <summary>
        /// Shared by every label: the font is loaded once and the circle texture is built once.
        /// </summary>
        static Font yazi;
        static Texture2D daire;
        /// <summary>
        /// solma is the fade length in seconds, and zero or below means no fade is running.
        /// solmaBas is when the fade began.
        /// </summary>
        float solma = -1, solmaBas;

        /// <summary>Bir dünya öğesine ad etiketi asar.</summary>
        public static IsimEtiketi Ekle(Transform hedef, KKKisi kisi, float yukseklik, float olcek = 1f)
        {
            var o = new GameObject("Etiket_" + kisi?.Ad);
            var b = o.AddComponent<IsimEtiketi>();
            b.hedef = hedef;
            b.yukseklik = yukseklik;
            b.olcek = olcek;
            b.Kur(kisi);
            return b;
        }

        static Texture2D Daire()
        {
            if (daire) return daire;
            var t = new Texture2D(96, 96, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            daire = t;
            // Alpha is 47 minus the distance from the pixel centre to (48, 48), clamped to 0..1.
            // That makes it opaque within radius 46, with a one-pixel soft rim and transparent
            // beyond, so a pixel 46.5 away gets 0.5.
            for (var y = 0; y < 96; y++)
                for (var x = 0; x < 96; x++)
                    t.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(47f - Vector2.Distance(new Vector2(x + .5f, y + .5f), new Vector2(48, 48)))));
            t.Apply();
            return daire;
        }

        void Kur(KKKisi kisi)
        {
            if (!yazi)
            {
                yazi = Resources.Load<Font>("Yazi/Figtree-ExtraBold");
                if (!yazi) yazi = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }
            // The Canvas must be added before the cast below: it requires a RectTransform, so
            // adding it turns this object's Transform into one.
            var c = gameObject.AddComponent<Canvas>();
            c.renderMode = RenderMode.WorldSpace;
            grup = gameObject.AddComponent<CanvasGroup>();

            kok = (RectTransform)transform;
            kok.sizeDelta = new Vector2(420, 90);
            // Only a starting value; LateUpdate overwrites it whenever a main camera exists.
            kok.localScale = Vector3.one * 0.004f;

            // Koyu bir arka plan; solda yuvarlak fotoğraf alanı, sağda kişinin adı.
            var arka = new GameObject("Arka", typeof(RectTransform)).AddComponent<Image>();
            arka.transform.SetParent(transform, false);
            arka.color = new Color(0.075f, 0.045f, 0.095f, 0.78f);
            var arkaRT = arka.rectTransform;
            arkaRT.anchorMin = arkaRT.anchorMax = new Vector2(.5f, .5f);
            arkaRT.sizeDelta = new Vector2(400, 76);

            var fotoKok = new GameObject("Maske", typeof(RectTransform)).AddComponent<RawImage>();
            fotoKok.transform.SetParent(transform, false);
            fotoKok.texture = Daire();
            // With showMaskGraphic on, the pink-tinted circle is drawn and also clips the photo
            // child to its round shape.
            fotoKok.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            fotoKok.color = EscMenu.PEMBE;
            var kokRT = fotoKok.rectTransform;
            kokRT.anchorMin = kokRT.anchorMax = new Vector2(.5f, .5f);
            kokRT.sizeDelta = new Vector2(84, 84);
            kokRT.anchoredPosition = new Vector2(-158, 0);

            foto = new GameObject("Foto", typeof(RectTransform)).AddComponent<RawImage>();
            foto.transform.SetParent(fotoKok.transform, false);
            var fotoRT = foto.rectTransform;
            // Stretched over the whole mask, and hidden until an avatar arrives.
            fotoRT.anchorMin = Vector2.zero;
            fotoRT.anchorMax = Vector2.one;
            fotoRT.sizeDelta = Vector2.zero;
            foto.enabled = false;

            // A null or empty name falls back to a question mark; otherwise the first character is
            // upper-cased, so "abc" shows A.
            harf = Yazi(fotoKok.transform, (kisi?.Ad ?? "?").Length > 0 ? (kisi?.Ad ?? "?").Substring(0, 1).ToUpperInvariant() : "?",
                52, TextAnchor.MiddleCenter, Vector2.zero, new Vector2(84, 84));

            var adi = kisi?.Ad ?? "";
            // A 20-character name becomes its first 15 characters plus an ellipsis.
            if (adi.Length > 16) adi = adi.Substring(0, 15) + "…";
            ad = Yazi(transform, adi, 44, TextAnchor.MiddleLeft, new Vector2(40, 0), new Vector2(300, 80));

            // Profil fotoğrafı asenkron gelir; gelince baş harfin yerine fotoğraf gösterilir.
            if (kisi != null && KKBaglanti.Ornek)
                KKBaglanti.Ornek.Avatar(kisi, t =>
                {
                    // The label may be destroyed before the texture arrives, so both are checked;
                    // a null texture keeps the initial.
                    if (!this || !t) return;
                    foto.texture = t;
                    foto.enabled = true;
                    harf.enabled = false;
                });
        }

        Text Yazi(Transform e, string m, int boy, TextAnchor h, Vector2 konum, Vector2 boyut)
        {
            var t = new GameObject("Yazi", typeof(RectTransform)).AddComponent<Text>();
            t.transform.SetParent(e, false);
            t.font = yazi;
            t.fontSize = boy;
            t.alignment = h;
            t.color = Color.white;
            t.text = m;
            // Overflow keeps the text on one line instead of wrapping at the rect width.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            var rt = t.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(.5f, .5f);
            rt.sizeDelta = boyut;
            rt.anchoredPosition = konum;
            var g = t.gameObject.AddComponent<Outline>();
            g.effectColor = new Color(0, 0, 0, 0.8f);
            g.effectDistance = new Vector2(2f, -2f);
            return t;
        }

        /// <summary>Etiketi verilen sürede yavaşça soldurur.</summary>
        public void Sondur(float sure) { solma = sure; solmaBas = Time.time; }

        void LateUpdate()
        {
            if (!hedef) { Destroy(gameObject); return; }
            var kam = Camera.main;
            transform.position = hedef.position + Vector3.up * yukseklik;
            if (kam)
            {
                // Facing along the camera-to-label direction, the usual billboard orientation for
                // a world-space canvas.
                var yon = transform.position - kam.transform.position;
                transform.rotation = Quaternion.LookRotation(yon.normalized, kam.transform.up);
                // Uzaklıkla büyütülerek ekranda aşağı yukarı aynı boyda kalıyor;
                // uzaklık 3 ile 40 arasında sınırlı.
                var uzak = yon.magnitude;
                // At distance 10 with olcek 1 the scale is 0.0045. Distances under 3 or over 40
                // count as 3 or 40, so the label changes on-screen size only beyond that range.
                kok.localScale = Vector3.one * 0.00045f * Mathf.Clamp(uzak, 3f, 40f) * olcek;
            }
            // Alpha falls linearly from 1 to 0, e.g. 0.5 one second into a 2-second fade, then
            // stays at 0 without destroying the label.
            if (solma > 0f) grup.alpha = 1f - Mathf.Clamp01((Time.time - solmaBas) / solma);
        }
    }
}
