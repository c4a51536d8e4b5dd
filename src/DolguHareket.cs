/*
 * Keeps a fill surface mesh that dents where it is hit and slowly recovers. It also tracks the
 * rocks lying on the surface and moves the whole object vertically after a depth value. Start
 * clones the mesh and fills the per-vertex arrays that Cukurlas and Update rely on, so neither can
 * work before it. Cukurlas deepens dents and may break rocks. Update decays the dents, rebuilds
 * the mesh and collider at throttled rates and regrows broken rocks. Sifirla returns everything to
 * its starting state.
 */
using System;
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Doluyu temsil eden yüzey ve üzerindeki kayalar.
    /// </summary>
    public class DolguHareket : MonoBehaviour
    {
        public MeshFilter yuzey;
        public Transform[] kayalar;

        public float cukurMaks = 1.3f;
        public float cukurYaricap = 1.5f;
        public float duzelme = 0.06f;

        Mesh mesh;
        MeshCollider carpisma;
        /// <summary>
        /// taban keeps the untouched vertices, simdi is the displaced copy sent to the mesh, and
        /// cukur holds each vertex's dent depth in the same index order.
        /// </summary>
        Vector3[] taban, simdi;
        Vector2[] xz;
        float[] cukur;
        Vector3 asagiYerel;
        float y0, yuzeyY0;
        bool kirli;
        float sonCarpisma, sonNormal;
        Vector3[] kayaOlcek;
        /// <summary>
        /// Per-rock state: 0 is idle, a positive value is the time the rock returns, and a negative
        /// value is minus the time it reappeared, used to time its regrowth.
        /// </summary>
        float[] kayaDonus;

        public float Y => transform.position.y;

        // Kaya yokolduğunda (patlama/carpinma) kuyuya düşen parça için mesh'i dışarı verir
        public Action<Vector3, Mesh> KayaKirildi;

        void Start()
        {
            y0 = transform.position.y;

            // Mesh noktalarının dünyadaki konumu (doğru düzlemi bulmak için)
            mesh = Instantiate(yuzey.sharedMesh);
            mesh.MarkDynamic();
            yuzey.sharedMesh = mesh;
            carpisma = yuzey.GetComponent<MeshCollider>();
            if (carpisma) carpisma.sharedMesh = mesh;

            taban = mesh.vertices;
            simdi = (Vector3[])taban.Clone();
            cukur = new float[taban.Length];
            xz = new Vector2[taban.Length];
            var t = yuzey.transform;
            for (int i = 0; i < taban.Length; i++)
            {
                Vector3 wp = t.TransformPoint(taban[i]);
                // Horizontal world positions are captured once, and hits are matched against them
                // in the XZ plane only.
                xz[i] = new Vector2(wp.x, wp.z);
            }
            yuzeyY0 = t.TransformPoint(mesh.bounds.center).y;

            // World down is expressed in the mesh's local space, scale included, so adding
            // asagiYerel times a depth moves a vertex that many world units straight down.
            asagiYerel = yuzey.transform.InverseTransformVector(Vector3.down);

            kayaOlcek = new Vector3[kayalar.Length];
            kayaDonus = new float[kayalar.Length];
            for (int i = 0; i < kayalar.Length; i++)
                kayaOlcek[i] = kayalar[i].localScale;
        }

        /// <summary>
        /// Falloff g is (1 - d²/r²)²: it is 1 at the centre and 0.25 where d² = r²/2. A fresh
        /// centre vertex hit with derin 0.5 becomes min(1.3, 0.5) = 0.5, and repeated hits add up
        /// to the cap. Zero or negative derin never makes a dent shallower.
        /// </summary>
        public int Cukurlas(Vector3 nokta, float derin)
        {
            Vector2 p = new Vector2(nokta.x, nokta.z);
            float r2 = cukurYaricap * cukurYaricap;
            for (int i = 0; i < xz.Length; i++)
            {
                float d2 = (xz[i] - p).sqrMagnitude;
                if (d2 > r2) continue;
                float g = 1f - d2 / r2;
                g *= g;
                // Depth is capped by distance from the hit: with default values the cap is 1.3 at
                // the centre and 0.455 at the rim. A deeper dent already there is kept.
                cukur[i] = Mathf.Max(cukur[i], Mathf.Min(cukurMaks * Mathf.Lerp(0.35f, 1f, g), cukur[i] + derin * g));
            }
            kirli = true;

            int n = 0;
            for (int i = 0; i < kayalar.Length; i++)
            {
                Transform k = kayalar[i];
                if (!k.gameObject.activeSelf) continue;
                Vector3 v = k.position;
                // Rocks react only within a squared distance of 0.55 r², a radius of about 0.74 r
                // (1.11 with the default 1.5).
                if ((new Vector2(v.x, v.z) - p).sqrMagnitude >= 0.55f * r2) continue;

                // On a positive hit, each rock in range has an 8% chance to break. A broken rock
                // is hidden for 35 to 60 seconds, and listeners receive its position and mesh,
                // which is null without a MeshFilter.
                if (derin > 0f && UnityEngine.Random.value < 0.08f)
                {
                    k.gameObject.SetActive(false);
                    kayaDonus[i] = Time.time + UnityEngine.Random.Range(35f, 60f);
                    n++;
                    KayaKirildi?.Invoke(v, k.GetComponent<MeshFilter>()?.sharedMesh);
                }
            }
            return n;
        }

        void Update()
        {
            var o = MadenOyun.O;
            if (o)
            {
                // Speed is twice the remaining distance per second, with a floor of 1.5. At 10
                // units away it moves at 20 per second, and MoveTowards never overshoots.
                float hedef = y0 - o.Derinlik; 
                var p = transform.position;
                p.y = Mathf.MoveTowards(p.y, hedef, Time.deltaTime * Mathf.Max(1.5f, Mathf.Abs(p.y - hedef) * 2f));
                transform.position = p;
            }

            // With the default duzelme of 0.06, a full 1.3 dent recovers in about 22 seconds.
            float az = duzelme * Time.deltaTime;
            for (int i = 0; i < cukur.Length; i++)
            {
                if (cukur[i] <= 0f) continue;
                cukur[i] = Mathf.Max(0f, cukur[i] - az);
                kirli = true;
            }

            // The mesh is rebuilt at most about 20 times a second. The collider is refreshed only
            // inside a rebuild and at most every 0.25 seconds, and clearing it first forces it to
            // re-read the vertices.
            if (kirli && Time.time - sonNormal > 0.05f)
            {
                for (int i = 0; i < taban.Length; i++)
                    simdi[i] = taban[i] + asagiYerel * cukur[i];
                mesh.vertices = simdi;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                kirli = false;
                sonNormal = Time.time;

                if (carpisma && Time.time - sonCarpisma > 0.25f)
                {
                    carpisma.sharedMesh = null;
                    carpisma.sharedMesh = mesh;
                    sonCarpisma = Time.time;
                }
            }

            for (int i = 0; i < kayalar.Length; i++)
            {
                Transform k = kayalar[i];
                // A due rock reappears at 1% scale and stores minus the current time. The next
                // branch grows it with SmoothStep over 1.5 seconds, then resets its state to 0.
                if (kayaDonus[i] > 0f && Time.time > kayaDonus[i])
                {
                    kayaDonus[i] = -Time.time;
                    k.localScale = kayaOlcek[i] * 0.01f;
                    k.gameObject.SetActive(true); 
                }
                else if (kayaDonus[i] < 0f)
                {
                    float g = Mathf.Clamp01((Time.time + kayaDonus[i]) / 1.5f);
                    k.localScale = kayaOlcek[i] * Mathf.SmoothStep(0.01f, 1f, g);
                    if (g >= 1f) kayaDonus[i] = 0f;
                }
            }
        }

        /// <summary>
        /// Reactivates the object and sets it 43.5 units below the starting height. Once Start has
        /// run, it also clears every dent, rebuilds mesh and collider at once, and restores all
        /// rocks at full scale, cancelling pending respawns.
        /// </summary>
        public void Sifirla()
        {
            gameObject.SetActive(true);
            enabled = true;

            var p = transform.position;
            p.y = y0 - 43.5f;
            transform.position = p;
            if (cukur == null) return;
            for (int i = 0; i < cukur.Length; i++) cukur[i] = 0f;
            for (int i = 0; i < taban.Length; i++) simdi[i] = taban[i];
            mesh.vertices = simdi;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            if (carpisma) { carpisma.sharedMesh = null; carpisma.sharedMesh = mesh; }
            for (int i = 0; i < kayalar.Length; i++)
            {
                kayaDonus[i] = 0f;
                kayalar[i].localScale = kayaOlcek[i];
                kayalar[i].gameObject.SetActive(true);
            }
        }
    }
}
