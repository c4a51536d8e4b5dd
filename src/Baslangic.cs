/*
 * Builds the whole scene in code from one shared box mesh, one shared material and generated ring
 * and disk meshes, then hands control to the frame loop. SahneKur creates each top-level object
 * through Nesne, which leaves it inactive and queues it. Components are added and their fields are
 * wired while everything is still off, and the queue is switched on in creation order only at the
 * very end. Reusable templates go under the inactive Sablonlar root instead of that queue. The
 * static kutu, malz and sablonlar are set first in SahneKur, because every placeholder helper
 * reads them.
 */
using System.Collections.Generic;
using ObneRex;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Oyunun başlangıcı: Unity'nin yükleyeceği sahneyi kodla kurar, sonra kare döngüsünü
    /// Application.Quit'e kadar çalıştırır. Her nesne alanları bağlanana dek kapalı durur.
    /// Yer tutucular boş kutular ve düz mesh'lerdir; sanat çizilmez.
    /// </summary>
    public static class Baslangic
    {
        /// <summary>
        /// Unit cube centred on the origin with side 1, shared by every placeholder, so a box's
        /// size is exactly its localScale.
        /// </summary>
        static Mesh kutu;
        /// <summary>
        /// The single material given to every renderer in the scene, including the effect and tool
        /// fields.
        /// </summary>
        static Material malz;
        /// <summary>
        /// Inactive root that parents every template built by Sablon, Canli, Golem, Alet and
        /// DeliciAsama.
        /// </summary>
        static Transform sablonlar;

        // Oyuncu argümanları (-ototest, -sunucu …) olduğu yerde kalır; oyun onları kendisi okur.
        static void Main(string[] args)
        {
            SahneKur();
            // Blocks until the loop sees a quit request, so the scene must be fully built before
            // this call.
            Dongu.Calistir();
        }

        /// Sahnedeki her şeyi kurar ve etkinleştirir; testler de sahneyi buradan kurar.
        public static void SahneKur()
        {
            // Must come before any helper call below, since Kutu reads both kutu and malz.
            kutu = KutuMesh();
            malz = new Material(Shader.Find("Standard")) { name = "Duz" };
            // Prefablar kapalı bir kökün altında durur: sahnede görünmez, kopyaları açık doğar.
            sablonlar = new GameObject("Sablonlar").transform;
            // While this root is off, the DonenParca parts inside the tool and drill templates
            // stay inactive on the templates themselves.
            sablonlar.gameObject.SetActive(false);
            // Every object made by Nesne lands here in creation order, and the final loop
            // activates them in that order.
            var acilacak = new List<GameObject>();

            // ---------- Oyun durumu ----------
            var oyunGo = Nesne("MadenOyun", acilacak);
            var oyun = oyunGo.AddComponent<MadenOyun>();
            // One template per slot: Alet(i) indexes MadenOyun.ALETLER[i], so ALETLER needs at
            // least as many entries as aletPrefablar has slots, or this throws.
            for (int i = 0; i < oyun.aletPrefablar.Length; i++) oyun.aletPrefablar[i] = Alet(i);

            Nesne("KKBaglanti", acilacak).AddComponent<KKBaglanti>();
            Nesne("Ses", acilacak).AddComponent<Ses>();
            var ef = Nesne("Efektler", acilacak).AddComponent<Efektler>();
            // Efektler gets one-element arrays of the shared cube and material, and the same
            // material for dust and sparks.
            ef.parcaMesh = new[] { kutu };
            ef.parcaMalz = new[] { malz };
            ef.tozMalz = ef.kivilcimMalz = malz;

            // ---------- Kuyu: zemin halkası, dolgu ve kayalar ----------
            var zemin = Nesne("Zemin", acilacak);
            // Flat ground ring from the well's radius out to 40 at y 0, in 64 slices; the same
            // mesh serves as the render mesh and the collider.
            var halka = Halka(MadenOyun.KUYU_R, 40f, 64);
            zemin.AddComponent<MeshFilter>().sharedMesh = halka;
            zemin.AddComponent<MeshRenderer>().sharedMaterial = malz;
            zemin.AddComponent<MeshCollider>().sharedMesh = halka;

            var dolguGo = Nesne("Dolgu", acilacak);
            var dolgu = dolguGo.AddComponent<DolguHareket>();
            // The surface is a child, so moving dolguGo moves the surface and the rocks together;
            // it sits 0.35 below the parent.
            var yuzey = new GameObject("KuyuDolgu");
            yuzey.transform.SetParent(dolguGo.transform, false);
            yuzey.transform.localPosition = new Vector3(0, -0.35f, 0);
            // 20 rings of 48 slices: 1 + 20·48 = 961 vertices and 48 + 19·96 = 1872 triangles.
            // Filter and collider share this one mesh instance.
            var disk = Disk(MadenOyun.KUYU_R, 20, 48);
            dolgu.yuzey = yuzey.AddComponent<MeshFilter>();
            dolgu.yuzey.sharedMesh = disk;
            yuzey.AddComponent<MeshRenderer>().sharedMaterial = malz;
            yuzey.AddComponent<MeshCollider>().sharedMesh = disk;
            var kayalar = new Transform[7];
            for (int i = 0; i < kayalar.Length; i++)
            {
                // Angle steps 2.4 rad per rock, radius cycles 1.6, 2.9, 4.2 and size alternates
                // 0.45, 0.7. For i = 0 the rock sits at (1.6, −0.215, 0) with side 0.45. Its
                // centre is 0.3·b above the surface, so its bottom is 0.2·b below it.
                float a = i * 2.4f, r = 1.6f + (i % 3) * 1.3f, b = 0.45f + (i % 2) * 0.25f;
                kayalar[i] = Kutu("Kaya_" + i, dolguGo.transform, new Vector3(Mathf.Cos(a) * r, -0.35f + b * 0.3f, Mathf.Sin(a) * r), Vector3.one * b).transform;
            }
            dolgu.kayalar = kayalar;

            // ---------- Katmanlar: ışıklar, cevherler ve dipteki elmas ----------
            var katGo = Nesne("Katmanlar", acilacak);
            var katman = katGo.AddComponent<KatmanAcici>();
            katman.dolgu = dolgu;
            // Parallel arrays with one entry per layer; layer tops step down 9 m each, from −1 to
            // −36.
            string[] adlar = { "Toprak", "Kum Taşı", "Granit", "Cevher Damarı", "Elmas Katı" };
            float[] tepeler = { -1f, -9f, -18f, -27f, -36f };
            katman.katmanlar = new KatmanAcici.Katman[adlar.Length];
            for (int i = 0; i < adlar.Length; i++)
            {
                var kok = new GameObject("Katman_" + i);
                kok.transform.SetParent(katGo.transform, false);
                // Both lights hang 3 below the layer's top, on opposite sides of the shaft at x =
                // ±5.6.
                float y = tepeler[i] - 3f;
                var isiklar = new Light[2];
                for (int j = 0; j < 2; j++)
                {
                    var l = new GameObject("Isik_" + j).AddComponent<Light>();
                    l.transform.SetParent(kok.transform, false);
                    l.transform.localPosition = new Vector3(j == 0 ? 5.6f : -5.6f, y, 0);
                    l.range = 12f;
                    isiklar[j] = l;
                }
                // Katmanın kuyu duvarı: tepesinden bir sonrakinin tepesine (ilki zeminden, sonuncusu dibe).
                var duvar = new GameObject("Duvar_" + i);
                duvar.transform.SetParent(kok.transform, false);
                // Equal radii make a vertical wall: layer 0 runs from y 0 to −9, layer 1 from −9
                // to −18, and the last from −36 down to −KUYU_DERIN.
                var silindir = Halka(MadenOyun.KUYU_R, MadenOyun.KUYU_R, 48, i == 0 ? 0f : tepeler[i], i + 1 < adlar.Length ? tepeler[i + 1] : -MadenOyun.KUYU_DERIN);
                duvar.AddComponent<MeshFilter>().sharedMesh = silindir;
                duvar.AddComponent<MeshRenderer>().sharedMaterial = malz;
                duvar.AddComponent<MeshCollider>().sharedMesh = silindir;
                // guc holds two values, one for each of the two lights just created.
                katman.katmanlar[i] = new KatmanAcici.Katman { ad = adlar[i], kok = kok, tepe = tepeler[i], isiklar = isiklar, guc = new[] { 3f, 3f } };
            }
            // İlk katmanın mağarasında kristaller, dördüncü katmanda K4 cevherleri.
            for (int i = 0; i < 4; i++)
                Cevher("Cevher_Kristal_" + i, katman.katmanlar[0].kok.transform, i * 1.6f, -2.5f - i * 0.6f);
            for (int i = 0; i < 2; i++)
                Cevher("Cevher_K4_" + i, katman.katmanlar[3].kok.transform, 1f + i * 2.2f, -29f - i);
            // The diamond sits at local y −44.6 under the last layer root, just below the water
            // disk placed at −44.2.
            katman.elmas = Kutu("Elmas", katman.katmanlar[4].kok.transform, new Vector3(0, -44.6f, 0), Vector3.one * 0.8f).transform;

            // ---------- Matkap kulesi: beş aşama ----------
            var delGo = Nesne("KuyuDelici", acilacak);
            var delici = delGo.AddComponent<KuyuDelici>();
            delici.dolgu = dolgu;
            delici.katman = katman;
            // Slot a−1 holds stage a, so asamaPrefab needs at least five slots.
            for (int a = 1; a <= 5; a++) delici.asamaPrefab[a - 1] = DeliciAsama(a);

            // ---------- Oyuncu: karakter, kamera ve eldeki alet ----------
            var oyuncuGo = Nesne("Oyuncu", acilacak);
            oyuncuGo.transform.position = new Vector3(0, 1, -9.6f);
            var kamera = new GameObject("Kamera").AddComponent<Camera>();
            // The MainCamera tag is what lets Camera.main find this camera.
            kamera.tag = "MainCamera";
            kamera.transform.SetParent(oyuncuGo.transform, false);
            var oyuncu = oyuncuGo.AddComponent<OyuncuKontrol>();
            oyuncu.kamera = kamera;
            // The camera's height is read from oyuncu.gozY right after AddComponent. It must be
            // placed after the component exists, not before.
            kamera.transform.localPosition = new Vector3(0, oyuncu.gozY, 0);
            var el = oyuncuGo.AddComponent<AletEl>();
            el.oyuncu = oyuncu;
            el.kamera = kamera;
            el.dolgu = dolgu;
            el.parcaMesh = new[] { kutu };
            el.parcaMalz = new[] { malz };
            el.tozMalz = el.isinMalz = el.kivilcimMalz = malz;

            // ---------- İzleyici eylemleri ----------
            var ey = Nesne("Eylemler", acilacak).AddComponent<Eylemler>();
            // Creature templates get an Animation whose default clip is the named empty clip.
            ey.kostebekPf = Canli("Canli_Kostebek", new Vector3(0.5f, 0.35f, 0.8f));
            ey.madenciPf = Canli("Canli_Madenci", new Vector3(0.5f, 1.7f, 0.4f));
            ey.keciPf = Canli("Canli_Keci", new Vector3(0.4f, 0.9f, 1.1f));
            // Dynamite and concrete carry a smaller child box on top; the cage, key and net are a
            // single box each.
            ey.dinamitPf = Sablon("Ek_Dinamit", new Vector3(0.3f, 0.5f, 0.3f), "Dinamit_Sandik");
            ey.betonPf = Sablon("Ek_Beton", new Vector3(1.2f, 1.2f, 1.2f), "Beton_Yigin");
            ey.kafesPf = Sablon("Ek_Kafes", new Vector3(1.4f, 2.2f, 1.4f), null);
            ey.anahtarPf = Sablon("Ek_Anahtar", new Vector3(0.1f, 0.4f, 0.05f), null);
            ey.agPf = Sablon("Ek_Ag", new Vector3(2.5f, 0.1f, 2.5f), null);
            ey.golemPf = Golem();
            ey.dolgu = dolgu;
            ey.katman = katman;
            ey.oyuncu = oyuncu;
            ey.el = el;

            Nesne("Olaylar", acilacak).AddComponent<Olaylar>();
            var ar = Nesne("Arayuz", acilacak).AddComponent<Arayuz>();
            ar.oyuncu = oyuncu;
            ar.el = el;
            Nesne("EscMenu", acilacak).AddComponent<EscMenu>();
            var ot = Nesne("OtoTest", acilacak).AddComponent<OtoTest>();
            ot.oyuncu = oyuncu;
            ot.el = el;

            // Kuyunun dibinde akan su.
            var su = Nesne("AkanSu", acilacak);
            su.transform.position = new Vector3(0, -44.2f, 0);
            su.AddComponent<AkanSu>();
            // Nothing in this method adds a MeshFilter or MeshRenderer here. These lookups find
            // them only if adding AkanSu brought them along; otherwise they return null and this
            // line throws.
            su.GetComponent<MeshFilter>().sharedMesh = Disk(MadenOyun.KUYU_R, 3, 24);
            su.GetComponent<MeshRenderer>().sharedMaterial = malz;

            // Alanlar bağlandı: Awake'ler bu sırayla çalışır, Start'lar ilk karede.
            foreach (var g in acilacak) g.SetActive(true);
        }

        /// <summary>
        /// Every top-level object starts inactive, so none of its components wake up before
        /// SahneKur finishes wiring fields.
        /// </summary>
        static GameObject Nesne(string ad, List<GameObject> acilacak)
        {
            var g = new GameObject(ad);
            g.SetActive(false);
            acilacak.Add(g);
            return g;
        }

        // ---------- Yer tutucular ----------
        static GameObject Kutu(string ad, Transform ust, Vector3 konum, Vector3 boy)
        {
            var g = new GameObject(ad);
            g.transform.SetParent(ust, false);
            g.transform.localPosition = konum;
            g.transform.localScale = boy;
            g.AddComponent<MeshFilter>().sharedMesh = kutu;
            g.AddComponent<MeshRenderer>().sharedMaterial = malz;
            return g;
        }

        /// Tabanı kökün hizasında duran, boş kutudan bir prefab.
        static GameObject Sablon(string ad, Vector3 boy, string cocuk)
        {
            var g = new GameObject(ad);
            g.transform.SetParent(sablonlar, false);
            // The body's centre is raised by half its height, so its base rests on the root. For
            // Ek_Dinamit (0.3, 0.5, 0.3) the body centre is at 0.25.
            Kutu("Govde", g.transform, new Vector3(0, boy.y / 2, 0), boy);
            // The optional child floats 0.2 above the body at 60% size; for the dynamite crate
            // that is y 0.7 with size (0.18, 0.3, 0.18).
            if (cocuk != null) Kutu(cocuk, g.transform, new Vector3(0, boy.y + 0.2f, 0), boy * 0.6f);
            return g;
        }

        /// Canlılar kazma animasyonuyla gelir (klibi boştur).
        static GameObject Canli(string ad, Vector3 boy)
        {
            var g = Sablon(ad, boy, null);
            var an = g.AddComponent<Animation>();
            // A new AnimationClip has no curves, so playing it moves nothing.
            var klip = new AnimationClip { name = ad + "_Kaz" };
            // AddClip registers the clip under its own name; setting an.clip makes it the default
            // clip.
            an.AddClip(klip, klip.name);
            an.clip = klip;
            return g;
        }

        static GameObject Golem()
        {
            var g = new GameObject("Ek_Golem");
            g.transform.SetParent(sablonlar, false);
            // The body box hangs 0.9 below its joint at 2.2, so its centre is at 1.3. The head
            // joint sits 1.3 above the body joint.
            var govde = Eklem("Golem_Govde", g.transform, new Vector3(0, 2.2f, 0), new Vector3(1.6f, 1.8f, 1f));
            Eklem("Golem_Bas", govde, new Vector3(0, 1.3f, 0), new Vector3(0.8f, 0.7f, 0.8f));
            foreach (var (yan, x) in new[] { ("Sol", -1f), ("Sag", 1f) })
            {
                // The leg joint at 1.3 hangs a 0.7 box down to 0.6, where the knee joint sits; the
                // 0.6 knee box then ends exactly at y 0.
                var bacak = Eklem("Golem_Bacak" + yan, g.transform, new Vector3(0.45f * x, 1.3f, 0), new Vector3(0.5f, 0.7f, 0.5f));
                Eklem("Golem_Diz" + yan, bacak, new Vector3(0, -0.7f, 0), new Vector3(0.45f, 0.6f, 0.45f));
                // Shoulders hang off the body joint at x ±1.05, so they follow the body; each
                // elbow joint sits 0.8 below its shoulder.
                var omuz = Eklem("Golem_Omuz" + yan, govde, new Vector3(1.05f * x, 0.6f, 0), new Vector3(0.45f, 0.8f, 0.45f));
                Eklem("Golem_Dirsek" + yan, omuz, new Vector3(0, -0.8f, 0), new Vector3(0.4f, 0.7f, 0.4f));
            }
            return g;
        }

        /// Golem eklemi: renderer'sız boş dönüm noktası, altında sarkan bir kutu.
        static Transform Eklem(string ad, Transform ust, Vector3 konum, Vector3 boy)
        {
            var e = new GameObject(ad).transform;
            e.SetParent(ust, false);
            e.localPosition = konum;
            // The box's top touches the joint, so turning the joint swings the box. The joint, not
            // the box, is returned, so children attach at the pivot.
            Kutu(ad + "_Parca", e, new Vector3(0, -boy.y / 2, 0), boy);
            return e;
        }

        static void Cevher(string ad, Transform katman, float aci, float y)
        {
            // Ore boxes all lie on a 6.2 radius circle around the shaft axis at height y, with
            // side 0.6.
            Kutu(ad, katman, new Vector3(Mathf.Cos(aci) * 6.2f, y, Mathf.Sin(aci) * 6.2f), Vector3.one * 0.6f);
        }

        /// Elde tutulan alet: sap ve baş; motorlu olanların dönen bir ucu var.
        static GameObject Alet(int seviye)
        {
            var g = new GameObject("Alet_" + seviye);
            g.transform.SetParent(sablonlar, false);
            Kutu("Sap", g.transform, new Vector3(0, 0, 0.15f), new Vector3(0.05f, 0.05f, 0.4f));
            // The head widens 0.02 per level: 0.1 at level 0, 0.16 at level 3.
            Kutu("Bas", g.transform, new Vector3(0, 0, 0.36f), new Vector3(0.1f + 0.02f * seviye, 0.08f, 0.08f));
            if (MadenOyun.ALETLER[seviye].tur == AletTur.Motor)
            {
                var uc = Kutu("DonenUc", g.transform, new Vector3(0, 0, 0.44f), new Vector3(0.06f, 0.06f, 0.1f));
                // The spinning tip sits just past the head at z 0.44 and turns about the tool's
                // forward axis.
                uc.AddComponent<DonenParca>().eksen = Vector3.forward;
            }
            return g;
        }

        /// Matkap aşaması: kule tepesi (Uc), iner-kalkar baş (Bas) ve bir metrelik boru şablonu (Boru).
        static GameObject DeliciAsama(int a)
        {
            var g = new GameObject("Delici_Asama_" + a);
            g.transform.SetParent(sablonlar, false);
            // For a = 1, r is 0.75 and tepe is 5.8. The tower is at z 1.35 with centre height 2.9,
            // the top cap at 5.8, and the head (1.5 × 1 × 1.5) at 4.6.
            float r = 0.45f + 0.3f * a, tepe = 5f + 0.8f * a;
            Kutu("Delici_" + a + "_Kule", g.transform, new Vector3(0, tepe / 2, r + 0.6f), new Vector3(0.3f, tepe, 0.3f));
            Kutu("Delici_" + a + "_Uc", g.transform, new Vector3(0, tepe, 0), new Vector3(r, 0.4f, r));
            var bas = Kutu("Delici_" + a + "_Bas", g.transform, new Vector3(0, tepe - 1.2f, 0), new Vector3(r * 2, 1f, r * 2));
            // The tooth is a child of the head, so the head's scale multiplies it: for a = 1 its
            // world size is 1.2 × 0.3 × 1.2, at the head's lower face.
            var dis = Kutu("Delici_" + a + "_Dis", bas.transform, new Vector3(0, -0.5f, 0), new Vector3(0.8f, 0.3f, 0.8f));
            dis.AddComponent<DonenParca>().eksen = Vector3.up;
            // One-metre pipe centred on the stage root; its width grows 0.05 per stage, 0.3 at
            // stage 1.
            Kutu("Delici_" + a + "_Boru", g.transform, Vector3.zero, new Vector3(0.25f + 0.05f * a, 1f, 0.25f + 0.05f * a));
            return g;
        }

        // ---------- Mesh'ler ----------
        static Mesh KutuMesh()
        {
            var v = new List<Vector3>();
            var u = new List<int>();
            // In each row the second vector crossed with the third equals the first, the face
            // normal. All six faces therefore wind the same way relative to their normal; swapping
            // a row's last two vectors would flip that face.
            Vector3[,] yuzler =
            {
                { Vector3.right, Vector3.up, Vector3.forward }, { Vector3.left, Vector3.forward, Vector3.up },
                { Vector3.up, Vector3.forward, Vector3.right }, { Vector3.down, Vector3.right, Vector3.forward },
                { Vector3.forward, Vector3.right, Vector3.up }, { Vector3.back, Vector3.up, Vector3.right },
            };
            for (int i = 0; i < 6; i++)
            {
                Vector3 n = yuzler[i, 0] * 0.5f, a = yuzler[i, 1] * 0.5f, b = yuzler[i, 2] * 0.5f;
                // Each face gets its own four corners, 24 in all, so RecalculateNormals keeps the
                // faces flat instead of averaging across edges.
                int k = v.Count;
                v.Add(n - a - b); v.Add(n + a - b); v.Add(n + a + b); v.Add(n - a + b);
                // Two triangles per face, (0,1,2) and (0,2,3) of that face's corners. They are
                // added directly, not through Ucgen, so the table alone sets their winding.
                u.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
            return YeniMesh("Kutu", v, u);
        }

        /// Yukarı bakan disk: merkez ve halka halka köşeler (çukurlar bunları indirir).
        static Mesh Disk(float r, int halka, int dilim)
        {
            // Vertex 0 is the centre; ring h has radius r·h/halka, so rings are evenly spaced out
            // to r.
            var v = new List<Vector3> { Vector3.zero };
            var u = new List<int>();
            for (int h = 1; h <= halka; h++)
                for (int d = 0; d < dilim; d++)
                {
                    float a = d * Mathf.PI * 2 / dilim, rr = r * h / halka;
                    v.Add(new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr));
                }
            // Maps ring and slice to a vertex index, with the slice taken modulo dilim so the seam
            // closes. With dilim 48, K(2, 48) = 1 + 48 + 0 = 49 = K(2, 0).
            int K(int h, int d) => h == 0 ? 0 : 1 + (h - 1) * dilim + d % dilim;
            for (int h = 1; h <= halka; h++)
                for (int d = 0; d < dilim; d++)
                {
                    // Ring 1 gives a single fan triangle per slice from the centre; each outer
                    // ring adds a second triangle to make a quad.
                    Ucgen(v, u, K(h - 1, d), K(h, d), K(h, d + 1));
                    if (h > 1) Ucgen(v, u, K(h - 1, d), K(h, d + 1), K(h - 1, d + 1));
                }
            return YeniMesh("Disk", v, u);
        }

        /// Kuyunun ağzını çevreleyen yukarı bakan düz halka. İç kenar icY'de, dış kenar disY'de durur;
        /// iki yarıçap eşitse ön yüzü içe bakan bir silindirdir (kuyunun duvarı).
        static Mesh Halka(float ic, float dis, int dilim, float icY = 0, float disY = 0)
        {
            // Vertices alternate per slice, inner at even indices and outer at odd ones.
            var v = new List<Vector3>();
            var u = new List<int>();
            for (int d = 0; d < dilim; d++)
            {
                float a = d * Mathf.PI * 2 / dilim;
                v.Add(new Vector3(Mathf.Cos(a) * ic, icY, Mathf.Sin(a) * ic));
                v.Add(new Vector3(Mathf.Cos(a) * dis, disY, Mathf.Sin(a) * dis));
            }
            for (int d = 0; d < dilim; d++)
            {
                // b wraps with % dilim, so the last slice joins back to slice 0.
                int a = d * 2, b = (d + 1) % dilim * 2;
                // With equal radii both edge vectors share the same x and z offsets up to a
                // vertical one, so the cross product's y is zero and Ucgen keeps this order.
                Ucgen(v, u, a, a + 1, b + 1);
                Ucgen(v, u, a, b + 1, b);
            }
            return YeniMesh("Halka", v, u);
        }

        // Üçgeni ön yüzü yukarı bakacak sırayla ekler.
        static void Ucgen(List<Vector3> v, List<int> u, int a, int b, int c)
        {
            // Only a negative y swaps b and c. A zero y, from a vertical or degenerate triangle,
            // keeps the given order.
            if (Vector3.Cross(v[b] - v[a], v[c] - v[a]).y < 0) (b, c) = (c, b);
            u.Add(a); u.Add(b); u.Add(c);
        }

        static Mesh YeniMesh(string ad, List<Vector3> v, List<int> u)
        {
            // Initializers run in written order, so vertices are set before triangles, which index
            // into them.
            var m = new Mesh { name = ad, vertices = v.ToArray(), triangles = u.ToArray() };
            // Normals are computed only after both arrays are set.
            m.RecalculateNormals();
            return m;
        }
    }
}
