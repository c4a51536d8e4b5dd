// Unity API'sinin yerine geçen düz kütüphane (stand-in): arayüz (UGUI), olaylar ve EventSystem. Bileşenler
// değerlerini tutar, düğme/kaydırıcı/giriş alanı olayları gerçekten çalışır; tepe noktası kirlenen bir
// grafik kare sonunda dörtgeninden yeniden kurulur ve nesnesindeki BaseMeshEffect'ler ona uygulanır.
// Yerleşim, çizim, maskeleme ve fareyle tıklama (işaretçi olayları) yoktur: düğmeye onClick ile basılır.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);

    public class UnityEvent
    {
        readonly List<UnityAction> dinleyici = new List<UnityAction>();
        public void AddListener(UnityAction a) => dinleyici.Add(a);
        public void RemoveListener(UnityAction a) => dinleyici.Remove(a);
        public void Invoke() { foreach (var a in dinleyici.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> dinleyici = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => dinleyici.Add(a);
        public void RemoveListener(UnityAction<T0> a) => dinleyici.Remove(a);
        public void Invoke(T0 d) { foreach (var a in dinleyici.ToArray()) a(d); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class BaseInputModule : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject secili;
        /// <summary>
        /// Only the reference is stored; Unity also sends deselect and select events to the old and
        /// new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject g) => secili = g;
        protected override void OnEnable() { current = this; }
        protected override void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    /// Grafiğin son kurulan tepe noktalarını tutar.
    public sealed class CanvasRenderer : Component
    {
        internal List<UIVertex> koseler = new List<UIVertex>();
        public int vertexCount => koseler.Count;
        internal override void Kopyalandi() { koseler = new List<UIVertex>(koseler); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> kirli = new HashSet<Graphic>();
        Color renk = Color.white;

        public Color color { get => renk; set { renk = value; SetVerticesDirty(); } }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public virtual void SetVerticesDirty() => kirli.Add(this);
        protected override void OnEnable() => SetVerticesDirty();

        /// Kare sonunda kirli grafiklerin dörtgenini kurar, efektleri uygular ve CanvasRenderer'a yazar.
        internal static void Yenile()
        {
            var l = new Graphic[kirli.Count];
            kirli.CopyTo(l);
            foreach (var g in l)
            {
                if (g.yokEdildi) { kirli.Remove(g); continue; }
                if (!g.IsActive()) continue;
                kirli.Remove(g);
                try { g.Kur(); } catch (Exception e) { Dongu.Hata(e); }
            }
        }

        /// <summary>
        /// Every graphic, text and image included, gets the same single quad over its rect in its
        /// colour; Unity builds glyph quads for text and sliced or tiled geometry from the sprite
        /// for images.
        /// </summary>
        void Kur()
        {
            var vh = new VertexHelper();
            var r = rectTransform.rect;
            Color32 c = renk;
            vh.AddVert(new UIVertex { position = new Vector3(r.x, r.y), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.x, r.y + r.height), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.x + r.width, r.y + r.height), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.x + r.width, r.y), color = c });
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
            foreach (var e in GetComponents<BaseMeshEffect>()) e.ModifyMesh(vh);
            var cr = canvasRenderer;
            if (cr) { cr.koseler.Clear(); vh.GetUIVertexStream(cr.koseler); }
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string metin = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
        public string text
        {
            get => metin;
            set { value ??= ""; if (metin == value) return; metin = value; SetVerticesDirty(); }
        }
        /// Yazı tipi ölçümü yok: genişlik boy ve harf sayısından kestirilir.
        public float preferredWidth => metin.Length * fontSize * 0.55f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> koseler = new List<UIVertex>();
        readonly List<int> indeks = new List<int>();
        public int currentVertCount => koseler.Count;
        public void AddVert(UIVertex v) => koseler.Add(v);
        public void AddTriangle(int a, int b, int c) { indeks.Add(a); indeks.Add(b); indeks.Add(c); }
        public void Clear() { koseler.Clear(); indeks.Clear(); }
        public void GetUIVertexStream(List<UIVertex> akis)
        {
            akis.Clear();
            foreach (var i in indeks) akis.Add(koseler[i]);
        }
        public void AddUIVertexTriangleStream(List<UIVertex> akis)
        {
            int b = koseler.Count;
            koseler.AddRange(akis);
            for (int i = 0; i < akis.Count; i++) indeks.Add(b + i);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
        protected override void OnEnable() { GetComponent<Graphic>()?.SetVerticesDirty(); }
        protected override void OnDisable() { GetComponent<Graphic>()?.SetVerticesDirty(); }
    }

    /// Tepe noktalarının kaydırılmış, gölge renginde bir kopyasını altına ekler.
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        /// <summary>
        /// Any distance is kept as set, unlike Unity, which clamps each component to plus or minus
        /// 600.
        /// </summary>
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var l = new List<UIVertex>();
            vh.GetUIVertexStream(l);
            var yeni = new List<UIVertex>();
            foreach (var d in Kaydirmalar()) Kopya(l, yeni, d);
            yeni.AddRange(l);
            vh.Clear(); vh.AddUIVertexTriangleStream(yeni);
        }

        protected virtual Vector2[] Kaydirmalar() => new[] { effectDistance };

        void Kopya(List<UIVertex> l, List<UIVertex> yeni, Vector2 d)
        {
            foreach (var v in l)
            {
                var k = v;
                k.position += new Vector3(d.x, d.y, 0);
                Color c = effectColor;
                c.a *= ((Color)v.color).a;
                k.color = c;
                yeni.Add(k);
            }
        }
    }

    public class Outline : Shadow
    {
        protected override Vector2[] Kaydirmalar()
        {
            var d = effectDistance;
            return new[] { d, new Vector2(d.x, -d.y), new Vector2(-d.x, d.y), -d };
        }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor;
        public float colorMultiplier;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// The target graphic is never tinted from the colors block, unlike Unity's default colour
        /// transition between the normal, highlighted and pressed states.
        /// </summary>
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), colorMultiplier = 1f
        };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : Events.UnityEvent<float> { }

        float deger, en, ust = 1f;
        bool tam;
        /// <summary>
        /// These rects are only stored; Unity moves and stretches them to show the current value
        /// and direction.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        /// <summary>
        /// Re-clamping after a range change is silent here, while Unity's setters send
        /// onValueChanged when the clamped value differs.
        /// </summary>
        public float minValue { get => en; set { en = value; deger = Sinirla(deger); } }
        public float maxValue { get => ust; set { ust = value; deger = Sinirla(deger); } }
        public bool wholeNumbers { get => tam; set { tam = value; deger = Sinirla(deger); } }
        /// Aralığa kelepçeler, tam sayı kipinde yuvarlar; değer değişirse onValueChanged çalışır.
        public float value { get => deger; set => Ayarla(value, true); }
        public void SetValueWithoutNotify(float d) => Ayarla(d, false);

        float Sinirla(float d)
        {
            d = Mathf.Clamp(d, en, ust);
            return tam ? Mathf.Round(d) : d;
        }
        void Ayarla(float d, bool bildir)
        {
            d = Sinirla(d);
            if (d == deger) return;
            deger = d;
            if (bildir) onValueChanged.Invoke(d);
        }
    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class SubmitEvent : Events.UnityEvent<string> { }
        public class OnChangeEvent : Events.UnityEvent<string> { }

        string metin = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public Color caretColor { get; set; }
        public Color selectionColor { get; set; }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        /// Klavye odağı yok: alan hiç odakta değildir.
        public bool isFocused => false;

        /// Unity'deki gibi: tek satırda satır sonları atılır, her harf onValidateInput'tan geçer,
        /// characterLimit uygulanır.
        public string text { get => metin; set => Ayarla(value, true); }
        public void SetTextWithoutNotify(string d) => Ayarla(d, false);

        void Ayarla(string d, bool bildir)
        {
            d ??= "";
            if (lineType == LineType.SingleLine) d = d.Replace("\n", "").Replace("\r", "");
            if (onValidateInput != null)
            {
                var s = new System.Text.StringBuilder();
                foreach (char c in d)
                {
                    char k = onValidateInput(s.ToString(), s.Length, c);
                    if (k != '\0') s.Append(k);
                }
                d = s.ToString();
            }
            if (characterLimit > 0 && d.Length > characterLimit) d = d.Substring(0, characterLimit);
            if (metin == d) return;
            metin = d;
            if (textComponent) textComponent.text = d;
            if (placeholder) placeholder.enabled = d.Length == 0;
            if (bildir) onValueChanged.Invoke(d);
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        /// <summary>
        /// No scale factor is applied, so the root canvas rect stays at the screen size whatever
        /// the mode, while Unity's ScaleWithScreenSize resizes it toward the reference resolution.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
