/*
 * Groups the board's "elem" layer tiles into 4-connected clusters of the same kind and turns taps
 * on those clusters into removals, prop activations or prop combinations. checkTileStatus clears
 * and rebuilds the shared static m_mapTileStatus through a recursive flood fill, and the per-tile
 * m_nNeighborNo ids it writes are what isRightClick, operateClick and clickElem7 later look up. So
 * checkTileStatus must run after the board changes and before any click is handled. Plain clusters
 * are removed at once or tweened toward the tapped tile first. Clusters containing props collapse
 * onto the tapped cell, and then the two strongest props are dispatched by type to a combination
 * routine. The fish combinations fly an effect along a curve and apply a 3x3 or line blast in a
 * LeanTween completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SODA
{
	// blast util class
	public class CandyBlastUtil
	{
		/// <summary>
		/// Cluster id (from 1 upward) to the tiles in that cluster. Only checkTileStatus clears and
		/// rebuilds it. Every list is created holding its seed tile, so none is ever empty. Tiles
		/// store their id in m_nNeighborNo so a click can find its cluster in one lookup.
		/// </summary>
		public static Dictionary<int, List<Tile>> m_mapTileStatus = new Dictionary<int, List<Tile>>();
		/// <summary>
		/// Only clickElem7 sets this, and it is true only while that method's loop of
		/// SodaUtil.useProp calls runs.
		/// </summary>
		public static bool m_bUseElem7PropFlag = false;
		// candy-sort check can operate
		public static bool isCanMatchOperate()
		{
			// Returns true on the first cluster that offers a move. That is either a cluster of
			// two or more with at least one tile whose isCanMove is true, or a single-tile cluster
			// whose tile passes isCanMoveProp. An empty map (nothing grouped yet) returns false,
			// so call checkTileStatus first.
			foreach (int key in m_mapTileStatus.Keys) 
			{
				List<Tile> tiles = m_mapTileStatus[key];
				int cnt = tiles.Count;
				// match 2 or 2+
				if (cnt > 1)
				{
					for (int i = 0; i < cnt; i++)
					{
						Tile elem = tiles[i];
						if (elem != null && elem.isCanMove())
						{
							return true;
						}
					}
				}
				// prop
				else
				{
					// Index 0 cannot fail here, because every list in the map starts with its seed
					// tile.
					Tile curElem = m_mapTileStatus[key][0];
					if (curElem != null && curElem.isCanMoveProp())
					{
						return true;
					}
				}
			}
			return false;
		}
		
		// reset elem logo sprite
		public static void resetElemLogoSprite()
		{
			// Puts each plain tile back on the sprite named by its own tag and hides comb-prop
			// tips on prop tiles. This undoes the cluster-size logos set by refreshElemLogoSprite.
			// Sub-board end bounds are exclusive in this loop and in every scan below.
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();
			
			for (int col = nColStart; col < nColEnd; col++)
			{
				for (int row = nRowStart; row < nRowEnd; row++)
				{
					// Row-major cell key. For example, with MapSize.x = 9, row 2 and col 3 give
					// key 9*2+3 = 21. The same formula indexes layer.Tiles and is used in every
					// method of this class.
					int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
					Tile elem = layer.Tiles[key];
					if (elem == null) continue;
					enumPROPTYPE propType = elem.m_enumPropType;
					string strElemTag = elem.m_strTag;
					if (propType == enumPROPTYPE.PropType_NULL)
					{
						// An empty logo name means the tile never had a logo swapped in, so there
						// is nothing to restore.
						if (elem.m_strLogoElemName == string.Empty)
						{
							continue;
						}
						// The logo already matches the tag, so the renderer is left untouched to
						// avoid a redundant sprite assignment.
						if (elem.m_strLogoElemName == strElemTag)
						{
							continue;
						}
						
						elem.m_strLogoElemName = strElemTag;
						
						Sprite sprLogo = getElemLogoSprite(strElemTag);
						SpriteRenderer spr = elem.GetComponent<SpriteRenderer>();
						spr.sprite = sprLogo;
					}
					else      // comb
					{
						// Prop tiles carry no logo sprite. Only their comb tip effect is hidden.
						if (elem.m_bHasCombPropEffect)
						{
							elem.hideCombPropEffect();
						}
					}
				}
			}
		}
		
		// get elem logo sprite
		public static Sprite getElemLogoSprite(string strElemLogoName)
		{
			// A missing name yields null instead of throwing. The callers assign the result
			// straight to the renderer.
			bool bExist = LevelDataMapUtil.instance.m_dictElemLogoSprites.ContainsKey(strElemLogoName);
			if (!bExist)
			{
				return null;
			}
			return LevelDataMapUtil.instance.m_dictElemLogoSprites[strElemLogoName];
		}
		
		// reset tile status
		public static void resetTileStatus()
		{
			// Sets every tile in the sub-board back to -1, the "not yet grouped" marker that
			// checkTileStatus and markAllNeighborTiles test before claiming a tile.
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();
			
			for (int col = nColStart; col < nColEnd; col++)
			{
				for (int row = nRowStart; row < nRowEnd; row++)
				{
					int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
					Tile elem = layer.Tiles[key];
					if (elem == null) continue;
					elem.m_nNeighborNo = -1;
				}
			}
		}
		
		// check tile status
		public static void checkTileStatus()
		{
			// reset
			resetTileStatus();
			
			// The order matters. Ids are reset first, so stale ids do not stop tiles being
			// regrouped. The map is cleared next, so ids can restart at 1 without a duplicate-key
			// exception from Add.
			m_mapTileStatus.Clear();
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();
			
			int nID = 0;
			// The scan runs column by column, so ids follow that order. A tile at the sub-board's
			// first column and first row seeds cluster 1, and the flood fill pulls in all its
			// same-kind neighbours. The next tile still at -1 seeds cluster 2, and so on.
			for (int col = nColStart; col < nColEnd; col++)
			{
				for (int row = nRowStart; row < nRowEnd; row++)
				{
					int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
					Tile elem = layer.Tiles[key];
					if (elem == null) continue;
					// A tile already claimed by an earlier flood fill is skipped, so each tile
					// belongs to exactly one cluster.
					if (elem.m_nNeighborNo != -1) continue;
					// Tiles flagged for removal are not used as seeds. They stay at -1 unless a
					// neighbour's flood fill reaches them.
					if (elem.m_bIsNeedRemove)  continue;
					++nID;
					elem.m_nNeighborNo = nID;
					List<Tile> tiles = new List<Tile>();
					tiles.Add(elem);
					m_mapTileStatus.Add(nID, tiles);
					// recursion to find neighbor
					markAllNeighborTiles(ref elem);
				}
			}
			
			// Logos and comb tips depend on final cluster sizes, so they are refreshed only after
			// every cluster is complete.
			refreshElemLogoSprite();
		}
		
		// refresh elem logo sprite
		private static void refreshElemLogoSprite()
		{
			// Updates visuals per cluster. Prop clusters toggle comb-prop tips, and plain clusters
			// switch their tiles to a logo chosen from the size-based reward type. When TileMap's
			// m_bCheckUseProp5 is set, multi-prop clusters get no new tips.
			bool bHasCombProp = TileMap.GetInstance().m_bCheckUseProp5;
			// show comb prop effect
			foreach (int key in m_mapTileStatus.Keys)
			{
				List<Tile> tiles = m_mapTileStatus[key];
				int nCnt = tiles.Count;
				Tile tFirst = tiles[0];
				string strElemTag = tFirst.m_strTag;
				
				if (tFirst.m_enumPropType != enumPROPTYPE.PropType_NULL)
				{
					// A lone prop cannot combine, so any tip left from an earlier, larger cluster
					// is hidden and its flag cleared.
					if (nCnt < 2)
					{
						// prop
						if (tFirst.m_bHasCombPropEffect)
						{
							tFirst.m_bHasCombPropEffect = false;
							tFirst.hideCombPropEffect();
						}
					}
					else if (!bHasCombProp)
					{
						// Tiles already showing the tip are skipped, so showCombPropEffect runs at
						// most once per tile until the flag is cleared.
						for (int i = 0; i < nCnt; i++)
						{
							Tile tile = tiles[i];
							if (tile.m_bHasCombPropEffect)
							{
								continue;
							}
							tile.m_bHasCombPropEffect = true;
							tile.showCombPropEffect();
						}
					}
				}
				else
				{
					// Tags containing "_" or lacking "elem" are left with no logo change.
					if (strElemTag.Contains("_"))
					{
						continue;
					}
					
					if (!strElemTag.Contains("elem"))
					{
						continue;
					}
					
					string strLogoSpriteName = strElemTag;
					
					// The suffix comes from the reward type for this cluster size. For example,
					// tag "elem3" with a PropType_T reward becomes "elem3_bomb". Both PropType_V
					// and PropType_H use "_rocket", and a null reward keeps the bare tag.
					enumPROPTYPE enumRewardPropType = Util.getRewardPropType(nCnt);
					switch (enumRewardPropType)
					{
					case enumPROPTYPE.PropType_5:
						strLogoSpriteName = strElemTag + "_ufo";
						break;
					case enumPROPTYPE.PropType_T:
						strLogoSpriteName = strElemTag + "_bomb";
						break;
					case enumPROPTYPE.PropType_V:
					case enumPROPTYPE.PropType_H:
						strLogoSpriteName = strElemTag + "_rocket";
						break;
					case enumPROPTYPE.PropType_FISH:
						strLogoSpriteName = strElemTag + "_plane";
						break;
					default:
						break;
					}
					
					for (int i = 0; i < nCnt; i++)
					{
						Tile tile = tiles[i];
						// A tile that has never had a logo and earns no reward only records its
						// tag as the logo name. The renderer is not touched, so later comparisons
						// against the name work.
						if (tile.m_strLogoElemName == string.Empty && enumRewardPropType == enumPROPTYPE.PropType_NULL)
						{
							tile.m_strLogoElemName = strLogoSpriteName;
						}		
						else
						{
							// The name is compared before the sprite lookup, so an unchanged logo
							// costs no dictionary access and no renderer assignment.
							if (tile.m_strLogoElemName == strLogoSpriteName)
							{
								continue;
							}
							tile.m_strLogoElemName = strLogoSpriteName;
							Sprite sprLogo = getElemLogoSprite(strLogoSpriteName);
							SpriteRenderer spr = tile.GetComponent<SpriteRenderer>();
							spr.sprite = sprLogo;
						}
					}
				}
			}
		}
		
		// hide all comb prop tip
		public static void hideAllCombPropTipEffect()
		{
			// Hides the tip on every sub-board tile that has it, whatever its cluster.
			int nStartCol = TileMap.GetInstance().getSubBoardStartX();
			int nStartRow = TileMap.GetInstance().getSubBoardStartY();
			int nEndCol = TileMap.GetInstance().getSubBoardEndX();
			int nEndRow = TileMap.GetInstance().getSubBoardEndY();
			TileLayer layer = SodaUtil.getLayerByName("elem");
			
			// hide comb prop effect
			for (int col = nStartCol; col < nEndCol; col++)
			{
				for (int row = nStartRow; row < nEndRow; row++)
				{
					int key = (int)(TileMap.GetInstance().MapSize.x * row + col);
					Tile elem = layer.Tiles[key];
					if (elem == null) continue;
					if (elem.m_bHasCombPropEffect)
					{
						elem.hideCombPropEffect();
					}
				}
			}
		}

		// mark all neighbors
		public static void markAllNeighborTiles(ref Tile elem)
		{
			// Recursive depth-first flood fill. Each unclaimed, same-kind, non-null 4-neighbour of
			// elem takes elem's cluster id, is appended to that cluster's list, and is then
			// expanded in turn. The recursion depth can reach the size of the cluster. The ref
			// parameter is never reassigned.
			int nRow = elem.m_nRow;
			int nCol = elem.m_nCol;
			
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nStartCol = TileMap.GetInstance().getSubBoardStartX();
			int nStartRow = TileMap.GetInstance().getSubBoardStartY();
			int nEndCol = TileMap.GetInstance().getSubBoardEndX();
			int nEndRow = TileMap.GetInstance().getSubBoardEndY();
			
			// -1 marks a side that falls outside the sub-board. For example, a tile in the first
			// column (nCol == nStartCol) gets no left neighbour, and one in the last row (nEndRow
			// - 1) gets no lower one.
			int[] nNeighborKeys = new int[4]{-1,-1,-1,-1};
			if (nCol > nStartCol) 
			{
				nNeighborKeys[0] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol - 1);
			}
			if (nCol < nEndCol - 1) 
			{
				nNeighborKeys[1] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol + 1);
			}
			if (nRow > nStartRow)
			{
				nNeighborKeys[2] = (int)(TileMap.GetInstance().MapSize.x * (nRow - 1) + nCol);
			}
			if (nRow < nEndRow - 1)
			{
				nNeighborKeys[3] = (int)(TileMap.GetInstance().MapSize.x * (nRow + 1) + nCol);
			}
			
			for (int i = 0; i < 4; i++)
			{
				if (nNeighborKeys[i] == -1)
				{
					continue;
				}
				Tile neighbor = layer.Tiles[nNeighborKeys[i]];
				if (neighbor == null) continue;
				
				bool bIsSameKind = elem.isSameKind(neighbor);
				if (!bIsSameKind)
				{
					continue;
				}
				// The id is written before recursing, which stops the fill from coming back to a
				// tile it has already claimed. This is what makes the recursion terminate.
				if (neighbor.m_nNeighborNo != -1) continue;
				neighbor.m_nNeighborNo = elem.m_nNeighborNo;
				
				m_mapTileStatus[elem.m_nNeighborNo].Add(neighbor);
				markAllNeighborTiles(ref neighbor);
			}
		}

		// click right 
		public static bool isRightClick(ref Tile srcTile)
		{
			// Tells whether a tap can act. It returns false for a null tile, for a tile not yet
			// grouped (-1), and for a plain tile alone in its cluster. Any grouped prop tile
			// returns true even when alone, because it can be used by itself.
			if (srcTile == null) return false;
			
			int nNeighborNo = srcTile.m_nNeighborNo;
			if (nNeighborNo == -1) return false;
			
			List<Tile> neighborTiles = m_mapTileStatus[nNeighborNo];
			int nCnt = neighborTiles.Count;
			
			enumPROPTYPE enumSelfPropType = srcTile.m_enumPropType;
			// continue
			if (enumSelfPropType == enumPROPTYPE.PropType_NULL && nCnt < 2)
			{
				// A plain tile needs at least one same-kind neighbour to be removed.
				return false;
			}
			
			return true;
		}

		// operate click
		public static bool operateClick(ref Tile srcTile)
		{
			// "elem7" tiles follow their own rules in clickElem7 and skip the rest of this method.
			string strElemTag = srcTile.m_strTag;
			if (strElemTag == "elem7")
			{
				return clickElem7(ref srcTile);
			}
			
			int nNeighborNo = srcTile.m_nNeighborNo;
			if (nNeighborNo == -1) return false;
			
			List<Tile> neighborTiles = m_mapTileStatus[nNeighborNo];
			int nCnt = neighborTiles.Count;
			
			enumPROPTYPE enumSelfPropType = srcTile.m_enumPropType;
			if (enumSelfPropType != enumPROPTYPE.PropType_NULL)	// use prop
			{
				// A lone prop fires by itself. A prop with same-kind neighbours merges into a
				// combination at the tapped cell.
				if (nCnt == 1)
				{
					SodaUtil.useProp(srcTile);
				}
				else   // use prop comb
				{
					// jam logic
					SodaJamUtil.checkGrowJam(ref neighborTiles, true);
					// The tapped cell becomes the point the whole cluster collapses onto in
					// usePropComb.
					Grid srcGrid = new Grid(srcTile.m_nRow, srcTile.m_nCol);
					usePropComb(nNeighborNo, srcGrid);
				}
				return true;
			}
			else          // candy sort
			{
				// The checks match isRightClick: a single plain tile is not a valid move, so
				// nothing is removed.
				if (nCnt < 2) return false;
				// jam logic
				SodaJamUtil.checkGrowJam(ref neighborTiles);
				// rainbow concat grow
				SodaRainbowCakeUtil.checkRainbowCake(ref neighborTiles);
				enumPROPTYPE enumRewardPropType = Util.getRewardPropType(nCnt);
				// The reward type is stored on the tapped tile, because that cell is where any
				// earned prop belongs.
				srcTile.m_enumRewardPropType = enumRewardPropType;
				if (enumRewardPropType == enumPROPTYPE.PropType_NULL)
				{
					// No reward, so the tiles are removed at once without animation. 65535 is the
					// remove type used for ordinary cluster removal here and in removeTileChain
					// and clickElem7.
					for (int i = 0; i < nCnt; i++)
					{
						Tile neighbor = neighborTiles[i];
						neighbor.m_bStableFlag = true;
						neighbor.m_nRemoveType = 65535;
						SodaUtil.markTileNeedRemove(ref neighbor);
					}
				}
				else  // supplement
				{
					// Shared by every completion lambda in this loop. The first tile to finish
					// stage one attaches removeTileChain to its stage-two tween, and later ones
					// see the flag set and skip it. The chain is therefore removed once, and
					// before all stage-two tweens have finished.
					bool bRemoveChainFlag = false;
					Vector2 clickPos = srcTile.transform.position;
					LTDescr dStage1 = null;
					LTDescr dStage2 = null;
					for (int i = 0; i < nCnt; i++)
					{
				        if (i == 0)
						{
					       TileMap.GetInstance().delayPlayCreateItemSound(0.2f);
						}
						Tile neighbor = neighborTiles[i];
						Vector2 pos = neighbor.transform.position;
						// Each tile first moves 10% farther from the tapped tile, then snaps back
						// onto it. For example, a tile at (1,0) with the tap at (0,0) goes to
						// (1.1,0) over 0.1s, then to (0,0) over 0.2s.
						Vector2 offset = pos - clickPos;
						offset *= 1.1f;
						offset += clickPos;
						neighbor.m_bStableFlag = false;
						// Tiles that cannot move are left unstable and get no tween. If none of
						// them can move, the chain is removed at once after this loop.
						if (neighbor.isCanMove())
						{
							dStage1 = LeanTween.move(neighbor.gameObject, offset, 0.1f).setEase(LeanTweenType.easeInQuad);
							dStage1.setOnComplete(() =>
									{
										dStage2 = LeanTween.move(neighbor.gameObject, clickPos, 0.2f).setEase(LeanTweenType.easeInQuad);
										// The flag is read and then set inside the same callback,
										// so exactly one stage-two tween gets the removal.
										if (!bRemoveChainFlag)
										{
											dStage2.setOnComplete(() =>
												{
													removeTileChain(ref neighborTiles);
												});
										}
										bRemoveChainFlag = true;
									});
						}
					}
					// dStage1 stays null only when no tile could move. In that case no callback
					// would ever fire, so the chain is removed immediately.
					if (dStage1 == null)
					{
						removeTileChain(ref neighborTiles);
					}
				}
				return true;
			}
		}
		
		// remove tile chain
		public static void removeTileChain(ref List<Tile> neighborTiles)
		{
			// Marks every tile in the list for removal with the ordinary remove type and makes it
			// stable again. The caller's list is not modified.
			int nCnt = neighborTiles.Count;
			for (int i = 0; i < nCnt; i++)
			{
				Tile neighbor = neighborTiles[i];
				neighbor.m_bStableFlag = true;
				neighbor.m_nRemoveType = 65535;
				SodaUtil.markTileNeedRemove(ref neighbor);
			}
		}

		// prop comb
		public static void usePropComb(int nNeighborNo, Grid srcGrid)
		{
		    TileMap.GetInstance().delayPlayMergeItemSound(0.15f);
			// The grid index is passed as (col, row), so x is the column.
			Vector2 targetPos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(srcGrid.nCol, srcGrid.nRow));
			LTDescr sfinish = null;
			
			List<Tile> neighborTiles = m_mapTileStatus[nNeighborNo];
			int cnt = neighborTiles.Count;
			for (int i = 0; i < cnt; i++)
			{
				Tile neighbor = neighborTiles[i];
				neighbor.m_bStableFlag = false;
				// All tweens share the same 0.35s duration, so the completion handler is attached
				// only to the first tile's tween and fires once for the whole cluster.
				if (i == 0)
				{
					sfinish = LeanTween.move(neighbor.gameObject, targetPos, 0.35f);
				}
				else
				{
					LeanTween.move(neighbor.gameObject, targetPos, 0.35f);
				}
			}				
			
			// Finds the index of the highest prop enum value in the cluster. Strict > keeps the
			// earliest index on ties. This needs at least two tiles, which operateClick guarantees
			// by calling this only when nCnt > 1.
			int nMaxPropTypeIndex = 0;
			for (int i = 1; i < cnt; i++)
			{
				// find max prop index
				int nCurPropType = (int)(neighborTiles[i].m_enumPropType);
				int nMaxPropType = (int)(neighborTiles[nMaxPropTypeIndex].m_enumPropType);
				
				if (nCurPropType > nMaxPropType)
				{
					nMaxPropTypeIndex = i;
				}
			}
			
			// The second-best search must start from an index other than the maximum. Example:
			// enum values [2,5,3] give max index 1. The second index starts at 0 (value 2), and
			// index 2 (value 3) replaces it.
			int nSecondPropTypeIndex = 0;
			if (nMaxPropTypeIndex == 0)
			{
				nSecondPropTypeIndex = 1;
			}
			for (int i = 0; i < cnt; i++)
			{
				if (i == nMaxPropTypeIndex) continue;
				
				int nCurPropType = (int)(neighborTiles[i].m_enumPropType);
				int nSecondPropType = (int)(neighborTiles[nSecondPropTypeIndex].m_enumPropType);
				
				if (nCurPropType > nSecondPropType)
				{
					nSecondPropTypeIndex = i;
				}
			}
			
			Tile propTile1 = neighborTiles[nMaxPropTypeIndex];
			Tile propTile2 = neighborTiles[nSecondPropTypeIndex];
			
			// The handler re-reads the cluster by id when it fires. The map must still hold the
			// same list after 0.35s; a checkTileStatus call in between would clear it.
			sfinish.setOnComplete(() =>
							{
								// prop comb
								for (int i = 0; i < cnt; i++)
								{
									Tile neighbor = m_mapTileStatus[nNeighborNo][i];
									neighbor.m_bStableFlag = true;
									// hide comb prop tip
									if (neighbor.m_bHasCombPropEffect)
									{
										neighbor.hideCombPropEffect();
									}
									
									// Only the two chosen props survive to combine. Every other
									// tile loses its prop type and is marked for removal.
									if (i == nMaxPropTypeIndex || i == nSecondPropTypeIndex) continue;
									neighbor.m_enumPropType = enumPROPTYPE.PropType_NULL;
									neighbor.m_bIsNeedRemove = true;
									SodaUtil.markTileNeedRemove(ref neighbor);
								}
						
								// useTwoPropComb branches on propTile1's type first, so the enum
								// ordering used above decides which branch handles the pair.
								useTwoPropComb(propTile1, propTile2, srcGrid);
							});
		}
		
		// used  props 
		public static void useTwoPropComb(Tile propTile1,Tile propTile2,Grid srcGrid)
		{
			// jam bee  find prop squre
			bool bJamGrid1 = SodaJamUtil.isJamGridByTile(propTile1);
			bool bJamGrid2 = SodaJamUtil.isJamGridByTile(propTile2);
			// When exactly one of the two props stands on a jam grid, jam grows at once on the
			// other prop's cell. If both or neither are on jam, nKey stays -1 and nothing grows
			// here.
			if (bJamGrid1 || bJamGrid2)
			{
				int nKey = -1;
				if (bJamGrid1 && !bJamGrid2)
				{
					nKey = (int)(TileMap.GetInstance().MapSize.x * propTile2.m_nRow + propTile2.m_nCol);
				}
				else if (!bJamGrid1 && bJamGrid2)
				{
					nKey = (int)(TileMap.GetInstance().MapSize.x * propTile1.m_nRow + propTile1.m_nCol);
				}
				if (nKey != -1)
				{
					SodaJamUtil.delayGrowJam(nKey, 0.0f);
				}
			}
			
			enumPROPTYPE enumPropType1 = propTile1.m_enumPropType;
			enumPROPTYPE enumPropType2 = propTile2.m_enumPropType;
			
			if (bJamGrid1 || bJamGrid2)
			{
				// With jam involved, a pair that has a fish but no PropType_5 sets propTile2 to
				// grow jam and carry a bee. The fish routines read m_bJamBeeFlag and
				// m_bNeedGrowJam from their fish argument.
				bool bIsTypeFish = (enumPropType1 == enumPROPTYPE.PropType_FISH || enumPropType2 == enumPROPTYPE.PropType_FISH);
				bool bIsType5 = (enumPropType1 == enumPROPTYPE.PropType_5 || enumPropType2 == enumPROPTYPE.PropType_5);
				if (bIsTypeFish && !bIsType5)
				{
					propTile2.m_bNeedGrowJam = true;
					propTile2.m_bJamBeeFlag = true;
				} 
			}
			
			// With PropType_5 first, both props stay unstable for SodaUtil.m_fProp5Time and are
			// removed after that delay with remove type 3. Their prop types are cleared before the
			// switch, which is why the switch uses enumPropType2, captured earlier, and not the
			// tile's current field.
			if (enumPropType1 == enumPROPTYPE.PropType_5)		// prop 5
			{
				propTile1.m_bStableFlag = false;
				TileMap.GetInstance().delaySetElemStableFlag(SodaUtil.m_fProp5Time,propTile1);
				
				propTile2.m_bStableFlag = false;
				TileMap.GetInstance().delaySetElemStableFlag(SodaUtil.m_fProp5Time,propTile2);
				
				propTile1.m_nRemoveType = 3;
				propTile2.m_nRemoveType = 3;
				propTile1.m_enumPropType = enumPROPTYPE.PropType_NULL;
				propTile2.m_enumPropType = enumPROPTYPE.PropType_NULL;
				
				TileMap.GetInstance().delayRemoveElem(propTile1, SodaUtil.m_fProp5Time);
				TileMap.GetInstance().delayRemoveElem(propTile2, SodaUtil.m_fProp5Time);
				
				switch (enumPropType2)
				{
				case enumPROPTYPE.PropType_5:
					SodaUtil.two5Swap(ref propTile1,ref propTile2);
					break;
				case enumPROPTYPE.PropType_T:
					SodaUtil.UsePropComb5andT(ref propTile1,ref propTile2);
					break;
				case enumPROPTYPE.PropType_H:
				case enumPROPTYPE.PropType_V:
					SodaUtil.UsePropComb5andH(ref propTile1,ref propTile2);
					break;
				case enumPROPTYPE.PropType_FISH:
					SodaUtil.UsePropComb5andFISH(ref propTile1, ref propTile2);
					break;
				}
			}
			else if (enumPropType1 == enumPROPTYPE.PropType_T)		// self prop is T
			{
				switch (enumPropType2)
				{
				case enumPROPTYPE.PropType_T:
					SodaUtil.twoTSwap(ref propTile1, ref propTile2);
					break;
				case enumPROPTYPE.PropType_H:
				case enumPROPTYPE.PropType_V:
					SodaUtil.swap4HandT(ref propTile1, ref propTile2);
					break;
				case enumPROPTYPE.PropType_FISH:
					UsePropCombTandFISH(ref propTile1, ref propTile2);
					break;
				}
			}
			else if (enumPropType1 == enumPROPTYPE.PropType_H || enumPropType1 == enumPROPTYPE.PropType_V)		// self prop is V or H
			{
				switch (enumPropType2)
				{
				case enumPROPTYPE.PropType_H:
				case enumPROPTYPE.PropType_V:
					SodaUtil.swap4Vand4H(ref propTile1, ref propTile2);
					break;
				case enumPROPTYPE.PropType_FISH:
					if (enumPropType1 == enumPROPTYPE.PropType_H)
					{
						UsePropCombHandFISH(ref propTile1, ref propTile2);
					}
					else
					{
						UsePropCombVandFISH(ref propTile1, ref propTile2);
					}
					break;
				}
			}
			else if (enumPropType1 == enumPROPTYPE.PropType_FISH)		// self prop is FISH
			{
				switch (enumPropType2)
				{
				case enumPROPTYPE.PropType_FISH:
					// Fish plus fish passes the size of propTile1's cluster, read from the map,
					// into twoFishSwap. Type pairs not listed in these switches do nothing here.
					int nNeighborNoFish = propTile1.m_nNeighborNo;
					List<Tile> tilesFish = m_mapTileStatus[nNeighborNoFish];
					int tilesFishCnt = tilesFish.Count;
					SodaUtil.twoFishSwap(ref propTile1,ref propTile2,tilesFishCnt);
					break;
				}
			}
		}
		
		// comb prop T + fish
		public static void UsePropCombTandFISH(ref Tile propT, ref Tile propFish)
		{
			// Flies a fish effect from the fish prop to a chosen target and runs
			// setUseFishTComplete when it lands. Both prop tiles are destroyed right away, because
			// the flight animates the effect object, not the tiles. The fish's position and jam
			// flags are read before destruction.
			TileMap.GetInstance().m_bUseFishPropTime = true;
			TileMap.GetInstance().m_bGridStableFlag = false;
			
			Vector3 targetTilePos = new Vector3(0.0f, 0.0f, 0.0f);
			// fish blast
			SodaUtil.fishSelectRandomTile(ref propFish, ref targetTilePos, !propFish.m_bJamBeeFlag);
			// The source position is read after fishSelectRandomTile, which fills targetTilePos
			// through its ref argument.
			Vector3 srcPos = propFish.transform.position;
			float fDis = Vector3.Distance(srcPos, targetTilePos);
			// Flight time depends on distance, and the same value times the tween and the removal
			// of both effects, so they end together.
			float fFlyTime = SodaUtil.getFishFlyTime(fDis);
			ParticleEffectObj fx0 = ParticleEffectObj.CreateAndShow((Vector2)targetTilePos, enumParticleEffectType.EnumPSEffectType_FishSel);
			fx0.delayRemoveEffect(fFlyTime);
			ParticleEffectObj fx = ParticleEffectObj.CreateAndShow(propFish, enumParticleEffectType.EnumPSEffectType_FISHFLY_T);
			GameObject goFlyFX = fx.getEffectGO();
			fx.delayRemoveEffect(fFlyTime);
			if (propFish.m_bJamBeeFlag)
			{
				SodaJamUtil.addBeeJamToTile(fx);
			}
			LTBezierPath path = SodaUtil.getFishFlyPath(srcPos, targetTilePos);
			LTDescr finishFish = LeanTween.move(goFlyFX, path.pts, fFlyTime).setOrientToPath2d(true);
			FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO();
			fishTargetInfo.pos = targetTilePos;
			fishTargetInfo.bJamFish = propFish.m_bNeedGrowJam;
			// LeanTween hands this array to the callback as a single object, and the callback
			// unpacks element 0.
			object[] parameters = new object[1] { fishTargetInfo };
			finishFish.setOnComplete(setUseFishTComplete).setOnCompleteParam(parameters);
			propT.m_enumPropType = enumPROPTYPE.PropType_NULL;
			// The prop type is cleared first, so anything still holding the tile before
			// destruction completes sees no prop.
			UnityEngine.Object.DestroyObject(propT.gameObject);
			propFish.m_enumPropType = enumPROPTYPE.PropType_NULL;
			UnityEngine.Object.DestroyObject(propFish.gameObject);
		}
		
		// set use fish T complete
		public static void setUseFishTComplete(object obj)
		{
			// Runs when the T-fish lands. It converts the world position to a grid cell, resets
			// that fish target, plays the T effect, optionally grows jam there, then blasts the
			// 3x3 area around the cell. Finally it clears the fish-time flag and zeroes TileMap's
			// m_fStableTime.
			AudioManager.instance.PlayBombSound();
			object[] parameters = obj as object[];
			FISHTARGETINFO fishTargetInfo = parameters[0] as FISHTARGETINFO;
			Vector2 targetpos = SodaUtil.TransformPositionToGridIndex(fishTargetInfo.pos);
			int nRow = (int)targetpos.y;
			int nCol = (int)targetpos.x;
			
			// Unlike setUseFishVComplete, the grid index is not clamped here, so the key trusts
			// the landing position to lie on the board.
			int key = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
			SodaUtil.resetFishTargetGrid(key);
			
			// effect T
			Vector2 effectPos = new Vector2(fishTargetInfo.pos.x, fishTargetInfo.pos.y);
			SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_BOMBT1);
			
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();
			
			// Jam grows only when the fish carried it and SodaJamUtil allows growth on this cell.
			// The tile, if any, is flagged before the growth is scheduled.
			if (fishTargetInfo.bJamFish)
			{
				bool bRet = SodaJamUtil.isCanGrowJam(key);
				if (bRet)
				{
					Tile elem = layer.Tiles[key];
					if (elem != null)
					{
						elem.m_bNeedGrowJam = true;
					}
					SodaJamUtil.delayGrowJam(key, 0.0f);
				}
			}
			
			// check jam, prop remove logic
			SodaJamUtil.checkJamGridPropT(key, false);
			
			// blast 3x3 around target
			for (int rowOffset = -1; rowOffset <= 1; rowOffset++)
			{
				// Cells outside the sub-board are skipped. For example, a target in the first
				// column loses its left column, so only 6 of the 9 cells are blasted.
				int row = nRow + rowOffset;
				if (row < nRowStart || row > nRowEnd - 1) continue;
				for (int colOffset = -1; colOffset <= 1; colOffset++)
				{
					int col = nCol + colOffset;
					if (col < nColStart || col > nColEnd - 1) continue;
					int nKey = (int)(TileMap.GetInstance().MapSize.x * row + col);
					Tile elem = layer.Tiles[nKey];
					if (elem != null && elem.m_enumPropType == enumPROPTYPE.PropType_NULL)
					{
						elem.m_nRemoveType = 3;
					}
					// This is called for every in-bounds cell, empty or not. Plain tiles were
					// given remove type 3 just before, and prop tiles keep their own remove type.
					SodaUtil.useRemovePropInKey(nKey, true);
				}
			}
			
			// Fish time ends here, in the landing callback, rather than when the flight started.
			TileMap.GetInstance().m_bUseFishPropTime = false;
			TileMap.GetInstance().m_fStableTime = 0.0f;
		}
	
		// comb prop V + fish
		public static void UsePropCombVandFISH(ref Tile propV,ref Tile propFish)
		{
			// Same flight setup as the T-fish routine, with the vertical-line effect and
			// setUseFishVComplete as the landing callback.
			TileMap.GetInstance().m_bUseFishPropTime = true;
			TileMap.GetInstance().m_bGridStableFlag = false;
			
			Vector3 targetTilePos = new Vector3(0.0f, 0.0f, 0.0f);
			// fish blast
			SodaUtil.fishSelectRandomTile(ref propFish, ref targetTilePos,!propFish.m_bJamBeeFlag);
			Vector3 srcPos = propFish.transform.position;
			float fDis = Vector3.Distance(srcPos, targetTilePos);
			float fFlyTime = SodaUtil.getFishFlyTime(fDis);
			ParticleEffectObj fx0 = ParticleEffectObj.CreateAndShow((Vector2)targetTilePos, enumParticleEffectType.EnumPSEffectType_FishSel);
			fx0.delayRemoveEffect(fFlyTime);
			ParticleEffectObj fx = ParticleEffectObj.CreateAndShow(propFish, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
			GameObject goFlyFX = fx.getEffectGO();
			fx.delayRemoveEffect(fFlyTime);
			if (propFish.m_bJamBeeFlag)
			{
				SodaJamUtil.addBeeJamToTile(fx);
			}
			LTBezierPath path = SodaUtil.getFishFlyPath(srcPos, targetTilePos);
			LTDescr finishFish = LeanTween.move(goFlyFX, path.pts, fFlyTime).setOrientToPath2d(true);
			FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO();
			fishTargetInfo.pos = targetTilePos;
			fishTargetInfo.bJamFish = propFish.m_bNeedGrowJam;
			object[] parameters = new object[1] { fishTargetInfo };
			finishFish.setOnComplete(setUseFishVComplete).setOnCompleteParam(parameters);
			propV.m_enumPropType = enumPROPTYPE.PropType_NULL;
			UnityEngine.Object.DestroyObject(propV.gameObject);
			propFish.m_enumPropType = enumPROPTYPE.PropType_NULL;
			UnityEngine.Object.DestroyObject(propFish.gameObject);	
		}
		
		// set use fishV complete
		public static void setUseFishVComplete(object obj)
		{
			AudioManager.instance.PlayLineBlastSound();
			object[] parameters = obj as object[];
			FISHTARGETINFO fishTargetInfo = parameters[0] as FISHTARGETINFO;
			Vector2 targetpos =SodaUtil.TransformPositionToGridIndex(fishTargetInfo.pos);
			// The converted index is clamped before use, so a landing just off the board still
			// maps to a valid cell.
			targetpos = SodaUtil.ClampGridIndex(targetpos);
			int nRow = (int)targetpos.y;
			int nCol = (int)targetpos.x;
			// effect 4V
			Vector2 effectPos = new Vector2(fishTargetInfo.pos.x, fishTargetInfo.pos.y);
			SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_EFFECT4V);
			
			int key = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
			SodaUtil.resetFishTargetGrid(key);	
			
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();

			if (fishTargetInfo.bJamFish)
			{
				bool bRet = SodaJamUtil.isCanGrowJam(key);
				if (bRet)
				{
					Tile elem = layer.Tiles[key];
					if (elem != null)
					{
						elem.m_bNeedGrowJam = true;
					}
					SodaJamUtil.delayGrowJam(key, 0.0f);
				}
			}
			
			// check jam ， prop removve logic
			SodaJamUtil.checkJamGridProp4V(key);
			
			// blast line
			for (int row = nRow; row >= nRowStart; row--)
			{
				// Sweeps upward from the target row, the target included, down to nRowStart. Each
				// cell is handled before its pretzel check, so a blocking cell is itself hit.
				int nKey = (int)(TileMap.GetInstance().MapSize.x * row + nCol);
				bool bIsNoNetPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nKey);
				Tile elem = layer.Tiles[nKey];
				if (elem != null && elem.m_enumPropType == enumPROPTYPE.PropType_NULL)
				{
					elem.m_nRemoveType = 3;
				}
				SodaUtil.useRemovePropInKey(nKey, true);
				// A no-net pretzel stops the sweep only beyond the target. For example, a pretzel
				// two rows above the target ends the sweep after that row, while a pretzel on the
				// target row itself does not stop it.
				if (bIsNoNetPretzelKey)
				{
					if (row != nRow)
					{
						break;
					}
				}
			}
			
			// Sweeps downward from the row below the target to the last sub-board row. Here any
			// no-net pretzel ends the sweep right after being hit.
			for (int row = nRow + 1; row < nRowEnd; row++)
			{
				int nKey = (int)(TileMap.GetInstance().MapSize.x * row + nCol);
				bool bIsNoNetPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nKey);
				Tile elem = layer.Tiles[nKey];
				if (elem != null && elem.m_enumPropType == enumPROPTYPE.PropType_NULL)
				{
					elem.m_nRemoveType = 3;
				}
				SodaUtil.useRemovePropInKey(nKey, true);
				if (bIsNoNetPretzelKey)
				{
					break;
				}
			}
			
			// Same ending as the T landing: fish time off and stable timer reset.
			TileMap.GetInstance().m_bUseFishPropTime = false;
			TileMap.GetInstance().m_fStableTime = 0.0f;
		}
		
		// comb prop H + fish
		public static void UsePropCombHandFISH(ref Tile propH,ref Tile propFish)
		{
			// Same flight setup as the T-fish routine, with the horizontal-line effect and
			// setUseFishHComplete as the landing callback.
			TileMap.GetInstance().m_bUseFishPropTime = true;
			TileMap.GetInstance().m_bGridStableFlag = false;

			Vector3 targetTilePos = new Vector3(0.0f, 0.0f, 0.0f);
			// fish blast
			SodaUtil.fishSelectRandomTile(ref propFish, ref targetTilePos,!propFish.m_bJamBeeFlag);
			
			Vector3 srcPos = propFish.transform.position;
			
			float fDis = Vector3.Distance(srcPos, targetTilePos);
			float fFlyTime = SodaUtil.getFishFlyTime(fDis);
			ParticleEffectObj fx0 = ParticleEffectObj.CreateAndShow((Vector2)targetTilePos, enumParticleEffectType.EnumPSEffectType_FishSel);
			fx0.delayRemoveEffect(fFlyTime);
			
			ParticleEffectObj fx = ParticleEffectObj.CreateAndShow(propFish, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
			GameObject goFlyFX = fx.getEffectGO();
			fx.delayRemoveEffect(fFlyTime);
			if (propFish.m_bJamBeeFlag)
			{
				SodaJamUtil.addBeeJamToTile(fx);
			}	
			
			LTBezierPath path = SodaUtil.getFishFlyPath(srcPos, targetTilePos);
			LTDescr finishFish = LeanTween.move(goFlyFX, path.pts,fFlyTime).setOrientToPath2d(true);
			
			
			FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO();
			fishTargetInfo.pos = targetTilePos;
			fishTargetInfo.bJamFish = propFish.m_bNeedGrowJam;
			object[] parameters = new object[1] { fishTargetInfo };
			finishFish.setOnComplete(setUseFishHComplete).setOnCompleteParam(parameters);
			
			propH.m_enumPropType = enumPROPTYPE.PropType_NULL;
			UnityEngine.Object.DestroyObject(propH.gameObject);
			propFish.m_enumPropType = enumPROPTYPE.PropType_NULL;
			UnityEngine.Object.DestroyObject(propFish.gameObject);
		}
		
		// set use fish H complete
		public static void setUseFishHComplete(object obj)
		{
			// Mirror of setUseFishVComplete along the target row. Unlike that version, the grid
			// index is not clamped here.
			AudioManager.instance.PlayLineBlastSound();
			object[] parameters = obj as object[];
			FISHTARGETINFO fishTargetInfo = parameters[0] as FISHTARGETINFO;
			Vector2 targetpos =SodaUtil. TransformPositionToGridIndex(fishTargetInfo.pos);
			int nRow = (int)targetpos.y;
			int nCol = (int)targetpos.x;
			// effect 4H
			Vector2 effectPos = new Vector2(fishTargetInfo.pos.x, fishTargetInfo.pos.y);
			SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_EFFECT4H);
			
			int key = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);	
			SodaUtil.resetFishTargetGrid(key);
			
			TileLayer layer = SodaUtil.getLayerByName("elem");
			int nColStart = TileMap.GetInstance().getSubBoardStartX();
			int nRowStart = TileMap.GetInstance().getSubBoardStartY();
			int nColEnd = TileMap.GetInstance().getSubBoardEndX();
			int nRowEnd = TileMap.GetInstance().getSubBoardEndY();
			
			if (fishTargetInfo.bJamFish)
			{
				bool bRet = SodaJamUtil.isCanGrowJam(key);
				if (bRet)
				{
					Tile elem = layer.Tiles[key];
					if (elem != null)
					{
						elem.m_bNeedGrowJam = true;
					}					
					SodaJamUtil.delayGrowJam(key, 0.0f);
				}
			}
			
			// check jam,prop remove logic processing
			SodaJamUtil.checkJamGridProp4H(key);		
			
			// Sweeps left from the target column, the target included. A no-net pretzel ends the
			// sweep only when it lies beyond the target column.
			for (int col = nCol; col >= nColStart; col--)
			{
				int nKey = (int)(TileMap.GetInstance().MapSize.x * nRow + col);
				bool bIsNoNetPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nKey);
				Tile elem = layer.Tiles[nKey];
				if (elem != null && elem.m_enumPropType == enumPROPTYPE.PropType_NULL)
				{
					elem.m_nRemoveType = 3;
				}
				SodaUtil.useRemovePropInKey(nKey, true);
				if (bIsNoNetPretzelKey)
				{
					if (col != nCol)
					{
						break;
					}
				}
			}

			// Sweeps right from the column after the target, stopping just after the first no-net
			// pretzel.
			for (int col = nCol + 1; col < nColEnd; col++)
			{
				int nKey = (int)(TileMap.GetInstance().MapSize.x * nRow + col);
				bool bIsNoNetPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nKey);
				Tile elem = layer.Tiles[nKey];
				if (elem != null && elem.m_enumPropType == enumPROPTYPE.PropType_NULL)
				{
					elem.m_nRemoveType = 3;
				}
				SodaUtil.useRemovePropInKey(nKey, true);
				if (bIsNoNetPretzelKey)
				{
					break;
				}
			}
			
			TileMap.GetInstance().m_bUseFishPropTime = false;
			TileMap.GetInstance().m_fStableTime = 0.0f;
		}
		
		
		// check Horizontal
		private static bool isHorizontalNeighbors(int nNeighborNo)
		{
			// Compares the cluster's bounding-box width and height. It returns true only when the
			// column span is strictly greater. For example, tiles in columns 2 to 5 of row 3 give
			// 3 > 0, so the result is true. A plus shape spanning three rows and three columns
			// ties at 2 and 2, so the result is false.
			List<Tile> neighborTiles = m_mapTileStatus[nNeighborNo];
			
			Tile neighbor = neighborTiles[0];
			int nMinX = neighbor.m_nCol;
			int nMinY = neighbor.m_nRow;
			int nMaxX = neighbor.m_nCol;
			int nMaxY = neighbor.m_nRow;
			int nCnt = neighborTiles.Count;
			for (int i = 1; i < nCnt; i++)
			{
				neighbor = neighborTiles[i];
				if (neighbor.m_nCol < nMinX)
				{
					nMinX = neighbor.m_nCol;
				}
				if (neighbor.m_nRow < nMinY)
				{
					nMinY = neighbor.m_nRow;
				}
				if (neighbor.m_nCol > nMaxX)
				{
					nMaxX = neighbor.m_nCol;
				}
				if (neighbor.m_nRow > nMaxY)
				{
					nMaxY = neighbor.m_nRow;
				}
			}
			// A tie counts as not horizontal.
			if (nMaxX - nMinX > nMaxY - nMinY)
			{
				return true;
			}
			
			return false;
		}
		
		// click elem7
		public static bool clickElem7(ref Tile srcTile)
		{
			// "elem7" clusters need at least two tiles. The size-based reward type then decides
			// what happens. PropType_5 triggers the double prop-5 blast at the tapped tile.
			// PropType_T runs twoTSwap with the tapped tile passed twice. PropType_V or PropType_H
			// turns every tile into that prop and fires it. Any other non-null reward also turns
			// every tile into that prop and fires it, and a null reward removes the cluster
			// normally.
			int nNeighborNo = srcTile.m_nNeighborNo;
			if (nNeighborNo == -1) return false;
			
			List<Tile> neighborTiles = m_mapTileStatus[nNeighborNo];
			int nCnt = neighborTiles.Count;
			// continue
			if (nCnt < 2) 
			{
				return false;
			}
			
			// jam growth logic
			SodaJamUtil.checkGrowJam(ref neighborTiles, true);
			SodaRainbowCakeUtil.checkRainbowCake(ref neighborTiles);
			
			enumPROPTYPE enumRewardPropType = Util.getRewardPropType(nCnt);
			if (enumRewardPropType == enumPROPTYPE.PropType_5)
			{
				useTwoProp5Comb(ref srcTile);
				return true;
			}
			else if (enumRewardPropType == enumPROPTYPE.PropType_T)
			{
				// The same tile is passed as both arguments, so a single cell stands for both
				// halves of the swap.
				SodaUtil.twoTSwap(ref srcTile, ref srcTile);
				return true;
			}
			else if (enumRewardPropType == enumPROPTYPE.PropType_V || enumRewardPropType == enumPROPTYPE.PropType_H)
			{
				// A wider-than-tall cluster becomes PropType_V and a taller or square one becomes
				// PropType_H. The reward is re-picked from shape here, whatever getRewardPropType
				// returned.
				if (isHorizontalNeighbors(nNeighborNo))
				{
					enumRewardPropType = enumPROPTYPE.PropType_V;
				}
				else
				{
					enumRewardPropType = enumPROPTYPE.PropType_H;
				}
			}
			
			if (enumRewardPropType != enumPROPTYPE.PropType_NULL)
			{
				// Each tile's prop type is set before its useProp call, so every tile fires as the
				// reward prop.
				m_bUseElem7PropFlag = true;
				for (int i = 0; i < nCnt; i++)
				{
					Tile neighbor = neighborTiles[i];
					neighbor.m_enumPropType = enumRewardPropType;
					SodaUtil.useProp(neighbor);
				}
				m_bUseElem7PropFlag = false;
			}
			else
			{
				// Without a reward, the cluster is removed like a plain one. Unlike the plain path
				// in operateClick, m_bStableFlag is not set here.
				for (int i = 0; i < nCnt; i++)
				{
					Tile neighbor = neighborTiles[i];
					neighbor.m_nRemoveType = 65535;
					SodaUtil.markTileNeedRemove(ref neighbor);
				}
			}
			return true;
		}
		
        // bomb5+5
		public static void useTwoProp5Comb(ref Tile srcTile)
		{
			// Plays the sound and swap effect, marks the tapped tile for removal, and raises
			// TileMap's flags for a two-prop-5 blast. m_bSwapJamProp5 is raised only when the tile
			// stands on a jam grid.
			AudioManager.instance.PlaySuperBombSound();
			SodaUtil.useEffect(srcTile, enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5);
			SodaUtil.markTileNeedRemove(ref srcTile);
			// jam bee  find jam square
			bool bIsJamGrid = SodaJamUtil.isJamGridByTile(srcTile);
			if (bIsJamGrid)
			{
				TileMap.GetInstance().m_bSwapJamProp5 = true;
			}
			TileMap.GetInstance().m_bTwoProp5Time = true;
			// effect
			int nCntElem5 = 1;
			// The blast is handed to TileMap's timer with a 0.7s delay, a count of 1, and the
			// tapped tile's column and row.
			TileMap.GetInstance().handleProp55Timer(0.7f, nCntElem5, srcTile.m_nCol, srcTile.m_nRow);
		}
	}
}
