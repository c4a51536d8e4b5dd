// Unity API'sinin yerine geçen düz kütüphane (stand-in): mesh, renderer, malzeme, doku, sprite, ışık,
// kamera, animasyon ve ekran görüntüsü. Hiçbir şey çizilmez: renderer'lar değerleri ve sınırları tutar,
// ekran görüntüsü ekran boyunda (1080×1920 × katsayı) boş bir resimdir. Doku pikselleri gerçektir; PNG/JPEG
// yazma ve okuma SkiaSharp ile yapılır. Animasyon klipleri oynatılmaz, yalnızca durumları tutulur.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum LineTextureMode { Stretch, Tile }
    public enum LineAlignment { View, TransformZ }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }
    public enum WrapMode { Once = 1, Loop = 2, Default = 0 }

    public sealed class Mesh : Object
    {
        Vector3[] ver = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] ucgen = new int[0];

        public Vector3[] vertices { get => (Vector3[])ver.Clone(); set { ver = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])ucgen.Clone(); set { ucgen = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get; set; }
        internal Vector3[] Koseler => ver;
        internal int[] Ucgenler => ucgen;

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (ver.Length == 0) { bounds = default; return; }
            var b = new Bounds(ver[0], Vector3.zero);
            foreach (var v in ver) b.Encapsulate(v);
            bounds = b;
        }

        /// Normaller yalnız çizimde kullanılır; çizim olmadığından hesaplanmaz.
        public void RecalculateNormals() { }

        internal override Object Kopya()
        {
            var k = (Mesh)base.Kopya();
            k.ver = (Vector3[])ver.Clone(); k.uvs = (Vector2[])uvs.Clone(); k.ucgen = (int[])ucgen.Clone();
            return k;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> kimlik = new Dictionary<string, int>();
        /// <summary>
        /// Any name gives a new Shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string ad) => new Shader { name = ad };
        public static int PropertyToID(string ad)
        {
            if (!kimlik.TryGetValue(ad, out int i)) kimlik[ad] = i = kimlik.Count + 1;
            return i;
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Only texture offsets are stored, while Unity's Material also keeps colors, textures and
        /// other properties, which this stub drops.
        /// </summary>
        Dictionary<int, Vector2> kayma = new Dictionary<int, Vector2>();
        public Material(Shader s) { name = s ? s.name : ""; }
        public Material(Material m) { name = m.name; kayma = new Dictionary<int, Vector2>(m.kayma); }
        public void SetTextureOffset(int ad, Vector2 d) => kayma[ad] = d;
        public Vector2 GetTextureOffset(int ad) => kayma.TryGetValue(ad, out var d) ? d : Vector2.zero;
        internal override Object Kopya() => new Material(this);
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        Material ortak, kendi;
        public Material sharedMaterial { get => ortak; set { ortak = value; kendi = null; } }
        /// Unity'deki gibi ilk okunuşta bu renderer'a özel bir kopya yapılır.
        public Material material
        {
            get
            {
                if (!kendi)
                {
                    kendi = ortak ? new Material(ortak) { name = ortak.name + " (Instance)" } : new Material(Shader.Find("Standard"));
                    ortak = kendi;
                }
                return kendi;
            }
            set { ortak = kendi = value; }
        }
        internal override void Kopyalandi() { if (kendi) ortak = kendi = new Material(kendi); }

        /// Dünyadaki sınır kutusu; mesh'i olmayan renderer'da nesnenin konumunda sıfır boyutlu.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal static Bounds Dunyada(Transform t, Bounds yb)
        {
            var m = t.Dunya;
            Bounds b = default;
            for (int i = 0; i < 8; i++)
            {
                var k = yb.center + Vector3.Scale(yb.extents, new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1));
                var p = m.Nokta(k);
                if (i == 0) b = new Bounds(p, Vector3.zero); else b.Encapsulate(p);
            }
            return b;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                return mf && mf.sharedMesh ? Dunyada(transform, mf.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] noktalar = new Vector3[0];
        public int positionCount { get => noktalar.Length; set => Array.Resize(ref noktalar, Math.Max(0, value)); }
        public void SetPosition(int i, Vector3 p) => noktalar[i] = p;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public int numCapVertices { get; set; }
        internal override void Kopyalandi() { base.Kopyalandi(); noktalar = (Vector3[])noktalar.Clone(); }
        public override Bounds bounds
        {
            get
            {
                if (noktalar.Length == 0) return base.bounds;
                var b = new Bounds(noktalar[0], Vector3.zero);
                foreach (var p in noktalar) b.Encapsulate(p);
                return b;
            }
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// "MainCamera" etiketli, etkin ilk kamera.
        public static Camera main
        {
            get
            {
                foreach (var o in Dongu.Bul(typeof(Camera), false))
                {
                    var k = (Camera)o;
                    if (k.enabled && k.tag == "MainCamera") return k;
                }
                return null;
            }
        }

        /// Perspektif iz düşümü: piksel x, y ve kameradan uzaklık z.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var y = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), en = (float)Screen.width / Screen.height;
            float z = Mathf.Abs(y.z) < 1e-6f ? 1e-6f : y.z;
            return new Vector3((y.x / (z * t * en) + 1) * 0.5f * Screen.width, (y.y / (z * t) + 1) * 0.5f * Screen.height, y.z);
        }
    }

    public sealed class Font : Object { }

    public static class Resources
    {
        static Font gomulu;
        /// Oyunun kendi kaynak dosyaları yoktur: her yükleme boş döner ve oyun gömülü yazı tipine düşer.
        public static T Load<T>(string yol) where T : Object => null;
        public static T GetBuiltinResource<T>(string yol) where T : Object
        {
            // Any path gives the same Font, named after the first path asked for, while Unity
            // returns null for an unknown built-in name.
            if (typeof(T) != typeof(Font)) return null;
            if (!gomulu) gomulu = new Font { name = Path.GetFileNameWithoutExtension(yol) };
            return (T)(Object)gomulu;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// Pikseller alttan üste satır satır durur (Unity'deki gibi).
    public sealed class Texture2D : Texture
    {
        Color32[] piksel;

        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip arguments are ignored, and pixels are always held as Color32 with no
        /// mip levels.
        /// </summary>
        public Texture2D(int w, int h, TextureFormat bicim, bool mip)
        {
            width = w; height = h;
            piksel = new Color32[w * h];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) piksel[y * width + x] = c;
        }
        /// <summary>
        /// Apply does nothing here because there is no GPU copy to upload, and SetPixel has already
        /// changed the stored pixels.
        /// </summary>
        public void Apply() { }

        internal void Doldur(Color32 c) => Array.Fill(piksel, c);

        SKBitmap Bitmap()
        {
            var bm = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            var kaynak = MemoryMarshal.AsBytes(piksel.AsSpan());
            var tum = new byte[kaynak.Length];
            for (int y = 0; y < height; y++)
                kaynak.Slice((height - 1 - y) * width * 4, width * 4).CopyTo(tum.AsSpan(y * width * 4));
            Marshal.Copy(tum, 0, bm.GetPixels(), tum.Length);
            return bm;
        }

        byte[] Kodla(SKEncodedImageFormat bicim, int kalite)
        {
            using var bm = Bitmap();
            using var veri = bm.Encode(bicim, kalite);
            return veri.ToArray();
        }
        public byte[] EncodeToPNG() => Kodla(SKEncodedImageFormat.Png, 100);
        public byte[] EncodeToJPG(int kalite = 75) => Kodla(SKEncodedImageFormat.Jpeg, kalite);

        /// PNG ya da JPEG okur, dokunun boyunu resme uydurur; çözülemezse false.
        public bool LoadImage(byte[] veri)
        {
            using var ham = veri == null ? null : SKBitmap.Decode(veri);
            if (ham == null) return false;
            using var bm = ham.Copy(SKColorType.Rgba8888) ?? ham;
            width = bm.Width; height = bm.Height;
            piksel = new Color32[width * height];
            var baytlar = bm.Bytes;
            var hedef = MemoryMarshal.AsBytes(piksel.AsSpan());
            for (int y = 0; y < height; y++)
                baytlar.AsSpan(y * width * 4, width * 4).CopyTo(hedef.Slice((height - 1 - y) * width * 4));
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => Create(t, r, pivot, 100f, 0, SpriteMeshType.Tight, default);
        /// <summary>
        /// The pixels-per-unit, extrude and mesh type arguments are ignored. The pivot keeps the
        /// normalized value passed in, while Unity's Sprite.pivot is in pixels.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float piksel, uint tasma, SpriteMeshType tur, Vector4 kenar) =>
            new Sprite { texture = t, rect = r, pivot = pivot, border = kenar, name = t ? t.name : "" };
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// CaptureScreenshot writes its file at once during the call, while Unity writes the
        /// screenshot at the end of the frame.
        /// </summary>
        static Texture2D Bos(int kat)
        {
            kat = Math.Max(1, kat);
            var t = new Texture2D(Screen.width * kat, Screen.height * kat);
            t.Doldur(new Color32(0, 0, 0, 255));
            return t;
        }
        /// Çizim olmadığından görüntü boştur; dosya yine ekran boyunda yazılır.
        public static void CaptureScreenshot(string dosya, int kat = 1) => File.WriteAllBytes(dosya, Bos(kat).EncodeToPNG());
        public static Texture2D CaptureScreenshotAsTexture(int kat = 1) => Bos(kat);
    }

    public sealed class AnimationClip : Object
    {
        /// Eğrisiz bir klip: süresi sıfırdır.
        public float length => 0f;
    }

    public sealed class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f, time;
        public bool oynuyor;
    }

    public sealed class Animation : Behaviour
    {
        Dictionary<string, AnimationState> durum = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public void AddClip(AnimationClip c, string ad) => durum[ad] = new AnimationState { name = ad, clip = c };
        public AnimationState this[string ad] => durum.TryGetValue(ad, out var d) ? d : null;
        public bool Play(string ad)
        {
            if (!durum.TryGetValue(ad, out var d)) return false;
            foreach (var x in durum.Values) x.oynuyor = false;
            d.oynuyor = true;
            return true;
        }
        internal override void Kopyalandi()
        {
            var y = new Dictionary<string, AnimationState>();
            foreach (var kv in durum) y[kv.Key] = new AnimationState { name = kv.Value.name, clip = kv.Value.clip, speed = kv.Value.speed, time = kv.Value.time };
            durum = y;
        }
    }
}
