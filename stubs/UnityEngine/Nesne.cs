// Unity API'sinin yerine geçen düz kütüphane (stand-in): nesne modeli. Object, GameObject, Component,
// Behaviour, MonoBehaviour ve öznitelikler. Yaşam döngüsü Dongu.cs'tedir. Sahne dosyası, prefab varlığı,
// seri hâle getirme ve editör yoktur: Instantiate nesneyi alanlarıyla birlikte bellekte kopyalar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t2) { m_Type0 = t; m_Type1 = t2; }
        public RequireComponent(Type t, Type t2, Type t3) { m_Type0 = t; m_Type1 = t2; m_Type2 = t3; }
    }
    /// <summary>
    /// The tooltip text is dropped in this stub; Unity's TooltipAttribute keeps it in a tooltip
    /// field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The bounds are dropped in this stub; Unity's RangeAttribute keeps them in its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float en, float ust) { } }

    public class Object
    {
        string ad = "";
        internal bool yokEdildi;

        public virtual string name { get => ad; set => ad = value ?? ""; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.yokEdildi;
        public static bool operator ==(Object a, Object b)
        {
            bool aYok = ReferenceEquals(a, null) || a.yokEdildi, bYok = ReferenceEquals(b, null) || b.yokEdildi;
            if (aYok || bYok) return aYok && bYok;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object n ? this == n : o == null && yokEdildi;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// Varlıkların (mesh, malzeme) kopyası; bileşenler ve GameObject kendi yolundan kopyalanır.
        internal virtual Object Kopya() { var k = (Object)MemberwiseClone(); k.yokEdildi = false; return k; }

        public static void Destroy(Object o) { if (!ReferenceEquals(o, null)) Dongu.YokEt(o); }

        public static T Instantiate<T>(T asil) where T : Object => Kopyala(asil, null, false, null);
        public static T Instantiate<T>(T asil, Transform ust) where T : Object => Kopyala(asil, ust, false, null);
        public static T Instantiate<T>(T asil, Transform ust, bool dunyada) where T : Object => Kopyala(asil, ust, dunyada, null);
        public static T Instantiate<T>(T asil, Vector3 konum, Quaternion donus) where T : Object =>
            Kopyala(asil, null, true, (konum, donus));

        static T Kopyala<T>(T asil, Transform ust, bool dunyada, (Vector3, Quaternion)? poz) where T : Object
        {
            if (!asil) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject kaynak = asil as GameObject ?? (asil as Component)?.gameObject;
            if (kaynak == null)
            {
                var v = asil.Kopya();
                v.name = asil.name + "(Clone)";
                return (T)v;
            }
            var harita = new Dictionary<Object, Object>();
            var k = GameObject.Klonla(kaynak, harita);
            k.name = kaynak.name + "(Clone)";
            var t = k.transform;
            var at = kaynak.transform;
            if (poz != null) { t.SetParent(ust, false); t.position = poz.Value.Item1; t.rotation = poz.Value.Item2; }
            else if (ust == null || dunyada)
            {
                t.localScale = at.lossyScale;
                t.position = at.position; t.rotation = at.rotation;
                if (ust != null) t.SetParent(ust, true);
            }
            else t.SetParent(ust, false);
            GameObject.KlonEtkinlestir(k, kaynak);
            return (T)harita[asil];
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var o in Dongu.Bul(typeof(T), false)) return (T)o;
            return null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sira) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sira);
        /// <summary>
        /// The sort mode is ignored here, so results come in whatever order Dongu.Bul yields them,
        /// even when InstanceID is asked for; Unity sorts by instance ID in that case.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive pasif, FindObjectsSortMode sira) where T : Object
        {
            var l = new List<T>();
            foreach (var o in Dongu.Bul(typeof(T), pasif == FindObjectsInactive.Include)) l.Add((T)o);
            return l.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal Transform tr;
        internal readonly List<Component> bilesenler = new List<Component>();
        bool aktif = true;
        public int layer;
        /// <summary>
        /// tag is a plain field that accepts any string; Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] turler) : this(name, true)
        {
            foreach (var t in turler) AddComponent(t);
        }
        GameObject(string ad, bool kaydet)
        {
            name = ad;
            tr = new Transform { go = this };
            bilesenler.Add(tr);
            Dongu.nesneler.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => aktif;
        public bool activeInHierarchy => aktif && (tr.ust == null || tr.ust.go.activeInHierarchy);

        public void SetActive(bool deger)
        {
            if (aktif == deger) return;
            bool once = activeInHierarchy;
            aktif = deger;
            if (activeInHierarchy != once) Dongu.EtkinlikDegisti(this, !once);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tur)
        {
            if (tur == typeof(Transform)) return tr;
            if (tur == typeof(RectTransform)) { RectYap(); return tr; }
            Gerekenler(tur);
            var b = (Component)Activator.CreateInstance(tur, true);
            b.go = this;
            bilesenler.Add(b);
            b.Eklendi();
            if (b is MonoBehaviour mb) Dongu.Kaydet(mb);
            if (activeInHierarchy) Dongu.Etkinlestir(b);
            return b;
        }

        void Gerekenler(Type tur)
        {
            foreach (RequireComponent r in tur.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
        }

        /// Transform'u RectTransform'a çevirir; Unity'de UI bileşeni eklenince olan budur.
        void RectYap()
        {
            if (tr is RectTransform) return;
            var eski = tr;
            var yeni = new RectTransform { go = this, lp = eski.lp, lr = eski.lr, ls = eski.ls, ust = eski.ust };
            yeni.cocuklar.AddRange(eski.cocuklar);
            foreach (var c in yeni.cocuklar) c.ust = yeni;
            if (eski.ust != null) eski.ust.cocuklar[eski.ust.cocuklar.IndexOf(eski)] = yeni;
            bilesenler[0] = yeni;
            tr = yeni;
            eski.yokEdildi = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type tur)
        {
            foreach (var b in bilesenler) if (!b.yokEdildi && tur.IsInstanceOfType(b)) return b;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var b in bilesenler) if (!b.yokEdildi && b is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool pasifDahil)
        {
            var l = new List<T>();
            Topla(this, pasifDahil, l, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool pasifDahil)
        {
            var l = new List<T>();
            Topla(this, pasifDahil, l, false);
            return l.ToArray();
        }
        static bool Topla<T>(GameObject g, bool pasifDahil, List<T> l, bool ilk)
        {
            if (!pasifDahil && !g.activeInHierarchy) return false;
            foreach (var b in g.bilesenler)
                if (!b.yokEdildi && b is T t) { l.Add(t); if (ilk) return true; }
            foreach (var c in g.tr.cocuklar)
                if (Topla(c.go, pasifDahil, l, ilk) && ilk) return true;
            return false;
        }

        // ---------- Instantiate ----------
        internal static GameObject Klonla(GameObject asil, Dictionary<Object, Object> harita)
        {
            var k = new GameObject(asil.name, true) { layer = asil.layer, tag = asil.tag };
            k.aktif = false;    // kurulurken yaşam döngüsü çalışmasın; KlonEtkinlestir açar
            harita[asil] = k;
            harita[asil.tr] = k.tr;
            if (asil.tr is RectTransform) k.RectYap();
            asil.tr.KopyalaYerel(k.tr);
            foreach (var b in asil.bilesenler)
            {
                if (b is Transform || b.yokEdildi) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and a List or other class instance stays shared with the original. Esle below
                // remaps only Object fields and Object arrays. Unity copies only serialized fields
                // and gives the clone its own copies of them.
                var kb = (Component)b.Kopya();
                kb.go = k;
                kb.Kopyalandi();
                k.bilesenler.Add(kb);
                if (kb is MonoBehaviour mb) Dongu.Kaydet(mb);
                harita[b] = kb;
            }
            foreach (var c in asil.tr.cocuklar)
            {
                var kc = Klonla(c.go, harita);
                kc.tr.ust = k.tr;
                k.tr.cocuklar.Add(kc.tr);
            }
            foreach (var b in k.bilesenler)
                if (b is MonoBehaviour) Esle(b, harita);
            return k;
        }

        /// Kopyalanan betik alanlarındaki, kopyalanan hiyerarşinin içini gösteren başvuruları kopyaya çevirir.
        static void Esle(object o, Dictionary<Object, Object> harita)
        {
            for (var t = o.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        if (f.GetValue(o) is Object v && harita.TryGetValue(v, out var y)) f.SetValue(o, y);
                    }
                    else if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && f.GetValue(o) is Array a)
                    {
                        var b = (Array)a.Clone();
                        for (int i = 0; i < b.Length; i++)
                            if (b.GetValue(i) is Object v && harita.TryGetValue(v, out var y)) b.SetValue(y, i);
                        f.SetValue(o, b);
                    }
                }
        }

        internal static void KlonEtkinlestir(GameObject k, GameObject asil)
        {
            AktifAyarla(k, asil);
            if (k.activeInHierarchy) Dongu.EtkinlikDegisti(k, true);
        }
        static void AktifAyarla(GameObject k, GameObject asil)
        {
            k.aktif = asil.aktif;
            for (int i = 0; i < k.tr.cocuklar.Count; i++) AktifAyarla(k.tr.cocuklar[i].go, asil.tr.cocuklar[i].go);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool pasifDahil) => go.GetComponentInChildren<T>(pasifDahil);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool pasifDahil) => go.GetComponentsInChildren<T>(pasifDahil);

        /// Bileşen bir nesneye eklenince (Awake'ten önce).
        internal virtual void Eklendi() { }
        /// Kopyanın kendine ait kalması gereken durumunu yeniler.
        internal virtual void Kopyalandi() { }
    }

    public class Behaviour : Component
    {
        bool acik = true;
        public bool enabled
        {
            get => acik;
            set
            {
                if (acik == value) return;
                acik = value;
                if (this is MonoBehaviour mb && go.activeInHierarchy) Dongu.AcikDegisti(mb, value);
            }
        }
        public bool isActiveAndEnabled => acik && !yokEdildi && go.activeInHierarchy;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float sure;
        public WaitForSeconds(float seconds) { sure = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour sahip;
        internal readonly Stack<IEnumerator> yigin = new Stack<IEnumerator>();
        internal object bekle;
        internal float zaman;
        internal int kare;
        internal bool bitti;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool uyandi, basladi, kayitli;
        internal Action awake, start, update, lateUpdate, onEnable, onDisable, onDestroy;

        public Coroutine StartCoroutine(IEnumerator e) => Dongu.Baslat(this, e);

        internal override void Kopyalandi()
        {
            uyandi = basladi = kayitli = false;
            awake = start = update = lateUpdate = onEnable = onDisable = onDestroy = null;
        }

        static readonly Dictionary<Type, MethodInfo[]> mesajlar = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] AD = { "Awake", "Start", "Update", "LateUpdate", "OnEnable", "OnDisable", "OnDestroy" };

        /// Unity'nin çağırdığı iletileri (Awake, Update…) adlarından bulup bu örneğe bağlar.
        internal void Bagla()
        {
            MethodInfo[] m;
            if (!mesajlar.TryGetValue(GetType(), out m))
            {
                m = new MethodInfo[AD.Length];
                for (int i = 0; i < AD.Length; i++)
                    for (var t = GetType(); t != null && t != typeof(MonoBehaviour) && m[i] == null; t = t.BaseType)
                        m[i] = t.GetMethod(AD[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, Type.EmptyTypes, null);
                mesajlar[GetType()] = m;
            }
            // Only void methods are bound here, so a Start declared as returning IEnumerator is
            // never called; Unity runs such a Start as a coroutine.
            Action D(MethodInfo mi) => mi == null || mi.ReturnType != typeof(void) ? null : (Action)mi.CreateDelegate(typeof(Action), this);
            awake = D(m[0]); start = D(m[1]); update = D(m[2]); lateUpdate = D(m[3]);
            onEnable = D(m[4]); onDisable = D(m[5]); onDestroy = D(m[6]);
        }
    }
}
