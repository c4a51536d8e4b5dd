/*
 * Data types for viewer events and status, plus two helpers. KKAyar maps a gift to an action and
 * an action to a strength using the server settings. KKJson turns JSON text into plain dictionary
 * and list trees and reads values with fallbacks, so missing or mistyped fields never throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace ObneRex
{
    /// Yayındaki bir izleyici.
    public class KKKisi
    {
        public string Id, Ad, Avatar;
    }

    /// Canlı akıştan (ya da demodan) gelen olay: "chat" ya da "gift".
    public class KKOlay
    {
        public string Tur, Metin, Aksiyon, HediyeAd, HediyeResim;
        public KKKisi Kisi;
        /// <summary>
        /// A single gift or a chat message counts as 1 unless the stream says otherwise.
        /// </summary>
        public int Adet = 1;
    }

    /// Bağlantının durum şeridinde görünen hâli; Ok olanlar kısa süre sonra kalkar.
    public class KKDurum
    {
        public string Metin;
        public bool Ok;
    }

    /// Sunucunun bir oyun koduna kararı; Ag: sunucuya ulaşılamadı.
    public class KKKodSonucu
    {
        public bool Gecerli, Demo, Ag;
        public string Neden;
    }

    /// Yayıncının ayarları: hediye → eylem eşlemesi ve eylem güçleri.
    public static class KKAyar
    {
        /// Hediyenin ayarlarda atandığı eylem (ad büyük/küçük harf ve boşluk gözetmez); yoksa null.
        public static string AksiyonBul(Dictionary<string, object> ayar, KKOlay o)
        {
            // Matching lowercases and drops spaces only, so "Rose Gift" and "rosegift" match.
            string ad = Sade(o?.HediyeAd);
            if (ad.Length == 0) return null;
            foreach (var h in KKJson.Arr(ayar, "hediyeler") ?? new List<object>())
            {
                var d = h as Dictionary<string, object>;
                if (d == null || Sade(KKJson.Str(d, "hediye", "")) != ad) continue;
                string ak = KKJson.Str(d, "aksiyon", "");
                // The first matching entry decides; if its action is empty the result is null and
                // later duplicates are never checked.
                return ak.Length > 0 ? ak : null;
            }
            return null;
        }

        /// Eylemin gücü ("guc" ayarından); yoksa 1.
        public static float Guc(string aksiyon)
        {
            var b = KKBaglanti.Ornek;
            var g = KKJson.Obj(b ? b.Ayar : null, "guc");
            // A null action, a missing "guc" object or a non-number value all give 1.
            return aksiyon == null ? 1f : (float)KKJson.Sayi(g, aksiyon, 1);
        }

        static string Sade(string s) => (s ?? "").ToLowerInvariant().Replace(" ", "");
    }

    /// System.Text.Json ile Dictionary<string, object> / List<object> ağacına çözer ve varsayılanla okur.
    public static class KKJson
    {
        public static object Parse(string s)
        {
            // Null input becomes "", which fails to parse and yields null, as does any malformed
            // JSON.
            try { using var d = JsonDocument.Parse(s ?? ""); return Cevir(d.RootElement); }
            catch (JsonException) { return null; }
        }

        static object Cevir(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    // With duplicate keys the last one wins.
                    foreach (var p in e.EnumerateObject()) d[p.Name] = Cevir(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var x in e.EnumerateArray()) l.Add(Cevir(x));
                    return l;
                case JsonValueKind.String: return e.GetString();
                // Every number becomes a double, which is the only type Sayi accepts.
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                // JSON null maps to null, so readers cannot tell a null value from a missing key.
                default: return null;
            }
        }

        static object Al(Dictionary<string, object> d, string k) => d != null && k != null && d.TryGetValue(k, out var x) ? x : null;

        public static string Str(Dictionary<string, object> d, string k, string v)
        {
            var x = Al(d, k);
            // Non-strings are converted: 3 gives "3" and true gives "True".
            return x == null ? v : Convert.ToString(x, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Only a double counts; a string such as "5" gives the fallback.
        /// </summary>
        public static double Sayi(Dictionary<string, object> d, string k, double v) => Al(d, k) is double n ? n : v;
        public static bool Bool(Dictionary<string, object> d, string k, bool v) => Al(d, k) is bool b ? b : v;
        public static List<object> Arr(Dictionary<string, object> d, string k) => Al(d, k) as List<object>;
        public static Dictionary<string, object> Obj(Dictionary<string, object> d, string k) => Al(d, k) as Dictionary<string, object>;
    }
}
