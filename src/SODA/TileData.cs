using System;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// One tile definition of a TileSet. Tag names the piece and becomes its GameObject's tag.
    /// </summary>
    [Serializable]
    public class TileData
    {
        public string Tag;
        public Sprite Sprite;
        public int OrderInLayer;
        public float Rotation;
        public bool FlipHorizontally;
        public bool FlipVertically;
    }
}
