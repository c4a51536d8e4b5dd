// Unity API'sinin yerine geçen düz kütüphane (stand-in): Transform ve RectTransform. Ebeveyn/çocuk
// hiyerarşisi, yerel ve dünya konumu, dönüş, ölçek ve dönüşümler gerçekten hesaplanır; RectTransform
// değerleri tutar, yerleşim (layout) hesabı yapmaz.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform ust;
        internal readonly List<Transform> cocuklar = new List<Transform>();

        internal Transform() { }

        internal Matris Dunya => ust == null ? Matris.TRS(lp, lr, ls) : ust.Dunya * Matris.TRS(lp, lr, ls);

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => ust == null ? lp : ust.Dunya.Nokta(lp);
            set => lp = ust == null ? value : ust.Dunya.Ters().Nokta(value);
        }
        public Quaternion rotation
        {
            get => ust == null ? lr : ust.rotation * lr;
            set => lr = ust == null ? value : Quaternion.Inverse(ust.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => ust == null ? ls : Vector3.Scale(ust.lossyScale, ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => Dunya.Nokta(p);
        public Vector3 InverseTransformPoint(Vector3 p) => Dunya.Ters().Nokta(p);
        public Vector3 InverseTransformVector(Vector3 v) => Dunya.Ters().Yon(v);
        public Vector3 InverseTransformDirection(Vector3 v) => Quaternion.Inverse(rotation) * v;

        public void Rotate(Vector3 euler, Space uzay = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (uzay == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space uzay = Space.Self) => Rotate(new Vector3(x, y, z), uzay);
        public void Rotate(Vector3 eksen, float aci, Space uzay = Space.Self)
        {
            if (uzay == Space.Self) lr = lr * Quaternion.AngleAxis(aci, eksen);
            else rotation = Quaternion.AngleAxis(aci, eksen) * rotation;
        }

        public Transform parent { get => ust; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool dunyaKalsin)
        {
            // A descendant of this transform is not rejected as the new parent, unlike Unity,
            // which refuses it.
            if (p == this || ReferenceEquals(p, ust)) return;
            Vector3 dp = position, ds = lossyScale; Quaternion dr = rotation;
            bool once = go.activeInHierarchy;
            ust?.cocuklar.Remove(this);
            ust = p;
            p?.cocuklar.Add(this);
            if (dunyaKalsin)
            {
                position = dp; rotation = dr;
                var us = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Bol(ds.x, us.x), Bol(ds.y, us.y), Bol(ds.z, us.z));
            }
            if (go.activeInHierarchy != once) Dongu.EtkinlikDegisti(go, !once);
        }
        static float Bol(float a, float b) => b == 0 ? a : a / b;

        internal void KopyalaYerel(Transform k)
        {
            k.lp = lp; k.lr = lr; k.ls = ls;
            if (this is RectTransform r && k is RectTransform kr) r.KopyalaRect(kr);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetSiblingIndex(int i)
        {
            // A root transform keeps its place here, unlike Unity, where root objects also have an
            // order in the scene that this call changes.
            if (ust == null) return;
            ust.cocuklar.Remove(this);
            ust.cocuklar.Insert(Mathf.Clamp(i, 0, ust.cocuklar.Count), this);
        }

        /// Adı verilen çocuğu bulur; "a/b" biçiminde yol da olur.
        public Transform Find(string ad)
        {
            Transform t = this;
            foreach (var p in ad.Split('/'))
            {
                Transform b = null;
                foreach (var c in t.cocuklar) if (c.name == p) { b = c; break; }
                if (b == null) return null;
                t = b;
            }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Carp(sizeDelta, pivot);
            set
            {
                Vector2 f = value - offsetMin;
                sizeDelta -= f;
                anchoredPosition += Carp(f, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Carp(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 f = value - offsetMax;
                sizeDelta += f;
                anchoredPosition += Carp(f, pivot);
            }
        }

        /// Dikdörtgenin boyu: çapalar arası ebeveyn payı artı sizeDelta; kök tuval ekran boyundadır.
        public Rect rect
        {
            get
            {
                Vector2 eb = ust is RectTransform u ? new Vector2(u.rect.width, u.rect.height) : new Vector2(Screen.width, Screen.height);
                Vector2 b = sizeDelta + Carp(anchorMax - anchorMin, eb);
                return new Rect(-pivot.x * b.x, -pivot.y * b.y, b.x, b.y);
            }
        }

        static Vector2 Carp(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        internal void KopyalaRect(RectTransform k)
        {
            k.anchorMin = anchorMin; k.anchorMax = anchorMax; k.pivot = pivot;
            k.anchoredPosition = anchoredPosition; k.sizeDelta = sizeDelta;
        }
    }
}
