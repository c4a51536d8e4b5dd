// Unity API'sinin yerine geçen düz kütüphane (stand-in): ışın sorguları ve karakter denetleyicisi.
// Raycast ve RaycastAll etkin MeshCollider'ların üçgenlerine çarpar (katman maskesiyle); CharacterController
// nesneyi taşır (konumu ayak ucudur), aşağı doğru harekette bir çarpıştırıcının üstünde durur ve yana
// harekette basamaktan yüksek bir çarpıştırıcıya yarıçapı (Unity'nin varsayılanı 0.5) kadar yaklaşıp durur.
// Katı cisim fiziği, tetikler ve kapsül sorguları yoktur.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// The normal is internal in this stub, while Unity's RaycastHit exposes normal publicly,
        /// so game code cannot read it here.
        /// </summary>
        internal Vector3 normal { get; set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Only MeshCollider overrides this, so raycasts in this stub never hit any other collider,
        /// including a CharacterController. Unity's raycasts hit every enabled collider type.
        /// </summary>
        internal virtual bool Carp(Vector3 bas, Vector3 yon, float uzaklik, out RaycastHit h) { h = default; return false; }
    }

    public sealed class MeshCollider : Collider
    {
        // Kenar payı: komşu üçgenlerin ortak kenarına düşen ışın ikisinin arasından kaçmasın.
        const float KENAR = 1e-5f;
        Mesh mesh;
        Vector3[] ver = new Vector3[0];
        int[] ucgen = new int[0];
        Bounds kutu;

        /// Atanınca mesh o anki hâliyle pişirilir (Unity'deki gibi); sonraki değişiklikler yeniden atamayla gelir.
        public Mesh sharedMesh
        {
            get => mesh;
            set
            {
                mesh = value;
                ver = value ? value.vertices : new Vector3[0];
                ucgen = value ? value.triangles : new int[0];
                kutu = value ? value.bounds : default;
            }
        }

        internal override bool Carp(Vector3 bas, Vector3 yon, float uzaklik, out RaycastHit h)
        {
            h = default;
            if (ucgen.Length == 0) return false;
            var m = transform.Dunya;
            var ters = m.Ters();
            Vector3 o = ters.Nokta(bas), d = ters.Yon(yon * uzaklik);
            if (!KutuyaDeger(o, d)) return false;
            float enIyi = float.MaxValue; int bulunan = -1;
            for (int i = 0; i + 2 < ucgen.Length; i += 3)
            {
                Vector3 a = ver[ucgen[i]], b = ver[ucgen[i + 1]], c = ver[ucgen[i + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-12f) continue;   // yalnız ön yüzler (arka yüze ışın çarpmaz)
                float k = 1f / det;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) * k;
                if (u < -KENAR || u > 1 + KENAR) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * k;
                if (v < -KENAR || u + v > 1 + KENAR) continue;
                float t = Vector3.Dot(e2, q) * k;
                if (t < 0 || t > 1 || t >= enIyi) continue;
                enIyi = t; bulunan = i;
            }
            if (bulunan < 0) return false;
            var nokta = m.Nokta(o + d * enIyi);
            Vector3 na = m.Nokta(ver[ucgen[bulunan]]);
            var normal = Vector3.Cross(m.Nokta(ver[ucgen[bulunan + 1]]) - na, m.Nokta(ver[ucgen[bulunan + 2]]) - na).normalized;
            h = new RaycastHit { point = nokta, distance = Vector3.Distance(bas, nokta), collider = this, normal = normal };
            return true;
        }

        bool KutuyaDeger(Vector3 o, Vector3 d)
        {
            float t0 = 0, t1 = 1;
            Vector3 en = kutu.min - Vector3.one * 1e-4f, ust = kutu.max + Vector3.one * 1e-4f;
            for (int e = 0; e < 3; e++)
            {
                float oo = e == 0 ? o.x : e == 1 ? o.y : o.z, dd = e == 0 ? d.x : e == 1 ? d.y : d.z;
                float a = e == 0 ? en.x : e == 1 ? en.y : en.z, b = e == 0 ? ust.x : e == 1 ? ust.y : ust.z;
                if (Math.Abs(dd) < 1e-12f) { if (oo < a || oo > b) return false; continue; }
                float ta = (a - oo) / dd, tb = (b - oo) / dd;
                if (ta > tb) (ta, tb) = (tb, ta);
                t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
                if (t0 > t1) return false;
            }
            return true;
        }
    }

    /// Konumu ayak ucudur. Yana harekette basamak yüksekliğinden ileri ışın atar; bir çarpıştırıcıya
    /// değerse yüzeyinden yarıçap kadar geride durur. Aşağı harekette ayağın biraz üstünden aşağı ışın
    /// atar; bir çarpıştırıcıya değerse orada durur ve isGrounded olur.
    public sealed class CharacterController : Collider
    {
        const float BASAMAK = 0.5f;
        // Unity'nin varsayılan yarıçapı; oyun başkasını vermiyor.
        const float YARICAP = 0.5f;
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Unity's Move sweeps a capsule, slides along surfaces and returns CollisionFlags. This
        /// stub returns nothing and uses only the two rays below, so isGrounded can become true
        /// only when the move has no upward part.
        /// </summary>
        public void Move(Vector3 hareket)
        {
            var t = transform;
            Vector3 p = t.position + hareket;
            isGrounded = false;
            var yatay = new Vector3(hareket.x, 0, hareket.z);
            if (yatay.sqrMagnitude > 1e-10f && Physics.Raycast(t.position + Vector3.up * BASAMAK, yatay, out var d,
                    yatay.magnitude + YARICAP, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                var n = new Vector3(d.normal.x, 0, d.normal.z).normalized;
                float pay = YARICAP - Vector3.Dot(p - d.point, n);
                if (pay > 0) p += n * pay;
            }
            if (hareket.y <= 0 && Physics.Raycast(new Vector3(p.x, t.position.y + BASAMAK, p.z), Vector3.down, out var h,
                    BASAMAK - hareket.y + 0.01f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                p.y = h.point.y;
                isGrounded = true;
            }
            t.position = p;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        /// <summary>
        /// The trigger argument is passed on but never read, since this stub has no triggers. In
        /// Unity it decides whether trigger colliders are hit.
        /// </summary>
        public static bool Raycast(Vector3 bas, Vector3 yon, out RaycastHit h, float uzaklik = float.PositiveInfinity,
            int maske = DefaultRaycastLayers, QueryTriggerInteraction tetik = QueryTriggerInteraction.UseGlobal)
        {
            h = default;
            bool var = false;
            foreach (var x in Hepsi(bas, yon, uzaklik, maske))
                if (!var || x.distance < h.distance) { h = x; var = true; }
            return var;
        }

        public static bool Raycast(Ray r, out RaycastHit h, float uzaklik = float.PositiveInfinity,
            int maske = DefaultRaycastLayers, QueryTriggerInteraction tetik = QueryTriggerInteraction.UseGlobal) =>
            Raycast(r.origin, r.direction, out h, uzaklik, maske, tetik);

        public static RaycastHit[] RaycastAll(Vector3 bas, Vector3 yon, float uzaklik = float.PositiveInfinity,
            int maske = DefaultRaycastLayers, QueryTriggerInteraction tetik = QueryTriggerInteraction.UseGlobal) =>
            new List<RaycastHit>(Hepsi(bas, yon, uzaklik, maske)).ToArray();

        static IEnumerable<RaycastHit> Hepsi(Vector3 bas, Vector3 yon, float uzaklik, int maske)
        {
            yon = yon.normalized;
            // An infinite distance is cut to 100000 units here, while Unity tests without a limit.
            if (float.IsInfinity(uzaklik)) uzaklik = 1e5f;
            foreach (var o in Dongu.Bul(typeof(Collider), false))
            {
                var c = (Collider)o;
                if (!c.enabled || (maske & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Carp(bas, yon, uzaklik, out var h)) yield return h;
            }
        }
    }
}
