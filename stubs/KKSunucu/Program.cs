// Oyunun sunucusunun yerine geçen küçük program (stand-in). Yayıncının ayarlarını (hediye → eylem, güçler,
// rehber yazıları) yanındaki ayar.json'dan verir. Lisans sunucusunun yerine geçtiği için hiçbir kodu kabul
// etmez, hiçbir lisans vermez ve canlı akışı lisanssız açmaz. Adres --urls ile verilir (127.0.0.1).
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
string ayarYolu = Path.Combine(AppContext.BaseDirectory, "ayar.json");
const string MESAJ = "Oyun kodu gerekli: kodu girince canlı yayın açılır";

// Açılış sorusu: ayarlar ve kayıtlı kodun lisansı (hep yok).
app.MapGet("/api/baslat", () =>
    Results.Json(new { ayar = JsonNode.Parse(File.ReadAllText(ayarYolu)), lisans = (object)null, mesaj = MESAJ }));

// Kod denetimi: her kod reddedilir.
app.MapPost("/api/kod", async (HttpRequest istek) =>
{
    string kod = "";
    try { kod = (await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(istek.Body))?.GetValueOrDefault("kod") ?? ""; }
    catch (JsonException) { }
    return Results.Json(new { gecerli = false, neden = kod.Trim().Length == 0 ? "Kod boş" : "Kod geçersiz: " + kod.Trim() });
});

// Canlı akış lisans ister; lisans verilmediğinden hep reddedilir.
app.MapGet("/api/canli", () => Results.Json(new { neden = "Lisans yok: canlı akış açılmaz" }, statusCode: 403));

app.Run();
