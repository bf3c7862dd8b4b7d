/*
 * Board helpers for a tile-matching game built on Unity. Static methods convert between world
 * positions and row/column cells, find named TileLayers, create tile GameObjects, decide which
 * cells can fall or be refilled, and carry out special pieces: line blasts, bombs, flying fish,
 * colour clears and their pairings. A cell is the flat key MapSize.x * row + col into every
 * layer's Tiles array, and the board is read through the static m_tileMapInstance, so
 * InitTileMapInstance must run before the other helpers. Falling works per direction list in
 * m_dictTilesDir: initDropPath_newFunc builds paths, dropOldElement_newFunc moves existing pieces,
 * and dropNewElement feeds new ones in at each list's head. Hits sent through useRemovePropInKey
 * without the booster flag only set m_bIsNeedRemove for the TileMap to act on later, and tween
 * chains pass their state to the next static callback in object arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Static helper class with no instances. Its shared state is the board reference and a few
    /// flags that the drop and prop code sets and reads across calls, so results depend on the
    /// order in which the TileMap calls these methods within a frame.
    /// </summary>
    public class SodaUtil
    {
        public static int m_sCurUsedGOindex = 0;
        /// <summary>
        /// useEffect and useProp5Effect keep their effects alive for m_fProp5Time + 0.2 s, and
        /// useProp scales the firing piece over m_fProp5Time + 0.1 s. With the default of 1 that is
        /// 1.2 s for the effect and 1.1 s for the scale, so the effect outlives the scale tween.
        /// </summary>
        public static float m_fProp5Time = 1;        // 五消道具消除动画时间

        // 地图中心微调量
        private static float m_fFixedOffsetX = 0f;
        /// <summary>
        /// Added to half the map size outside editor mode. With 0.5 on y, a 9-row board gets top =
        /// 4.5 + 0.5 = 5.0, which places the grid half a unit lower than a board centred on the map
        /// transform.
        /// </summary>
        private static float m_fFixedOffsetY = 0.5f;

        /// <summary>
        /// Board that nearly every helper reads. It stays null until InitTileMapInstance runs, and
        /// the helpers dereference it without checking.
        /// </summary>
        public static TileMap m_tileMapInstance;

        /// <summary>
        /// Set to 0 at the start of each dropOldElement_newFunc pass; no other method in this class
        /// reads or changes it.
        /// </summary>
        public static int m_nBugPos = 0;
        /// <summary>
        /// Set by dropOldElement_newFunc when a piece's path would enter a direction list that
        /// another falling piece still needs. While it is true, dropNewElement returns at once, and
        /// dropOldCrossElement_newFunc clears it after it drops the remaining pieces.
        /// </summary>
        public static bool m_bElemCrossFlag = false;

        /// <summary>
        /// Stores the board that the helpers read. Call it once the TileMap exists and before any
        /// other method here; it does not copy or check the argument.
        /// </summary>
        public static void InitTileMapInstance(TileMap tileMap)
        {
            m_tileMapInstance = tileMap;
        }

        /// <summary>
        /// Forwards to the Vector3 overload with z = 0; the check uses x and y only, so z never
        /// changes the answer.
        /// </summary>
        public static bool IsInTileMap(Vector2 pos)
        {
            Vector3 posTmp = new Vector3(pos.x, pos.y, 0);
            return IsInTileMap(posTmp);
        }

        /// <summary>
        /// Tests whether a world point falls inside the board rectangle, with inclusive edges. In
        /// editor mode left and top stay 0, so the rectangle starts at the map transform and runs
        /// MapSize * TileSize to the right and up. In play mode the origin is moved back by half
        /// the map plus the fixed offsets. Example: a 9x9 map, TileSize 1, transform at (0,0): x
        /// runs from -4.5 to 4.5 and y from -5.0 to 4.0.
        /// </summary>
        public static bool IsInTileMap(Vector3 pos)
        {
            float left = 0;
            float top = 0;
            float topEdge = 0;
            float rightEdge = 0;

            float x = 0;
            float y = 0;

            // Editor mode skips this block, so both offsets stay 0 and the rectangle is anchored
            // directly at the map transform.
            if ( ! Config.EDITOR_FLAG )
            {
                // The big-board branch ignores the map transform and MapSize. It uses a fixed
                // 9x9-cell box around the world origin: x from -4.5 to -4.5 + 9 * TileSize.x, y
                // from -5.0 to -5.0 + 9 * TileSize.y with the default offsets.
                if (m_tileMapInstance.m_bBigBoardFlag)
                {
                    left = 4.5f + m_fFixedOffsetX;
                    top = 4.5f + m_fFixedOffsetY;

                    x = 0;
                    y = 0;

                    x = x - left;
                    rightEdge = x + 9 * m_tileMapInstance.TileSize.x;
                    y = y - top;
                    topEdge = y + 9 * m_tileMapInstance.TileSize.y;

                    // Both edges are inclusive, so a point exactly on the outer border of the box
                    // counts as inside.
                    return (pos.x >= x) && (pos.x <= rightEdge) && (pos.y >= y) && (pos.y <= topEdge);
                }
                else
                {
                    // Half the map size in cells, not in world units. This matches the world
                    // rectangle only while TileSize is 1 on that axis.
                    left = m_tileMapInstance.MapSize.x / 2 + m_fFixedOffsetX;
                    top = m_tileMapInstance.MapSize.y / 2 + m_fFixedOffsetY;
                }
            }

            // Shared by editor mode and the normal play branch. The left/bottom corner is the
            // transform minus the half-map offset, and the far edges add the full map in world
            // units.
            x = m_tileMapInstance.transform.position.x - left;
            rightEdge = x + m_tileMapInstance.MapSize.x * m_tileMapInstance.TileSize.x;
            y = m_tileMapInstance.transform.position.y - top;
            topEdge = y + m_tileMapInstance.MapSize.y * m_tileMapInstance.TileSize.y;

            // Example for a 9x9 map with TileSize 1 at the origin: the point (4.5, -5.0) sits on
            // the corner and returns true, while (4.6, 0) returns false.
            return pos.x >= x && pos.x <= rightEdge && pos.y >= y && pos.y <= topEdge;
        }

        /// <summary>
        /// 获取格子索引
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector2 TransformPositionToGridIndex(Vector2 position)
        {
            // Inverse of GetGridIndexPosInWorldSpace. It subtracts the transform, adds back the
            // half-map offset, divides by the tile size, truncates with the int cast, then clamps
            // into the map. Example with a 9x9 map, TileSize 1, transform at the origin: (0.2,
            // -4.8) gives x = (0.2 + 4.5) = 4.7 -> 4 and y = (-4.8 + 5.0) = 0.2 -> 0, so the
            // result is column 4, row 0. The big-board box used by IsInTileMap is not applied
            // here.
            float left = 0;
            float top = 0;

            // Same offsets as IsInTileMap's normal branch and as GetGridIndexPosInWorldSpace. The
            // three must agree or positions will not round-trip to the same cell.
            if ( ! Config.EDITOR_FLAG )
            {
                left = m_tileMapInstance.MapSize.x / 2 + m_fFixedOffsetX;
                top = m_tileMapInstance.MapSize.y / 2 + m_fFixedOffsetY;
            }

            // The int casts truncate toward zero, so a point just outside the low edge, such as
            // -0.4 grid units, becomes 0 rather than -1; points farther out are handled by the
            // clamp.
            Vector2 gridIndex = new Vector2(
				(int)((position.x - m_tileMapInstance.transform.position.x + left) / m_tileMapInstance.TileSize.x),
				(int)((position.y - m_tileMapInstance.transform.position.y + top ) / m_tileMapInstance.TileSize.y)
				);

            // Clamping means positions outside the board map to the nearest edge cell instead of
            // an invalid index, so callers cannot tell an off-board point from an edge cell by the
            // result alone.
            return ClampGridIndex(gridIndex);
        }

        /// <summary>
        /// Drops z and uses the Vector2 overload. The result is (column, row), so callers read x as
        /// the column and y as the row.
        /// </summary>
        public static Vector2 TransformPositionToGridIndex(Vector3 position)
        {
            // Only x and y are kept; the z of a tile position never affects which cell is
            // returned.
            Vector2 posTmp = new Vector2(position.x, position.y);
            return TransformPositionToGridIndex(posTmp);
        }

        /// <summary>
        /// 钳制格子索引范围
        /// </summary>
        /// <param name="gridIndex"></param>
        /// <returns></returns>
        public static Vector2 ClampGridIndex(Vector2 gridIndex)
        {
            // Keeps each axis in 0 .. MapSize - 1 and truncates with the int cast. Example on a
            // 9-wide map: x = 12 becomes 8 and x = -3 becomes 0. The result is still a Vector2, so
            // callers cast it back to int.
            return new Vector2(
                (int)Mathf.Clamp(gridIndex.x, 0, m_tileMapInstance.MapSize.x-1),
                (int)Mathf.Clamp(gridIndex.y, 0, m_tileMapInstance.MapSize.y-1)
                );
        }

        /// <summary>
        /// 把格子索引变换到世界空间 
        /// </summary>
        /// <param name="gridIndex"></param>
        /// <returns></returns>
        public static Vector2 GetGridIndexPosInWorldSpace(Vector2 gridIndex)
        {
            // Lower-left corner of the cell, measured from the grid origin in world units.
            Vector2 tilepos = new Vector2(gridIndex.x * m_tileMapInstance.TileSize.x, gridIndex.y * m_tileMapInstance.TileSize.y);

            // Adds half a tile so the result is the cell centre rather than its corner.
            tilepos += new Vector2(0.5f * m_tileMapInstance.TileSize.x, 0.5f * m_tileMapInstance.TileSize.y);

            float left = 0;
            float top = 0;

            // In editor mode the offsets stay 0, so cell (0,0) is centred half a tile from the map
            // transform.
            if ( ! Config.EDITOR_FLAG )
            {
                left = m_tileMapInstance.MapSize.x / 2 + m_fFixedOffsetX;
                top = m_tileMapInstance.MapSize.y / 2 + m_fFixedOffsetY;
            }

            // Moves from grid space into world space. Example with a 9x9 map, TileSize 1,
            // transform at the origin: cell (4,0) becomes (4.5, 0.5) - (4.5, 5.0) = (0, -4.5), and
            // TransformPositionToGridIndex maps (0, -4.5) back to (4, 0).
            tilepos += new Vector2 (m_tileMapInstance.transform.position.x - left, m_tileMapInstance.transform.position.y - top);

            return tilepos;
        }

        /// <summary>
        /// 是否为meta2格子
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static bool isMeta2Grid(int row, int col)
        {
 
            // Returns true only when the meta layer exists and its tile at this cell has tag
            // meta2. Unlike isMetaGrid, the key is used without a range check, so callers must
            // pass a cell inside the map.
            TileLayer layer_meta = getLayerByName("meta");
            if (null == layer_meta)
            {
                return false;
            }
            // Flat key: row-major index into the layer array. Example on a 9-wide map: row 2, col
            // 4 gives 9 * 2 + 4 = 22.
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            // Cells with no meta tile hold null, which is why the null test comes first in the
            // next condition.
            Tile tile = layer_meta.Tiles[key];
            if ( null != tile && tile.m_strTag == "meta2")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否为网格
        /// </summary>
        /// <param name="nKey"></param>
        /// <returns></returns>
        public static bool isNetTileKey(int nKey)
        {
            // Tells whether a net or netTerrain tile covers the cell. Both layers are looked up
            // and indexed without null checks, so a level that calls this needs both layers.
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            // Either cover counts; the caller only needs to know the cell is netted, not which
            // kind covers it.
            Tile tileNet = layerNet.Tiles[nKey];
            Tile tileNetTerrain = layerNetTerrain.Tiles[nKey];
            if (null != tileNet
                || null != tileNetTerrain
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a layer by name, or returns null when no layer has that name. Many callers check
        /// for null, but several index the result straight away and therefore need the layer to
        /// exist in the level.
        /// </summary>
        public static TileLayer getLayerByName(string strLayerName)
        {
            // In play mode the lookup goes through the prebuilt m_dictTileLayers dictionary, so
            // the cost does not grow with the number of layers.
            if ( ! Config.EDITOR_FLAG )
            {
                // ContainsKey first means a missing name returns null instead of throwing
                // KeyNotFoundException.
                if (m_tileMapInstance.m_dictTileLayers.ContainsKey(strLayerName))
                {
                    return m_tileMapInstance.m_dictTileLayers[strLayerName];
                }else{
                    return null;
                }
            }

            // Editor path: a linear scan that compares each layer GameObject's name and returns
            // the first match, so two layers with the same name resolve to the lower index.
            int len = m_tileMapInstance.TileLayers.Count;
            for (int i = 0; i < len; i++)
            {
                if (strLayerName == m_tileMapInstance.TileLayers[i].gameObject.name)
                {
                    return m_tileMapInstance.TileLayers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True when any tile, of any tag, sits on the meta layer at this cell. A missing layer or
        /// a key outside the array returns false. The check is on the flat key only, so the column
        /// must already be within the map width for the answer to refer to the intended cell.
        /// </summary>
        public static bool isMetaGrid(int nRow, int nCol)
        {
            TileLayer layerMeta = getLayerByName("meta");
            if (null == layerMeta)
            {
                return false;
            }
            // Example on a 9-wide map: row 3, col 0 gives key 27.
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            // Guards against negative rows and rows past the bottom. An index past the array end
            // would otherwise throw.
            if ( key < 0 
                || key >= layerMeta.Tiles.Length
            )
            {
                return false;
            }
            Tile tileMeta = layerMeta.Tiles[key];
            if (null == tileMeta)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否是需要填充格子
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static bool isNeedFillGrid(int nRow, int nCol)
        {
            // A cell needs filling only when it is not meta, the elem layer exists, the key is in
            // range, no piece is there, and no elemBear, coc or cookie tile occupies it. Those
            // three layers are indexed without null checks, so levels using this need all three.
            if (isMetaGrid(nRow, nCol))
            {
                return false;
            }

            // Without an elem layer nothing can be placed, so false rather than an error.
            TileLayer layerElem = getLayerByName("elem");
            if (null == layerElem)
            {
                return false;
            }

            // Same flat key used for every layer below. Its range is checked against the elem
            // array and then reused for the three other layers, which have the same size when
            // built by CreateLayer.
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            if ( key < 0 
                || key >= layerElem.Tiles.Length
            )
            {
                return false;
            }

            Tile tileElem = layerElem.Tiles[key];

            if (null != tileElem)
            {
                return false;
            }

            // These occupants block filling even with no piece on the elem layer; any one of them
            // makes the cell count as filled.
            TileLayer layerBear = getLayerByName("elemBear");
            TileLayer layerCOC = getLayerByName("coc");
            TileLayer layerCookie = getLayerByName("cookie");

            if (null != layerBear.Tiles[key])
            {
                return false;
            }
            if (null != layerCOC.Tiles[key])
            {
                return false;
            }
            if (null != layerCookie.Tiles[key])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取随机几个宝石道具中的一个
        /// </summary>
        /// <returns></returns>
        public static Tile getRandomPropTile(out string strElemType)
        {
            // Picks a random special piece of a random colour and creates it through getTileByTag.
            // The out tag is cleared first so that an enum value with no case leaves it empty.
            strElemType = string.Empty;

            // Random.Range with ints excludes the upper bound, so this draws 1 to 5 and the prefix
            // is elem1 to elem5.
            int elemTempType = Random.Range(1, 6);
            string prefix = string.Format("elem{0}", elemTempType);
            // Also 1 to 5. It is cast to enumPROP2, and any value that matches no case below
            // leaves strElemType empty and the prop type NULL.
            int pid = Random.Range(1, 6);
            enumPROPTYPE enumProp = enumPROPTYPE.PropType_NULL;
            switch ((enumPROP2)pid)
            {
                case enumPROP2.E_P2_FISH:
                    {
                        strElemType = prefix + "_fish";
                        enumProp = enumPROPTYPE.PropType_FISH;
                    }
                    break;
                case enumPROP2.E_P2_V:
                    {
                        strElemType = prefix + "_4V";
                        enumProp = enumPROPTYPE.PropType_V;
                    }
                    break;
                case enumPROP2.E_P2_H:
                    {
                        strElemType = prefix + "_4H";
                        enumProp = enumPROPTYPE.PropType_H;
                    }
                    break;
                case enumPROP2.E_P2_T:
                    {
                        strElemType = prefix + "_T";
                        enumProp = enumPROPTYPE.PropType_T;
                    }
                    break;
                case enumPROP2.E_P2_5:
                    {
                        // The colour-clearing piece has a single tag and does not use the colour
                        // prefix picked above.
                        strElemType = "elem_5";
                        enumProp = enumPROPTYPE.PropType_5;
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            // Logged before creation, so the tag shows in the log even when the tile set has no
            // entry for it.
            CookieLog.Log("getRandomPropTile:  -- " + strElemType);

            // getTileByTag builds a new GameObject for the tag and parks it off the board; the
            // caller positions it.
            Tile tile = getTileByTag(strElemType);
            // The prop kind chosen by the switch is stored on the new Tile, so effect code can
            // branch on m_enumPropType instead of parsing the tag.
            tile.m_enumPropType = enumProp;

            return tile;
        }

        /// <summary>
        /// Decides whether to spawn a nut at the head of column nCol, and if so creates it. It
        /// refuses while any nut is already in that column. Otherwise it picks nut1 or nut2 and
        /// spawns only while the board count of that kind is below both the level's refresh value
        /// and the remaining target count, incrementing the board count when it spawns. Example:
        /// refresh 2, board 1, remaining target 3 -&gt; spawn, and the count becomes 2.
        /// </summary>
        public static bool getRandomNutTile(out Tile randomTile, int nCol)
        {
            bool nutExistFlag = false;

            // The elem layer is indexed without a null check, so this is only called where an elem
            // layer exists.
            TileLayer layerElem = getLayerByName("elem");
            // 如果是最下一个 就不给 检验下这一列下面是否有坚果
            for (int i = 0; i < m_tileMapInstance.MapSize.y; i++)
            {
                // Walks every row of the given column. nCol is the column of the list head that
                // asked for a piece.
                int nKey = (int)(m_tileMapInstance.MapSize.x * i + nCol);
                Tile tile = layerElem.Tiles[nKey];
                if (null == tile)
                {
                    continue;
                }
                // Substring match, so any tag containing nut counts, nut1 and nut2 alike.
                if (tile.m_strTag.Contains("nut"))
                {
                    nutExistFlag = true;
                    break;
                }
            }

            // One nut per column at a time: while one is present nothing spawns, and randomTile is
            // null.
            if (nutExistFlag)
            {
                randomTile = null;
                return false;
            }

            // Random.Range(0, 100) gives 0 to 99, and values 51 to 99 choose nut1, so nut1 comes
            // up 49 times in 100 and nut2 51.
            int maxComValue = Random.Range(0, 100);

            string nutTag = string.Empty;
            int nCurLevelNutNum = 0;
            int refreshNut = 0;

            if (maxComValue > 50)
            {
                nutTag = "nut1";
            }
            else
            {
                nutTag = "nut2";
            }

            // Counter kept by the TileMap; addCurLevelNuts below raises it by one each time a nut
            // is created here.
            nCurLevelNutNum = m_tileMapInstance.getCurLevelNuts(nutTag);
			refreshNut = Util.getRefreshNutValue(LevelDataMapUtil.instance.m_nLevelID, nutTag);

			// Both limits must hold: below the level's refresh cap and below the number of that
			// nut still needed. Example: board count 2 with a cap of 2 stops even if targets
			// remain.
			if(nCurLevelNutNum < refreshNut)
            {
				int nTargetNum = LevelDataMapUtil.instance.getRestTargetNum(nutTag);
				if( nCurLevelNutNum < nTargetNum )
				{
					// getTileByTag may return null when the tag is absent from the tile set; the
					// counter below is raised regardless.
					randomTile = getTileByTag(nutTag);
					m_tileMapInstance.addCurLevelNuts(nutTag);
					return true;
				}
            }

            randomTile = null;
            return false;
        }

        /// <summary>
        /// 获取一个默认的槽
        /// </summary>
        public static Tile getRandomTile(out string strElemType)
        {
            // Creates one random droppable piece parented under the elem layer, with the tile data
            // chosen by the tile-set manager. It returns null when there are no tile sets, the
            // first set is empty, or the manager gives no data. The piece is placed at cell (0,0)
            // and named Tile_0_0; callers set its real row, column and position.
            strElemType = string.Empty;
            int nRow = 0;
            int nCol = 0;

            // 获取第一个瓦片图 作为 随机生成的基础
            if ( LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0)
            {
                return null;
            }
            // The first tile set is read only to check that it has entries; the actual choice
            // comes from getRandomDropTileData below.
            TileSet tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
            int len = tileSetBase.TileList.Count;
            if (len == 0)
            {
                return null;
            }

            bool bSetSelfData = true;
            if (m_tileMapInstance.m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                bSetSelfData = false;
            }

            // The manager supplies the random tile data; the argument true is passed through
            // unchanged, and its meaning lies in that method.
            TileData td = LevelDataMapUtil.instance.m_tileSetManager.getRandomDropTileData(true);
            if (td == null)
            {
                return null;
            }
            // The out tag is set before the GameObject is built, so callers see the tag even if
            // later steps change the tile.
            strElemType = td.Tag;

            // The elem layer provides the sprite alpha, sorting layer, physics layer and parent
            // transform for the new piece.
            TileLayer layer = getLayerByName("elem");

            // nCol and nRow are both 0 here, so every new piece starts at cell (0,0) until the
            // caller moves it.
            Vector2 tilepos = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
            // CreateTile returns null when the tile data has no sprite, and the next lines
            // dereference the result, so drop data must carry sprites.
            GameObject go = getNewTile(new Vector3(tilepos.x, tilepos.y, 0f),
                td, layer.Alpha / 255, layer.SortingLayer);
            if (null != td.Tag)
            {
                go.tag = td.Tag;
            }

            // Physics layer and parent match the other pieces on the elem layer, so raycasts and
            // hierarchy lookups treat it as one of them.
            go.layer = layer.PhysicsLayer;
            go.name = "Tile_" + nCol + "_" + nRow;
            go.transform.parent = layer.transform;


            // Applies the tile data's rotation in degrees around z.
            go.transform.Rotate(0f, 0f, td.Rotation);
            // A Tile component is reused if the GameObject already has one; CreateTile adds none,
            // so in practice one is added here.
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (!tile)
            {
                tile = go.AddComponent(typeof(Tile)) as Tile;
            }

            tile.m_nRow = nRow;
            tile.m_nCol = nCol;
            tile.m_strTag = td.Tag;
            // Called only after m_strTag is set, since it runs on the tile's tag-dependent state.
            tile.initSameKindSubTag();

            SpriteRenderer renderer = tile.GetComponent<SpriteRenderer>();
            // Every piece made here gets the level's shared custom sprite material instead of the
            // default one set by AddComponent.
            renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
            return tile;
        }

        /// <summary>
        /// Creates a tile for an exact tag. The tile set is chosen by substrings of the tag, and
        /// the entry is found by an exact Tag match. The layer is chosen by further substrings. The
        /// tile is parked at cell (100,100), far outside the board, so callers must move it. It
        /// returns null when there are no tile sets, the chosen set is empty, or no entry matches.
        /// </summary>
        public static Tile getTileByTag(string strTag)
        {
			// Logs only and has no effect on the result.
			if (strTag.Contains ("bottle")) {
				Debug.Log ("----bottlebottlebottlebottlebottlebottle---");
			}

            if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0)
            {
                return null;
            }

            // Set 0 is the default for ordinary pieces; the checks below switch to other sets by
            // tag substring.
            TileSet tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];

            // A conveyor tag selects set 3. The dir/bear/board chain below runs afterwards and can
            // override it, so a tag containing both conveyor and dir ends up in set 1.
            bool isConveyor = strTag.Contains("conveyor");
            if (isConveyor)
            {
                tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[3];
            }

            // Only one of dir, bear or board applies, checked in that order; for example a tag
            // containing dir and bear uses set 1.
            if(strTag.Contains("dir"))
            {
                tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[1];
            }
            else if (strTag.Contains("bear"))
            {
                tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[2];
            }
            else if (strTag.Contains("board"))
            {
                tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[4];
            }

            int len = tileSetBase.TileList.Count;
            if (len == 0)
            {
                return null;
            }


            // Linear search with exact comparison, so elem3 does not match elem3_5.
            int foundIndex = -1;
            for (int i = 0; i < len; i++)
            {
                TileData td = tileSetBase.TileList[i];
                if (td.Tag == strTag)
                {
                    foundIndex = i;
                    break;
                }
            }

            // A tag missing from the chosen set is logged and gives null; callers that set fields
            // on the result immediately need the tag to exist there.
            if (foundIndex < 0 || foundIndex > (len - 1))
            {
                CookieLog.Log("----error -- getTileByTag----");
                return null;
            }

            // 100,100 puts the new GameObject far off the board; GetGridIndexPosInWorldSpace does
            // no clamping, so it stays outside until repositioned.
            int nRow = 100;
            int nCol = 100;
            TileData tileData = tileSetBase.TileList[foundIndex];
            // Layer selection by substring. Later checks override earlier ones, so a tag
            // containing both ice and soda goes to soda, and netTerrain wins over all others.
            string strLayerTag = "elem";

            if (strTag.Contains("ice"))
            {
                strLayerTag = "ice";
            }

            if (strTag.Contains("coc"))
            {
                strLayerTag = "coc";
            }

            if (strTag.Contains("soda"))
            {
                strLayerTag = "soda";
            }

            if (strTag.Contains("trans"))
            {
                strLayerTag = "trans";
            }
            if (strTag.Contains("cookie"))
            {
                strLayerTag = "cookie";
            }

            if (strTag.Contains("netTerrain"))
            {
                strLayerTag = "netTerrain";
            }

            // The chosen layer is dereferenced below, so every layer name this method can pick
            // must exist in the level.
            TileLayer layer = getLayerByName(strLayerTag);

            // World position of the parking cell (col 100, row 100). On a 9x9 map at the origin
            // with TileSize 1 this is x = 100.5 - 4.5 = 96.
            Vector2 tilepos = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
            GameObject go = getNewTile(new Vector3(tilepos.x, tilepos.y, 0f),
                tileData, layer.Alpha / 255, layer.SortingLayer);
            if (null != tileData.Tag)
            {
                go.tag = tileData.Tag;
            }

            go.layer = layer.PhysicsLayer;

            go.name = "Tile_" + nCol + "_" + nRow;
            go.transform.parent = layer.transform;

            go.transform.Rotate(0f, 0f, tileData.Rotation);
            // Reuse or add the Tile component, as in getRandomTile.
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (!tile)
            {
                tile = go.AddComponent(typeof(Tile)) as Tile;
            }

            tile.m_nRow = nRow;
            tile.m_nCol = nCol;
            tile.m_strTag = tileData.Tag;
            tile.initSameKindSubTag();

            SpriteRenderer renderer = tile.GetComponent<SpriteRenderer>();
            renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
            // nutOut is drawn on the UI sorting layer so it renders above the board; the material
            // is the same custom one set above.
            if (tile.m_strTag == "nutOut")
            {
                renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
                renderer.sortingLayerName = "UI";
            }
            // meta2 tiles use the mask material instead of the custom one.
            if (tile.m_strTag == "meta2")
            {
                renderer.material = LevelDataMapUtil.instance.m_customSpriteMaskMaterial;
            }
            return tile;
        }

        /// <summary>
        /// Places one random basic piece directly into the given cell. It takes one of the first
        /// six entries of tile set 0, creates it at the cell centre and writes it into the elem
        /// layer, replacing any reference already there. No drop path is built, so the piece
        /// appears in place.
        /// </summary>
        public static void randomElemFillGrid(int nRow, int nCol)
        {
            // 获取第一个瓦片图 作为 随机生成的基础
            if( LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0 )
            {
                return;
            }
            // Only set 0 is used, unlike getRandomTile, which goes through the drop-data chooser.
            TileSet tileSetBase = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];

            int len = tileSetBase.TileList.Count;
            if (len == 0)
            {
                return;
            }
            // Random.Range(0, 6) indexes entries 0 to 5, so the first tile set must hold at least
            // six entries; the length check above only rejects an empty set.
            int index = Random.Range(0, 6);
            TileData tile = tileSetBase.TileList[index];

            TileLayer layer = getLayerByName("elem");

            // Example on a 9-wide map: row 1, col 2 gives key 11, the slot written at the end.
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);

            Vector2 tilepos = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
            // The GameObject is created at the cell centre, not off the board, because there is no
            // fall animation.
            GameObject go = getNewTile(new Vector3(tilepos.x, tilepos.y, 0f),
                tile, layer.Alpha / 255, layer.SortingLayer);

            if (null != tile.Tag)
            {
                go.tag = tile.Tag;
            }

            go.layer = layer.PhysicsLayer;

            go.name = "Tile_" + nCol + "_" + nRow;
            go.transform.parent = layer.transform;

            go.transform.Rotate(0f, 0f, tile.Rotation);
            Tile tileFill = go.GetComponent(typeof(Tile)) as Tile;
            if (!tileFill)
            {
                tileFill = go.AddComponent(typeof(Tile)) as Tile;
            }

            SpriteRenderer renderer = tileFill.GetComponent<SpriteRenderer>();
            renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;

            tileFill.m_nRow = nRow;
            tileFill.m_nCol = nCol;
            tileFill.m_strTag = tile.Tag;
            tileFill.initSameKindSubTag();

            // The layer slot is overwritten without checking what was there; any piece previously
            // referenced loses its slot.
            layer.Tiles[key] = tileFill;
        }

        /// <summary>
        /// 设置稳定
        /// </summary>
        /// <param name="obj"></param>
        public static void setStableFlag(object obj)
        {
            // LeanTween completion callback: the parameter arrives as object and is expected to be
            // the tile's GameObject. The tile is made stable again once its move finishes;
            // gingerManJump uses it for both moved tiles.
            GameObject tileGo = obj as GameObject;
            Tile fillTile = tileGo.GetComponent(typeof(Tile)) as Tile;
            if (null != fillTile)
            {
                fillTile.m_bStableFlag = true;
            }
        }

        /// <summary>
        /// 连消链可奖励吗
        /// </summary>
        /// <param name="chain"></param>
        /// <returns></returns>
        private static bool isCanReward(List<Tile> chain)
        {
            // Returns false if any chain entry is null, already has a reward prop, or still has
            // drop-path points, that is, it is still falling. Callers pass a non-empty chain.
            int count = chain.Count;
            for (int i = 0; i < count; ++i)
            {
                if (null == chain[i])
                {
                    return false;
                }
                if (true == chain[i].m_bHasRewardProp)
                {
                    return false;
                }
                int cnt = chain[i].m_dropPath.Count;
                if (cnt > 0)
                {
                    return false;
                }
            }

            // When every entry passes, the chain is edited in place: a T prop at index 0 is
            // swapped with index 1, so the first entry is not the T piece. This needs at least two
            // entries.
            Tile first = chain[0];
            if (first.m_enumPropType == enumPROPTYPE.PropType_T)
            {
                Tile tmp = chain[1];
                chain[0] = tmp;
                chain[1] = first;
            }
            return true;
        }

        /// <summary>
        /// 该格子表面是空白
        /// </summary>
        /// <returns></returns>
        public static bool isBlankGrid(int row, int col)
        {
            // Decides whether a cell counts as blank surface. It is true when the cell holds a
            // plain meta tile; or a meta2 tile whose neighbour in the drop direction holds coc,
            // cookie, net, netTerrain, trans or elemBear; or when the cell itself holds coc,
            // elemBear or cookie. Otherwise false.
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            TileLayer layerMeta = getLayerByName("meta");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerBear = getLayerByName("elemBear");
            
            // The meta check comes first, and a plain meta tile returns true without looking at
            // the other layers.
            if (null != layerMeta)
            {
                Tile tmp = layerMeta.Tiles[key];
                if (null != tmp)
                {
                    // Exact tag compare: only meta and meta2 have special handling; other meta
                    // tags fall through to the coc, bear and cookie checks.
                    if (tmp.m_strTag == "meta")
                    {
                        return true;
                    }
                    else if (tmp.m_strTag == "meta2")
                    {
                        // meta2的填充格需要多判断一格
                        enumDropDir dropDir = getGridDropDir(row, col);
                        // -1 stays when the drop direction is NULL, and the range test below then
                        // skips the neighbour check.
                        int valueRow = -1;
                        int valueCol = -1;
						// Neighbour offsets per direction: TB checks row + 1, BT row - 1, LR col -
						// 1, RL col + 1. Example: meta2 at (3,4) with DropDir_TB checks (4,4).
						switch (dropDir)
						{
						case enumDropDir.DropDir_TB:
							valueRow = row + 1;
							valueCol = col;
						break;
						case enumDropDir.DropDir_BT:
							valueRow = row - 1;
							valueCol = col;
						break;
						case enumDropDir.DropDir_LR:
							valueRow = row;
							valueCol = col - 1;
						break;
						case enumDropDir.DropDir_RL:
							valueRow = row;
							valueCol = col + 1;
						break;
						default:
						break;
						}

						// Keeps the neighbour inside the map before building its key; the layers
						// in this block are then indexed without null checks, so they must all
						// exist when meta2 tiles are used.
						if(valueRow >=0 && valueRow < m_tileMapInstance.MapSize.y
                            && valueCol >= 0 && valueCol < m_tileMapInstance.MapSize.x)
                        {
                            int valueKey = (int)(m_tileMapInstance.MapSize.x * valueRow + valueCol);
                            if( null != layerCoc.Tiles[valueKey])
                            {
                                return true;
                            }
                            if( null != layerCookie.Tiles[valueKey])
                            {
                                return true;
                            }
                            if( null != layerNet.Tiles[valueKey])
                            {
                                return true;
                            }
                            if( null != layerNetTerrain.Tiles[valueKey])
                            {
                                return true;
                            }
                            if (null != layerTrans.Tiles[valueKey])
                            {
                                return true;
                            }
                            if (null != layerBear.Tiles[valueKey])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // These own-cell checks run for non-meta cells and for meta2 cells whose neighbour
            // held none of the listed occupants.
            if( null != layerCoc)
            {
                Tile tmp = layerCoc.Tiles[key];
                if (null != tmp)
                {
                    return true;
                }
            }
            if( null != layerBear )
            {
                Tile tmp = layerBear.Tiles[key];
                if( null != tmp )
                {
                    return true;
                }
            }

            if( null != layerCookie )
            {
                Tile tmp = layerCookie.Tiles[key];
                if( null != tmp )
                {
                    return true;
                }
            }
            return false;
      }

        /// <summary>
        /// Tells whether a cell can take part in falling. Blank cells never can. A piece in the
        /// cell decides through its own canDrop. An empty cell can receive a piece unless coc,
        /// cookie, trans or a balloon occupies it.
        /// </summary>
        public static bool isCanDropGrid(int row, int col)
        {
            // 如果是空白
            bool isBlank = isBlankGrid(row, col);
			if ( isBlank )
			{
                return false;
			}

            // A missing elem layer makes every cell report false, which stops refill entirely.
            TileLayer layerElem = getLayerByName("elem");
            if (null == layerElem)
            {
                return false;
            }
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            // The piece check comes before the cover checks, so a piece standing on a coc cell
            // decides by itself through canDrop.
            Tile tile = layerElem.Tiles[key];
            if( null != tile)
            {
                return tile.canDrop();
            }

            TileLayer layerCoc = getLayerByName("coc");
            if (null != layerCoc)
            {
                Tile tileCoc = layerCoc.Tiles[key];
                if (null != tileCoc)
                {
                    return false;
                }
            }

            TileLayer layerCookie = getLayerByName("cookie");
            if (null != layerCookie)
            {
                Tile tileCookie = layerCookie.Tiles[key];
                if (null != tileCookie)
                {
                    return false;
                }
            }

            TileLayer layerTrans = getLayerByName("trans");
            if( null != layerTrans )
            {
                Tile tileTrans = layerTrans.Tiles[key];
                if( null != tileTrans )
                {
                    return false;
                }
            }

            // Balloons are tracked by SodaBalloonUtil by cell key rather than by a layer read
            // here.
            bool isBalloon = SodaBalloonUtil.isBalloonKey(key);
            if ( isBalloon )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 前方格子是空白 并且不能下落 本格子也不能下落 返回true
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static bool isNoDrop(int nRow, int nCol)
        {
            // Tells whether the cell is stuck. Without soda it walks toward the head of its
            // direction list: a droppable piece ahead, or a head cell that can take a drop, means
            // not stuck; the first cell ahead that cannot drop means stuck. On soda cells it walks
            // toward the tail instead. If the cell is not in its list, dirIndex is -1, the
            // non-soda loop does not run, and the answer is false.
            TileLayer layerElem = getLayerByName("elem");
            string dirTag = getDirTagByGrid(nRow, nCol);
            int dirIndex = getDirIndex(nRow, nCol);

            // Indexed directly, so the cell's dir tag must be a key of m_dictTilesDir or this
            // throws.
            List<Tile> dirList = m_tileMapInstance.m_dictTilesDir[dirTag];

            // A soda tile on the cell reverses the walk direction, matching getPreDirKey and
            // getNextDirKey, which also reverse on soda.
            bool sodaFlag = false;
            TileLayer layerSoda = getLayerByName("soda");
            if (null != layerSoda)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                Tile tileSoda = layerSoda.Tiles[key];
                if (null != tileSoda)
                {
                    sodaFlag = true;
                }
            }

            if (!sodaFlag)
            {
                // From the cell just before this one back to the list head.
                for (int i = dirIndex - 1; i >= 0; --i)
                {
                    Tile tile = dirList[i];
                    int row = tile.m_nRow;
                    int col = tile.m_nCol;
                    int rowCol = (int)(m_tileMapInstance.MapSize.x * row + col);
                    // Elem tile of the list cell, read through the flat key built from its own row
                    // and column.
                    Tile tileQuery = layerElem.Tiles[rowCol];
                    if( null != tileQuery )
                    {
                        if ( tileQuery.canDrop() )
                        {
                            return false;
                        }
                    }
                    // Reaching the head is enough when the head itself can accept or drop a piece.
                    if (i == 0 && isCanDropGrid(row, col))
                    {
                        return false;
                    }
                    // The first blocked cell ahead ends the walk with true; cells that can drop
                    // but hold no droppable piece let the walk continue.
                    if (!isCanDropGrid(row, col))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Soda branch: the walk goes forward along the list, toward its tail.
                for (int i = dirIndex + 1; i < dirList.Count; ++i)
                {
                    Tile tile = dirList[i];
                    int row = tile.m_nRow;
                    int col = tile.m_nCol;
                    int rowCol = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile tileQuery = layerElem.Tiles[rowCol];
                    if (null != tileQuery)
                    {
                        if (tileQuery.canDrop())
                        {
                            return false;
                        }
                    }
                    if (i == 0 && isCanDropGrid(row, nCol))
                    {
                        return false;
                    }
                    if (!isCanDropGrid(row, col))
                    {
                        return true;
                    }
                }
            }

            // Reached when the walk finds neither a droppable piece nor a blocked cell, or does
            // not run at all.
            return false;
        }

        /// <summary>
        /// 该格子的前方, 以下位置是否都有死角
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static bool isDeathCorner_Dir(int nRow, int nCol)
        {
            // Starts the dead-corner test from the cell before this one in its direction list. Any
            // negative code from getPreDirKey (not in a list, head, or a soda boundary) counts as
            // a dead corner.
            int preKey = getPreDirKey(nRow, nCol);
            if (preKey < 0)
            {
                return true;
            }

            // Decodes the flat key. Example on a 9-wide map: key 23 gives row 2, col 5.
            int row = preKey / (int)m_tileMapInstance.MapSize.x;
            int col = preKey % (int)m_tileMapInstance.MapSize.x;

            return isDeathCorner(row, col);
        }

        /// <summary>
        /// 该格子的前方, 以下位置是否都有死角
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static bool isDeathCorner(int nRow, int nCol)
        {
            // Recursive test. Off-board and meta2 cells are dead. A list head that can drop is
            // alive, and any other cell that cannot drop is dead. Otherwise the three cells one
            // step along the drop direction, straight and both diagonals, must all be dead.
            // Example: DropDir_TB at (2,4) checks (3,4), (3,5) and (3,3).
            if (nCol < 0 || nCol >= m_tileMapInstance.MapSize.x
                || nRow < 0 || nRow >= m_tileMapInstance.MapSize.y
                )
            {
                return true;
            }

            // meta2 cells are treated as dead so the recursion does not count them as feeders.
            if (isMeta2Grid(nRow, nCol))
            {
                return true;
            }


            // -1 when the cell is not in any list, which then fails the dirIndex == 0 test.
            int dirIndex = getDirIndex(nRow, nCol);

            // The head of a list is fed by new pieces, so if it can drop it is never a dead
            // corner.
            if (dirIndex == 0 && isCanDropGrid(nRow, nCol))
            {
                return false;
            }

            // Checked after the head test, so a head that cannot drop is dead too.
            if (!isCanDropGrid(nRow, nCol))
            {
                return true;
            }

			enumDropDir dropDir = getGridDropDir (nRow, nCol);

			// && stops at the first neighbour that is alive, so later neighbours are not visited
			// once the answer is false.
			switch (dropDir)
			{
			case enumDropDir.DropDir_TB:
				{
					return isDeathCorner(nRow + 1, nCol)
						&& isDeathCorner(nRow + 1, nCol + 1)
						&& isDeathCorner(nRow + 1, nCol - 1);
				}
			case enumDropDir.DropDir_BT:
				{
					return isDeathCorner(nRow - 1, nCol)
						&& isDeathCorner(nRow - 1, nCol + 1)
						&& isDeathCorner(nRow - 1, nCol - 1);
				}
			case enumDropDir.DropDir_LR:
				{
					return isDeathCorner(nRow, nCol - 1)
						&& isDeathCorner(nRow - 1, nCol - 1)
						&& isDeathCorner(nRow + 1, nCol - 1);
				}
			case enumDropDir.DropDir_RL:
				{
					return isDeathCorner(nRow, nCol + 1)
						&& isDeathCorner(nRow - 1, nCol + 1)
						&& isDeathCorner(nRow + 1, nCol + 1);
				}
			default:
				break;
			}

            // DropDir_NULL and any unlisted direction count as dead.
            return true;
        }

        /// <summary>
        /// 交叉线占据了某坐标, 且这个线不是自己
        /// </summary>
        /// <param name="b"></param>
        public static bool checkAcrossOccupied(Across b)
        {
            // Registers a crossing and reports whether its end cell is already taken. Walking
            // m_acrossVector in order: meeting b itself returns false at once, since it is already
            // registered. Another entry with the same end cell and a different start cell returns
            // true and b is not added. If neither happens, b is appended and the answer is false.
            int count = m_tileMapInstance.m_acrossVector.Count;
            for (int i = 0; i < count; i++)
            {
                Across a = m_tileMapInstance.m_acrossVector[i];
                // Reference comparison of the Across objects; entries after b in the vector are
                // not examined.
                if (a == b)
                {
                    return false;
                }

                // Same end but a different start means another crossing already targets this cell.
                if (a.endGrid == b.endGrid
                    && a.startGrid != b.startGrid
                    )
                {
                    return true;
                }
            }
            // The first crossing to reach a free end cell claims it; the drop passes clear the
            // vector at their start.
            m_tileMapInstance.m_acrossVector.Add(b);
            return false;
        }

        /// <summary>
        /// 获取格子索引
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static int getDirIndex(int nRow, int nCol)
        {
            // Position of the cell in its direction list, found by linear search on row and
            // column. Returns -1 when the dir tag is missing from m_dictTilesDir or the cell is
            // not in the list.
            string dirTag = getDirTagByGrid(nRow, nCol);
            if (m_tileMapInstance.m_dictTilesDir.ContainsKey(dirTag))
            {
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
                for (int i = 0; i < dirTiles.Count; ++i)
                {
                    int row = dirTiles[i].m_nRow;
                    int col = dirTiles[i].m_nCol;
                    if (row == nRow && col == nCol)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// 获取上一个格子
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static int getPreDirKey(int nRow, int nCol)
        {
            // Key of the previous cell along the direction list, or a negative code. -1: the cell
            // is in no list. Non-soda cell: -2 at the head, -4 when the previous cell is soda.
            // Soda cell: the walk is reversed, so -2 at the tail and -3 when the next list cell is
            // not soda. meta2 cells are skipped by recursing from them.
            string dirTag = getDirTagByGrid(nRow, nCol);
            int dirIndex = getDirIndex(nRow, nCol);
            if (-1 == dirIndex)
            {
                return -1;
            }

            // Whether the starting cell holds soda decides which way along the list counts as
            // previous.
            bool sodaFlag = false;


            // Looked up once and reused; a missing soda layer leaves sodaFlag false.
            TileLayer layerSoda = getLayerByName("soda");
            if (null != layerSoda)
            {
                int key = (int)(nRow * m_tileMapInstance.MapSize.x + nCol);
                Tile tileQuery = layerSoda.Tiles[key];
                if (null != tileQuery)
                {
                    sodaFlag = true;
                }
            }

            List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            Tile otherTile;

            if (!sodaFlag)
            {
                // -2 marks the list head, where new pieces enter.
                if (dirIndex == 0)
                {
                    return -2;
                }

                // Previous in list order; index 0 is the entry point of the list.
                otherTile = dirTiles[dirIndex - 1];
                // A normal cell whose predecessor is soda reports -4 rather than a key, since the
                // soda region runs the other way.
                if (null != layerSoda)
                {
                    int key = (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
                    Tile tileQuery = layerSoda.Tiles[key];
                    if (null != tileQuery)
                    {
                        return -4;
                    }
                }
            }
            else
            {
                // On soda the list is walked toward its tail, so the tail is the end and reports
                // -2.
                if (dirIndex == dirTiles.Count - 1)
                {
                    return -2;
                }

                // layerSoda is non-null here because sodaFlag can only be set after the layer was
                // found.
                otherTile = dirTiles[dirIndex + 1];
                int key = (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
                Tile tileQuery = layerSoda.Tiles[key];
                if (null == tileQuery)
                {
                    return -3;
                }
            }

            // meta2 cells are passed over: the search continues from them until a non-meta2 cell
            // or a code is found.
            bool inMeta = isMeta2Grid(otherTile.m_nRow, otherTile.m_nCol);
            if (inMeta)
            {
                return getPreDirKey(otherTile.m_nRow, otherTile.m_nCol);
            }

            // Plain flat key of the found cell. Example on a 9-wide map: row 4, col 3 gives 39.
            return (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
        }

        /// <summary>
        /// 获取下一个格子
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static int getNextDirKey(int nRow, int nCol)
        {
            // Mirror of getPreDirKey toward the tail. Codes: -1 not in a list; non-soda: -2 at the
            // tail, -4 when the next cell is soda; soda: -5 at the head, -3 when the previous cell
            // is not soda. meta2 cells are skipped by recursion.
            string dirTag = getDirTagByGrid(nRow, nCol);
            int dirIndex = getDirIndex(nRow, nCol);
            if (-1 == dirIndex)
            {
                return -1;
            }

            bool sodaFlag = false;


            TileLayer layerSoda = getLayerByName("soda");
            if (null != layerSoda)
            {
                int key = (int)(nRow * m_tileMapInstance.MapSize.x + nCol);
                Tile tileQuery = layerSoda.Tiles[key];
                if (null != tileQuery)
                {
                    sodaFlag = true;
                }
            }

            List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            Tile otherTile;

            // Normal cells move toward higher indices in the list.
            if (!sodaFlag)
            {
                // -2 marks the last cell of the list, where pieces come to rest.
                if (dirIndex == dirTiles.Count - 1)
                {
                    return -2;
                }

                // The next cell in list order; a soda cell there gives -4.
                otherTile = dirTiles[dirIndex + 1];
                if (null != layerSoda)
                {
                    int key = (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
                    Tile tileQuery = layerSoda.Tiles[key];
                    if (null != tileQuery)
                    {
                        return -4;
                    }
                }
            }
            else
            {
                // On soda the order is reversed, so index 0 is the end and gives -5.
                if (dirIndex == 0)
                {
                    return -5;
                }

                otherTile = dirTiles[dirIndex - 1];
                int key = (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
                Tile tileQuery = layerSoda.Tiles[key];
                if (null == tileQuery)
                {
                    return -3;
                }
            }

            // As in getPreDirKey, meta2 cells are skipped over.
            bool inMeta = isMeta2Grid(otherTile.m_nRow, otherTile.m_nCol);
            if (inMeta)
            {
                return getNextDirKey(otherTile.m_nRow, otherTile.m_nCol);
            }

            return (int)(otherTile.m_nRow * m_tileMapInstance.MapSize.x + otherTile.m_nCol);
        }
        /// <summary>
        /// 获取格子下落路线
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static enumDropDir getGridDropDir(int nRow, int nCol)
        {
            // Derives the fall direction of a cell from its next key. -4 gives TB, -3 and -5 give
            // BT, -1 gives NULL. -2 (list tail) inherits the direction of the previous cell, or TB
            // for a one-cell list. A real key is compared with this cell: same column with a
            // smaller row is TB, a larger row is BT, a smaller column is RL, otherwise LR. Example
            // on a 9-wide map: cell (5,3) with next key 39 (row 4, col 3) gives TB.
            int nextKey = getNextDirKey(nRow, nCol);
            // A normal cell followed by soda falls as TB.
            if (-4 == nextKey)
            {
                return enumDropDir.DropDir_TB;
            }
            // Both soda codes mean the piece rises through soda, so BT.
            if (-3 == nextKey 
                || -5 == nextKey
                )
            {
                return enumDropDir.DropDir_BT;
            }

            // Catches -1 and any other negative code that is not -2.
            if (nextKey < 0 && -2 != nextKey)
            {
                return enumDropDir.DropDir_NULL;
            }
            else if (-2 == nextKey)
            {
                // Tail of the list: there is no next cell, so the direction is taken from the cell
                // before it.
                string dirTag = getDirTagByGrid(nRow, nCol);
                int dirIndex = getDirIndex(nRow, nCol);
                // A one-cell list has no predecessor; TB is the fallback.
                if (dirIndex == 0)
                {
                    return enumDropDir.DropDir_TB;
                }
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
                Tile preTile = dirTiles[dirIndex - 1];
                // Recursion moves one step toward the head each time and ends at a cell with a
                // real next key or at the head.
                return getGridDropDir(preTile.m_nRow, preTile.m_nCol);
            }

            // Row and column of the next cell, decoded from its flat key.
            int nextRow = nextKey / (int)m_tileMapInstance.MapSize.x;
            int nextCol = nextKey % (int)m_tileMapInstance.MapSize.x;

            // Only same-column moves can be TB or BT; a change of column decides between RL and LR
            // regardless of rows.
            if (nCol == nextCol)
            {
                if (nextRow < nRow)
                {
                    return enumDropDir.DropDir_TB;
                }
                return enumDropDir.DropDir_BT;
            }
            else if (nextCol < nCol)
            {
                return enumDropDir.DropDir_RL;
            }
            return enumDropDir.DropDir_LR;
        }

        /// <summary>
        /// 查询方向层 获取下落tag
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static string getDirTagByGrid(int nRow, int nCol)
        {
            // Reads the dir layer's tile at the cell and returns its m_dirTag, which names the
            // direction list the cell belongs to. It returns an empty tag when there is no dir
            // layer or no tile there.
            TileLayer layerDir = getLayerByName("dir");
            if (null == layerDir)
            {
                return string.Empty;
            }
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            Tile tileDir = layerDir.Tiles[key];
            if (null == tileDir)
            {
                return string.Empty;
            }

            // This tag is the key into m_dictTilesDir used by the list walks above.
            return tileDir.m_dirTag;
        }

        /// <summary>
        /// 更新风车的数据
        /// </summary>
        public static void UpdateWheelElem()
        {
            // Turns every wheel one step: the four pieces on each wheel's cells rotate. Each cell
            // keeps its own dir tag, and the moves are animated in two tween stages. The rotate
            // sound plays once per call, and only when at least one wheel exists. Without a wheel
            // layer nothing happens.
            bool isPlaySoundFlag = false;
            TileLayer layerWheel = getLayerByName("wheel");
            if (null == layerWheel)
            {
                return;
            }

            TileLayer layerElem = getLayerByName("elem");
            // All wheels rotate in the same call; each one works only on its own four cells.
            foreach (WHEEL wheel in m_tileMapInstance.m_wheels)
            {
                // The flag keeps one sound per call even when several wheels turn.
                if (!isPlaySoundFlag)
                {
                    AudioManager.instance.PlayRotateWheelSound();
                    isPlaySoundFlag = true;
                }
                // useGrids holds the centre and three neighbours in a fixed order: origin, left,
                // top, bottom.
                Grid gridOrg = wheel.useGrids[0];
                Grid gridLeft = wheel.useGrids[1];
                Grid gridTop = wheel.useGrids[2];
                Grid gridBottom = wheel.useGrids[3];

                // Flat keys of the four cells. keyTop is built from gridBottom and keyBottom from
                // gridTop; the row, column and slot assignments below use the same pairing, so
                // each variable's key, cell and array slot stay in agreement.
                int keyOrg = (int)(m_tileMapInstance.MapSize.x * gridOrg.nRow + gridOrg.nCol);
                int keyLeft = (int)(m_tileMapInstance.MapSize.x * gridLeft.nRow + gridLeft.nCol);
                int keyTop = (int)(m_tileMapInstance.MapSize.x * gridBottom.nRow + gridBottom.nCol);
                int keyBottom = (int)(m_tileMapInstance.MapSize.x * gridTop.nRow + gridTop.nCol);

                Tile tileOrg = layerElem.Tiles[keyOrg];
                Tile tileLeft = layerElem.Tiles[keyLeft];
                Tile tileTop = layerElem.Tiles[keyTop];
                Tile tileBottom = layerElem.Tiles[keyBottom];

                // The wheel tile sits on the wheel layer at the origin cell and is dereferenced
                // without a null check.
                Tile tileWheel = layerWheel.Tiles[keyOrg];
                tileWheel.playWheelRotateEffect();

                // Centres of the four cells, used as final targets and as bases for the offset
                // points.
                Vector3 gridOrgPos = GetGridIndexPosInWorldSpace(new Vector2(gridOrg.nCol, gridOrg.nRow));
                Vector3 gridLeftPos = GetGridIndexPosInWorldSpace(new Vector2(gridLeft.nCol, gridLeft.nRow));
                Vector3 gridBottomPos = GetGridIndexPosInWorldSpace(new Vector2(gridBottom.nCol, gridBottom.nRow));
                Vector3 gridTopPos = GetGridIndexPosInWorldSpace(new Vector2(gridTop.nCol, gridTop.nRow));

                // m_dirTag belongs to the cell rather than the piece: it is read from each current
                // occupant and given to the piece that arrives. An empty cell passes on an empty
                // tag.
                string dirOrg = string.Empty;
                if (null != tileOrg)
                {
                    dirOrg = tileOrg.m_dirTag;
                    // Pieces are marked unstable while they rotate; they become stable again later
                    // in the tween chain.
                    tileOrg.m_bStableFlag = false;
                }

                string dirLeft = string.Empty;
                if( null != tileLeft )
                {
                    dirLeft = tileLeft.m_dirTag;
                    tileLeft.m_bStableFlag = false;
                }

                string dirTop = string.Empty;
                if (null != tileTop)
                {
                    dirTop = tileTop.m_dirTag;
                    tileTop.m_bStableFlag = false;
                }

                string dirBottom = string.Empty;
                if (null != tileBottom)
                {
                    dirBottom = tileBottom.m_dirTag;
                    tileBottom.m_bStableFlag = false;
                }

                TILEPOINT orgPoint = new TILEPOINT();
                TILEPOINT leftPoint = new TILEPOINT();
                TILEPOINT topPoint = new TILEPOINT();
                TILEPOINT bottomPoint = new TILEPOINT();

                orgPoint.pos = new Vector3(gridOrgPos.x, gridOrgPos.y, gridOrgPos.z);
                leftPoint.pos = new Vector3(gridLeftPos.x, gridLeftPos.y, gridLeftPos.z);
                topPoint.pos = new Vector3(gridTopPos.x, gridTopPos.y, gridTopPos.z);
                bottomPoint.pos = new Vector3(gridBottomPos.x, gridBottomPos.y, gridBottomPos.z);

                // offset
                float FloatOffx = 0.15f;
                // 0.15 world units of diagonal nudge for the offset points.
                float FloatOffy = 0.15f;

                // First-stage targets: each piece is nudged 0.15 diagonally off the centre of the
                // cell it is leaving.
                TILEPOINT leftOffPoint = new TILEPOINT();
                TILEPOINT topOffPoint = new TILEPOINT();
                TILEPOINT bottomOffPoint = new TILEPOINT();
                TILEPOINT orgOffPoint = new TILEPOINT();

                leftOffPoint.pos = new Vector3(gridTopPos.x + FloatOffx, gridTopPos.y + FloatOffy, gridTopPos.z);
                topOffPoint.pos = new Vector3(gridOrgPos.x - FloatOffx, gridOrgPos.y + FloatOffy, gridOrgPos.z);
                bottomOffPoint.pos = new Vector3(gridLeftPos.x - FloatOffx, gridLeftPos.y - FloatOffy, gridLeftPos.z);
                orgOffPoint.pos = new Vector3(gridBottomPos.x + FloatOffx, gridBottomPos.y - FloatOffy, gridBottomPos.z);

                // Second-stage end points: 0.15 off the centre of each destination cell, used as
                // the end of the curved move in setMoveElem.
                TILEPOINT topOffPointCopy = new TILEPOINT();
                TILEPOINT orgOffPointCopy = new TILEPOINT();
                TILEPOINT bottomOffPointCopy = new TILEPOINT();
                TILEPOINT leftOffPointCopy = new TILEPOINT();

                topOffPointCopy.pos = new Vector3(gridOrgPos.x - FloatOffx, gridOrgPos.y + FloatOffy, gridOrgPos.z);
                orgOffPointCopy.pos = new Vector3(gridLeftPos.x - FloatOffx, gridLeftPos.y - FloatOffy, gridLeftPos.z);
                bottomOffPointCopy.pos = new Vector3(gridBottomPos.x + FloatOffx, gridBottomPos.y - FloatOffy, gridBottomPos.z);
                leftOffPointCopy.pos = new Vector3(gridTopPos.x + FloatOffx, gridTopPos.y + FloatOffy, gridTopPos.z);

                // Rotation: the old left piece goes to top, old top to bottom, old bottom to
                // origin, and old origin to left. The temporaries hold the old references while
                // they are overwritten.
                Tile orgTmp = tileLeft;
                Tile leftTmp = tileTop;
                Tile topTmp = tileBottom;

                tileLeft = tileOrg;
                tileTop = orgTmp;
                tileBottom = leftTmp;
                tileOrg = topTmp;

                // Each piece takes its new cell's row, column, GameObject name and dir tag; empty
                // cells stay null.
                if ( null != tileOrg )
                {
                    tileOrg.m_nRow = gridOrg.nRow;
                    tileOrg.m_nCol = gridOrg.nCol;
                    tileOrg.gameObject.name = "Tile_" + gridOrg.nCol + "_" + gridOrg.nRow;
                    tileOrg.m_dirTag = dirOrg;
                }

                if (null != tileLeft)
                {
                    tileLeft.m_nRow = gridLeft.nRow;
                    tileLeft.m_nCol = gridLeft.nCol;
                    tileLeft.gameObject.name = "Tile_" + gridLeft.nCol + "_" + gridLeft.nRow;
                    tileLeft.m_dirTag = dirLeft;
                }

                if (null != tileTop)
                {
	                tileTop.m_nRow = gridBottom.nRow;
	                tileTop.m_nCol = gridBottom.nCol;
                    tileTop.gameObject.name = "Tile_" + gridBottom.nCol + "_" + gridBottom.nRow;
                    tileTop.m_dirTag = dirTop;
                }

                if (null != tileBottom)
                {
	                tileBottom.m_nRow = gridTop.nRow;
	                tileBottom.m_nCol = gridTop.nCol;
	                tileBottom.gameObject.name = "Tile_" + gridTop.nCol + "_" + gridTop.nRow;
                    tileBottom.m_dirTag = dirBottom;
                }

                // Layer slots are updated right away, before any animation, so board logic sees
                // the new arrangement at once.
                layerElem.Tiles[keyOrg] = tileOrg;
                layerElem.Tiles[keyLeft] = tileLeft;
                layerElem.Tiles[keyTop] = tileTop;
                layerElem.Tiles[keyBottom] = tileBottom;

                // 0.15 s for the first stage; the pieces grow to 1.08 during it.
                float delayTime = 0.15f;
                float scale = 1.08f;
                if (null != tileOrg)
                {
                    // First stage: a short move to the nudge point beside the current cell.
                    LeanTween.move(tileOrg.gameObject, leftOffPoint.pos, delayTime);

                    // Callback array for setMoveElem: [tile, final cell centre, end point near the
                    // destination, start point of the curve]. The start equals the point this move
                    // reaches.
                    object[] param0 = new object[]
                    {
                        tileOrg,
                        orgPoint,
                        topOffPointCopy,
                        leftOffPoint,
                    };
                    LTDescr ltd = LeanTween.scale(tileOrg.gameObject, new Vector3(scale, scale, 1f),
                        delayTime);
                    // The scale tween, not the move, carries the completion callback; both last
                    // delayTime, so they end together.
                    ltd.setOnComplete(setMoveElem).setOnCompleteParam(param0);
                }

                if (null != tileLeft)
                {
                    LeanTween.move(tileLeft.gameObject, topOffPoint.pos, delayTime);

                    object[] param1 = new object[]
                    {
                        tileLeft,
                        leftPoint,
                        orgOffPointCopy,
                        topOffPoint,
                    };
                    LTDescr ltd = LeanTween.scale(tileLeft.gameObject, new Vector3(scale, scale, 1f),
                        delayTime);
                    ltd.setOnComplete(setMoveElem).setOnCompleteParam(param1);
                }

                if (null != tileTop)
                {
                    LeanTween.move(tileTop.gameObject, bottomOffPoint.pos, delayTime);

                    object[] param2 = new object[]
                    {
                        tileTop,
                        bottomPoint,
                        bottomOffPointCopy,
                        bottomOffPoint,
                    };
                    LTDescr ltd = LeanTween.scale(tileTop.gameObject, new Vector3(scale, scale, 1f),
                        delayTime);
                    ltd.setOnComplete(setMoveElem).setOnCompleteParam(param2);
                }

                if (null != tileBottom)
                {
                    LeanTween.move(tileBottom.gameObject, orgOffPoint.pos, delayTime);

                    object[] param3 = new object[]
                    {
                        tileBottom,
                        topPoint,
                        leftOffPointCopy,
                        orgOffPoint,
                    };
                    LTDescr ltd = LeanTween.scale(tileBottom.gameObject, new Vector3(scale, scale, 1f),
                        delayTime);
                    ltd.setOnComplete(setMoveElem).setOnCompleteParam(param3);
                }
            }
        }

        /// <summary>
        /// Second stage of a wheel rotation. It reads [tile, target, end, start] and moves the tile
        /// along a curve from start to end over 0.45 s, bowing the curve 0.25 units sideways. It
        /// then hands [tile, target] to the TileMap's delayResetScale, which finishes at the cell
        /// centre.
        /// </summary>
        public static void setMoveElem(object obj)
        {
            // The array layout is fixed by UpdateWheelElem; other callers must use the same order.
            object[] array = obj as object[];

            Tile item = array[0] as Tile;

            TILEPOINT targetPoint = array[1] as TILEPOINT;
            TILEPOINT endPoint = array[2] as TILEPOINT;
            TILEPOINT startPoint = array[3] as TILEPOINT;

            object[] param = new object[]
            {
                item,
                targetPoint,
            };

            // A null tile is skipped and no callback is scheduled.
            if (item != null)
            {
                // Control point starts at the midpoint of start and end.
                Vector3 pos = (startPoint.pos + endPoint.pos) / 2;
                float changeValue = 0.25f;

                // Under 0.5 apart in x means a mostly vertical move, so the curve bows
                // horizontally; otherwise it bows vertically. Example: start (1.15, 0.15), end
                // (0.85, -0.85), target (1, -1): |dx| = 0.3, start.x > target.x, so the midpoint
                // (1.0, -0.35) moves to (1.25, -0.35).
                if (System.Math.Abs(startPoint.pos.x - endPoint.pos.x) < 0.5f)
                {
                    if (startPoint.pos.x < targetPoint.pos.x)
                    {
                        pos += new Vector3(-changeValue, 0);
                    }
                    else
                    {
                        pos += new Vector3(changeValue, 0);
                    }
                }
                else
                {
                    if (startPoint.pos.y < targetPoint.pos.y)
                    {
                        pos += new Vector3(0, -changeValue);
                    }
                    else
                    {
                        pos += new Vector3(0, changeValue);
                    }
                }

                // Both inner control points are the same, so the Bezier bends once toward the
                // shifted midpoint.
                LTBezierPath path = new LTBezierPath(new Vector3[] { startPoint.pos, pos, pos, endPoint.pos });
                LTDescr ltd = LeanTween.move(item.gameObject, path.pts, 0.45f).setOrientToPath2d(false);
                // Completion param is the short [tile, target] array built above.
                ltd.setOnComplete(m_tileMapInstance.delayResetScale).setOnCompleteParam(param);
            }
        }

        /// <summary>
        /// 检测是否有小熊被卡住
        /// </summary>
        public static void CheckBearFlag()
        {
            // Marks bears as found once none of their cells is covered. A bear not yet found whose
            // every cell has no ice, coc or cookie tile gets bFindFlag set, the TileMap's stable
            // timer reset and a sound played. The sound plays at most once per call. Nothing
            // happens when the level has no bear layer.
            TileLayer layerBear = getLayerByName("bear");
            if (null == layerBear)
            {
                return;
            }

            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerCookie = getLayerByName("cookie");

            bool isPlaySoundFlag = false;
            int len = m_tileMapInstance.m_bears.Count;
            for (int i = 0; i < len; ++i )
            {
                BEAR bear = m_tileMapInstance.m_bears[i];
                // Bears already found are skipped, so each is released once.
                if (bear.bFindFlag)
                {
                    continue;
                }
                bool obstruct = false;
                // One covered cell is enough to keep the bear blocked.
                foreach (Grid grid in bear.useGrids)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * grid.nRow + grid.nCol);
                    Tile iceTile = null;
                    Tile coctile = null;
                    Tile cookieTile = null;
                    if (null != layerIce)
                    {
                        iceTile = layerIce.Tiles[key];
                    }
                    if (null != layerCoc)
                    {
                        coctile = layerCoc.Tiles[key];
                    }
                    if (null != layerCookie)
                    {
                        cookieTile = layerCookie.Tiles[key];
                    }
                    // Missing layers leave their tile null, so a level without ice, for example,
                    // checks only coc and cookie.
                    if ((null != iceTile || null != coctile || null != cookieTile))
                    {
                        obstruct = true;
                        break;
                    }
                }
                // Resetting m_fStableTime restarts the TileMap's settle timing after a bear is
                // freed.
                if (!obstruct)
                {
                    m_tileMapInstance.m_fStableTime = 0f;
                    bear.bFindFlag = true;
                    // BEAR is a struct, so the changed copy is written back into the list.
                    m_tileMapInstance.m_bears[i] = bear;
                    if (!isPlaySoundFlag)
                    {
                        isPlaySoundFlag = true;
                        AudioManager.instance.PlayRabbit1Sound();
                    }
                }
            }
        }

        /// <summary>
        /// 标记要移除的东西 用于冒泡移除算法
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="enumTileType"></param>
        public static void markTileNeedRemove(ref Tile tile, enumTILETYPE enumTileType)
        {
            // Sets the removal flag once; a tile that is already marked is left as it is. The tile
            // is dereferenced without a null check, and the type argument does not change what
            // happens.
            if (tile.m_bIsNeedRemove)
            {
                return;
            }

            tile.m_bIsNeedRemove = true;
        }

        /// <summary>
        /// 标记要移除的格子, 并处理周边的障碍
        /// </summary>
        /// <param name="tile"></param>
        public static void markTileNeedRemove(ref Tile tile)
        {
            // Main marking routine for a hit tile. Null does nothing. An already marked tile gets
            // m_nRemoveType cleared. Nut and rainbowcake tiles are never marked. A net on the cell
            // can absorb the hit, and otherwise the tile is marked. For pieces (tags containing
            // elem), the ice under them is marked too, and the bits of m_nRemoveType decide which
            // neighbouring covers and special items are also hit.
            if (null == tile)
            {
                return;
            }
			// Clearing m_nRemoveType on a second hit means the neighbour effects below do not run
			// again for this tile.
			if (tile.m_bIsNeedRemove) {
				tile.m_nRemoveType = 0;
                return;
            }

            string strTemp = tile.m_strTag;
            // Nuts and rainbow cakes are immune to this path; the return comes before any net or
            // ice handling.
            if (strTemp.Contains("nut"))
            {
                return;
            }
            if (strTemp.Contains("rainbowcake"))
            {
                return;
            }

            // Flat key of the tile's own cell, used for the net, ice and neighbour lookups.
            int row = tile.m_nRow;
            int col = tile.m_nCol;
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);

            // Runs before the tile is marked, so the net or netTerrain above is hit even when the
            // piece below survives.
            bool handleNetTileFlag = handleNetTile(key);
            if (handleNetTileFlag)
            {
                // A fresh net takes the hit and the piece survives, unless the piece carries a
                // reward prop. Then it is marked anyway.
                if (tile.m_enumRewardPropType == enumPROPTYPE.PropType_NULL)
                {
                    tile.m_nRemoveType = 0;
                    return;
                }
            }

            // From here the tile counts as removed for this pass.
            tile.m_bIsNeedRemove = true;

            // 边界格子处理
            if (strTemp.Contains("elem"))
            {
                // Ice under a removed piece is marked with it.
                TileLayer layerIce = getLayerByName("ice");
                if (null != layerIce)
                {
                    Tile tileIce = layerIce.Tiles[key];
                    if (null != tileIce)
                    {
                        tileIce.m_bIsNeedRemove = true;
                    }
                }

                // m_bRemoveAll pieces do not reach their neighbours, and their remove type is
                // cleared.
                if (tile.m_bRemoveAll)
                {
					tile.m_nRemoveType = 0;
                    return;
                }

				// A zero remove type means no neighbour effects were requested.
				if(tile.m_nRemoveType == 0)
				{
					return;
				}
				// Tells the TileMap the board is changing so it does not treat this frame as
				// settled.
				m_tileMapInstance.m_bGridStableFlag = false;

				// Bit flags: bit 0 coc, bit 1 trans, bit 2 cookie, bit 3 balloon, bit 4 pretzel.
				// Example: the value 3 that line blasts and bombs set hits neighbouring coc and
				// trans only; 0xffff from the super fish sets all five bits.
				bool hitCoc = (tile.m_nRemoveType & (1<<0)) != 0;
				bool hitTrans = (tile.m_nRemoveType & (1<<1)) != 0;
				bool hitCookie = (tile.m_nRemoveType & (1<<2)) != 0;
				bool hitBalloon = (tile.m_nRemoveType & (1<<3)) != 0;
				bool hitPretzel = (tile.m_nRemoveType & (1<<4)) != 0;

                // Neighbours are limited to the active sub-board; its end bounds are exclusive, as
                // the end - 1 tests below show.
                int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
                int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
                int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
                int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

                // -1 marks a missing neighbour at the sub-board edge. Example on a 9-wide map,
                // cell (2,4), key 22: left 21, right 23, row 1 gives 13, row 3 gives 31.
                int[] listKeys = new int[] { -1, -1, -1, -1 };

                // The column must be past the sub-board start for a left neighbour to exist.
                if (col > subBoardStartX)
                {
                    listKeys[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                }
                if (col < subBoardEndX - 1)
                {
                    listKeys[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                }
                if (row > subBoardStartY)
                {
                    listKeys[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                }
                if (row < subBoardEndY - 1)
                {
                    listKeys[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                }

                // Each neighbouring cover is marked only when its bit is set and no net or
                // netTerrain covers that neighbour.
                TileLayer layerCoc = getLayerByName("coc");
                if (null != layerCoc && hitCoc)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (listKeys[i] == -1)
                        {
                            continue;
                        }
                        Tile tileCoc = layerCoc.Tiles[listKeys[i]];
                        if (null != tileCoc)
                        {
                            // A netted neighbour is spared, so nets shield what they cover from
                            // side hits.
                            bool isNetFlag = isNetTileKey(listKeys[i]);
                            if (!isNetFlag)
                            {
                                tileCoc.m_bIsNeedRemove = true;
                            }
                        }
                    }
                }

                TileLayer layerTrans = getLayerByName("trans");
                if( null != layerTrans && hitTrans )
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (listKeys[i] == -1)
                        {
                            continue;
                        }
                        Tile tileTrans = layerTrans.Tiles[listKeys[i]];
                        if (null != tileTrans)
                        {
                            bool isNetFlag = isNetTileKey(listKeys[i]);
                            if (!isNetFlag)
                            {
                                tileTrans.m_bIsNeedRemove = true;
                            }
                        }
                    }
                }

                TileLayer layerCookie = getLayerByName("cookie");
                if (null != layerCookie && hitCookie)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if( listKeys[i] == -1 )
                        {
                            continue;
                        }
                        Tile tileCookie = layerCookie.Tiles[listKeys[i]];
                        if ( null != tileCookie)
                        {
                            bool isNetFlag = isNetTileKey(listKeys[i]);
                            if (!isNetFlag)
                            {
                                tileCookie.m_bIsNeedRemove = true;
                            }
                        }
                    }
                }

                // Balloons and pretzels react only when the hit piece is a movable one.
                bool isCanMove = tile.isCanMove();
                if (isCanMove)
                {
                    if (hitBalloon)
                    {
                        SodaBalloonUtil.checkRemoveBalloon(key);
                    }

                    if (hitPretzel)
                    {
                        SodaPretzelUtil.checkRemovePretzel(key);
                    }
                }
            }
        }

        // 处理网格
        public static bool handleNetTile(int nKey)
        {
            // Hits the net, or failing that the netTerrain, on a cell and reports whether it
            // absorbed the hit. It returns true when a cover that was not yet marked is marked now
            // and lacks m_bRemoveAll. A fresh net with m_bRemoveAll gets marked but does not
            // absorb, so the netTerrain check still runs. An already marked net is skipped.
            // Returns false when nothing absorbs.
            TileLayer layerNet = getLayerByName("net");
            if (null != layerNet)
            {
                Tile tileNet = layerNet.Tiles[nKey];
                if (null != tileNet)
                {
                    // A net marked earlier in the same pass is not counted again, so the hit
                    // passes on to netTerrain or to the piece.
                    if (!tileNet.m_bIsNeedRemove)
                    {
                        tileNet.m_bIsNeedRemove = true;
                        // Example: a fresh net with m_bRemoveAll false is marked and returns true,
                        // and the piece under it stays.
                        if (!tileNet.m_bRemoveAll)
                        {
                            return true;
                        }
                    }
                }
            }

            // Same rule for netTerrain, tried only when the net did not absorb.
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            if (null != layerNetTerrain)
            {
                Tile tileNetTerrain = layerNetTerrain.Tiles[nKey];
                if (null != tileNetTerrain)
                {
                    if (!tileNetTerrain.m_bIsNeedRemove)
                    {
                        tileNetTerrain.m_bIsNeedRemove = true;
                        if (!tileNetTerrain.m_bRemoveAll)
                        {
                            return true;
                        }
                    }
                }
            }

            // No cover absorbed the hit, so the caller goes on to hit the piece.
            return false;
        }

        public static int getModifyPropTilepos(ref List<Tile> chain)
        {
            // Picks a random chain index, up to 100 draws. It stops at the first draw whose cell
            // lacks a net tile, lacks a netTerrain tile, or holds a piece with no prop type. After
            // 100 draws the last index is returned. Needs a non-empty chain and both net layers.
            int chainlen = chain.Count;
            int index = 0;
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int maxTryTime = 0;

            // A do-while, so at least one index is always drawn.
            do {
                index = Random.Range(0, chainlen);
                Tile tile = chain[index];
                int y = tile.m_nRow;
                int x = tile.m_nCol;
                int key = (int)(m_tileMapInstance.MapSize.x * y + x);
                Tile tileNet = layerNet.Tiles[key];
                Tile tileNetTerrain = layerNetTerrain.Tiles[key];
                if (null == tileNet || null == tileNetTerrain || tile.m_enumPropType == enumPROPTYPE.PropType_NULL)
                {
                    break;
                }
                maxTryTime++;
            } while (maxTryTime < 100);

            // The index refers to the chain as passed; the chain itself is not changed.
            return index;
        }

        /// <summary>
        /// Exact string equality; elem3 and elem3_5 count as different kinds.
        /// </summary>
        public static bool isSameKindByType(string strTypeA, string strTypeB)
        {
            if (strTypeA == strTypeB)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 下落已有的宝石
        /// </summary>
        public static void dropOldElement_newFunc()
        {
            // Moves existing pieces for one pass. It resets the shared flags, clears the crossing
            // registry and rebuilds every drop path. Then it scans the board row by row from row
            // 0, dropping each droppable piece whose path has at least two points. If a piece's
            // path crosses into another direction list where a falling piece is still higher up,
            // the pass stops, m_bElemCrossFlag is set, and the pieces not yet scanned wait for
            // dropOldCrossElement_newFunc.
            m_nBugPos = 0;
            m_bElemCrossFlag = false;

            // The crossing registry is per pass; checkAcrossOccupied starts from empty each time.
            m_tileMapInstance.m_acrossVector.Clear();
            // Paths are rebuilt before moving, so every drop below follows paths made from the
            // current board.
            initDropPath_newFunc();
            TileLayer layerElem = getLayerByName("elem");
            // Row-major scan from row 0, not along the direction lists; pieces dropped before a
            // stop stay dropped.
            for (int i = 0; i < m_tileMapInstance.MapSize.y; i++)
            {
                for (int j = 0; j < m_tileMapInstance.MapSize.x; j++)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile elemTile = layerElem.Tiles[key];
                    if (null == elemTile)
                    {
                        continue;
                    }
                    bool canDropFlag = elemTile.canDrop();
                    if (!canDropFlag)
                    {
                        continue;
                    }
                    // Fewer than two points means the piece has nowhere to go this pass.
                    int pathNum = elemTile.m_dropPath.Count;
                    if (pathNum >= 2)
                    {
                        // Path points are world positions; TransformPositionToGridIndex returns
                        // (column, row), so y is used as the row.
                        Vector2 pos = elemTile.m_dropPath[0];
                        Vector2 newIndex = TransformPositionToGridIndex(pos);
                        string originalTag = getDirTagByGrid((int)newIndex.y, (int)newIndex.x);

                        Vector2 pos1 = elemTile.m_dropPath[1];
                        Vector2 newIndex1 = TransformPositionToGridIndex(pos1);
                        string nextTag = getDirTagByGrid((int)newIndex1.y, (int)newIndex1.x);

                        // Only a path that changes direction list needs the crossing check.
                        if (originalTag != nextTag)
                        {
                            // Example: if the piece enters the new list at y 1.5 and another piece
                            // of that list starts its path above y 1.6, the pass stops.
                            bool isCrossDrop = isDirPathHasElemNeedCrossDrop(nextTag, key, pos1);
                            if (isCrossDrop)
                            {
                                Debug.Log("---------- dropOldElement_newFunc : m_bElemCrossFlag==true ---------");
                                m_bElemCrossFlag = true;
                                return;
                            }
                        }
                        // The argument true is passed through to the tile's drop routine.
                        elemTile.drop(true);
                    }
                }
            }
        }

        public static void dropOldCrossElement_newFunc()
        {
            // Finishes a pass stopped by a crossing. It clears the flag and, for every direction
            // list from tail to head, drops each droppable piece with at least two path points,
            // without the crossing check. It relies on the paths built by the stopped pass.
            m_bElemCrossFlag = false;
            TileLayer layerElem = getLayerByName("elem");
            foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                // Tail first, so pieces nearer the end of a list move before those behind them.
                for (int i = dirTiles.Count - 1; i >= 0; --i)
                {
                    int row = dirTiles[i].m_nRow;
                    int col = dirTiles[i].m_nCol;
                    int totalKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elemTile = layerElem.Tiles[totalKey];
                    if (null == elemTile)
                    {
                        continue;
                    }
                    bool canDropFlag = elemTile.canDrop();
                    if (!canDropFlag)
                    {
                        continue;
                    }
                    int pathNum = elemTile.m_dropPath.Count;
                    // Paths are not rebuilt here, so they still reflect the board as it was when
                    // dropOldElement_newFunc ran.
                    if (pathNum >= 2)
                    {
                        elemTile.drop(true);
                    }
                }
            }
        }

        /// <summary>
        /// 目标路线上有其他下落的东西 用来处理交叉下落
        /// </summary>
        /// <param name="strDirTag"></param>
        /// <param name="key"></param>
        /// <param name="checkPathPos"></param>
        /// <returns></returns>
        private static bool isDirPathHasElemNeedCrossDrop(string strDirTag, int key, Vector2 checkPathPos)
        {
            // Tells whether the target list has a falling piece that starts higher than the entry
            // point. This is only checked while the game is running and no colour-clear check is
            // in progress; otherwise it is false, so crossings never stop a pass then.
            if( TileMap.GetInstance().m_enumGameStatus != enumGameStatus.STATUS_RUNNING
                || TileMap.GetInstance().m_bCheckUseProp5
                )
            {
                return false;
            }

            TileLayer layerElem = getLayerByName("elem");
         
            // Indexed directly, so the dir tag of the path's second point must be a key of
            // m_dictTilesDir.
            List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];

            // Walks the target list from tail to head, looking at each cell's piece.
            for (int i = dirTiles.Count - 1; i >= 0; --i )
            {
                int row = dirTiles[i].m_nRow;
                int col = dirTiles[i].m_nCol;

                int totalKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                Tile elemTile = layerElem.Tiles[totalKey];
                if (null == elemTile)
                {
                    continue;
                }
                bool canDropFlag = elemTile.canDrop();
                if( ! canDropFlag )
                {
                    continue;
                }
                // Only pieces that have a path this pass count.
                int pathNum = elemTile.m_dropPath.Count;
                if (pathNum > 0)
                {
                    // The piece that asked is skipped, so it never blocks itself.
                    if (key == totalKey)
                    {
                        continue;
                    }
                    // The piece's first path point must lie in the same list to count.
                    Vector2 pos = elemTile.m_dropPath[0];
                    Vector2 newIndex = TransformPositionToGridIndex(pos);
                    string nextStrDirTag = getDirTagByGrid((int)newIndex.y, (int)newIndex.x);
                    if (nextStrDirTag == strDirTag)
                    {
                        // The 0.1 margin ignores points at about the same height. Example:
                        // checkPathPos.y = 1.5; another piece starting at y 2.5 gives 2.5 > 1.6,
                        // so true.
                        if (elemTile.m_dropPath[0].y > checkPathPos.y + 0.1f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 投放之前, 需要生成下落路线 此方法不是投放操作
        /// </summary>
        public static bool initDropPath_newFunc()
        {
            // Builds or extends the drop path of every droppable piece. It walks each direction
            // list from tail to head, lets each piece add path points through initDropPath, and
            // ORs together whether any piece added one. When anything was added it runs again, so
            // it repeats until a full sweep adds nothing. It always returns true.
            bool addFlag = false;
            TileLayer layerElem = getLayerByName("elem");
            foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                // Tail first, so pieces closer to the end plan their moves before the pieces
                // behind them.
                for (int i = dirTiles.Count - 1; i >= 0; --i)
                {
                    int row = dirTiles[i].m_nRow;
                    int col = dirTiles[i].m_nCol;
                    int key = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elemTile = layerElem.Tiles[key];
                    if (null == elemTile)
                    {
                        continue;
                    }
                    bool canDropFlag = elemTile.canDrop();
                    if (!canDropFlag)
                    {
                        continue;
                    }

                    // row and col are local copies passed by ref, so whatever initDropPath writes
                    // back does not change the list entries.
                    addFlag |= elemTile.initDropPath(ref row, ref col, true);

                    // A path longer than 30 points clears addFlag at that point of the sweep; a
                    // later piece in the same sweep can set it again.
                    if (elemTile.m_dropPath.Count > 30)
                    {
                        CookieLog.Log("--- elemTile.m_dropPath.Count:   " + elemTile.m_dropPath.Count);
                        addFlag = false;
                    }
                }
            }

            // Recursion depth equals the number of sweeps until no path grows.
            if (addFlag)
            {
                initDropPath_newFunc();
            }
            // Every return is true, so callers cannot learn from the result whether paths changed.
            return true;
        }
        /////////////////////////////////////////////////////////////////////
        // old func 宝石下落
        public static void dropOldElement_oldFunc()
        {
            // Simpler drop pass: it clears the crossing registry and calls drop() on every
            // droppable piece, list by list from tail to head. It builds no paths and checks no
            // crossings.
            m_tileMapInstance.m_acrossVector.Clear();

            TileLayer layerElem = getLayerByName("elem");

            foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                // Tail to head, as in the newer passes.
                for (int i = dirTiles.Count - 1; i >= 0; --i)
                {
                    int row = dirTiles[i].m_nRow;
                    int col = dirTiles[i].m_nCol;
                    int key = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elemTile = layerElem.Tiles[key];
                    if (null == elemTile)
                    {
                        continue;
                    }
                    bool canDropFlag = elemTile.canDrop();
                    if (!canDropFlag)
                    {
                        continue;
                    }
                    // The no-argument drop() is used here, while the newer passes call drop(true).
                    elemTile.drop();
                }
            }
        }

        /// <summary>
        /// 掉落新的宝石
        /// </summary>
        public static void dropNewElement()
        {
            // Feeds new pieces into the head of each direction list. It sweeps over all lists, and
            // each head that is not soda, is empty and can take a drop gets a new piece that
            // starts off-board and falls in. Sweeps repeat until one spawns nothing. Nothing
            // happens while m_bElemCrossFlag is set.
            TileLayer layerElem = getLayerByName("elem");
            if (null == layerElem)
            {
                return;
            }

            // After a crossing stop, refill waits until dropOldCrossElement_newFunc clears the
            // flag.
            if (m_bElemCrossFlag)
            {
                return;
            }

            TileLayer layerProb = getLayerByName("probability");
            TileLayer layerNutInfo = getLayerByName("nutInfo");

            // m_nRoundx and m_nRoundy on each head count how many pieces that head has fed in this
            // call; they start at 0.
            foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                // Every list is indexed at 0, so each list in m_dictTilesDir must be non-empty.
                dirTiles[0].m_nRoundx = 0;
                dirTiles[0].m_nRoundy = 0;
            }

            TileLayer layerSoda = getLayerByName("soda");

            // Cap on bonus props this call: Random.Range(3, 6) gives 3, 4 or 5.
            int propNum = Random.Range(3, 6);
            int curPropNum = 0;

            // Ends only when a full sweep spawns nothing.
            while (true)
            {
                bool needBreak = true;

                foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
                {
                    List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                    int row = dirTiles[0].m_nRow;
                    int col = dirTiles[0].m_nCol;

                    // The head cell's flat key, used for all layer lookups at this head.
                    int rowCol = (int)(m_tileMapInstance.MapSize.x * row + col);

                    // Soda heads are skipped; sodaNewElement feeds soda lists from their tails
                    // instead.
                    if (null != layerSoda)
                    {
                        Tile tileQuery = layerSoda.Tiles[rowCol];
                        if (null != tileQuery)
                        {
                            continue;
                        }
                    }

                    Tile elemTile = layerElem.Tiles[rowCol];
                    // Only an empty head that can take a drop receives a piece.
                    if (null == elemTile && isCanDropGrid(row, col))
                    {
                        // Each new piece for the same head starts one cell farther out, against
                        // the fall direction. TB adds to the row offset, BT subtracts, LR
                        // subtracts from the column offset, RL adds. Example: the third TB piece
                        // for a head at row 0 starts at row 3.
                        enumDropDir dropDir = getGridDropDir(row, col);
                        switch (dropDir)
                        {
                            case enumDropDir.DropDir_TB:
                                {
                                    dirTiles[0].m_nRoundx = 0;
                                    dirTiles[0].m_nRoundy++;
                                }
                                break;
                            case enumDropDir.DropDir_BT:
                                {
                                    dirTiles[0].m_nRoundx = 0;
                                    dirTiles[0].m_nRoundy += -1;
                                }
                                break;
                            case enumDropDir.DropDir_LR:
                                {
                                    dirTiles[0].m_nRoundx += -1;
                                    dirTiles[0].m_nRoundy = 0;
                                }
                                break;
                            case enumDropDir.DropDir_RL:
                                {
                                    dirTiles[0].m_nRoundx++;
                                    dirTiles[0].m_nRoundy = 0;
                                }
                                break;
                            default:
                                {
                                }
                                break;
                        }
                        // Offsets as they stand after this spawn, used for the start position.
                        int offX = dirTiles[0].m_nRoundx;
                        int offY = dirTiles[0].m_nRoundy;

                        string strElemType;
                        Tile elem = null;

                        // Piece choice in priority order: a nut if the head is a nut inlet and
                        // getRandomNutTile allows one, then a bonus prop, then the cell's custom
                        // probability, else a random basic piece.
                        bool hasNut = false;
                        if (null != layerNutInfo)
                        {
                            Tile tile = layerNutInfo.Tiles[rowCol];
                            if (null != tile && tile.tag == "nutIn")
                            {
                                bool nutFlag = getRandomNutTile(out elem, col);
                                if (nutFlag)
                                {
                                    hasNut = true;
                                }
                            }
                        }
                        
                        // Bonus props appear only while the TileMap's m_bSwapTwoProp6Flag is set
                        // and no nut was spawned.
                        bool isNeedCreateProp6Flag = false;
                        if (m_tileMapInstance.m_bSwapTwoProp6Flag && ( ! hasNut))
                        {
                            // Values 0 to 19 of 0 to 99, so 20 percent per spawn until curPropNum
                            // reaches propNum.
                            int temp = Random.Range(0, 100);
                            if (temp < 20)
                            {
                                if (curPropNum < propNum)
                                {
                                    curPropNum++;
                                    isNeedCreateProp6Flag = true;
                                    elem = getRandomPropTile(out strElemType);
                                    CookieLog.Log(string.Format("--dropNewElement--createProp--{0}", curPropNum));
                                }
                            }
                        }

                        // Skipped when a nut or bonus prop was already chosen, so elem is not
                        // replaced.
                        bool isCustomProb = false;
                        if (null != layerProb && !hasNut && !isNeedCreateProp6Flag)
                        {
                            Tile tileProb = layerProb.Tiles[rowCol];
                            if (null != tileProb)
                            {
                                string probTag = tileProb.m_strTag;
                                int chanceValue = LevelDataMapUtil.instance.m_mapCustomProb[probTag];
                                int chance = Random.Range(0, 100);
                                // Per-cell custom chances come from the probability layer.
                                // Example: m_mapCustomProb["fishProb"] = 30 gives a fish piece on
                                // about 30% of spawns there, unless a nut or bonus piece was
                                // picked just above.
                                if (chance < chanceValue)
                                {
                                    isCustomProb = true;
                                    enumPROPTYPE enumPropType;
                                    strElemType = getDropTileTagByCustomProbTag(probTag, out enumPropType);
                                    elem = getTileByTag(strElemType);
                                    elem.m_enumPropType = enumPropType;
                                }
                            }
                        }

                        // Fallback when nothing else applied.
                        if( ! isNeedCreateProp6Flag && !hasNut && !isCustomProb )
                        {
                            elem = getRandomTile(out strElemType);
                        }
                        
                        int elemKey = (int)(m_tileMapInstance.MapSize.x * row + col);

                        // The new piece takes the head's row, column and list tag.
                        elem.m_nRow = row;
                        elem.m_nCol = col;
                        elem.m_dirTag = strDirTag;
                        // Start position off the board, from the round offsets above.
                        Vector2 posOffset = GetGridIndexPosInWorldSpace(new Vector2(col + offX, row + offY));
                        elem.gameObject.transform.position = new Vector3(posOffset.x, posOffset.y, 0f);
                        layerElem.Tiles[elemKey] = elem;

                        // Target is the head cell's centre; the path is just these two points.
                        Vector2 posTarget = GetGridIndexPosInWorldSpace(new Vector2(col, row));

                        // A two-point path: drop() animates from the first point to the second.
                        elem.m_dropPath.Add(posOffset);
                        elem.m_dropPath.Add(posTarget);

                        // The layer slot is already filled, so the next sweep sees this head as
                        // occupied until the piece moves on.
                        elem.drop();

                        // A spawn means another sweep may be needed; the board is also marked as
                        // changing.
                        needBreak = false;
                        m_tileMapInstance.m_bGridStableFlag = false;
                    }
                }
                // No head took a piece, so refill is done.
                if (needBreak)
                {
                    break;
                }
            }
        }

        public static string getDropTileTagByCustomProbTag(string strCustomProbTag, out enumPROPTYPE enumPropType)
        {
            // Maps a probability-layer tag to a piece tag and prop type. Unknown tags give an
            // empty tag and PropType_NULL. pretzel and elem7 carry no prop type.
            enumPropType = enumPROPTYPE.PropType_NULL;

            string result = string.Empty;
            // Exact string matches; the returned tag goes straight to getTileByTag in
            // dropNewElement.
            if (strCustomProbTag == "pretzelProb")
            {
                result = "pretzel";
            }
            else if (strCustomProbTag == "elem7Prob")
            {
                result = "elem7";
            }
            else if (strCustomProbTag == "fishProb")
            {
                result = "prop_fish";
                enumPropType = enumPROPTYPE.PropType_FISH;
            }
            else if (strCustomProbTag == "bombProb")
            {
                result = "prop_T";
                enumPropType = enumPROPTYPE.PropType_T;
            }
            else if (strCustomProbTag == "hvProb")
            {
                // Values 0 to 49 of 0 to 99 pick prop_H, the rest prop_V, so each comes up 50
                // times in 100.
                int hvFlag = Random.Range(0, 100);
                result = "prop_V";
                enumPropType = enumPROPTYPE.PropType_V;

                if (hvFlag < 50)
                {
                    result = "prop_H";
                    enumPropType = enumPROPTYPE.PropType_H;
                }
            }
            else if (strCustomProbTag == "cubeProb")
            {
                // Random.Range(1, 7) gives 1 to 6. Example: 4 gives elem4_5.
                int index = Random.Range(1, 7);
                result = "elem" + index.ToString() + "_5";
                enumPropType = enumPROPTYPE.PropType_5;
            }
            else if (strCustomProbTag == "3in1Prob")
            {
                // 1 to 3 with equal chance; case 3 then splits again between V and H.
                int index = Random.Range(1, 4);
                switch (index)
                {
                    case 1:
                        {
                            result = "prop_fish";
                            enumPropType = enumPROPTYPE.PropType_FISH;
                        }
                        break;
                    case 2:
                        {
                            result = "prop_T";
                            enumPropType = enumPROPTYPE.PropType_T;
                        }
                        break;
                    case 3:
                        {
                            result = "prop_V";
                            enumPropType = enumPROPTYPE.PropType_V;

                            int hvFlag = Random.Range(0, 100);
                            if (hvFlag < 50)
                            {
                                result = "prop_H";
                                enumPropType = enumPROPTYPE.PropType_H;
                            }
                        }
                        break;
                }
            }

            // enumPropType is set in every matched branch that yields a prop and stays NULL
            // otherwise.
            return result;
        }

        /// <summary>
        /// 梳化新的宝石
        /// </summary>
        public static void sodaNewElement()
        {
            // Feeds soda lists from their tails. Each sweep, the tail cell of every list that
            // holds soda, is empty and can take a drop gets a random basic piece starting offValue
            // rows below it. offValue grows by one after each sweep, so pieces of later sweeps
            // start farther away. Example: tail at row 7 gets a piece from row 6 in sweep 1 and
            // from row 5 in sweep 2. Nothing happens without elem and soda layers.
            TileLayer layerElem = getLayerByName("elem");
            if (null == layerElem)
            {
                return;
            }

            TileLayer layerSoda = getLayerByName("soda");
            if (null == layerSoda)
            {
                return;
            }
            // Shared by all lists and raised once per sweep, not per spawn.
            int offValue = 1;
            while (true)
            {
                bool needBreak = true;

                // Only lists whose tail cell holds soda are fed.
                foreach (string strDirTag in m_tileMapInstance.m_dictTilesDir.Keys)
                {
                    List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
                    // The last list entry is the soda entry point, the mirror of the head used by
                    // dropNewElement.
                    int row = dirTiles[dirTiles.Count - 1].m_nRow;
                    int col = dirTiles[dirTiles.Count - 1].m_nCol;

                    int rowCol = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile sodaGrid = layerSoda.Tiles[rowCol];
                    if (null == sodaGrid)
                    {
                        continue;
                    }
                    Tile elemTile = layerElem.Tiles[rowCol];
                    // Empty and able to drop, as for heads in dropNewElement.
                    if (null == elemTile && isCanDropGrid(row, col))
                    {
                        string strElemType;
                        Tile elem = getRandomTile(out strElemType);
                        int elemKey = (int)(m_tileMapInstance.MapSize.x * row + col);

                        elem.m_nRow = row;
                        elem.m_nCol = col;
                        elem.m_dirTag = strDirTag;
                        // row - offValue: the start point is below the tail in row numbers, the
                        // opposite side from dropNewElement's TB offset.
                        Vector2 posOffset = GetGridIndexPosInWorldSpace(new Vector2(col, row - offValue));
                        elem.gameObject.transform.position = new Vector3(posOffset.x, posOffset.y, 0f);
                        layerElem.Tiles[elemKey] = elem;

                        Vector2 posTarget = GetGridIndexPosInWorldSpace(new Vector2(col, row));

                        elem.m_dropPath.Add(posOffset);
                        elem.m_dropPath.Add(posTarget);

                        elem.drop();

                        needBreak = false;
                    }
                }
                // Raised after each sweep so the next pieces queue farther away.
                offValue++;
                if (needBreak)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 通常的格子宝石
        /// </summary>
        /// <param name="nKey"></param>
        public static void useRemovePropInKey(int nKey)
        {
            // Normal hit from a match or prop: the booster flag is false, so covers are marked
            // rather than removed at once.
            useRemovePropInKey(nKey, false);
        }

        /// <summary>
        /// 其他使用道具移除 一格
        /// </summary>
        public static void useRemovePropInKey(int nKey, bool bBoosterFlag)
        {
            // Hits one cell, with the topmost occupant taking the hit. An active colour-clearing
            // piece is queued and nothing else happens. Marked pieces, rainbow cakes and pretzels
            // end early. Then the first present cover among net, netTerrain, trans, cookie and coc
            // takes the hit and stops it. Ice and bubble take a hit and let it through to the
            // piece, and a piece that is not a nut is hit last. With the booster flag, some covers
            // and plain pieces are removed at once instead of marked.
            TileLayer layerElem = getLayerByName("elem");

            Tile elemTile = layerElem.Tiles[nKey];

            // elem_5 is matched exactly; checkNeedRemoveUFOprop uses a looser "_5" substring test
            // for the same queue.
            if( null != elemTile 
                && elemTile.isCanMoveProp()
                && elemTile.m_strTag == "elem_5"
                )
            {
                m_tileMapInstance.m_listActiveProp5s.Add(elemTile);
                ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
                return ;
            }

            // Any of these may be null; each block below checks its own layer.
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerBubble = getLayerByName("bubble");

            // Early-outs that depend only on the piece.
            if (null != elemTile )
            {
				// A piece already marked is skipped so a cell never takes two hits in one pass.
				if(elemTile.m_bIsNeedRemove)
				{
					if(elemTile.m_bHasRemoved)
					{
						elemTile.m_bHasRemoved = false;
						CookieLog.Log("-----------"+nKey);
					}
                    return;
                }
				
				// Rainbow cakes ignore every hit that comes through here.
				if(elemTile.m_strTag.Contains("rainbowcake"))
				{
					return;
				}

                // A pretzel is marked directly and no cover below is considered.
                if (elemTile.m_strTag.Contains("pretzel"))
                {
                    markTileNeedRemove(ref elemTile);
                    return;
                }
            }
            // Covers in fixed order; the first one present absorbs the hit and the method returns.
            if (null != layerNet)
            {
                Tile tileNet = layerNet.Tiles[nKey];
                if (null != tileNet)
                {
                    // The piece under a cover loses its colour-clear flag, since the hit stopped
                    // at the cover.
                    if (null != elemTile )
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    // An already marked cover still absorbs: the method returns without hitting
                    // the piece.
                    if ( ! tileNet.m_bIsNeedRemove)
                    {
                        // Booster hits remove nets at once with their sound; normal hits only mark
                        // them.
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            tileNet.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(tileNet.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref tileNet);
                        }
                    }
                    return;
                }
            }

            // netTerrain behaves like net, and also reports the removal to the TileMap.
            if (null != layerNetTerrain)
            {
                Tile tileNetTerrain = layerNetTerrain.Tiles[nKey];
                if (null != tileNetTerrain)
                {
                    if (null != elemTile )
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if ( ! tileNetTerrain.m_bIsNeedRemove)
                    {
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            tileNetTerrain.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(tileNetTerrain.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref tileNetTerrain);
                        }

                        // Set for booster and normal hits alike.
                        m_tileMapInstance.m_bRemoveNetTerrainFlag = true;
                    }
                    return;
                }
            }

            // trans is removed at once only for booster hits on trans1; other trans tags are
            // always marked.
            if (null != layerTrans)
            {
                Tile tileTrans = layerTrans.Tiles[nKey];
                if (null != tileTrans)
                {
                    if (null != elemTile )
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if ( ! tileTrans.m_bIsNeedRemove)
                    {
                        // GameObject tag, not m_strTag, is compared here.
                        if (bBoosterFlag && tileTrans.tag == "trans1")
                        {
                            AudioManager.instance.PlayBeeGlueSound();
                            tileTrans.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(tileTrans.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref tileTrans);
                        }
                    }
                    return;
                }
            }

            // cookie follows the same pattern: only cookie1 is removed at once by a booster hit.
            if (null != layerCookie)
            {
                Tile tileCookie = layerCookie.Tiles[nKey];
                if (null != tileCookie)
                {
                    if (null != elemTile )
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if ( ! tileCookie.m_bIsNeedRemove)
                    {
                        // Other cookie tags take the normal mark even from boosters.
                        if (bBoosterFlag && tileCookie.tag == "cookie1")
                        {
                            AudioManager.instance.PlayBoxBreakSound();
                            tileCookie.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(tileCookie.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref tileCookie);
                        }
                    }
                    return;
                }
            }

            // coc: a booster removes anything except coc2 at once; coc2 is always marked.
            if (null != layerCoc)
            {
                Tile tileCoc = layerCoc.Tiles[nKey];
                if (null != tileCoc)
                {
                    if (null != elemTile )
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if ( ! tileCoc.m_bIsNeedRemove)
                    {
                        // Example: a booster on coc1 removes it now, while a booster on coc2 only
                        // marks it.
                        if (bBoosterFlag && tileCoc.tag != "coc2")
                        {
                            AudioManager.instance.PlayChocolateBreakSound();
                            tileCoc.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(tileCoc.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref tileCoc);
                        }

                        // Records which colour of chocolate was hit, for both booster and normal
                        // hits.
                        if (tileCoc.tag == "blackcoc")
                        {
                            m_tileMapInstance.m_bDelBlackCocFlag = true;
                        }
                        else
                        {
                            m_tileMapInstance.m_bDelWhiteCocFlag = true;
                        }
                    }
                    return;
                }
            }

            // Ice does not return: after it is hit, the piece below is hit too.
            if (null != layerIce)
            {
                Tile tileIce = layerIce.Tiles[nKey];
				if (null != tileIce && ! tileIce.m_bIsNeedRemove)
                {
                    // Only ice1 is removed at once by a booster; other ice tags are marked.
                    if (bBoosterFlag && tileIce.tag == "ice1")
                    {
                        AudioManager.instance.PlayIceBreakSound(1);
                        tileIce.m_bIsNeedRemove = true;
                        m_tileMapInstance.removeTile(tileIce.gameObject);
                    }
                    else
                    {
                        markTileNeedRemove(ref tileIce);
                    }
                }
            }

            // Bubble also lets the hit through to the piece; boosters remove any bubble at once.
            if ( null != layerBubble )
            {
                Tile tileBubble = layerBubble.Tiles[nKey];
                if ( null != tileBubble && ! tileBubble.m_bIsNeedRemove )
                {
                    if ( bBoosterFlag )
                    {
                        AudioManager.instance.PlayIceBreakSound(1);
                        tileBubble.m_bIsNeedRemove = true;
                        m_tileMapInstance.removeTile(tileBubble.gameObject);
                    }
                    else
                    {
                        markTileNeedRemove(ref tileBubble);
                    }
                }
            }

            // Reached when no net, netTerrain, trans, cookie or coc covered the cell.
            if (null != elemTile )
            {
                if (elemTile.m_strTag.Contains("nut"))
                {
                    return;
                }
				
				// The marked case returned at the top, so this holds unless the ice or bubble step
				// above marked the piece.
				if ( ! elemTile.m_bIsNeedRemove)
				{
					// A non-zero remove type means the hit should spread to neighbours, which only
					// markTileNeedRemove does.
					bool hasRemoveType = elemTile.m_nRemoveType != 0;
	                // Direct removal needs a booster hit, no neighbour effects and no prop on the
	                // piece; anything else goes through markTileNeedRemove.
	                if( bBoosterFlag && (!hasRemoveType)
							 && elemTile.m_enumPropType==enumPROPTYPE.PropType_NULL
	                            )
					{
						elemTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeTile(elemTile.gameObject);
	            	}
	            	else
					{
						 markTileNeedRemove(ref elemTile);
					}
				}
            }
        }

        /// <summary>
        /// 获取梳化机器的格子线
        /// </summary>
        /// <returns></returns>
        public static int getSodaLine()
        {
            // Returns the largest row index that holds any soda tile, scanning from the bottom row
            // up. Returns -1 when there is none. The soda layer is indexed without a null check.
            // Example: soda in rows 6 to 8 of a 9-row map gives 8.
            TileLayer layerSoda = getLayerByName("soda");
            int lineIndex = -1;

            // Starts at the last row so the first hit is the largest index.
            for (int i = (int)m_tileMapInstance.MapSize.y - 1; i >= 0; --i)
            {
                for (int j = 0; j < (int)m_tileMapInstance.MapSize.x; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerSoda.Tiles[key];
                    if (null != tile)
                    {
                        lineIndex = i;
                        return lineIndex;
                    }
                }
            }
            return lineIndex;
        }

        public static void useSodaBottle(Tile bottletile)
        {
            // Raises the soda level by one row. When soda already reaches the last row nothing
            // happens. Otherwise the water visual is moved and every non-meta cell of the next row
            // gets an inactive soda1 tile in the soda layer.
            int sodaLine = getSodaLine();
			if (sodaLine >= m_tileMapInstance.MapSize.y - 1)
			{
                return;
            }

            // Middle row index used for the water offset: the int cast truncates, so 9 rows give
            // (int)(4.5 + 0.5) = 5.
            int middle = (int)((m_tileMapInstance.MapSize.y / 2) + 0.5f);
            // Example: 9 rows with soda up to row 3 give 3 + 2 - 5 = 0; with no soda, -1 + 2 - 5 =
            // -4.
            float waterOff = sodaLine + 2 - middle;

            // The water visual moves before the new soda tiles are added.
            LevelDataMapUtil.instance.waterRise(waterOff);

            // Indexed below without a check; getSodaLine already needs this layer.
            TileLayer layerSoda = getLayerByName("soda");
            for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
            {
                // Meta cells are not filled with soda.
                bool inMeta = isMetaGrid(sodaLine + 1, i);
                if (inMeta)
                {
                    continue;
                }
                string dirTag = getDirTagByGrid(sodaLine + 1, i);

                int key = (int)(m_tileMapInstance.MapSize.x * (sodaLine + 1) + i);
                // Each soda tile is created off the board by getTileByTag and then moved to its
                // cell below.
                Tile newSoda = getTileByTag("soda1");
                newSoda.m_nRow = sodaLine + 1;
                newSoda.m_nCol = i;
                newSoda.m_dirTag = dirTag;
                Vector2 posTarget = GetGridIndexPosInWorldSpace(new Vector2(i, sodaLine + 1));
                newSoda.gameObject.transform.position = new Vector3(posTarget.x, posTarget.y, 0f);
                layerSoda.Tiles[key] = newSoda;
                // New soda tiles are registered on the layer but start inactive, so they are not
                // shown yet.
                newSoda.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 全部鱼动画结束 播放特效2
        /// </summary>
        /// <param name="obj"></param>
        public static void setUseFishComplete(object obj)
        {
            // Completion of a fish flight. The param array holds one TILEPOINT with the target
            // position. It plays the pre-crush effect there, clears the fish marks on that cell,
            // hits the cell with the booster flag, ends fish time and asks the TileMap to recheck
            // tile status.
            object[] array = obj as object[];
            TILEPOINT point = array[0] as TILEPOINT;
            Vector2 effectPos = new Vector2(point.pos.x, point.pos.y);
            useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_FISH_PRECRUSH);

            // The target position becomes the cell whose marks are cleared and which is hit.
            Vector2 newIndex = TransformPositionToGridIndex(effectPos);
            int row = (int)newIndex.y;
            int col = (int)newIndex.x;
            int rowCol = (int)(m_tileMapInstance.MapSize.x * row + col);

            // Marks are cleared before the hit, so the cell can be chosen again by later fish.
            resetFishTargetGrid(rowCol);
            // The booster flag is true, so covers such as ice1 or net are removed at once.
            useRemovePropInKey(rowCol, true);
            m_tileMapInstance.m_bUseFishPropTime = false;

            // Resetting the stable timer and requesting a status check makes the TileMap
            // re-evaluate the board after the hit.
            m_tileMapInstance.m_fStableTime = 0;
            m_tileMapInstance.m_bNeedCheckTileStatus = true;
        }

        /// <summary>
        /// Plays the fish sound as a side effect and returns a fixed 1.4 s; the distance argument
        /// does not change the result.
        /// </summary>
        public static float getFishFlyTime(float fDis)
        {
            AudioManager.instance.PlayBeeSwimSound();
            return 1.4f;
        }

        /// <summary>
        /// Builds a curved flight from start to end. The control point sits on the perpendicular
        /// bisector of the chord, half a chord away from the midpoint. It is then multiplied by a
        /// random 0.6 to 1.5, which scales its whole position about the world origin. The side is
        /// switched when the first candidate leaves the ±4.5 box.
        /// </summary>
        public static LTBezierPath getFishFlyPath(Vector3 strtPos, Vector3 endPos)
        {
            // Midpoint of the chord between start and end.
            Vector3 centerPos = (strtPos + endPos) / 2f;
            Vector3 node4Pos = endPos;

            // Half the chord, pointing from the midpoint to the end.
            Vector3 subPos = node4Pos - centerPos;
            // Rotating by +90 and -90 degrees gives the two perpendicular offsets. Example: start
            // (0,0), end (2,0): sub (1,0), so the candidates are (1,1) and (1,-1).
            Vector3 node1RotPos = new Vector3(-subPos.y, subPos.x, subPos.z);
            Vector3 node2RotPos = new Vector3(subPos.y, -subPos.x, subPos.z);

            Vector3 node2Pos = node1RotPos + centerPos;
            Vector3 node3Pos = node2RotPos + centerPos;

            // Multiplies the point itself, not the offset, so the control point also moves toward
            // or away from the world origin.
            float value = Random.Range(0.6f, 1.5f);
            node2Pos *= value;
            node3Pos *= value;

            // The first candidate is kept unless it lies outside the ±4.5 box; the other side is
            // not checked against the box.
            Vector3 useNode = node2Pos;
            if (useNode.x < -4.5 || useNode.x > 4.5 || useNode.y < -4.5 || useNode.y > 4.5)
            {
                useNode = node3Pos;
            }

            // Both inner control points are equal, giving one smooth bend.
            return new LTBezierPath(new Vector3[] { strtPos, useNode, useNode, endPos });
        }

        /// <summary>
        /// Fires one fish. It chooses and marks a target, shows a selection effect at the target
        /// and a flying effect from the fish, and handles jam spreading. It then either hits the
        /// fish's own cell (super fish on a board piece) or destroys the fish object. The flying
        /// effect follows the curved path, and setUseFishComplete runs on arrival.
        /// </summary>
        public static void useFish(Tile proptile)
        {
            // Fish time and an unstable board keep the TileMap from settling during the flight.
            m_tileMapInstance.m_bUseFishPropTime = true;
            m_tileMapInstance.m_bGridStableFlag = false;
            Vector3 posTarget = new Vector3(0, 0, 0);

            // Marks the target tile or cell, so later fish in the same turn avoid it.
            fishSelectRandomTile(ref proptile, ref posTarget, false);

            // The piece's current position, used as the start of the flight.
            Vector3 posDes = proptile.transform.position;
            float fDis = Vector3.Distance(posDes, posTarget);
            // Fixed at 1.4 s by getFishFlyTime; it also plays the sound.
            float fTime = getFishFlyTime(fDis);

            // The selection effect at the target lasts exactly as long as the flight.
            ParticleEffectObj psEffectObjSel = ParticleEffectObj.CreateAndShow((Vector2)posTarget, enumParticleEffectType.EnumPSEffectType_FishSel);
            psEffectObjSel.delayRemoveEffect(fTime);

            // The flying effect starts at the piece; its GameObject is what the path moves.
            ParticleEffectObj psEffectObjFly = ParticleEffectObj.CreateAndShow(proptile, enumParticleEffectType.EnumPSEffectType_FISHFLY);
            GameObject go = psEffectObjFly.getEffectGO();

            psEffectObjFly.delayRemoveEffect(fTime);

            // 果宝石中有 果冻
            if (proptile.m_bJamBeeFlag)
            {
                // A jam-carrying fish grows jam at its target when the cell allows it, timed to
                // the landing.
                SodaJamUtil.addBeeJamToTile(psEffectObjFly);
                Vector2 newIndex = TransformPositionToGridIndex(posTarget);
                int row = (int)newIndex.y;
                int col = (int)newIndex.x;
                int rowCol = (int)(TileMap.GetInstance().MapSize.x * row + col);
                bool rs = SodaJamUtil.isCanGrowJam(rowCol);
                if (rs)
                {
                    SodaJamUtil.delayGrowJam(rowCol, fTime);
                }
            }

            // Super-fish mode for a piece that belongs to the board: the piece stays, loses its
            // prop and is hit with every remove bit.
            if (Config.SUPERFISHFLAG && proptile.m_bGridElemFlag)
            {
                proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                proptile.m_bStableFlag = true;
				// 0xffff sets all the neighbour bits that markTileNeedRemove reads: coc, trans,
				// cookie, balloon and pretzel.
				proptile.m_nRemoveType = 0xffff;
                int key = (int)(TileMap.GetInstance().MapSize.x * proptile.m_nRow + proptile.m_nCol);
                // Booster hit on the fish's own cell.
                useRemovePropInKey(key, true);
            }
            else
            {
                // Otherwise, for example for extra fish spawned by twoFishSwap, the fish
                // GameObject is destroyed and only the flying effect continues.
                proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                Object.DestroyObject(proptile.gameObject);
            }

            // From the piece's position to the target.
            LTBezierPath path = getFishFlyPath(posDes, posTarget);
            LTDescr ltd = LeanTween.move(go, path.pts, fTime).setOrientToPath2d(true);

            // The completion param is a one-element array with the target point, as
            // setUseFishComplete expects.
            TILEPOINT targetPoint = new TILEPOINT();
            targetPoint.pos = posTarget;
            object[] param = new object[]
            {
                targetPoint,
            };
            ltd.setOnComplete(setUseFishComplete).setOnCompleteParam(param);
        }

        /// <summary>
        /// 宝石效果
        /// </summary>
        /// <param name="proptile"></param>
        /// <param name="enumType"></param>
        public static void useEffect(Tile proptile, enumParticleEffectType enumType)
        {
            // Shows an effect anchored to a tile and removes it after 3 s, or 5 s for the double
            // colour-clear effect.
            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(proptile, enumType);

            float removeTime = 3;
            if (enumType == enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5)
            {
                removeTime = 5;
            }

            psEffectObj.delayRemoveEffect(removeTime);
        }

        /// <summary>
        /// 魔力果冻棒, 显示特效
        /// </summary>
        /// <param name="posEffect"></param>
        /// <returns></returns>
        public static BoosterEffectObj useGameItemSelEffect(Vector3 posEffect, string strGameItemKey)
        {
            // Creates the selection effect for a game item at a world position through
            // BoosterEffectObj and returns it so the caller can remove it.
            return BoosterEffectObj.CreateAndShow(posEffect, strGameItemKey);
        }

        /// <summary>
        /// 宝石效果
        /// </summary>
        /// <param name="posEffect"></param>
        /// <param name="enumType"></param>
        public static void useEffect(Vector2 posEffect, enumParticleEffectType enumType)
        {
            // Shows an effect at a position and removes it after 2.2 s by default. The
            // colour-clear energy effect lasts m_fProp5Time + 0.2 (1.2 s by default), and the
            // cookie blast 5 s.
            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(posEffect, enumType);

            // Default lifetime for position-based effects; the checks below override it for two
            // types.
            float removeTime = 2.2f;
            if (enumType == enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY)
            {
                removeTime = m_fProp5Time + 0.2f;
            }
            if (enumType == enumParticleEffectType.EnumPSEffectType_COOKIEBLAST)
            {
                removeTime = 5;
            }

            psEffectObj.delayRemoveEffect(removeTime);
        }

        public static void setUseProp5PsEffect(Tile tile)
        {
            // Shows the colour-clear hit effect on the topmost net cover of the piece's cell:
            // netTerrain if present, else net, else the piece. Both net layers are indexed without
            // null checks.
            if (null == tile)
            {
                return;
            }

            // Starts with the piece; each cover found below replaces it.
            Tile psTile = tile;
            int row = tile.m_nRow;
            int col = tile.m_nCol;
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            Tile tileNet = layerNet.Tiles[key];
            if (null != tileNet)
            {
                psTile = tileNet;
            }
            // Checked after net, so netTerrain wins when both are present.
            Tile tileNetTerrain = layerNetTerrain.Tiles[key];
            if (null != tileNetTerrain)
            {
                psTile = tileNetTerrain;
            }

            ParticleEffectObj.CreateAndShow(psTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
        }


        /// <summary>
        /// 宝石使用5消大道具  目标方块是否重合
        /// </summary>
        /// <param name="proptile"></param>
        /// <param name="targettile"></param>
        public static void useProp5(Tile proptile, Tile targettile)
        {
            // Aims the colour-clear bolt at one piece. A piece already marked is skipped.
            // Otherwise it is flagged as used by the colour clear and not yet complete, and the
            // bolt effect is shown.
            if (targettile.m_bIsNeedRemove)
            {
                return;
            }

            // isTileFishTargetEnable treats this flag as a block, so fish do not pick a piece a
            // colour clear has taken.
            targettile.m_bUsedProp5Flag = true;
            targettile.m_bUseProp5Complete = false;

            useProp5Effect(proptile, targettile);
        }

        public static void useProp5Effect(Tile proptile, Tile targettile)
        {
            // The bolt lives under the effect directory and is removed after m_fProp5Time + 0.2 s.
            LightningBolt psEffectObj = LightningBolt.CreateAndShow(proptile, targettile, LevelDataMapUtil.instance.m_objEffectDir.transform);
            psEffectObj.delayRemoveEffect(m_fProp5Time+0.2f);
        }

        public static string getRandomBaseElemTag()
        {
            // Picks a basic colour with enough pieces for a fish. Up to 10 random tries of elem1
            // to elem6; each try counts pieces with that GameObject tag that a fish could target.
            // It returns at once on the fourth such piece. Otherwise it returns the colour of the
            // last try that found at least one, or an empty tag. Example: elem2 with 2 pieces,
            // then elem5 with 4, returns elem5.
            TileLayer layerElem = getLayerByName("elem");

            // Key of the last cell, so the scan covers the whole map rather than the sub-board.
            int lastKey = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);
            string result = string.Empty;
            int maxTryNum = 0;
            // A do-while that runs up to ten tries.
            do
            {
                maxTryNum++;
                // Random.Range(0, 6) gives 0 to 5; +1 makes elem1 to elem6.
                int elemTempType = Random.Range(0, 6);
                string tagTmp = string.Format("elem{0}", elemTempType + 1);
                int count = 0;
                // The count restarts for each try; result remembers the latest colour with any
                // match.
                for (int i = 0; i <= lastKey; ++i)
                {
                    Tile elem = layerElem.Tiles[i];
                    if (null == elem)
                    {
                        continue;
                    }

                    if (elem.tag == tagTmp
                        && isTileFishTargetEnable(elem)
                        )
                    {
                        count++;
                        result = tagTmp;
                    }

                    // count > 3 means four matches, enough to return at once.
                    if (count > 3)
                    {
                        return tagTmp;
                    }
                }
                
            } while (maxTryNum < 10);

            // May be from an earlier try; empty when no try matched.
            return result;
        }

        /// <summary>
        /// 需要消
        /// </summary>
        /// <param name="proptile"></param>
        public static void useProp(Tile proptile)
        {
            // Non-immediate use: covers hit by the prop are marked rather than removed at once.
            useProp(proptile, false);
        }

        /// <summary>
        /// 特殊道具需要消除的  是否一次性处理
        /// </summary>
        /// <param name="proptile"></param>
        public static void useProp(Tile proptile, bool bImmediately)
        {
            // Fires one special piece. Null or unstable pieces do nothing, and stability is
            // cleared at once so the same piece cannot fire twice. Each prop type hits its area.
            // Other props in that area are collected in listProps instead of hit, then handled
            // after the switch: covered ones have their cover hit, colour-clearers are queued, and
            // the rest fire through this method, which chains reactions. bImmediately is passed on
            // as the booster flag.
            if (null == proptile)
            {
                return;
            }

            // The stable flag is the re-entry guard for chained props.
            if (!proptile.m_bStableFlag)
            {
                return;
            }

            // Cleared before the switch; some branches set it back to true for their own reasons.
            proptile.m_bStableFlag = false;

            int row = proptile.m_nRow;
            int col = proptile.m_nCol;

            int key = (int)(m_tileMapInstance.MapSize.x * row + col);

            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerCookie = getLayerByName("cookie");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Props found in the blast area; they are handled after the switch so the current
            // blast finishes first.
            List<Tile> listProps = new List<Tile>();
            enumPROPTYPE propType = proptile.m_enumPropType;

            // Captured before the branches clear m_enumPropType.
            switch (propType)
            {
                // Colour clear: every unmarked piece of the same colour on the sub-board that is
                // not under cookie, coc or trans gets a bolt.
                case enumPROPTYPE.PropType_5:
                    {
                        AudioManager.instance.PlayElectricSound();
                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                        CookieLog.Log("--- case enumPROPTYPE.PropType_5 ---");

                        m_tileMapInstance.m_bGridStableFlag = false;
                        // Lets the TileMap know a colour clear is running;
                        // isDirPathHasElemNeedCrossDrop stops reporting crossings while it is set.
                        m_tileMapInstance.m_bCheckUseProp5 = true;

                        // Colour is the tag part before the first underscore. Example: elem3_5
                        // gives elem3; a tag without an underscore is used whole.
                        string strProp5Tag = string.Empty;
                        {
                            string strTag = proptile.m_strTag;
                            int keyL = strTag.IndexOf('_');
                            if (keyL == -1)
                            {
                                strProp5Tag = proptile.m_strTag;
                            }
                            else
                            {
                                strProp5Tag = proptile.m_strTag.Substring(0, keyL);
                            }
                        }

                        // Row-major over the sub-board, with end bounds exclusive.
                        for (int i = subBoardStartY; i < subBoardEndY; ++i)
                        {
                            for (int j = subBoardStartX; j < subBoardEndX; ++j)
                            {
                                int keyTile = (int)(m_tileMapInstance.MapSize.x * i + j);
                                Tile elemTile = layerElem.Tiles[keyTile];
                                if (null == elemTile)
                                {
                                    continue;
                                }
                                // Exact tag match, so only plain pieces of that colour are
                                // targeted, not its specials.
                                if (elemTile.m_strTag == strProp5Tag)
                                {
                                    Tile cookie = layerCookie.Tiles[keyTile];
                                    if (null != cookie)
                                    {
                                        continue;
                                    }
                                    Tile coc = layerCoc.Tiles[keyTile];
                                    if (null != coc)
                                    {
                                        continue;
                                    }
                                    Tile trans = layerTrans.Tiles[keyTile];
                                    if (null != trans)
                                    {
                                        continue;
                                    }
                                    // Pieces already being removed are not targeted twice.
                                    if(elemTile.m_bIsNeedRemove)
                                    {
                                            continue;
                                    }

                                    // useProp5 marks and zaps the target; the jam check may spread
                                    // jam from it.
                                    useProp5(proptile, elemTile);
                                    SodaJamUtil.checkProp5TargetJamEnable(proptile, proptile, elemTile);
                                }
                            }
                        }

                        // Energy effect on the firing piece while the bolts play.
                        ParticleEffectObj.CreateAndShow(proptile, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);

                        proptile.m_bStableFlag = false;
                        // The TileMap restores stability after m_fProp5Time, when the bolts are
                        // done.
                        m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time, proptile);

						// Bits 0 and 1: when the piece is later marked, neighbouring coc and trans
						// are hit.
						proptile.m_nRemoveType = (1<<0)|(1<<1);

                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

						// Grows to 1.2 over m_fProp5Time + 0.1 s, then the TileMap removes it
						// through removeProp5.
						LTDescr ltd = LeanTween.scale(proptile.gameObject, new Vector3(1.2f, 1.2f, 1f), m_fProp5Time + 0.1f);
						ltd.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(proptile.gameObject);
                    }
                    break;
                // Bomb: the 3x3 block around the piece, clipped to the sub-board.
                case enumPROPTYPE.PropType_T:
                    {
                        AudioManager.instance.PlayBombSound();

                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

                        proptile.m_bPlayDelElemEffect = false;

                        // Jam spreading for the bomb area, checked before the cells are hit.
                        SodaJamUtil.checkJamGridPropT(key, false);

                        useEffect(proptile, enumParticleEffectType.EnumPSEffectType_EFFECT_BOMB);
                        // Set back to stable so the bomb itself can be hit as an ordinary piece in
                        // the loop below.
                        proptile.m_bStableFlag = true;

                        // Example: a bomb at (0,0) with the sub-board starting at 0 hits only
                        // (0,0), (0,1), (1,0) and (1,1).
                        for (int i = -1; i <= 1; ++i)
                        {
                            int row1 = row + i;
                            if (row1 < subBoardStartY || row1 > subBoardEndY-1)
                            {
                                continue;
                            }
                            for (int j = -1; j <= 1; ++j)
                            {
                                int col1 = col + j;
                                if (col1 < subBoardStartX || col1 > subBoardEndX-1)
                                {
                                    continue;
                                }

                                int key1 = (int)(m_tileMapInstance.MapSize.x * row1 + col1);

                                Tile tile = layerElem.Tiles[key1];
                                if (null != tile)
                                {
                                    // Other props are collected and skipped here, so they fire
                                    // after the blast; T pieces and plain pieces are hit now.
                                    if (tile.m_enumPropType != enumPROPTYPE.PropType_NULL
                                        && tile.m_enumPropType != enumPROPTYPE.PropType_T
                                        )
                                    {
                                        listProps.Add(tile);
                                        continue;
                                    }
                                    else
                                    {
										// Remove type 3 on the hit piece: neighbouring coc and
										// trans are also hit.
										tile.m_nRemoveType = (1<<0)|(1<<1);
                                    }
                                }
                                // Also reached for empty cells, so covers without a piece are hit
                                // too.
                                useRemovePropInKey(key1, bImmediately);
                            }
                        }
                    }
                    break;
                // Vertical line: the column from the piece's row toward row 0, then from the next
                // row to the sub-board end.
                case enumPROPTYPE.PropType_V:
                    {
                        AudioManager.instance.PlayLineBlastSound();

                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                        useEffect(proptile, enumParticleEffectType.EnumPSEffectType_EFFECT4V);
                        proptile.m_bStableFlag = true;

                        // Jam spreading along the column before it is hit.
                        SodaJamUtil.checkJamGridProp4V(key);

                        // Upward pass, starting with the piece's own cell.
                        for (int i = row; i >= subBoardStartY; i--)
                        {
                            int key1 = (int)(m_tileMapInstance.MapSize.x * i + col);
                            // Read before the hit: a pretzel without a net ends this direction
                            // after its cell is hit. Example: from row 5 with a pretzel at row 2,
                            // rows 5, 4, 3 and 2 are hit.
                            bool preFlag = SodaPretzelUtil.isNoNetPretzelKey(key1);
                            Tile delTile = layerElem.Tiles[key1];
                            if (null != delTile)
                            {
                                // Other props are collected and skipped without ending the line;
                                // vertical-line pieces are hit like plain ones.
                                if (delTile.m_enumPropType != enumPROPTYPE.PropType_NULL
                                    && delTile.m_enumPropType != enumPROPTYPE.PropType_V
                                    )
                                {
                                    listProps.Add(delTile);
                                    continue;
                                }
                                else
                                {
											delTile.m_nRemoveType = (1<<0)|(1<<1);
								}
								
						}
                            useRemovePropInKey(key1, bImmediately);
                            // Stops only after the pretzel cell has been hit.
                            if (preFlag)
                            {
                                break;
                            }
                        }

                        // Downward pass, starting below the piece's row, with the same pretzel
                        // stop.
                        for (int i = row + 1; i < subBoardEndY; i++)
                        {
                            int key1 = (int)(m_tileMapInstance.MapSize.x * i + col);
                            bool nextFlag = SodaPretzelUtil.isNoNetPretzelKey(key1);
                            Tile delTile = layerElem.Tiles[key1];
                            if (null != delTile)
                            {
                                if (delTile.m_enumPropType != enumPROPTYPE.PropType_NULL
                                    && delTile.m_enumPropType != enumPROPTYPE.PropType_V
                                    )
                                {
                                    listProps.Add(delTile);
                                    continue;
                                }
                                else
                                {
											delTile.m_nRemoveType = (1<<0)|(1<<1);
								}
								
						}
                            useRemovePropInKey(key1, bImmediately);
                            if (nextFlag)
                            {
                                break;
                            }
                        }
                    }
                    break;
                // Horizontal line: the same as the vertical case but along the row, first toward
                // column 0, then to the right.
                case enumPROPTYPE.PropType_H:
                    {
                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                        AudioManager.instance.PlayLineBlastSound();

                        useEffect(proptile, enumParticleEffectType.EnumPSEffectType_EFFECT4H);
                        proptile.m_bStableFlag = true;

                        // Jam spreading along the row before the hit.
                        SodaJamUtil.checkJamGridProp4H(key);

                        // Leftward pass including the piece's own cell; a pretzel without a net
                        // stops it.
                        for (int i = col; i >= subBoardStartX; i--)
                        {
                            int key1 = (int)(m_tileMapInstance.MapSize.x * row + i);
                            bool preFlag = SodaPretzelUtil.isNoNetPretzelKey(key1);
                            Tile delTile = layerElem.Tiles[key1];
                            if (null != delTile)
                            {
                                if (delTile.m_enumPropType != enumPROPTYPE.PropType_NULL
                                    && delTile.m_enumPropType != enumPROPTYPE.PropType_H
                                    )
                                {
                                    listProps.Add(delTile);
                                    continue;
                                }
                                else
                                {
											delTile.m_nRemoveType = (1<<0)|(1<<1);
								}
								
						}
                            useRemovePropInKey(key1, bImmediately);
                            if (preFlag)
                            {
                                break;
                            }
                        }

                        // Rightward pass starting next to the piece.
                        for (int i = col + 1; i < subBoardEndX; i++)
                        {
                            int key1 = (int)(m_tileMapInstance.MapSize.x * row + i);
                            bool nextFlag = SodaPretzelUtil.isNoNetPretzelKey(key1);
                            Tile delTile = layerElem.Tiles[key1];
                            if (null != delTile)
                            {
                                if (delTile.m_enumPropType != enumPROPTYPE.PropType_NULL
                                    && delTile.m_enumPropType != enumPROPTYPE.PropType_H
                                    )
                                {
                                    listProps.Add(delTile);
                                    continue;
                                }
                                else
                                {
											delTile.m_nRemoveType = (1<<0)|(1<<1);
								}
								
						}
                            useRemovePropInKey(key1, bImmediately);
                            if (nextFlag)
                            {
                                break;
                            }
                        }
                    }
                    break;
                // Fish: the piece may catch jam from its cell, then flies.
                case enumPROPTYPE.PropType_FISH:
                    {
                        // A fish already carrying jam keeps it; otherwise it picks up jam if its
                        // cell can pass it on.
                        if (!proptile.m_bJamBeeFlag)
                        {
                            bool rc = SodaJamUtil.isCanInfectJamGrid(key);
                            if (rc)
                            {
                                proptile.m_bJamBeeFlag = true;
                            }
                        }

                        proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

                        // An elem7 that cannot move stays on the board: its cell is hit and a
                        // separate prop_fish is spawned at its position to fly.
                        if (proptile.m_strTag == "elem7" && ( !proptile.isCanMove() ))
                        {
                            bool rc = SodaJamUtil.isCanInfectJamGrid(key);
                            proptile.m_bStableFlag = true;
                            useRemovePropInKey(key, bImmediately);

                            // The spawned fish is not a board piece, so useFish destroys its
                            // object rather than hitting a cell.
                            string strTag = "prop_fish";
                            Tile tileFish = getTileByTag(strTag);
                            // Inherits the jam check made for the original cell.
                            tileFish.m_bGridElemFlag = false;
                            tileFish.gameObject.transform.position = proptile.gameObject.transform.position;
                            if( rc )
                            {
                                tileFish.m_bJamBeeFlag = true;
                            }
                            useFish(tileFish);
                        }
						// Movable fish fly themselves.
						if (proptile.isCanMove())
						{
	                        useFish(proptile);
						}
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            // Collected props handled in the order they were found.
            int len = listProps.Count;
            for (int i = 0; i < len; ++i)
            {
                Tile elemTmp = listProps[i];

                // Skipped if something during the blast already marked it.
                if (elemTmp.m_bIsNeedRemove)
                {
                    continue;
                }

                int rowCol = (int)(m_tileMapInstance.MapSize.x * elemTmp.m_nRow + elemTmp.m_nCol);
                Tile tile = layerNet.Tiles[rowCol];
                Tile tileNetTerrain = layerNetTerrain.Tiles[rowCol];
                Tile tileTrans = layerTrans.Tiles[rowCol];
                Tile tileCookie = layerCookie.Tiles[rowCol];

                // A covered prop has its cover hit rather than firing.
                if (null != tile
                    || null != tileNetTerrain
                    || null != tileTrans
                    || null != tileCookie
                    )
                {
                    useRemovePropInKey(rowCol, bImmediately);
                }
                else if(null != elemTmp && elemTmp.isCanMoveProp() && elemTmp.m_strTag.Contains("_5"))
                {
                    // Colour-clearers are queued for the TileMap rather than fired here.
                    m_tileMapInstance.m_listActiveProp5s.Add(elemTmp);
                    ParticleEffectObj.CreateAndShow(elemTmp, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                    ParticleEffectObj.CreateAndShow(elemTmp, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
                }
                else
                {
                    // Bombs are marked first so they are removed after firing; other props just
                    // fire.
                    if (elemTmp.m_enumPropType == enumPROPTYPE.PropType_T)
                    {
                        markTileNeedRemove(ref elemTmp);
                    }
                    // Recursive call; the stable-flag guard at the top stops a prop from firing
                    // twice.
                    useProp(elemTmp, bImmediately);
                }
            }
        }

        /// <summary>
        /// 获取某种类型的格子
        /// </summary>
        /// <returns></returns>
        public static void getAllTilesByLayerName(string strLayerName, out List<Tile> tiles)
        {
            // Collects the sub-board tiles of a layer, except those whose tags contain nut or
            // rainbowcake. Returns an empty list when the layer is missing. The walk is column by
            // column, so unsorted lists are in column-major order.
            tiles = new List<Tile>();
            TileLayer layer = getLayerByName(strLayerName);

            // tiles is already a new empty list, so callers can count it without a null check.
            if (null == layer)
            {
                return;
            }

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Columns outer, rows inner; the order matters only for callers that do not sort.
            for (int col = subBoardStartX; col < subBoardEndX; ++col)
            {
                for (int row = subBoardStartY; row < subBoardEndY; ++row)
                {
                    // Uses the singleton's width, the same board as m_tileMapInstance when both
                    // are set.
                    int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile tile = layer.Tiles[key];
                    if (null != tile)
                    {
                        // The same exclusions as isTileFishTargetEnable makes, applied early.
                        if ( ! tile.m_strTag.Contains("nut")
                            && ! tile.m_strTag.Contains("rainbowcake")
                            )
                        {
                            tiles.Add(tile);
                        }
                    }
                }
            }
        }

        private static void sortFishTargetList(ref Tile fishProp, ref List<Tile> tiles)
        {
            // Sorts candidates so fish favour far targets with some randomness. Each tile's
            // distance from the fish is jittered by up to ±half that distance, stored in
            // m_fSortValue, and sorted in descending order. Ties fall back to column, then row,
            // both descending. Example: distance 2 gives a value between 1 and 3.
            Vector2 selfPos = fishProp.transform.position;

            int len = tiles.Count;
            for (int i = 0; i < len; ++i)
            {
                Vector2 othPos = tiles[i].transform.position;
                float fDist = Vector2.Distance(selfPos, othPos);

                // Float Random.Range, so the jittered value falls between 0.5 and 1.5 times the
                // distance.
                float fRandValue = Random.Range(-fDist / 2, fDist / 2);
                fDist += fRandValue;

                tiles[i].m_fSortValue = fDist;
            }

            // p2 before p1 gives descending order: the largest value, usually the farthest tile,
            // comes first.
            tiles.Sort(delegate(Tile p1, Tile p2)
            {
                int value = p2.m_fSortValue.CompareTo(p1.m_fSortValue);
                if (0 == value)
                {
                    // Ties are broken so the order does not depend on the input order.
                    value = p2.m_nCol.CompareTo(p1.m_nCol);
                    if (0 == value)
                    {
                        value = p2.m_nRow.CompareTo(p1.m_nRow);
                    }
                }
                return value;
            });
        }

        public static bool selectRandomTile_nutRow(out Tile tile)
        {
            // Fish targeting for nut levels: find the lowest nut in each row, then look up its
            // column for something to clear. The first fish-eligible net, cookie, coc or trans
            // tile found, checked in that order per cell from the nut's row upward, is returned at
            // once. If none is found, a random eligible plain piece in those columns is used.
            // Returns false when the level has no nut1 target or nothing qualifies.
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");

            // Only levels whose targets include nut1 use this path.
            bool isNutLevel = LevelDataMapUtil.instance.isTargetType("nut1");
            if (isNutLevel)
            {
                int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
                int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
                int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
                int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

                List<Grid> tiles = new List<Grid>();
                // Rows from the bottom of the sub-board toward the top, excluding subBoardStartY
                // itself.
                for (int i = subBoardEndY - 1; i > subBoardStartY; --i)
                {
                    for (int j = subBoardStartX; j < subBoardEndX; j++)
                    {
                        int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                        Tile elem = layerElem.Tiles[key];
                        if (null == elem)
                        {
                            continue;
                        }
                        if (!elem.m_strTag.Contains("nut"))
                        {
                            continue;
                        }

                        Grid newTile = new Grid(i, j);
                        tiles.Add(newTile);
                        // Only the leftmost nut of each row is taken.
                        break;
                    }
                }

                // Plain pieces are only a fallback, kept until all nut columns have been searched
                // for covers.
                List<Tile> tilesValidRand = new List<Tile>();
                int lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i )
                {
                    int curRow = tiles[i].nRow;
                    int curCol = tiles[i].nCol;

                    // Walks up from the nut's row to the top of the sub-board; the nut's own cell
                    // is included but nuts are never eligible.
                    for (int j = curRow; j >= subBoardStartY; --j)
                    {
                        int key = (int)(m_tileMapInstance.MapSize.x * j + curCol);


                        // Net first: a cover over a column with a nut is preferred over plain
                        // pieces. These layers are indexed without null checks.
                        Tile tileTmp = layerNet.Tiles[key];
                        if (null != tileTmp && isTileFishTargetEnable(tileTmp))
                        {
                            tile = tileTmp;
                            return true;
                        }

                        Tile tileCookie = layerCookie.Tiles[key];
                        if (null != tileCookie && isTileFishTargetEnable(tileCookie))
                        {
                            tile = tileCookie;
                            return true;
                        }

                        Tile tileCoc = layerCoc.Tiles[key];
                        if (null != tileCoc && isTileFishTargetEnable(tileCoc))
                        {
                            tile = tileCoc;
                            return true;
                        }

                        Tile tileTrans = layerTrans.Tiles[key];
                        if (null != tileTrans && isTileFishTargetEnable(tileTrans))
                        {
                            tile = tileTrans;
                            return true;
                        }


                        // Eligible plain pieces are gathered for the random fallback.
                        Tile elemTmp = layerElem.Tiles[key];
                        if (null != elemTmp && isTileFishTargetEnable(elemTmp))
                        {
                            tilesValidRand.Add(elemTmp);
                        }
                    }
                }

                // Random among the collected pieces, with equal weight.
                int lenElem = tilesValidRand.Count;
                if (lenElem > 0)
                {
                    int index = Random.Range(0, lenElem);
                    tile = tilesValidRand[index];
                    return true;
                }

            }

            // tile is set on every path, as out requires.
            tile = null;
            return false;
        }

        /// <summary>
        /// 选择F宝石要
        /// </summary>
        public static enumTILETYPE fishSelectRandomTile(ref Tile fishProp, ref Vector3 posTarget, bool bSelJamGrid)
        {
            // Chooses and reserves a target for one fish. It tries goal-based choice first, except
            // on level 70, and falls back to a random search. The chosen tile is marked as a fish
            // target with remove type 3, and the dir tile of the target cell is marked so the cell
            // is reserved even when no tile was chosen. With no target, posTarget becomes the
            // fish's own position.
            Tile tile = null;
            enumTILETYPE enumTileType = enumTILETYPE.TileType_NULL;
 
            // Level 70 skips the goal-based choice.
            if ( RamData.level != 70)
            {
                enumTileType = selectRandomTile_TargetFirst(ref fishProp, ref tile, ref posTarget, bSelJamGrid);
                if (null != tile)
                {
                    posTarget = tile.transform.position;
                }
            }

            // Also reached when the goal-based search found nothing.
            if (enumTileType == enumTILETYPE.TileType_NULL)
            {
                enumTileType = selectRandomTile(ref tile, ref posTarget);
                if (null != tile)
                {
                    posTarget = tile.transform.position;
                }
            }

            // tile is null for jam-cell picks, which reserve only the cell.
            if (null != tile )
            {
				tile.m_bFishTarget = true;
				tile.m_nRemoveType = (1<<0)|(1<<1);
			}

            // Reservation on the dir layer covers empty cells too; the cell must have a dir tile.
            if (enumTileType != enumTILETYPE.TileType_NULL)
            {
                Vector2 newIndex = TransformPositionToGridIndex(posTarget);
                int y = (int)newIndex.y;
                int x = (int)newIndex.x;
                int key = (int)(TileMap.GetInstance().MapSize.x * y + x);

                // Indexed without a null check: the dir layer must exist.
                TileLayer layerDir = getLayerByName("dir");
                Tile dirTile = layerDir.Tiles[key];
                dirTile.m_bFishTarget = true;
            }
            else
            {
                // No target: logged, and the fish flies to itself.
                CookieLog.Log("---- fishSelectRandomTile == null ----error!!!---error!!---");
                posTarget = fishProp.transform.position;
            }

            return enumTileType;
        }
            
        /// <summary>
        /// to check whether has elem is selected by F bean prop
        /// </summary>
        /// <param name="nkey"></param>
        /// <returns></returns>
        public static bool isFishTargetGrid(int nkey)
        {
            // True when the cell is reserved by a fish: its dir tile, or any piece or cover on
            // elem, coc, ice, net, netTerrain, trans or cookie, is flagged. Bubble and jam are
            // checked only when both of those layers exist. The other layers and the cell's dir
            // tile must exist.
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerNet = getLayerByName("net"); 
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerBubble = getLayerByName("bubble");
            TileLayer layerJam = getLayerByName("jam");
            TileLayer layerDir = getLayerByName("dir");

            // The dir tile is checked first because empty-cell reservations are stored there.
            Tile dirTile = layerDir.Tiles[nkey];
            if (dirTile.m_bFishTarget)
            {
                return true;
            }
            Tile elem = layerElem.Tiles[nkey];
            if (null != elem && elem.m_bFishTarget)
            {
                return true;
            }
            Tile coc = layerCoc.Tiles[nkey];
            if (null != coc && coc.m_bFishTarget)
            {
                return true;
            }
            Tile ice = layerIce.Tiles[nkey];
            if (null != ice && ice.m_bFishTarget)
            {
                return true;
            }
            Tile net = layerNet.Tiles[nkey];
            if (null != net && net.m_bFishTarget)
            {
                return true;
            }
            Tile netTerrain = layerNetTerrain.Tiles[nkey];
            if (null != netTerrain && netTerrain.m_bFishTarget)
            {
                return true;
            }
            Tile trans = layerTrans.Tiles[nkey];
            if (null != trans && trans.m_bFishTarget)
            {
                return true;
            }
            Tile cookie = layerCookie.Tiles[nkey];
            if (null != cookie && cookie.m_bFishTarget)
            {
                return true;
            }

            // Both layers must exist for either to be checked.
            if ( null != layerBubble && null != layerJam )
            {
                Tile bubble = layerBubble.Tiles[nkey];
                if (null != bubble && bubble.m_bFishTarget)
                {
                    return true;
                }
                Tile jam = layerJam.Tiles[nkey];
                if (null != jam && jam.m_bFishTarget)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool isFishTargetEnableKey(int nkey)
        {
            // Reserved or free based only on the dir tile, used for cells that may be empty.
            TileLayer layerDir = getLayerByName("dir");
            Tile dirTile = layerDir.Tiles[nkey];
            return !dirTile.m_bFishTarget;
        }

        /// <summary>
        /// 被选过可能性无
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        public static bool isTileFishTargetEnable(Tile tile)
        {
            // Whether a fish may pick this tile. Tiles already marked for removal are allowed only
            // when they are covers with more than one stage: trans other than trans1, cookie other
            // than cookie1, ice2 and coc2. Other tiles must be stable, finished with prop moves,
            // not taken by a colour clear, and not on a reserved cell. Nuts, rainbow cakes, props
            // and tags containing _T are excluded.
            if (tile.m_bIsNeedRemove)
            {
				if( tile.m_strTag.Contains("trans") 
					&& tile.m_strTag != "trans1"
				)
				{
					return true;
				}
			
			    if( tile.m_strTag.Contains("cookie") 
					&& tile.m_strTag != "cookie1"
				)
				{
					return true;
				}
                if (tile.m_strTag == "ice2")
                {
                    return true;
                }
                if (tile.m_strTag == "coc2")
                {
                    return true;
                }
               
                return false;
            }

            // Falling or animating tiles are never chosen.
            if (!tile.m_bStableFlag)
            {
                return false;
            }
            if (!tile.m_bMovePropElemComplete)
            {
                return false;
            }
            if (tile.m_bUsedProp5Flag)
            {
                return false;
            }

            // Width taken from the current map on LevelDataMapUtil.instance.
            int key = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * tile.m_nRow + tile.m_nCol);
            if (isFishTargetGrid(key))
            {
                return false;
            }

            if (tile.m_strTag.Contains("nut"))
            {
                return false;
            }

            if (tile.m_strTag.Contains("rainbowcake"))
            {
                return false;
            }

            // Pieces with a prop type are excluded so fish do not waste themselves on specials.
            if ( tile.m_enumPropType != enumPROPTYPE.PropType_NULL )
            {
                return false;
            }
			
            // Catches T pieces by tag even when their prop type is NULL.
            if (tile.m_strTag.Contains("_T"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 选择Fish道具的目标  选择TargetInfo中的东西
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="posTarget"></param>
        /// <returns></returns>
        public static enumTILETYPE selectRandomTile_TargetFirst(ref Tile fishProp, ref Tile tile, ref Vector3 posTarget, bool bSelJamGrid)
        {
            // Picks a fish target by level goals in fixed priority: nut columns, then net,
            // netTerrain, coc or black coc, cookie, ice, pieces of goal types or balloons, trans,
            // bubble, jam cells on jam levels, and finally pretzels. Within each group the
            // candidates are sorted by jittered distance and the first eligible one wins. Returns
            // the group's tile type, or TileType_NULL. While searching, tile is overwritten with
            // each candidate examined, so after a NULL return it holds the last one.
            tile = null;
            
            int curLevel = LevelDataMapUtil.instance.m_nLevelID;          

            List<Tile> tiles;
            bool hasTarget;

            // nut row
            hasTarget = LevelDataMapUtil.instance.isTargetType("nut1");
            // Nut levels first; a hit returns TileType_ELEM with the tile set by
            // selectRandomTile_nutRow.
            if (hasTarget)
            {
                bool ret = selectRandomTile_nutRow(out tile);
                if (ret)
                {
                    return enumTILETYPE.TileType_ELEM;
                }
            }

            // net
            hasTarget = LevelDataMapUtil.instance.isTargetType("net");

            // Reused by each group below.
            int lenTile = 0;
            if (hasTarget)
            {
                getAllTilesByLayerName("net", out tiles);
                // Sorted once per group, so groups on the same board get separate jitter.
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_NET;
                    }
                }
            }

            // netTerrain
            hasTarget = LevelDataMapUtil.instance.isTargetType("netTerrain");
            if (hasTarget)
            {
                getAllTilesByLayerName("netTerrain", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_NETTERRAIN;
                    }
                }
            }

            // coc
            hasTarget = LevelDataMapUtil.instance.isTargetType("coc1");
            // Black coc goals also use the coc layer.
            bool hasBlackCocTarget = LevelDataMapUtil.instance.isTargetType("blackcoc");
            if (hasTarget || hasBlackCocTarget)
            {
                getAllTilesByLayerName("coc", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_COC;
                    }
                }
            }

            // cookie
            hasTarget = LevelDataMapUtil.instance.isTargetType("cookie1");
            if (hasTarget)
            {
                getAllTilesByLayerName("cookie", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_COOKIE;
                    }
                }
            }

            // ice
            hasTarget = LevelDataMapUtil.instance.isTargetType("ice1");
            if (hasTarget)
            {
                getAllTilesByLayerName("ice", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_ICE;
                    }
                }
            }

            // elem
            hasTarget = LevelTargetInfoLoader.getInstance().hasElemLayerTarget(curLevel);
            // Balloon goals search the elem layer too; the tile must still be a goal type itself.
            bool hasBalloonTarget = LevelDataMapUtil.instance.isTargetType("balloon");
            if (hasTarget || hasBalloonTarget)
            {
                getAllTilesByLayerName("elem", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        // Only pieces whose own tag is a goal count.
                        bool isElem = LevelDataMapUtil.instance.isTargetType(tile.m_strTag);
                        if (isElem)
                        {
                            return enumTILETYPE.TileType_ELEM;
                        }
                    }
                }
            }

            // trance
            hasTarget = LevelDataMapUtil.instance.isTargetType("trans1");
            if (hasTarget)
            {
                getAllTilesByLayerName("trans", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_TRANCE;
                    }
                }
            }

            // bubble
            hasTarget = LevelDataMapUtil.instance.isTargetType("bubble");
            if ( hasTarget )
            {
                getAllTilesByLayerName("bubble", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        return enumTILETYPE.TileType_BUBBLE;
                    }
                }
            }

            // Jam levels: pieces first, then any reserved-free cell, so a jam target may be an
            // empty cell.
            bool isJamLevel = LevelTargetInfoLoader.getInstance().isJamLevel(curLevel);
            if ( isJamLevel )
            {
                getAllTilesByLayerName("elem", out tiles);
                sortFishTargetList(ref fishProp, ref tiles);
                lenTile = tiles.Count;
                for (int i = 0; i < lenTile; ++i)
                {
                    tile = tiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        int key = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
                        bool rs = false;
                        // With bSelJamGrid the fish looks for cells that already have jam;
                        // otherwise a jam-carrying fish looks for cells where jam can grow.
                        if ( bSelJamGrid )
                        {
                            rs = SodaJamUtil.isJamGrid(key);
                            if( rs )
                            {
                                return enumTILETYPE.TileType_ELEM;
                            }
                        }
                        else if (fishProp.m_bJamBeeFlag)
                        {
                            // A fish without jam and without bSelJamGrid skips this group.
                            rs = SodaJamUtil.isCanGrowJam(key);
                            if (rs)
                            {
                                return enumTILETYPE.TileType_ELEM;
                            }
                        }
                    }
                }

                // Cell-level pass over the sub-board, row-major.
                int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
                int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
                int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
                int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

                TileLayer layerDir = getLayerByName("dir");

                // Row-major over the sub-board, end bounds exclusive.
                for (int i = subBoardStartY; i < subBoardEndY; ++i)
                {
                    for (int j = subBoardStartX; j < subBoardEndX; ++j)
                    {
                        int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                        bool rs = false;
                        // Checked before either jam test so reserved cells are not picked twice.
                        bool keyFree = isFishTargetEnableKey(key);
                        // Cell picks set tile to null, return the cell centre in posTarget and
                        // reserve the cell on the dir layer here.
                        if (bSelJamGrid && keyFree)
                        {
                            rs = SodaJamUtil.isJamGrid(key);
                            if (rs)
                            {
                                tile = null;
                                posTarget = GetGridIndexPosInWorldSpace(new Vector2(j, i));
                                Tile tileTmp = layerDir.Tiles[key];
                                tileTmp.m_bFishTarget = true;
                                return enumTILETYPE.TileType_ELEM;
                            }
                        }
                        else if (fishProp.m_bJamBeeFlag)
                        {
                            rs = SodaJamUtil.isCanGrowJam(key);
                            if (rs && keyFree)
                            {
                                tile = null;
                                posTarget = GetGridIndexPosInWorldSpace(new Vector2(j, i));
                                Tile tileTmp = layerDir.Tiles[key];
                                tileTmp.m_bFishTarget = true;
                                return enumTILETYPE.TileType_ELEM;
                            }
                        }
                    }
                }
            }

            // Last resort: pretzel pieces, whether or not they are goals.
            getAllTilesByLayerName("elem", out tiles);
            sortFishTargetList(ref fishProp, ref tiles);
            lenTile = tiles.Count;
            for (int i = 0; i < lenTile; ++i)
            {
                tile = tiles[i];
                if (isTileFishTargetEnable(tile))
                {
                    // Exact tag pretzel.
                    if (tile.m_strTag == "pretzel")
                    {
                        return enumTILETYPE.TileType_ELEM;
                    }
                }
            }
			
            // tile keeps whichever candidate was examined last.
            return enumTILETYPE.TileType_NULL;
        }

        /// <summary>
        /// Random fallback target search in fixed order: ice, net, netTerrain, coc, trans, cookie,
        /// elem. For each non-empty group it draws random tiles, with repeats allowed, until one is
        /// eligible. After 31 failed checks it gives up on that group. Example: 3 ice tiles, none
        /// eligible: 31 checked draws, then net is tried. Returns TileType_NULL with tile null when
        /// every group fails.
        /// </summary>
        public static enumTILETYPE selectRandomTile(ref Tile tile, ref Vector3 posTarget)
        {
            List<Tile> tiles;

            // Ice is tried first here, unlike the goal-based order.
            getAllTilesByLayerName("ice", out tiles);
            int len = tiles.Count;

            // Cleared when a group gives up, so its type is not returned.
            bool selTarget = true;
            int maxSelTime = 0;

            if (len > 0)
            {
                maxSelTime = 0;
                // The loop condition tests the tile drawn in this iteration; a do-while draws at
                // least once.
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    // The limit is checked before counting, so the loop stops on the draw after 10
                    // * len + 1 checked draws; that draw is not checked.
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_ICE;
                }
            }

            // The same draw-and-give-up pattern repeats for each group below.
            getAllTilesByLayerName("net", out tiles);
            len = tiles.Count;
            selTarget = true;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_NET;
                }
            }

            getAllTilesByLayerName("netTerrain", out tiles);
            len = tiles.Count;
            selTarget = true;
            maxSelTime = 0;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_NETTERRAIN;
                }
            }

            selTarget = true;
            getAllTilesByLayerName("coc", out tiles);
            len = tiles.Count;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_COC;
                }
            }

            selTarget = true;
            getAllTilesByLayerName("trans", out tiles);
            len = tiles.Count;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_TRANCE;
                }
            }

            selTarget = true;
            getAllTilesByLayerName("cookie", out tiles);
            len = tiles.Count;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_COOKIE;
                }
            }

            selTarget = true;
            // Pieces are last, so any eligible cover is preferred.
            getAllTilesByLayerName("elem", out tiles);
            len = tiles.Count;

            if (len > 0)
            {
                maxSelTime = 0;
                do
                {
                    int index = Random.Range(0, len);
                    tile = tiles[index];
                    if (maxSelTime > 10 * len)
                    {
                        selTarget = false;
                        break;
                    }
                    maxSelTime++;
                } while (!isTileFishTargetEnable(tile));
                if (selTarget)
                {
                    return enumTILETYPE.TileType_ELEM;
                }
            }

            // Explicitly null so callers cannot use a stale candidate.
            tile = null;
            return enumTILETYPE.TileType_NULL;
        }

        /// <summary>
        /// 2个宝石道具fish交互
        /// </summary>
        public static void twoFishSwap(ref Tile srcTile, ref Tile desTile, int cnt)
        {
            // Swapping two fish releases a swarm. One extra fish is made near the destination cell
            // and cnt - 2 more scattered near the midpoint of the two pieces. All use desTile's
            // GameObject tag. Example: cnt = 5 adds fish for i = 4, 5, 6, so 3 scattered plus 1
            // near the destination, 6 in total with the pair. If either original sits on jam,
            // every fish carries jam. All of them are fired through useFish.
            string strTag = desTile.tag;

            // GameObject tag, not m_strTag, is used to create the copies.
            Tile tileNew = getTileByTag(strTag);
            tileNew.m_bGridElemFlag = false;


            // Placed half a unit right and up from the destination cell's centre.
            Vector2 posTarget = GetGridIndexPosInWorldSpace(new Vector2(desTile.m_nCol, desTile.m_nRow));
            tileNew.gameObject.transform.position = new Vector3(posTarget.x + 0.5f, posTarget.y + 0.5f, 0f);

            Vector3 posSrc = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;

            // Midpoint between the two swapped pieces, used for scattering and the effect.
            Vector3 posCreate = (posSrc + posDes) / 2f;
            List<Tile> tiles = new List<Tile>();

            // Runs cnt - 2 times; cnt of 2 or less adds no scattered fish.
            for (int i = 4; i <= cnt + 1; ++i)
            {
                Tile tile = getTileByTag(strTag);
                tile.m_bGridElemFlag = false;
                float xOff = Random.Range(-0.8f, 0.8f);
                float yOff = Random.Range(-0.8f, 0.8f);

                tile.gameObject.transform.position = new Vector3(posCreate.x + xOff, posCreate.y + yOff, 0f);

                tiles.Add(tile);
            }

            Vector2 posEffect = new Vector2(posCreate.x, posCreate.y);

            useEffect(posEffect, enumParticleEffectType.EnumPSEffectType_CreateProp);

            // Jam on either side spreads to all fish, so each one can grow jam where it lands.
            bool jamSrcFlag = SodaJamUtil.isJamGridByTile(srcTile);
            bool jamDesFlag = SodaJamUtil.isJamGridByTile(desTile);
            if (jamSrcFlag || jamDesFlag)
            {
                srcTile.m_bJamBeeFlag = true;
                desTile.m_bJamBeeFlag = true;
                tileNew.m_bJamBeeFlag = true;
                int len = tiles.Count;
                for (int i = 0; i < len; ++i)
                {
                    tiles[i].m_bJamBeeFlag = true;
                }
            }

            // Each useFish picks its own target; reservations keep them from choosing the same
            // one.
            useFish(srcTile);
            useFish(desTile);
            useFish(tileNew);
            int tilesCnt = tiles.Count;
            for (int i = 0; i < tilesCnt; ++i)
            {
                useFish(tiles[i]);
            }
        }
        /// <summary>
        /// 是否需要消除5消处理
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static bool checkNeedRemoveUFOprop(Tile elem)
        {
            // If the tile is a movable colour-clearing piece, with a tag containing _5, it is
            // queued in m_listActiveProp5s with its effects and true is returned. Otherwise false,
            // and nothing changes.
            if ( null != elem && elem.isCanMoveProp() && elem.m_strTag.Contains("_5"))
            {
                m_tileMapInstance.m_listActiveProp5s.Add(elem);
                ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 奖杯处理新的宝石特效
        /// </summary>
        /// <param name="nKey"></param>
        /// <returns></returns>
        public static int dealNeedRemoveElem(int nKey)
        {
            // Hits one cell for the combined line blasts and returns a code for the sweep. 1: a
            // colour-clearer was queued and nothing else was done. 2: the cell had a pretzel,
            // checked before the hit, so the sweep should stop. 0: continue. Uncovered pieces get
            // remove type 3, and the cell is hit with the booster flag.
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerTrans = getLayerByName("trans");
            // Read before the hit so it still reflects the pretzel that was there.
            bool preFlag = SodaPretzelUtil.isPretzelKey(nKey);
            
            Tile elem = layerElem.Tiles[nKey];

            // Queued colour-clearers are not hit here; the TileMap fires them later.
            bool isNeedRemove = checkNeedRemoveUFOprop(elem);
            if (isNeedRemove)
            {
                return 1;
            }

            // A piece under trans keeps its remove type, so it does not spread hits to neighbours.
            Tile tileBlockTrans = layerTrans.Tiles[nKey];
            if (null != elem && null == tileBlockTrans)
            {
                elem.m_nRemoveType = (1<<0)|(1<<1);
            }

            // Booster hit: plain covers such as ice1 are removed at once.
            useRemovePropInKey(nKey, true);

            if (preFlag)
            {
                return 2;
            }

            // Callers handle 1 and 0 alike: both continue the sweep.
            return 0;
        }

		
		    /// <summary>
        /// 4H和T交互
        /// </summary>
        public static void swap4HandT(ref Tile srcTile, ref Tile desTile)
        {
            // Horizontal line plus bomb uses the same effect as vertical plus bomb.
            swap4VandT(ref srcTile, ref desTile);
        }

        /// <summary>
        /// 4V和T交互
        /// </summary>
        public static void swap4VandT(ref Tile srcTile, ref Tile desTile)
        {
            // Line plus bomb: three full columns and three full rows centred on the cell of
            // srcTile's position, each swept outward from the centre in both directions and
            // stopped at pretzels. Both props are cleared first. Example at (4,4): columns 3, 4, 5
            // and rows 3, 4, 5 are cleared, where pretzels allow.
            AudioManager.instance.PlayLineAndBombSound();

            Vector3 posSrc = srcTile.transform.position;
            // The centre comes from the world position, clamped into the map.
            Vector2 newIndex = TransformPositionToGridIndex(posSrc);
            Grid gridMid = new Grid((int)newIndex.y, (int)newIndex.x);

            useEffect((Vector2)posSrc, enumParticleEffectType.EnumPSEffectType_EFFECT4HV_T);

            int keyMid = (int)(m_tileMapInstance.MapSize.x * gridMid.nRow + gridMid.nCol);
            SodaJamUtil.checkJamGridProp4HVandT(keyMid);

            // Cleared first so the pieces are hit as plain tiles and do not fire again.
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            int row = gridMid.nRow;
            int col = gridMid.nCol;

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Columns col - 1 to col + 1 that fall inside the sub-board.
            for (int i = -1; i <= 1; ++i)
            {
                int col1 = col + i;
                if (col1 < subBoardStartX || col1 > subBoardEndX-1)
                {
                    continue;
                }

                // Upward sweep including the centre row; code 2 ends this column's upward sweep
                // only.
                for (int j = row; j >= subBoardStartY; --j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * j + col1);
                    int retValue = dealNeedRemoveElem(key);
                    // Code 1 continues just as code 0 does.
                    if (retValue == 1)
                    {
                        continue;
                    }
                    else if(retValue == 2)
                    {
                        break;
                    }
                }

                for (int j = row + 1; j < subBoardEndY; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * j + col1);
                    int retValue = dealNeedRemoveElem(key);
                    if (retValue == 1)
                    {
                        continue;
                    }
                    else if (retValue == 2)
                    {
                        break;
                    }
                }
            }

            // Rows row - 1 to row + 1; their sweeps start beside the centre column, so cells
            // already hit return early in useRemovePropInKey.
            for (int i = -1; i <= 1; ++i)
            {
                int row1 = row + i;
                if (row1 < subBoardStartY || row1 > subBoardEndY-1)
                {
                    continue;
                }

                // Leftward sweep starting one column left of centre.
                for (int j = col - 1; j >= subBoardStartX; --j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * row1 + j);
                    int retValue = dealNeedRemoveElem(key);
                    if (retValue == 1)
                    {
                        continue;
                    }
                    else if (retValue == 2)
                    {
                        break;
                    }
                }

                for (int j = col + 1; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * row1 + j);
                    int retValue = dealNeedRemoveElem(key);
                    if (retValue == 1)
                    {
                        continue;
                    }
                    else if (retValue == 2)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 4Vand4H交互
        /// </summary>
        public static void swap4Vand4H(ref Tile srcTile, ref Tile desTile)
        {
            // Two line pieces together clear a cross: the full column and full row through
            // srcTile's cell, swept outward and stopped at pretzels. Both swapped tiles are then
            // handed to removeTile. two4VSwap and two4HSwap use it too.
            AudioManager.instance.PlayCrossLineBlastSound();
            useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECT4HV);

            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            // Centre from srcTile's world position.
            Vector3 posSrc = srcTile.transform.position;
            Vector2 newIndex = TransformPositionToGridIndex(posSrc);
            Grid gridMid = new Grid((int)newIndex.y, (int)newIndex.x);

            int keyMid = (int)(m_tileMapInstance.MapSize.x * gridMid.nRow + gridMid.nCol);
            SodaJamUtil.checkJamGridProp4Vand4H(keyMid);

            int row = gridMid.nRow;
            int col = gridMid.nCol;

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Upward sweep of the column, including the centre cell.
            for (int i = row; i >= subBoardStartY; --i)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * i + col);
                int retValue = dealNeedRemoveElem(key);
                if (retValue == 1)
                {
                    continue;
                }
                else if (retValue == 2)
                {
                    break;
                }
            }

            for (int i = row + 1; i < subBoardEndY; ++i)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * i + col);
                int retValue = dealNeedRemoveElem(key);
                if (retValue == 1)
                {
                    continue;
                }
                else if (retValue == 2)
                {
                    break;
                }
            }

            for (int i = col - 1; i >= subBoardStartX; --i)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * row + i);
                int retValue = dealNeedRemoveElem(key);
                if (retValue == 1)
                {
                    continue;
                }
                else if (retValue == 2)
                {
                    break;
                }
            }

            for (int i = col + 1; i < subBoardEndX; ++i)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * row + i);
                int retValue = dealNeedRemoveElem(key);
                if (retValue == 1)
                {
                    continue;
                }
                else if (retValue == 2)
                {
                    break;
                }
            }

            // Both swapped pieces are removed directly, whatever the sweeps did to them.
            TileMap.GetInstance().removeTile(srcTile.gameObject);
            TileMap.GetInstance().removeTile(desTile.gameObject);
        }

        /// <summary>
        /// 4Vand4V交互
        /// </summary>
        public static void two4VSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Same cross effect as a vertical plus horizontal pair.
            swap4Vand4H(ref srcTile, ref desTile);
        }

        /// <summary>
        /// 4Hand4H交互
        /// </summary>
        public static void two4HSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Same cross effect as a vertical plus horizontal pair.
            swap4Vand4H(ref srcTile, ref desTile);
        }

        /// <summary>
        /// TandT交互
        /// </summary>
        public static void twoTSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Two bombs clear a 7x7 block centred on srcTile's cell, clipped to the sub-board.
            // Colour-clearers inside are queued; other pieces get remove type 3, and every cell is
            // hit with the booster flag. Example: centre (1,1) with the sub-board from 0 covers
            // rows 0 to 4 and columns 0 to 4, 25 cells.
            AudioManager.instance.PlaySuperBombSound();
            useEffect(srcTile, enumParticleEffectType.EnumPSEffectType_EFFECT_SUPERBOMB);

            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            TileLayer layerElem = getLayerByName("elem");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Centre from srcTile's world position.
            Vector3 posSrc = srcTile.transform.position;
            Vector2 newIndex = TransformPositionToGridIndex(posSrc);
            Grid gridMid = new Grid((int)newIndex.y, (int)newIndex.x);
            int keyMid = (int)(TileMap.GetInstance().MapSize.x * gridMid.nRow + gridMid.nCol);
            SodaJamUtil.checkJamGridPropT(keyMid, true);
            // -3 to 3 on each axis around the centre.
            for (int i = -3; i <= 3; ++i)
            {
                int row = gridMid.nRow + i;
                if (row < subBoardStartY || row > subBoardEndY-1)
                {
                    continue;
                }
                for (int j = -3; j <= 3; ++j)
                {
                    int col = gridMid.nCol + j;
                    if (col < subBoardStartX || col > subBoardEndX-1)
                    {
                        continue;
                    }
                    int key = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elem = layerElem.Tiles[key];

                    // A queued colour-clearer's cell is not hit by the bombs.
                    bool isNeedRemove = checkNeedRemoveUFOprop(elem);
                    if (isNeedRemove)
                    {
                        continue;
                    }

                    if (null != elem )
                    {
                        // Also set on pieces under covers; useRemovePropInKey then hits the cover.
                        elem.m_nRemoveType = (1<<0)|(1<<1);
                    }
                    useRemovePropInKey(key, true);
                }
            }
        }

        /// <summary>
        /// 5and5消道具效果  和普通的5消有很大的区别
        /// </summary>
        /// <param name="srcTile"></param>
        /// <param name="desTile"></param>
        public static void two5Swap(ref Tile srcTile, ref Tile desTile)
        {
            // Two colour-clearers together: both are marked, jam is shared between the two cells,
            // and an expanding square-ring clear from desTile's cell starts after 0.7 s. The sound
            // is delayed to match that start.
            m_tileMapInstance.delayPlayTwoUFOBlastSound(0.7f);
            useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5);
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            // Prop types are cleared first so the marked pieces do not fire as colour-clearers
            // when removed.
            markTileNeedRemove(ref srcTile);
            markTileNeedRemove(ref desTile);

            // Jam on one side grows onto the other after 0.15 s, and the ring clear may spread it
            // further.
            bool jamSrcFlag = SodaJamUtil.isJamGridByTile(srcTile);
            bool jamDesFlag = SodaJamUtil.isJamGridByTile(desTile);
            if (jamSrcFlag || jamDesFlag)
            {
                int srcKey = (int)(m_tileMapInstance.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
                int desKey = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
                // Only the side without jam receives it.
                if (!jamSrcFlag && jamDesFlag)
                {
                    SodaJamUtil.delayGrowJam(srcKey, 0.15f);
                }
                if (jamSrcFlag && !jamDesFlag)
                {
                    SodaJamUtil.delayGrowJam(desKey, 0.15f);
                }
                m_tileMapInstance.m_bSwapJamProp5 = true;
            }

            // Stays true until handleCircleRemoveElem passes the last ring.
            m_tileMapInstance.m_bTwoProp5Time = true;
            int nRadius = 1;
            // Radius 1 is the first ring: the eight cells around the destination.
            m_tileMapInstance.handleProp55Timer(0.7f, nRadius, desTile.m_nCol,  desTile.m_nRow);
        }

        /// <summary>
        /// 按半径一圈一圈消除格子
        /// </summary>
        /// <param name="nRadius"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        public static void handleCircleRemoveElem(int nRadius, int x0, int y0)
        {

            // Clears one square ring at Chebyshev distance nRadius from (x0, y0), then schedules
            // the next ring 0.2 s later. It stops after the largest distance to a sub-board edge.
            // In each cell the top cover among netTerrain, net, trans, cookie and coc is marked
            // and stops there; otherwise the piece loses its prop and reward and is marked
            // together with its ice. Example: radius 1 is 8 cells and radius 2 is 16 before
            // clipping.
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // The loop covers the full square; the test below keeps only its border.
            for (int i = y0 - nRadius; i <= y0 + nRadius; ++i)
            {
                for (int j = x0 - nRadius; j <= x0 + nRadius; ++j)
                {
                    // A cell is on the ring when it is exactly nRadius away on at least one axis.
                    bool flagx = System.Math.Abs(j - x0) == nRadius;
                    bool flagy = System.Math.Abs(i - y0) == nRadius;
                    if (!flagx && !flagy)
                    {
                        continue;
                    }
                    // Off the sub-board; its end bounds are exclusive.
                    if (j < subBoardStartX)
                    {
                        continue;
                    }
                    if ( j > subBoardEndX-1)
                    {
                        continue;
                    }

                    if( i < subBoardStartY)
                    {
                        continue;
                    }
                    if( i > subBoardEndY-1)
                    {
                        continue;
                    }

                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);

                    // Jam grows into ring cells while the jam swap flag is set.
                    if (m_tileMapInstance.m_bSwapJamProp5 && SodaJamUtil.isCanGrowJam(key))
                    {
                        SodaJamUtil.delayGrowJam(key, 0.1f);
                    }

                    // Only the top cover is marked; the piece under it survives this ring.
                    if (null != layerNetTerrain)
                    {
                        Tile tileNetTerrain = layerNetTerrain.Tiles[key];
                        if (null != tileNetTerrain)
                        {
                            markTileNeedRemove(ref tileNetTerrain);
                            continue;
                        }
                    }
                    if (null != layerNet)
                    {
                        Tile tileNet = layerNet.Tiles[key];
                        if (null != tileNet)
                        {
                            markTileNeedRemove(ref tileNet);
                            continue;
                        }
                    }
                    if (null != layerTrans)
                    {
                        Tile tileTrans = layerTrans.Tiles[key];
                        if (null != tileTrans)
                        {
                            markTileNeedRemove(ref tileTrans);
                            continue;
                        }
                    }
                    if (null != layerCookie)
                    {
                        Tile tileCookie = layerCookie.Tiles[key];
                        if (null != tileCookie)
                        {
                            markTileNeedRemove(ref tileCookie);
                            continue;
                        }
                    }
                    if (null != layerCoc)
                    {
                        Tile tileCoc = layerCoc.Tiles[key];
                        if (null != tileCoc)
                        {
                            markTileNeedRemove(ref tileCoc);
                            continue;
                        }
                    }
                    // No cover: the piece is hit.
                    Tile elem = layerElem.Tiles[key];
                    if (null != elem)
                    {
						// Clearing both prop types means the piece is removed without firing.
						elem.m_enumPropType = enumPROPTYPE.PropType_NULL;
						elem.m_enumRewardPropType = enumPROPTYPE.PropType_NULL;
                        markTileNeedRemove(ref elem);
                        if (null != layerIce)
                        {
                            Tile ice = layerIce.Tiles[key];
                            if (null != ice)
                            {
                                markTileNeedRemove(ref ice);
                            }
                        }
                    }
                }
            }

            // Moves to the next ring.
            nRadius++;

            // Largest distance from the centre to any sub-board edge. Example: sub-board 0 to 9 on
            // x with x0 = 2 gives max(9 - 2, 2 - 0) = 7 before the y checks.
            int radiusMax = subBoardEndX - x0;
            if (radiusMax < x0 - subBoardStartX)
            {
                radiusMax = x0 - subBoardStartX;
            }
            if (radiusMax < subBoardEndY - y0)
            {
                radiusMax = subBoardEndY - y0;
            }
            if (radiusMax < y0 - subBoardStartY)
            {
                radiusMax = y0 - subBoardStartY;
            }

            // Past the last ring: both swap flags are cleared and the chain ends.
            if (nRadius > radiusMax)
            {
                m_tileMapInstance.m_bTwoProp5Time = false;
                m_tileMapInstance.m_bSwapJamProp5 = false;
                return;
            }

            // 步长 每 0.2s 增加半径一格
            m_tileMapInstance.handleProp55Timer(0.2f, nRadius, x0, y0);
        }

        /// <summary>
        /// Zaps a target that will be replaced by another piece. A target already marked is
        /// skipped. The replacement is flagged as used and not yet complete, and the target is
        /// flagged not complete, but it is not flagged as used as useProp5 does. The bolt is shown
        /// and the replacement is stored on the target for the TileMap to swap in.
        /// </summary>
        public static void useProp5ReplaceProp(Tile proptile, Tile targettile, Tile replacetile)
        {
            // Marked targets are left for whatever marked them.
            if (targettile.m_bIsNeedRemove)
            {
                return;
            }

            // Keeps fish from choosing the replacement before it is placed.
            replacetile.m_bUsedProp5Flag = true;
            replacetile.m_bUseProp5Complete = false;

            targettile.m_bUseProp5Complete = false;

            useProp5Effect(proptile, targettile);

            // The TileMap reads m_useProp5ReplaceProp when the bolt finishes.
            targettile.m_useProp5ReplaceProp = replacetile;
        }


        /// <summary>
        /// 5消和T道具组合
        /// </summary>
        /// <param name="prop5"></param>
        /// <param name="propT"></param>
        public static void UsePropComb5andT(ref Tile prop5, ref Tile propT)
        {
            // Colour-clearer plus bomb. For each unmarked sub-board piece not under cookie, coc or
            // trans: a plain piece of the colour gets a new bomb with propT's tag through
            // useProp5ReplaceProp. A special of that colour other than a colour-clearer gets a new
            // unstable bomb stored on it and is zapped with useProp5. Example colour elem3: elem3
            // takes the first path, elem3_4H the second, and elem3_5 neither.
            AudioManager.instance.PlayElectricSound();

            // Tells the rest of the drop logic a colour clear is running.
            m_tileMapInstance.m_bCheckUseProp5 = true;

            string strPropTTag = propT.m_strTag;

            // The prop5 tag must contain an underscore: with none, IndexOf gives -1 and Substring
            // throws.
            int index = prop5.m_strTag.IndexOf('_');
            string strProp5Tag = prop5.m_strTag.Substring(0, index);

            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            // Row-major over the sub-board.
            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tileOri = layerElem.Tiles[key];
                    if (null == tileOri)
                    {
                        continue;
                    }
                    // Pieces already being removed are skipped.
                    if (tileOri.m_bIsNeedRemove)
                    {
                        continue;
                    }

                    // Covered pieces are never converted.
                    Tile cookie = layerCookie.Tiles[key];
                    if (null != cookie)
                    {
                        continue;
                    }

                    Tile coc = layerCoc.Tiles[key];
                    if (null != coc)
                    {
                        continue;
                    }

                    Tile trans = layerTrans.Tiles[key];
                    if (null != trans)
                    {
                        continue;
                    }

                    Tile net = layerNet.Tiles[key];
                    Tile netTerrain = layerNetTerrain.Tiles[key];

                    Tile tileDes = null;
                    // Exact colour: a plain piece.
                    if (tileOri.m_strTag == strProp5Tag)
                    {
                        // Every target gets its own bomb tile, created off the board by
                        // getTileByTag.
                        tileDes = getTileByTag(strPropTTag);

                        tileDes.m_enumPropType = enumPROPTYPE.PropType_T;

                        // The replacement route: the bolt hits and the bomb takes the piece's
                        // place.
                        useProp5ReplaceProp(prop5, tileOri, tileDes);
                        SodaJamUtil.checkProp5TargetJamEnable(prop5, propT, tileOri);
                    }
                    else if (tileOri.m_strTag.Contains(strProp5Tag) && !tileOri.m_strTag.Contains("_5"))
                    {
                        // Colour match by substring and not a colour-clearer: the special is
                        // zapped as well as replaced.
                        tileDes = getTileByTag(strPropTTag);
                        tileDes.m_enumPropType = enumPROPTYPE.PropType_T;
                        tileDes.m_bStableFlag = false;
                        tileOri.m_useProp5ReplaceProp = tileDes;
                        useProp5(prop5, tileOri);
                        SodaJamUtil.checkProp5TargetJamEnable(prop5, propT, tileOri);
                    }
                }
            }
        }

        public static void UsePropComb5andH(ref Tile prop5, ref Tile propH)
        {
            // Horizontal line plus colour-clearer uses the same conversion as vertical.
            UsePropComb5andV(ref prop5, ref propH);
        }

        /// <summary>
        /// Colour-clearer plus line piece: every unmarked, uncovered plain piece of the colour is
        /// replaced by a new horizontal or vertical line piece, chosen 50/50 for each piece. Unlike
        /// the bomb and fish pairings, specials of the colour are left alone.
        /// </summary>
        public static void UsePropComb5andV(ref Tile prop5, ref Tile propV)
        {
            AudioManager.instance.PlayElectricSound();

            m_tileMapInstance.m_bCheckUseProp5 = true;

            // As in UsePropComb5andT, the tag needs an underscore.
            int index = prop5.m_strTag.IndexOf('_');
            string strProp5Tag = prop5.m_strTag.Substring(0, index);

            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tileOri = layerElem.Tiles[key];
                    if (null == tileOri)
                    {
                        continue;
                    }
                    if (tileOri.m_bIsNeedRemove)
                    {
                        continue;
                    }

                    Tile cookie = layerCookie.Tiles[key];
                    if (null != cookie)
                    {
                        continue;
                    }

                    Tile coc = layerCoc.Tiles[key];
                    if (null != coc)
                    {
                        continue;
                    }

                    Tile trans = layerTrans.Tiles[key];
                    if (null != trans)
                    {
                        continue;
                    }

                    Tile net = layerNet.Tiles[key];
                    Tile netTerrain = layerNetTerrain.Tiles[key];

                    Tile tileDes = null;
                    // Only exact colour matches are converted.
                    if (tileOri.m_strTag == strProp5Tag)
                    {

                        // Values 0 to 49 of 0 to 99 give horizontal, the rest vertical.
                        int chanceValue = Random.Range(0, 100);
                        if (chanceValue < 50)
                        {
                            tileDes = getTileByTag("prop_H");
                            tileDes.m_enumPropType = enumPROPTYPE.PropType_H;
                        }
                        else
                        {
                            tileDes = getTileByTag("prop_V");
                            tileDes.m_enumPropType = enumPROPTYPE.PropType_V;
                        }

                        useProp5ReplaceProp(prop5, tileOri, tileDes);
                        SodaJamUtil.checkProp5TargetJamEnable(prop5, propV, tileOri);
                    }
                }
            }
        }

        /// <summary>
        /// Colour-clearer plus fish: the same two cases as the bomb pairing, but each target gets a
        /// new fish with propFISH's tag.
        /// </summary>
        public static void UsePropComb5andFISH(ref Tile prop5, ref Tile propFISH)
        {
            AudioManager.instance.PlayElectricSound();

            m_tileMapInstance.m_bCheckUseProp5 = true;

            // The spawned fish copy the swapped fish's tag.
            string strPropFishTag = propFISH.m_strTag;

            int index = prop5.m_strTag.IndexOf('_');
            string strProp5Tag = prop5.m_strTag.Substring(0, index);

            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");

            int subBoardStartX = m_tileMapInstance.getSubBoardStartX();
            int subBoardStartY = m_tileMapInstance.getSubBoardStartY();
            int subBoardEndX = m_tileMapInstance.getSubBoardEndX();
            int subBoardEndY = m_tileMapInstance.getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tileOri = layerElem.Tiles[key];
                    if (null == tileOri)
                    {
                        continue;
                    }
                    if (tileOri.m_bIsNeedRemove)
                    {
                        continue;
                    }

                    Tile cookie = layerCookie.Tiles[key];
                    if (null != cookie)
                    {
                        continue;
                    }

                    Tile coc = layerCoc.Tiles[key];
                    if (null != coc)
                    {
                        continue;
                    }

                    Tile trans = layerTrans.Tiles[key];
                    if (null != trans)
                    {
                        continue;
                    }

                    Tile net = layerNet.Tiles[key];
                    Tile netTerrain = layerNetTerrain.Tiles[key];

                    Tile tileDes = null;
                    // Exact colour: replaced through useProp5ReplaceProp.
                    if (tileOri.m_strTag == strProp5Tag)
                    {
                        tileDes = getTileByTag(strPropFishTag);
                        tileDes.m_enumPropType = enumPROPTYPE.PropType_FISH;

                        useProp5ReplaceProp(prop5, tileOri, tileDes);
                        SodaJamUtil.checkProp5TargetJamEnable(prop5, propFISH, tileOri);
                    }
                    else if (tileOri.m_strTag.Contains(strProp5Tag) && !tileOri.m_strTag.Contains("_5"))
                    {
                        // Specials of the colour other than colour-clearers: zapped, with an
                        // unstable fish stored on them.
                        tileDes = getTileByTag(strPropFishTag);
                        tileDes.m_enumPropType = enumPROPTYPE.PropType_FISH;
                        tileDes.m_bStableFlag = false;
                        tileOri.m_useProp5ReplaceProp = tileDes;
                        useProp5(prop5, tileOri);
                        SodaJamUtil.checkProp5TargetJamEnable(prop5, propFISH, tileOri);
                    }
                }
            }
        }

        /// <summary>
        /// replace
        /// </summary>
        /// <param name="srcTile"></param>
        /// <param name="desTile"></param>
        public static void replaceTileSrcToDes(Tile srcTile, ref Tile desTile)
        {
            // Puts desTile into srcTile's cell: srcTile's GameObject is destroyed, its slot
            // cleared, and desTile takes its row, column, dir tag, cell centre and slot.
            TileLayer layerElem = getLayerByName("elem");

            // Read before destruction so the replacement inherits them.
            string strDir = srcTile.m_dirTag;
            int row = srcTile.m_nRow;
            int col = srcTile.m_nCol;

            GameObject goSrc = srcTile.gameObject;
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            // Unity destroys the object after the current update, so srcTile's fields can still be
            // read in this frame.
            Object.DestroyObject(goSrc);
            layerElem.Tiles[key] = null;

            desTile.m_nRow = row;
            desTile.m_nCol = col;
            desTile.m_dirTag = strDir;
            Vector2 posTarget = GetGridIndexPosInWorldSpace(new Vector2(col, row));
            // A Vector2 is assigned to the Vector3 position, so z becomes 0.
            desTile.gameObject.transform.position = posTarget;
            layerElem.Tiles[key] = desTile;
        }

        /// <summary>
        /// Scores sub-board cells for growth next to obstacles on a layer. Each obstacle not under
        /// trans (for coc: not under netTerrain, and with the black or white tag selected by
        /// bBlackCocFlag) raises the score of each orthogonal neighbour. The neighbour must hold a
        /// piece not under trans or net (for coc, not netTerrain either), not man, nut, bird or
        /// rainbowcake, and not already holding the obstacle. It gets +10 for a plain piece or +1
        /// for a prop. Scores add up, and the list is sorted best first. The list must be empty on
        /// entry.
        /// </summary>
        public static void getJointInfos(string strLayerName, ref List<JOINTINFO> listJointInfos, bool bBlackCocFlag)
        {
            // End bounds are exclusive, as the loops show.
            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            // One entry per sub-board cell in row-major order; the index formula below relies on
            // this order.
            for (int i = subBoardStartY; i < subBoardEndY; i++)
            {
                for (int j = subBoardStartX; j < subBoardEndX; j++)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    // new JOINTINFO and the in-place += on list entries below compile only because
                    // JOINTINFO is a reference type, so each entry is changed in place.
                    JOINTINFO info = new JOINTINFO();
                    info.nKey = key;
                    info.nJointValue = 0;
                    listJointInfos.Add(info);
                }
            }

            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerObj = getLayerByName(strLayerName);
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            // Second pass: look at every obstacle tile.
            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile objTile = layerObj.Tiles[key];
                    if (null == objTile)
                    {
                        continue;
                    }

                    // Obstacles under trans do not spread.
                    Tile trans = layerTrans.Tiles[key];
                    if (null != trans)
                    {
                        continue;
                    }
                   
                    Tile netTerrain = layerNetTerrain.Tiles[key];
                    // coc: the tag picks which colour spreads, and coc under netTerrain does not
                    // spread.
                    if (strLayerName == "coc")
                    {
                        if (null != netTerrain)
                        {
                            continue;
                        }
                        if (bBlackCocFlag)
                        {
                            if (objTile.gameObject.tag != "blackcoc")
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (objTile.gameObject.tag != "coc1" && objTile.gameObject.tag != "coc2" )
                            {
                                continue;
                            }
                        }
                    }

                    // Orthogonal neighbours inside the sub-board; -1 marks a missing one.
                    int[] listKey = new int[]{-1, -1, -1, -1};
                    if (j > subBoardStartX)
                    {
                        listKey[0] = (int)(m_tileMapInstance.MapSize.x * i + j - 1);
                    }
                    if (j < subBoardEndX - 1)
                    {
                        listKey[1] = (int)(m_tileMapInstance.MapSize.x * i + j + 1);
                    }
                    if (i > subBoardStartY)
                    {
                        listKey[2] = (int)(m_tileMapInstance.MapSize.x * (i - 1) + j);
                    }
                    if (i < subBoardEndY - 1)
                    {
                        listKey[3] = (int)(m_tileMapInstance.MapSize.x * (i + 1) + j);
                    }

                    // Each neighbour is scored separately, so a piece next to two obstacles
                    // collects twice.
                    for (int k = 0; k < 4; ++k )
                    {
                        if( listKey[k] == -1 )
                        {
                            continue;
                        }
                        Tile elemTmp = layerElem.Tiles[listKey[k]];
                        if (null == elemTmp)
                        {
                            continue;
                        }
                        trans = layerTrans.Tiles[listKey[k]];
                        if ( null != trans )
                        {
                            continue;
                        }
                        Tile net = layerNet.Tiles[listKey[k]];
                        if( null != net )
                        {
                            continue;
                        }
                        if (strLayerName == "coc")
                        {
                            netTerrain = layerNetTerrain.Tiles[listKey[k]];
                            if (null != netTerrain)
                            {
                                continue;
                            }
                        }

                        // These piece kinds are never covered by growth.
                        string strTag = elemTmp.m_strTag;
                        if (strTag.Contains("man") || strTag.Contains("nut") || strTag.Contains("bird") || strTag.Contains("rainbowcake"))
                        {
                            continue;
                        }

                        // A neighbour that already holds the obstacle is not a growth spot.
                        Tile tile = layerObj.Tiles[listKey[k]];
                        if ( null != tile )
                        {
                            continue;
                        }

                        // The entries were added row by row over the sub-board above.
                        int nIndex = (listKey[k] / (int)m_tileMapInstance.MapSize.x - subBoardStartY) * (subBoardEndX - subBoardStartX) + listKey[k] % (int)m_tileMapInstance.MapSize.x - subBoardStartX;
                        // Example for the index above: width 9, sub-board x from 1 to 8 and y from
                        // 0 to 9, key 22 (row 2, col 4) gives (2 - 0) * 7 + 4 - 1 = 17. A plain
                        // piece next to two obstacles ends with 20.
                        if (elemTmp.m_enumPropType != enumPROPTYPE.PropType_NULL)
                        {
                            listJointInfos[nIndex].nJointValue += 1;
                        }
                        else
                        {
                            listJointInfos[nIndex].nJointValue += 10;
                        }
                        // Rewrites the key it already had; the entry for this cell was built with
                        // the same key in the first pass.
                        listJointInfos[nIndex].nKey = listKey[k];
                    }

                }
            }

            // Descending by score, so index 0 is the best spot; tie order is not fixed by this
            // comparison.
            listJointInfos.Sort(delegate(JOINTINFO p1, JOINTINFO p2) {
                return p2.nJointValue.CompareTo(p1.nJointValue);
            });
        }

        /// <summary>
        /// Chooses the growth effect direction by finding a netTerrain neighbour of the piece's
        /// cell, checked left, right, previous row, next row, in that order. Falls back to the left
        /// variant. A piece must be in the cell.
        /// </summary>
        private static enumParticleEffectType getGrowEffectType(int nKey)
        {
            // Indexed without a null check; only used on netTerrain levels.
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerElem = getLayerByName("elem");

            // The piece's own row and column locate the neighbours.
            Tile tileCur = layerElem.Tiles[nKey];
            int row = tileCur.m_nRow;
            int col = tileCur.m_nCol;
            int[] listKey = new int[] { -1, -1, -1, -1 };

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            // Each direction needs an in-bounds neighbour; the first netTerrain found decides.
            if (col > subBoardStartX)
            {
                listKey[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                Tile tile = layerNetTerrain.Tiles[listKey[0]];
                if ( null != tile)
                {
                    return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
                }
            }
            if (col < subBoardEndX - 1)
            {
                listKey[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                Tile tile = layerNetTerrain.Tiles[listKey[1]];
                if (null != tile)
                {
                    return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_R;
                }
            }
            if (row > subBoardStartY)
            {
                listKey[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                Tile tile = layerNetTerrain.Tiles[listKey[2]];
                if (null != tile)
                {
                    return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_B;
                }
            }
            if (row < subBoardEndY - 1)
            {
                listKey[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                Tile tile = layerNetTerrain.Tiles[listKey[3]];
                if (null != tile)
                {
                    return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_T;
                }
            }

            // No netTerrain neighbour: the left variant is used anyway.
            return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
        }

        /// <summary>
        /// Grows netTerrain onto the best-scoring piece. Nothing happens when the top score is 0.
        /// Otherwise the goal counter for netTerrain is updated, the directional effect is played
        /// on the piece, and the TileMap performs the growth.
        /// </summary>
        public static void growNetTerrain()
        {
            TileLayer layerElem = getLayerByName("elem");
            List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
            // A fresh list each call, as getJointInfos expects.
            getJointInfos("netTerrain", ref listJointInfos, false);
            int nMaxJointKey = listJointInfos[0].nKey;
            int nJointValue = listJointInfos[0].nJointValue;
            // A score of 0 means no piece touches netTerrain, so nothing grows.
            if (nJointValue <= 0)
            {
                return;
            }

            // The counter is raised before the growth is shown.
            LevelDataMapUtil.instance.addCollectTargetNum("netTerrain", 0, 1);

            // The best cell always has a piece, since only cells with pieces score.
            Tile elemTile = layerElem.Tiles[nMaxJointKey];
            enumParticleEffectType enumType = getGrowEffectType(nMaxJointKey);
            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(elemTile, enumType);
            psEffectObj.delayRemoveEffect(0.25f);

            // The TileMap performs the actual change of the cell.
            m_tileMapInstance.handleGrowNetTerrain(nMaxJointKey);
        }

        /// <summary>
        /// 白色巧克力生长
        /// </summary>
        public static void growWhiteCoc()
        {
            // Advances white chocolate. First, coc1 tiles are upgraded to coc2 in row-major order,
            // at most two per call, and the method returns after two. Then one new coc1 grows on
            // the best-scoring piece, and a second on the runner-up when no upgrade happened.
            // Example: one upgrade leads to one new coc1; none leads to up to two.
            TileLayer layerCoc = getLayerByName("coc");

            // Counts upgrades; its value decides whether the second growth is allowed.
            int coc2GrowCnt = 0;

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerCoc.Tiles[key];
                    if (null == tile)
                    {
                        continue;
                    }

                    // GameObject tag coc1 is upgraded; coc2 and black coc are left alone here.
                    if ( tile.gameObject.tag == "coc1")
                    {
                        ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(tile, enumParticleEffectType.EnumPSEffectType_GROWWHITECOC2);
                        psEffectObj.delayRemoveEffect(1.5f);

                        // The TileMap turns the cell into coc2.
                        m_tileMapInstance.handleGrowCOC(key, "coc2");

                        coc2GrowCnt++;

                        // Two upgrades use up the turn.
                        if (coc2GrowCnt == 2)
                        {
                            return;
                        }
                    }
                }
            }

            // Scored after the upgrades, with the board as handleGrowCOC left it.
            List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
            getJointInfos("coc", ref listJointInfos, false);
            int nMaxJointKey = listJointInfos[0].nKey;
            int nJointValue = listJointInfos[0].nJointValue;

            if (nJointValue <= 0)
            {
                return;
            }

            // First growth at the best spot.
            growCoc1(nMaxJointKey);

            // The second growth uses index 1, so the scored list needs at least two entries.
            if (coc2GrowCnt == 0)
            {
                nMaxJointKey = listJointInfos[1].nKey;
                nJointValue = listJointInfos[1].nJointValue;
                if (nJointValue <= 0)
                {
                    return;
                }
                growCoc1(nMaxJointKey);
            }
        }

        /// <summary>
        /// Grows coc1 on one piece: updates the coc1 goal counter, plays the growth effect on the
        /// piece, and asks the TileMap to convert the cell.
        /// </summary>
        private static void growCoc1(int nMaxJointKey)
        {
            // The counter is raised before the change is shown.
            LevelDataMapUtil.instance.addCollectTargetNum("coc1", 0, 1);

            TileLayer layerElem = getLayerByName("elem");

            Tile elemTile = layerElem.Tiles[nMaxJointKey];

            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_GROWWHITECOC1);
            psEffectObj.delayRemoveEffect(1.5f);

            // The TileMap performs the actual conversion.
            m_tileMapInstance.handleGrowCOC(nMaxJointKey, "coc1");
        }

        /// <summary>
        /// 从白色巧克力直接变成黑色
        /// </summary>
        public static void growBlackCoc()
        {
            // Grows black chocolate onto the best-scoring piece next to existing black coc, if any
            // piece scores; it updates the goal counter, plays the effect and converts the cell.
            List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
            // true limits spreading to tiles tagged blackcoc.
            getJointInfos("coc", ref listJointInfos, true);
            int nMaxJointKey = listJointInfos[0].nKey;
            int nJointValue = listJointInfos[0].nJointValue;

            if (nJointValue <= 0)
            {
                return;
            }

            // Counted before the visual, as in the other growth methods.
            LevelDataMapUtil.instance.addCollectTargetNum("blackcoc", 0, 1);

            TileLayer layerElem = getLayerByName("elem");

            Tile elemTile = layerElem.Tiles[nMaxJointKey];

            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_GROWBLACKCOC);
            psEffectObj.delayRemoveEffect(1.5f);

            m_tileMapInstance.handleGrowCOC(nMaxJointKey, "blackcoc");
        }

        public static int getCurLevelGingerMans()
        {
            // Counts pieces on the sub-board that report isGingerman.
            int gingerCnt = 0;
            TileLayer layerElem = getLayerByName("elem");

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerElem.Tiles[key];
                    if (null == tile)
                    {
                        continue;
                    }

                    if (tile.isGingerman())
                    {
                        gingerCnt++;
                    }
                }
            }
            return gingerCnt;
        }

        public static string getRandomGingermanTag()
        {
            // Appends man to a colour tag chosen by getRandomBaseElemTag. Example: elem3 gives
            // elem3man.
            string baseTag = getRandomBaseElemTag();
            return baseTag + "man";
        }

        public static void resetGingermanFlag()
        {
            // Clears the moved flag on every gingerman on the sub-board so each can move again
            // next time.
            TileLayer layerElem = getLayerByName("elem");

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerElem.Tiles[key];
                    if (null == tile)
                    {
                        continue;
                    }

                    if (!tile.isGingerman())
                    {
                        continue;
                    }

                    // updateGingerman sets this flag when a gingerman moves or when one is
                    // processed.
                    tile.m_bUpdateGingermanFlag = false;
                }
            }
        }

        public static void NutRandomAni()
        {
            // Random.Range(0, 10000) gives 0 to 9999; values 0 to 100 pass, so about 1 in 100
            // calls plays an animation.
            int chance = Random.Range(0, 10000);
            if (chance > 100)
            {
                return;
            }

            TileLayer layerElem = getLayerByName("elem");
            List<Tile> nutTiles = new List<Tile>();

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            for (int i = subBoardStartY; i < subBoardEndY; ++i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerElem.Tiles[key];
                    if (null == tile)
                    {
                        continue;
                    }

                    if (tile.m_strTag.Contains("nut"))
                    {
                        nutTiles.Add(tile);
                    }
                }
            }

            int count = nutTiles.Count;
            if (count == 0)
            {
                return;
            }

            // One random nut per successful call.
            int index = Random.Range(0, count);
            nutTiles[index].playNutAni();
        }

        public static void gingerManRandomBlink()
        {
            // Same odds as NutRandomAni: 101 chances in 10000 per call.
            int chance = Random.Range(0, 10000);
            if (chance > 100)
            {
                return;
            }

            List<Tile> gingermanTiles = new List<Tile>();
            TileLayer layerElem = getLayerByName("elem");

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            // Column-major collection, then a random pick, so the order does not affect the odds.
            for (int col = subBoardStartX; col < subBoardEndX; ++col)
            {
                for (int row = subBoardStartY; row < subBoardEndY; ++row)
                {
                    int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile tile = layerElem.Tiles[key];
                    if (null == tile)
                    {
                        continue;
                    }

                    if (tile.isGingerman())
                    {
                        gingermanTiles.Add(tile);
                    }
                }
            }

            int count = gingermanTiles.Count;
            if (count == 0)
            {
                return;
            }

            int index = Random.Range(0, count);
            Tile gingerman = gingermanTiles[index];
            gingerman.playGingermanBlink();
        }

        /// <summary>
        /// One gingerman step per call. A gingerman that has not moved and sits on the map's last
        /// row is destroyed and the game ends with the run-away status. Otherwise, scanning columns
        /// left to right and rows from the second-last sub-board row up, the first gingerman not
        /// under a net that has not moved swaps with the piece below it, or else below-left, or
        /// else below-right. At most one gingerman moves per call.
        /// </summary>
        public static void updateGingerman()
        {
            // Both layers are indexed without null checks.
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerNet = getLayerByName("net");

            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();


            // Exit check on the map's last row; one exit ends the game at once.
            for (int j = subBoardStartX; j < subBoardEndX; ++j)
            {
                // Uses the full map height, not the sub-board end. Example: 9 rows, 9 wide: the
                // row starts at key 72.
                int key = (int)(m_tileMapInstance.MapSize.y - 1)*(int)m_tileMapInstance.MapSize.x + j;
                Tile tile = layerElem.Tiles[key];
                if (null == tile)
                {
                    continue;
                }

                if (!tile.isGingerman())
                {
                    continue;
                }

                // A gingerman that already moved this turn does not exit yet.
                if (tile.m_bUpdateGingermanFlag)
                {
                    continue;
                }

                // The exit destroys the object and clears its slot before the status change.
                GameObject goTmp = tile.gameObject;
                Object.DestroyObject(goTmp);
                layerElem.Tiles[key] = null;

                // The TileMap reads this status and ends the level.
                m_tileMapInstance.m_enumGameStatus = enumGameStatus.STATUS_OVER_MICERUNAWAY;
                return;
            }

            // Set when a move happens, so the column loop stops too.
            bool isGingerMove = false;
            for (int j = subBoardStartX; j < subBoardEndX; ++j)
            {
                // Starts one row above the sub-board's last row, so there is always a row below.
                for (int i = subBoardEndY - 2; i >= subBoardStartY; --i)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile tile = layerElem.Tiles[key];

                    if (null == tile)
                    {
                        continue;
                    }

                    if (!tile.isGingerman())
                    {
                        continue;
                    }

                    // Gingermen under a net stay put.
                    Tile net = layerNet.Tiles[key];
                    if (null != net)
                    {
                        continue;
                    }

                    if (tile.m_bUpdateGingermanFlag)
                    {
                        continue;
                    }

                    // A gingerman beside on the left or right blocks the diagonal move on that
                    // side.
                    bool isLeftGinger = false;
                    bool isRightGinger = false;

                    Tile tileLeft = null;
                    Tile tileRight = null;
                    // Computed even at the left edge, but only read when j is past the sub-board
                    // start.
                    int leftkey = (int)(m_tileMapInstance.MapSize.x * i + j - 1);
                    if (j > subBoardStartX)
                    {
                        tileLeft = layerElem.Tiles[leftkey];
                    }
                    int rightkey = (int)(m_tileMapInstance.MapSize.x * i + j + 1);
                    if (j < subBoardEndX - 1)
                    {
                        tileRight = layerElem.Tiles[rightkey];
                    }

                    if (null != tileLeft && tileLeft.isGingerman())
                    {
                        isLeftGinger = true;
                    }
                    if (null != tileRight && tileRight.isGingerman())
                    {
                        isRightGinger = true;
                    }

                    // Straight below is tried first. Example: a gingerman at (3,2) tries (4,2),
                    // then (4,1), then (4,3).
                    int keyD = (int)(m_tileMapInstance.MapSize.x * (i+1) + j);
                    Tile tileD = layerElem.Tiles[keyD];

                    Tile tileLeftD = null;
                    Tile tileRightD = null;
                    int leftkeyD = (int)(m_tileMapInstance.MapSize.x * (i + 1) + j - 1);
                    if (j > subBoardStartX)
                    {
                        tileLeftD = layerElem.Tiles[leftkeyD];
                    }
                    int rightkeyD = (int)(m_tileMapInstance.MapSize.x * (i + 1) + j + 1);
                    if (j < subBoardEndX - 1)
                    {
                        tileRightD = layerElem.Tiles[rightkeyD];
                    }

                    // The target must be stable, able to drop and not a gingerman.
                    if (null != tileD && tileD.canDrop() && !tileD.isGingerman() && tileD.m_bStableFlag)
                    {
                        tile.m_bUpdateGingermanFlag = true;
                        gingerManJump(ref tile, ref tileD);
                        isGingerMove = true;
                        break;
                    }
                    else if (null != tileLeftD && tileLeftD.canDrop() && !tileLeftD.isGingerman() && !isLeftGinger && tileLeftD.m_bStableFlag)
                    {
                        // Diagonal moves also need no gingerman beside on that side.
                        tile.m_bUpdateGingermanFlag = true;
                        gingerManJump(ref tile, ref tileLeftD);
                        isGingerMove = true;
                        break;
                    }
                    else if (null != tileRightD && tileRightD.canDrop() && !tileRightD.isGingerman() && !isRightGinger && tileRightD.m_bStableFlag)
                    {
                        tile.m_bUpdateGingermanFlag = true;
                        gingerManJump(ref tile, ref tileRightD);
                        isGingerMove = true;
                        break;
                    }
                }

                // At most one move per call.
                if (isGingerMove)
                {
                    break;
                }
            }


        }

        /// <summary>
        /// Swaps a gingerman with a neighbouring piece. Both become unstable, trade positions in
        /// 0.33 s tweens, become stable again through setStableFlag, and the jump animation plays.
        /// The board slots are swapped at once, before the tweens finish.
        /// </summary>
        public static void gingerManJump(ref Tile gingerManTile, ref Tile targetTile)
        {
            // The jump animation and both moves share this duration.
            float fTotalTime = 0.33f;

            // Null checks come after the duration is set but before anything is changed.
            if( null == gingerManTile || null == targetTile )
            {
                return;
            }

            // Both pieces stay unstable until their own tween completes.
            gingerManTile.m_bStableFlag = false;
            targetTile.m_bStableFlag = false;

            Vector3 posSrc = gingerManTile.gameObject.transform.position;
            Vector3 posDes = targetTile.gameObject.transform.position;

            // The two tiles trade cells; the gingerman's effect jumps with it.
            LTDescr ltd = LeanTween.move(gingerManTile.gameObject, posDes, fTotalTime);
            LTDescr ltdTarget = LeanTween.move(targetTile.gameObject, posSrc, fTotalTime);

            // Each tween's completion gets its own GameObject.
            ltd.setOnComplete(setStableFlag).setOnCompleteParam(gingerManTile.gameObject);
            ltdTarget.setOnComplete(setStableFlag).setOnCompleteParam(targetTile.gameObject);

            // Called with the gingerman's original reference, before the swap below changes it.
            gingerManTile.playGingermanJump(posSrc, posDes, fTotalTime);
            // The references are passed by ref, so after this the caller's gingerman variable
            // names the other piece.
            swapTileInMemory(ref gingerManTile, ref targetTile);
        }

        /// <summary>
        /// 支持0.5s消除运动
        /// </summary>
        /// <param name="fDis"></param>
        /// <returns></returns>
        public static float getShuffleTime1(float fDis)
        {
            // Shuffle flight time grows slower than distance: 0.15 * d^0.6. Example: d = 1 gives
            // 0.15 s, d = 4 gives about 0.34 s.
            return 0.15f * (float)System.Math.Pow(fDis, 0.6);
        }

        public static float getShuffleTime2(float fDis)
        {
            // Linear alternative: 0.1 s per unit. Example: d = 3 gives 0.3 s.
            return 0.1f * fDis;
        }

        // 洗牌单个格子
        public static void SuffleSingleTile(ref Tile tile)
        {
            // Starts the shuffle for one piece. It is made unstable and drawn above the board
            // (netTerrain sorting layer, order 2000, default material). It then flies to a random
            // point within 0.3 of the world origin. After a pause, the TileMap's delayShuffle gets
            // [tile, that point, the piece's original position].
            if( null == tile )
            {
                return;
            }
            // Unstable for the whole shuffle; resetSuffleTileFlag restores it.
            tile.m_bStableFlag = false;
            // Drawn above the other layers while the pieces gather.
            SpriteRenderer spriteRenderer = tile.GetComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerName = "netTerrain";
            spriteRenderer.sortingOrder = 2000;
            spriteRenderer.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;

            Vector3 posOri = tile.gameObject.transform.position;
            float fOff = 0.3f;
            float fOffx = Random.Range(-fOff, fOff);
            float fOffy = Random.Range(-fOff, fOff);

            // The offsets are applied to the origin, not to the piece's position, so all pieces
            // gather near (0,0).
            Vector3 posTarget = new Vector3(fOffx, fOffy, posOri.z);
            float fDis = Vector3.Distance(tile.gameObject.transform.position, posTarget);
            // Example: a piece at (3, 2) is about 3.6 away, so 0.15 * 3.6^0.6 is about 0.32 s.
            float fTime = getShuffleTime1(fDis);

            // easeInQuad starts slowly and speeds up toward the centre.
            LTDescr ltd = LeanTween.move(tile.gameObject, posTarget, fTime).setEase(LeanTweenType.easeInQuad);

            TILEPOINT target = new TILEPOINT();
            target.pos = posTarget;
            TILEPOINT current = new TILEPOINT();
            current.pos = posOri;

            // The third element is the position the piece returns to.
            object[] array = new object[]
            {
                tile,
                target,
                current,
            };
            // The completion forwards this array to delayShuffle.
            ltd.setOnComplete(suffleTileToCenter).setOnCompleteParam(array);
        }

        /// <summary>
        /// 洗牌结束 恢复格子状态
        /// </summary>
        public static void resetSuffleTileFlag(object obj)
        {
            // Ends the shuffle for one piece: stable again, back on the elem sorting layer at
            // order 0 with the custom material. The parameter is the tile's GameObject.
            GameObject tempGo = obj as GameObject;
            Tile tileTmp = tempGo.GetComponent(typeof(Tile)) as Tile;
            if (null != tileTmp)
            {
                // Undoes what SuffleSingleTile and SuffleSwapTwoTile changed.
                tileTmp.m_bStableFlag = true;

                SpriteRenderer spriteRenderer = tileTmp.GetComponent<SpriteRenderer>();
                // elem layer and order 0 put it back among the other pieces.
                spriteRenderer.sortingLayerName = "elem";
                spriteRenderer.sortingOrder = 0;
                spriteRenderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;

            }
        }

        public static void suffleTileToCenter(object obj)
        {
            // Tween completion: passes the callback array on to the TileMap after 0.4 s.
            m_tileMapInstance.delayShuffle(obj, 0.4f);
        }

        public static void SuffleSwapTwoTile(ref Tile tile1, ref Tile tile2)
        {
            // Shuffles two pieces into each other's cells. They are swapped in memory first, both
            // lifted and sent toward the centre, and each gets a callback array whose third
            // element is the position of the cell it now owns.
            if (null == tile1 || null == tile2 )
            {
                return;
            }

            // Both pieces stay unstable until the shuffle ends.
            tile1.m_bStableFlag = false;
            tile2.m_bStableFlag = false;

            // This swaps the references too: tile1 now names the piece that belongs in tile1's old
            // cell, whose GameObject still sits in the other cell.
            swapTileInMemory(ref tile1, ref tile2);

            // Both pieces are drawn above the board, as in SuffleSingleTile.
            SpriteRenderer spriteRenderer = tile1.GetComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerName = "netTerrain";
            spriteRenderer.sortingOrder = 2000;

            SpriteRenderer spriteRenderer1 = tile2.GetComponent<SpriteRenderer>();
            spriteRenderer1.sortingLayerName = "netTerrain";
            spriteRenderer1.sortingOrder = 2000;

            spriteRenderer.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
            spriteRenderer1.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;


            // Read after the swap: posOriTwo is where tile1 now belongs, and posOriOne where tile2
            // belongs.
            Vector3 posOriOne = tile1.gameObject.transform.position;
            Vector3 posOriTwo = tile2.gameObject.transform.position;

            float fOff = 0.3f;
            float fOffx = Random.Range(-fOff, fOff);
            float fOffy = Random.Range(-fOff, fOff);

            float fOffxTwo = Random.Range(-fOff, fOff);
            float fOffyTwo = Random.Range(-fOff, fOff);

            // Each gathers near the origin with its own random offset.
            Vector3 posTargetOne = new Vector3(fOffx, fOffy, posOriOne.z);
            Vector3 posTargetTwo = new Vector3(fOffxTwo, fOffyTwo, posOriOne.z);

            // Each piece's flight time comes from its own distance.
            float fDis = Vector3.Distance(tile1.gameObject.transform.position, posTargetOne);
            float fTime = getShuffleTime1(fDis);

            LTDescr ltd = LeanTween.move(tile1.gameObject, posTargetOne, fTime).setEase(LeanTweenType.easeInQuad);
            fDis = Vector3.Distance(tile2.gameObject.transform.position, posTargetTwo);
            fTime = getShuffleTime1(fDis);
            LTDescr ltd1 = LeanTween.move(tile2.gameObject, posTargetTwo, fTime).setEase(LeanTweenType.easeInQuad);

            // tile1's return position is posOriTwo, its new cell.
            TILEPOINT target = new TILEPOINT();
            target.pos = posTargetOne;
            TILEPOINT current = new TILEPOINT();
            current.pos = posOriTwo;

            // Same layout as in SuffleSingleTile: [tile, gather point, destination].
            object[] array = new object[]
            {
                tile1,
                target,
                current,
            };
            ltd.setOnComplete(suffleTileToCenter).setOnCompleteParam(array);



            // tile2's return position is posOriOne, its new cell.
            TILEPOINT target1 = new TILEPOINT();
            target1.pos = posTargetTwo;
            TILEPOINT current1 = new TILEPOINT();
            current1.pos = posOriOne;

            object[] array1 = new object[]
            {
                tile2,
                target1,
                current1,
            };

            ltd1.setOnComplete(suffleTileToCenter).setOnCompleteParam(array1);
        }

        /// <summary>
        /// Swaps two pieces' board cells. Each cell keeps its row, column, name and dir tag, and
        /// the layer slots and the caller's references are exchanged. GameObjects are not moved.
        /// Example: src at (2,3), des at (2,4): afterwards srcTile names the former des piece with
        /// row 2, col 3, name Tile_3_2.
        /// </summary>
        public static void swapTileInMemory(ref Tile srcTile, ref Tile desTile)
        {
            // Indexed without a null check; only used where an elem layer exists.
            TileLayer layerElem = getLayerByName("elem");

            // Row, column, key and dir tag are read before the swap, since they belong to the
            // cells.
            int srcRow = srcTile.m_nRow;
            int srcCol = srcTile.m_nCol;
            int desRow = desTile.m_nRow;
            int desCol = desTile.m_nCol;

            int srcTotal = (int)(m_tileMapInstance.MapSize.x * srcRow + srcCol);
            int desTotal = (int)(m_tileMapInstance.MapSize.x * desRow + desCol);

            // The dir tags stay with their cells, not with the pieces.
            string srcDir = srcTile.m_dirTag;
            string desDir = desTile.m_dirTag;
            // Plain reference swap through the ref parameters.
            Tile tempTile = srcTile;

            srcTile = desTile;
            desTile = tempTile;

            // Each piece takes on its new cell's identity.
            srcTile.m_nRow = srcRow;
            srcTile.m_nCol = srcCol;
            srcTile.gameObject.name = "Tile_" + srcCol + "_" + srcRow;
            srcTile.m_dirTag = srcDir;

            desTile.m_nRow = desRow;
            desTile.m_nCol = desCol;
            desTile.gameObject.name = "Tile_" + desCol + "_" + desRow;
            desTile.m_dirTag = desDir;

            // The layer slots now match the swapped references.
            layerElem.Tiles[srcTotal] = srcTile;
            layerElem.Tiles[desTotal] = desTile;
        }

        /// <summary>
        /// Forwards to CreateTile unchanged.
        /// </summary>
        public static GameObject getNewTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
        {
            return CreateTile(position, tileData, alpha, sortingLayerName);
        }

        /// <summary>
        /// Builds a bare GameObject with a SpriteRenderer from tile data. It applies flips as
        /// negative scale, the optional element scale, and sorting from the data. It replaces the
        /// alpha with the given value and keeps the colour's RGB. Returns null when there is no
        /// data or no sprite. No Tile component is added.
        /// </summary>
        public static GameObject CreateTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
        {
            // Callers that dereference the result need data with a sprite.
            if (tileData == null || tileData.Sprite == null)
            {
                return null;
            }

            // A new GameObject is placed in the active scene at the root until callers set a
            // parent.
            GameObject result = new GameObject();
            result.transform.position = position;

            // Only x and y are set; z keeps the new object's default.
            Vector3 tmpScale = result.transform.localScale;
            if (tileData.FlipHorizontally)
            {
                tmpScale.x = -1;
            }
            else
            {
                tmpScale.x = 1;
            }

            if (tileData.FlipVertically)
            {
                tmpScale.y = -1;
            }
            else
            {
                tmpScale.y = 1;
            }

            result.transform.localScale = tmpScale;

            // Pieces that need scaling are multiplied by Config.ELEMSCALE after any flips, so a
            // flipped piece stays flipped.
            if (Util.isNeedScaleElem(tileData.Tag))
            {
                result.transform.localScale = result.transform.localScale * Config.ELEMSCALE;
            }

            // The renderer is added here; GetComponent<SpriteRenderer> in the callers relies on
            // it.
            SpriteRenderer spriteRenderer = (SpriteRenderer)result.AddComponent(typeof(SpriteRenderer));

            spriteRenderer.sprite = tileData.Sprite;
            spriteRenderer.sortingLayerName = sortingLayerName;
            spriteRenderer.sortingOrder = tileData.OrderInLayer;

            // Only alpha changes; red, green and blue stay as the renderer's default.
            Color color = spriteRenderer.color;
            spriteRenderer.color = new Color(color.r, color.g, color.b, alpha);
            return result;
        }

        /// <summary>
        /// Creates an empty tile layer GameObject under the map, at the map's position, with a
        /// Tiles array of MapSize.x * MapSize.y entries, all null. Example: a 9x9 map gives 81
        /// slots.
        /// </summary>
        public static TileLayer CreateLayer(TileMap tileMap)
        {
            // Every layer made here starts named Tile Layer; callers rename it, since
            // getLayerByName matches names in editor mode.
            GameObject gameObject = new GameObject("Tile Layer");
            TileLayer result = (TileLayer)gameObject.AddComponent(typeof(TileLayer));

            int x = (int)tileMap.MapSize.x;
            int y = (int)tileMap.MapSize.y;

            // The flat key scheme used throughout, MapSize.x * row + col, indexes this array.
            result.Tiles = new Tile[x * y];

            // Parented under the map so it moves with it.
            result.transform.parent = tileMap.transform;
            gameObject.transform.position = tileMap.transform.position;
            return result;
        }

        /// <summary>
        /// Clears every fish reservation on a cell: the dir tile and any piece or cover on elem,
        /// coc, ice, net, netTerrain, trans and cookie. Bubble and jam flags are left as they are.
        /// The dir tile and these layers must exist.
        /// </summary>
        public static void resetFishTargetGrid(int nkey)
        {
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerDir = getLayerByName("dir");

            // The dir tile carries the cell-level reservation made for empty cells.
            Tile dirTile = layerDir.Tiles[nkey];
            dirTile.m_bFishTarget = false;

            Tile elem = layerElem.Tiles[nkey];
            if (null != elem )
            {
                elem.m_bFishTarget = false;
            }
            Tile coc = layerCoc.Tiles[nkey];
            if (null != coc )
            {
                coc.m_bFishTarget = false;
            }
            Tile ice = layerIce.Tiles[nkey];
            if (null != ice )
            {
                ice.m_bFishTarget = false;
            }
            Tile net = layerNet.Tiles[nkey];
            if (null != net)
            {
                net.m_bFishTarget = false;
            }
            Tile netTerrain = layerNetTerrain.Tiles[nkey];
            if (null != netTerrain)
            {
                netTerrain.m_bFishTarget = false;
            }
            Tile trans = layerTrans.Tiles[nkey];
            if (null != trans)
            {
                trans.m_bFishTarget = false;
            }
            Tile cookie = layerCookie.Tiles[nkey];
            if (null != cookie)
            {
                cookie.m_bFishTarget = false;
            }
        }

        /// <summary>
        /// Converts one spare move: a particle flies in 0.5 s from the move counter to the piece,
        /// and setRestMoveToPropComplete then replaces the piece with a line piece. The effect is
        /// removed after 0.6 s. Null does nothing but log.
        /// </summary>
        public static void playRestMoveToPropEffect(Tile elem)
        {
            // Null is logged and ignored.
            if (null == elem)
            {
                CookieLog.Log("----playRestMoveToPropEffect(Tile elem) -- elem == null");
                return;
            }

            // Start point is the move counter on the UI.
            Vector3 pos1 = LevelDataMapUtil.instance.m_GameSceneUI.getMoveCountPosition();
            Vector3 pos2 = elem.gameObject.transform.position;

            Vector2 pos3 = pos1;
            ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(pos3, enumParticleEffectType.EnumPSEffectType_MOVESTOPROP);

            GameObject goE = psEffectObj.getEffectGO();

            // The effect outlives its flight by 0.1 s.
            float fTime = 0.5f;
            psEffectObj.delayRemoveEffect(fTime + 0.1f);

            // The completion param is the piece's GameObject.
            LTDescr ltd = LeanTween.move(goE, pos2, fTime);
            ltd.setOnComplete(setRestMoveToPropComplete).setOnCompleteParam(elem.gameObject);
        }

        /// <summary>
        /// End of a spare-move flight. The piece is made stable and replaced in its cell by a new
        /// line piece: horizontal for values 40 to 99 of 0 to 99 (60 in 100), vertical otherwise. A
        /// sound and a creation effect follow. A null or non-tile object does nothing.
        /// </summary>
        public static void setRestMoveToPropComplete(object obj)
        {
            // The parameter should be the piece's GameObject; other types give null.
            GameObject go = obj as GameObject;
            if (null == go)
            {
                return;
            }
            // The Tile component decides whether anything happens.
            Tile elemTile = go.GetComponent(typeof(Tile)) as Tile;

            if (null != elemTile)
            {
                elemTile.m_bStableFlag = true;

                string str = string.Empty;
                str = elemTile.m_strTag;

                if (str.Length > 5)
                {
                    str = str.Substring(0, 5);
                }

                // Random.Range(0, 100) gives 0 to 99.
                int value = Random.Range(0, 100);

                string strP = string.Empty;
                bool isPropH = true;

                // Above 39 gives horizontal, so 60 chances in 100.
                if (value > 39)
                {
                    strP = "prop_H";
                }
                else
                {
                    strP = "prop_V";
                    isPropH = false;
                }

                // A new line piece, created off the board; replaceTileSrcToDes moves it into the
                // cell.
                Tile propTmp = getTileByTag(strP);
                propTmp.m_bStableFlag = true;
                // The type is set to horizontal first and switched to vertical when needed.
                propTmp.m_enumPropType = enumPROPTYPE.PropType_H;
                if( ! isPropH )
                {
                    propTmp.m_enumPropType = enumPROPTYPE.PropType_V;
                }

                // The old piece is destroyed and the new one takes its cell, row, column and dir
                // tag.
                replaceTileSrcToDes(elemTile, ref propTmp);
                AudioManager.instance.PlayRestMoveToPropSound();
                ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(propTmp, enumParticleEffectType.EnumPSEffectType_CreateProp);
                psEffectObj.delayRemoveEffect(0.5f);
            }
        }

        /// <summary>
        /// 剩余步数变成道具
        /// </summary>
        public static bool restMoveToProp()
        {
            // Converts leftover moves into line pieces after the level ends. Returns false when no
            // moves are left. Otherwise it picks distinct basic pieces not reserved by fish, up to
            // the number of moves or of free pieces, and starts a timer that converts them one by
            // one every 0.2 s.
            if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
            {
                return false;
            }

            // The TileMap fills the list with its basic pieces.
            List<Tile> allBasicTiles = new List<Tile>();
            m_tileMapInstance.getAllBasicTiles(ref allBasicTiles);
            List<int> listRandomIndexs = new List<int>();
            // Indexes 0 to Count - 2 are used, both when counting free pieces and when drawing
            // picks.
            int max = allBasicTiles.Count - 1;
            // Pieces under a fish's aim are never picked, so the picks stop at the others.
            int nEnable = 0;
            // nEnable counts free pieces in the same index range the draws use, so the loop below
            // can stop.
            for (int i = 0; i < max; ++i)
            {
                if (!isFishTargetGrid((int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * allBasicTiles[i].m_nRow + allBasicTiles[i].m_nCol)))
                {
                    ++nEnable;
                }
            }

			// Reseeds Unity's random generator from the current second, so picks differ between
			// runs.
			Random.seed = Util.GetSecondNow();

            // A do-while, so at least one draw happens.
            do
            {
                // Random.Range(0, max) gives 0 to max - 1.
                int index = Random.Range(0, max);

                // Repeat indexes are skipped, so each picked piece is distinct.
                if (!listRandomIndexs.Contains(index))
                {
                    int keyTmp = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * allBasicTiles[index].m_nRow + allBasicTiles[index].m_nCol);
                    if (!isFishTargetGrid(keyTmp))
                    {
                        listRandomIndexs.Add(index);
                    }
                }

            } while (listRandomIndexs.Count < LevelDataMapUtil.instance.m_nCurMoves && listRandomIndexs.Count < nEnable);

            // Starts the conversion chain at index 0 with a 0.2 s delay.
            m_tileMapInstance.handleMovesToPropTimer(0.2f, allBasicTiles, listRandomIndexs, 0);

            return true;
        }

        /// <summary>
        /// One step of the spare-move chain. It stops when no moves are left. Otherwise it converts
        /// the piece at randomIndexs[nIndex], adds 80 points, uses up one move, updates the
        /// counter, and schedules the next index after 0.2 s.
        /// </summary>
        public static void handleMovesToProp(List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
        {
            // The move count ends the chain.
            if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
            {
                return;
            }
            // The piece is made unstable until its conversion finishes.
            Tile elem = allBasicTiles[randomIndexs[nIndex]];
            elem.m_bStableFlag = false;
            playRestMoveToPropEffect(elem);
            // 80 points for each converted move.
            m_tileMapInstance.addScore(80);
            ++nIndex;

            // The UI counter is set from this value on the next line.
            LevelDataMapUtil.instance.m_nCurMoves--;

            LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;

            // The TileMap calls back into this method after the delay with the next index.
            m_tileMapInstance.handleMovesToPropTimer(0.2f, allBasicTiles, randomIndexs, nIndex);
        }

        /// <summary>
        /// 自动使用场上的道具
        /// </summary>
        public static bool useAutoProp()
        {
            // Fires props that are still on the board. It scans from the last sub-board row up,
            // left to right, and calls useProp on each movable prop not marked for removal,
            // resetting the stable timer. In auto-row mode it returns true after the first one.
            // Otherwise it fires them all in one call and returns false. Auto-row mode ends once a
            // scan finds none and the board has been stable for more than 0.5 s.
            TileLayer layerElem = getLayerByName("elem");
            int subBoardStartX = TileMap.GetInstance().getSubBoardStartX();
            int subBoardStartY = TileMap.GetInstance().getSubBoardStartY();
            int subBoardEndX = TileMap.GetInstance().getSubBoardEndX();
            int subBoardEndY = TileMap.GetInstance().getSubBoardEndY();

            // Bottom row first.
            for (int i = subBoardEndY - 1; i >= subBoardStartY; --i)
            {
                for (int j = subBoardStartX; j < subBoardEndX; ++j)
                {
                    int key = (int)(TileMap.GetInstance().MapSize.x * i + j);
                    Tile elem = layerElem.Tiles[key];
                    if (null == elem)
                    {
                        continue;
                    }

                    // Only pieces that can act as props.
                    if (!elem.isCanMoveProp())
                    {
                        continue;
                    }

                    if (elem.m_bIsNeedRemove)
                    {
                        continue;
                    }

                    // useProp returns at once for unstable props, so only settled ones actually
                    // fire.
                    useProp(elem);
                    m_tileMapInstance.m_bGridStableFlag = false;
                    m_tileMapInstance.m_fStableTime = 0;
                    // Auto-row mode fires one prop per call.
                    if (m_tileMapInstance.m_bAutoRowProp)
                    {
                        return true;
                    }
                }
            }
            // Reached only when the scan fired nothing in auto-row mode, or after a full scan
            // otherwise.
            if (m_tileMapInstance.m_bAutoRowProp)
            {
                if (m_tileMapInstance.m_fStableTime > 0.5f)
                {
                    m_tileMapInstance.m_bAutoRowProp = false;
                    m_tileMapInstance.m_bUseAutoPropFinished = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Score for clearing a tile: 8 by default, 6 for basic elem1 to elem6, 200 when the tag is
        /// a level goal, and 120 for goal tags containing bear. Example: a non-goal elem2 scores 6
        /// and a goal bear1 scores 120.
        /// </summary>
        public static int getScore(string strTag)
        {
            // Default for any tag not listed below.
            int score = 8;

            // Exact basic colours only; elem7 and specials keep 8.
            if (strTag == "elem1"
                || strTag == "elem2"
                || strTag == "elem3"
                || strTag == "elem4"
                || strTag == "elem5"
                || strTag == "elem6"
                )
            {
                score = 6;
            }

            // Goal status overrides the basic score.
            bool isTarget = LevelDataMapUtil.instance.isTargetType(strTag);
            if (isTarget)
            {
                score = 200;
                // Bears are goals but score less than other goals.
                if (strTag.Contains("bear"))
                {
                    score = 120;
                }
            }

            return score;
        }
    }
}
