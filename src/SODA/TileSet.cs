/*
 * Serializable list of tile definitions; TileSetManager.TileSets holds several of these.
 */
using System;
using System.Collections.Generic;

namespace SODA
{
    [Serializable]
    public class TileSet
    {
        public List<TileData> TileList = new List<TileData>();
    }
}
