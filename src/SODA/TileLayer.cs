using UnityEngine;

namespace SODA
{
    /// <summary>
    /// One layer of a TileMap (elem, dir, net, ice, ...), a child object of the map. Tiles holds the
    /// layer's pieces, indexed row * width + col; an empty cell is null.
    /// </summary>
    public class TileLayer : MonoBehaviour
    {
        public Tile[] Tiles;

        /// <summary>
        /// 0 to 255; new tiles take Alpha / 255 as their sprite alpha.
        /// </summary>
        public int Alpha = 255;

        public int PhysicsLayer = 0;

        private string m_sortingLayer = "Default";

        /// <summary>
        /// Sorting layer name of the layer's tiles; setting it re-applies it to every tile present.
        /// </summary>
        public string SortingLayer
        {
            get { return m_sortingLayer; }
            set
            {
                m_sortingLayer = value;
                if (Tiles == null)
                {
                    return;
                }
                foreach (Tile tile in Tiles)
                {
                    if (tile == null)
                    {
                        continue;
                    }
                    SpriteRenderer renderer = tile.GetComponent<SpriteRenderer>();
                    if (renderer != null)
                    {
                        renderer.sortingLayerName = value;
                    }
                }
            }
        }
    }
}
