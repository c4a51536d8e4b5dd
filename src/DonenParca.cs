/*
 * Spins a part about its own local axis on top of a fixed base rotation, either continuously or
 * posed from a given time.
 */
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>
    /// Aletlerin dönen uçları: parçayı kendi yerel ekseni etrafında, taban
    /// dönüşünün üzerine ekleyerek döndürür.
    /// </summary>
    public class DonenParca : MonoBehaviour
    {
        [Tooltip("Kendi yerel uzayında dönme ekseni")]
        public Vector3 eksen = Vector3.up;
        [Tooltip("Derece / saniye")]
        public float hiz = 360f;
        [HideInInspector] public Quaternion taban = Quaternion.identity;
        [Tooltip("Kapalıyken parça durur (alet çalışmıyorken)")] public bool calis = true;
        [Range(0f, 2f)] public float hizCarpani = 1f;

        float aci;

        void Update()
        {
            if (!calis) return;
            // The angle wraps into 0–360 so it never grows without bound, and hizCarpani scales
            // speed from stop (0) to double.
            aci = Mathf.Repeat(aci + hiz * hizCarpani * Time.deltaTime, 360f);
            transform.localRotation = taban * Quaternion.AngleAxis(aci, eksen);
        }

        /// <summary>
        /// Sets the angle from an absolute time regardless of calis: hiz 360 and zaman 1.25 give
        /// 90°. Update then continues from that angle.
        /// </summary>
        public void Uygula(float zaman)
        {
            aci = Mathf.Repeat(hiz * zaman, 360f);
            transform.localRotation = taban * Quaternion.AngleAxis(aci, eksen);
        }
    }
}
