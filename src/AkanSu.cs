/*
 * Gives the object's mesh world-space texture coordinates and scrolls its textures. Start copies
 * the mesh and rewrites its UVs: U comes from the angle around the world Y axis and V from height
 * plus horizontal distance. Update then slides the base and emission maps along V over time.
 * OnDestroy destroys the copied mesh and the per-renderer material that Start created.
 */
using UnityEngine;

namespace MadenKuyusu
{
    // Kuyu altındaki akan suyun UV'sini Mesh seviyesinde dünyaya orantılar.
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AkanSu : MonoBehaviour
    {
        public float hiz   = 0.9f;
        public float uOlcek = 0.9f;
        public float vOlcek = 0.16f;
        private Material m;
        private Mesh kopya;

        void Start()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            // The copy is edited instead of the shared asset, so other users of the original mesh
            // keep their UVs.
            kopya = Instantiate(mf.sharedMesh);
            var ver = kopya.vertices;
            var uv = new Vector2[ver.Length];
            for (int i = 0; i < ver.Length; i++)
            {
                // UVs are computed from world positions, so the pattern lines up with the world
                // however the object is placed or scaled.
                Vector3 p = transform.TransformPoint(ver[i]);
                float d = new Vector2(p.x, p.z).magnitude;
                // Atan2 returns radians in -π..π, so U spans about -20.4..20.4 before uOlcek. The
                // jump at ±π is where the texture wraps around.
                float acisi = Mathf.Atan2(p.z, p.x) * 6.5f;
                // A world point (1, 2, 0) gives d = 1 and angle 0, so its UV is (0, (2+1)·0.16 =
                // 0.48).
                uv[i] = new Vector2(acisi * uOlcek, (p.y + d) * vOlcek);
            }
            kopya.uv = uv;
            mf.sharedMesh = kopya;
            // .material returns a renderer-owned instance, which is why OnDestroy destroys it.
            m = GetComponent<MeshRenderer>().material;
        }

        // Kopya mesh ve malzeme nesneyle birlikte gider.
        void OnDestroy()
        {
            if (kopya) Destroy(kopya);
            if (m) Destroy(m);
        }

        private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        private static readonly int EmisMap = Shader.PropertyToID("_EmissionMap");

        void Update()
        {
            // The offset grows without bound. With the defaults at t = 10 it is 10·0.9·0.16·6 =
            // 8.64.
            Vector2 kay = new Vector2(0f, Time.time * hiz * vOlcek * 6f);
            m.SetTextureOffset(BaseMap, kay);
            m.SetTextureOffset(EmisMap, kay);
        }
    }
}
