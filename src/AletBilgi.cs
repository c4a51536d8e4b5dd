/*
 * Serializable record of a tool's five fields, editable in Unity's inspector.
 */
using UnityEngine;

namespace MadenKuyusu
{
    /// <summary>Bir aletin bilgileri.</summary>
    [System.Serializable]
    public class AletBilgi
    {
        public string ad;
        public AletTur tur;
        public float guc;
        public float erisim;
        public Color renk;
    }
}
