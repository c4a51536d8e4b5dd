// Unity API'sinin yerine geçen düz kütüphane (stand-in): vektörler, dörtlükler, renk, Mathf, Random.
// Unity'nin hesapladığı gibi hesaplar; Random'ın sayı dizisi ve PerlinNoise'un tam değerleri Unity'ninkiyle
// bire bir aynı değildir.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public void Normalize() { this = normalized; }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector3 ClampMagnitude(Vector3 v, float en)
        {
            float m2 = v.sqrMagnitude;
            return m2 > en * en ? v / (float)Math.Sqrt(m2) * en : v;
        }
        public static Vector3 MoveTowards(Vector3 a, Vector3 b, float adim)
        {
            Vector3 d = b - a;
            float m2 = d.sqrMagnitude;
            if (m2 == 0 || (adim >= 0 && m2 <= adim * adim)) return b;
            return a + d / (float)Math.Sqrt(m2) * adim;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
        }

        /// Unity'nin sırası: önce z, sonra x, en son y ekseni çevresinde.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public static Quaternion AngleAxis(float aci, Vector3 eksen)
        {
            eksen = eksen.normalized;
            if (eksen.sqrMagnitude == 0) return identity;
            double y = aci * Math.PI / 360.0;
            float s = (float)Math.Sin(y);
            return new Quaternion(eksen.x * s, eksen.y * s, eksen.z * s, (float)Math.Cos(y));
        }

        public static Quaternion LookRotation(Vector3 ileri) => LookRotation(ileri, Vector3.up);
        public static Quaternion LookRotation(Vector3 ileri, Vector3 yukari)
        {
            Vector3 z = ileri.normalized;
            // A zero forward vector returns identity here without any message; Unity also returns
            // identity, but logs that the look rotation viewing vector is zero.
            if (z.sqrMagnitude == 0) return identity;
            Vector3 x = Vector3.Cross(yukari, z);
            if (x.sqrMagnitude < 1e-12f) x = Vector3.Cross(Math.Abs(z.y) < 0.9f ? Vector3.up : Vector3.right, z);
            x = x.normalized;
            Vector3 y = Vector3.Cross(z, x);
            return Matristen(x.x, y.x, z.x, x.y, y.y, z.y, x.z, y.z, z.z);
        }

        static Quaternion Matristen(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            float iz = m00 + m11 + m22;
            Quaternion q;
            if (iz > 0)
            {
                float s = (float)Math.Sqrt(iz + 1) * 2;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(Dot(q, q));
            return m < 1e-9f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Inverse(Quaternion q)
        {
            float n = Dot(q, q);
            return n < 1e-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float c = Dot(a, b);
            if (c < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); c = -c; }
            float ka, kb;
            if (c > 0.9995f) { ka = 1 - t; kb = t; }
            else
            {
                double th = Math.Acos(c), s = Math.Sin(th);
                ka = (float)(Math.Sin((1 - t) * th) / s);
                kb = (float)(Math.Sin(t * th) / s);
            }
            return Normalize(new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb));
        }

        public Vector3 eulerAngles
        {
            get
            {
                float m12 = 2 * (y * z - w * x);
                float xr = (float)Math.Asin(Mathf.Clamp(-m12, -1, 1));
                float yr, zr;
                if (Math.Abs(m12) < 0.9999f)
                {
                    yr = (float)Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                    zr = (float)Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                }
                else
                {
                    yr = (float)Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                    zr = 0;
                }
                return new Vector3(Aci(xr), Aci(yr), Aci(zr));
            }
        }
        static float Aci(float r) => Mathf.Repeat(r * Mathf.Rad2Deg, 360f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }

    /// Dünya dönüşümü için afin matris (3x3 + öteleme); Transform kullanır.
    internal struct Matris
    {
        public float a, b, c, d, e, f, g, h, i;   // satır satır 3x3
        public Vector3 t;

        public static Matris TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0, 0), y = q * new Vector3(0, s.y, 0), z = q * new Vector3(0, 0, s.z);
            return new Matris { a = x.x, b = y.x, c = z.x, d = x.y, e = y.y, f = z.y, g = x.z, h = y.z, i = z.z, t = p };
        }

        public static Matris operator *(Matris m, Matris n) => new Matris
        {
            a = m.a * n.a + m.b * n.d + m.c * n.g, b = m.a * n.b + m.b * n.e + m.c * n.h, c = m.a * n.c + m.b * n.f + m.c * n.i,
            d = m.d * n.a + m.e * n.d + m.f * n.g, e = m.d * n.b + m.e * n.e + m.f * n.h, f = m.d * n.c + m.e * n.f + m.f * n.i,
            g = m.g * n.a + m.h * n.d + m.i * n.g, h = m.g * n.b + m.h * n.e + m.i * n.h, i = m.g * n.c + m.h * n.f + m.i * n.i,
            t = m.Nokta(n.t)
        };

        public Vector3 Yon(Vector3 v) => new Vector3(a * v.x + b * v.y + c * v.z, d * v.x + e * v.y + f * v.z, g * v.x + h * v.y + i * v.z);
        public Vector3 Nokta(Vector3 v) => Yon(v) + t;

        public Matris Ters()
        {
            float det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
            if (Math.Abs(det) < 1e-20f) return new Matris { a = 0, e = 0, i = 0, t = Vector3.zero };
            float k = 1f / det;
            var r = new Matris
            {
                a = (e * i - f * h) * k, b = (c * h - b * i) * k, c = (b * f - c * e) * k,
                d = (f * g - d * i) * k, e = (a * i - c * g) * k, f = (c * d - a * f) * k,
                g = (d * h - e * g) * k, h = (b * g - a * h) * k, i = (a * e - b * d) * k
            };
            r.t = -r.Yon(t);
            return r;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float en, float ust) => v < en ? en : v > ust ? ust : v;
        public static int Clamp(int v, int en, int ust) => v < en ? en : v > ust ? ust : v;
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>
        /// Math.Sign gives 0 when a equals b, where Unity's Mathf.Sign gives 1. So with equal
        /// inputs and a negative adim this returns a, while Unity returns a + adim.
        /// </summary>
        public static float MoveTowards(float a, float b, float adim) => Math.Abs(b - a) <= adim ? b : a + Math.Sign(b - a) * adim;
        public static float SmoothStep(float a, float b, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return b * t + a * (1f - t);
        }
        public static float Repeat(float t, float boy) => Clamp(t - Floor(t / boy) * boy, 0f, boy);
        public static float DeltaAngle(float a, float b)
        {
            float d = Repeat(b - a, 360f);
            return d > 180f ? d - 360f : d;
        }
        public static float MoveTowardsAngle(float a, float b, float adim)
        {
            float d = DeltaAngle(a, b);
            if (-adim < d && d < adim) return b;
            return MoveTowards(a, a + d, adim);
        }

        // Klasik Perlin gürültüsü, 0–1 arasına taşınmış.
        static readonly int[] P = Karisim();
        static int[] Karisim()
        {
            var r = new System.Random(0);
            var p = new int[512];
            for (int k = 0; k < 256; k++) p[k] = k;
            for (int k = 255; k > 0; k--) { int j = r.Next(k + 1); (p[k], p[j]) = (p[j], p[k]); }
            for (int k = 0; k < 256; k++) p[256 + k] = p[k];
            return p;
        }
        static float Yumusat(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float Egim(int h, float x, float y)
        {
            switch (h & 3) { case 0: return x + y; case 1: return -x + y; case 2: return x - y; default: return -x - y; }
        }
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)Math.Floor(x) & 255, yi = (int)Math.Floor(y) & 255;
            float xf = x - (float)Math.Floor(x), yf = y - (float)Math.Floor(y);
            float u = Yumusat(xf), v = Yumusat(yf);
            int aa = P[P[xi] + yi], ab = P[P[xi] + yi + 1], ba = P[P[xi + 1] + yi], bb = P[P[xi + 1] + yi + 1];
            float x1 = Lerp0(Egim(aa, xf, yf), Egim(ba, xf - 1, yf), u);
            float x2 = Lerp0(Egim(ab, xf, yf - 1), Egim(bb, xf - 1, yf - 1), u);
            return Clamp01((Lerp0(x1, x2, v) + 1f) * 0.5f);
        }
        static float Lerp0(float a, float b, float t) => a + (b - a) * t;
    }

    public static class Random
    {
        static readonly System.Random r = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so this value lies in [0, 1) here; Unity's Random.value can
        /// also return exactly 1.
        /// </summary>
        public static float value => (float)r.NextDouble();
        /// <summary>
        /// The float overload never returns ust here, because NextDouble stays below 1; Unity's
        /// float Range includes its maximum.
        /// </summary>
        public static float Range(float en, float ust) => en + (float)r.NextDouble() * (ust - en);
        public static int Range(int en, int ust) => en >= ust ? en : r.Next(en, ust);
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2 * Mathf.PI), s = Mathf.Sqrt(1 - z * z);
                return new Vector3(s * Mathf.Cos(a), s * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(r.NextDouble());
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2 * Mathf.PI), m = Mathf.Sqrt((float)r.NextDouble()); return new Vector2(Mathf.Cos(a) * m, Mathf.Sin(a) * m); }
        }
        public static Quaternion rotation
        {
            get
            {
                double u1 = r.NextDouble(), u2 = r.NextDouble() * 2 * Math.PI, u3 = r.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static Color operator *(Color c, Color d) => new Color(c.r * d.r, c.g * d.g, c.b * d.b, c.a * d.a);
        public static implicit operator Color32(Color c) => new Color32(
            (byte)Math.Round(Mathf.Clamp01(c.r) * 255), (byte)Math.Round(Mathf.Clamp01(c.g) * 255),
            (byte)Math.Round(Mathf.Clamp01(c.b) * 255), (byte)Math.Round(Mathf.Clamp01(c.a) * 255));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 merkez, Vector3 boyut) { center = merkez; extents = boyut * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void SetMinMax(Vector3 en, Vector3 ust) { extents = (ust - en) * 0.5f; center = en + extents; }
        public void Encapsulate(Vector3 p)
        {
            Vector3 a = min, b = max;
            SetMinMax(new Vector3(Math.Min(a.x, p.x), Math.Min(a.y, p.y), Math.Min(a.z, p.z)),
                      new Vector3(Math.Max(b.x, p.x), Math.Max(b.y, p.y), Math.Max(b.z, p.z)));
        }
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 baslangic, Vector3 yon) { origin = baslangic; direction = yon.normalized; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
    }
}
