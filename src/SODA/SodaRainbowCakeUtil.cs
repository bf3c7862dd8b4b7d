using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// Rainbow cake rules. A rainbow cake is a piece on the "elem" layer that never matches, never
	/// falls and takes no hit from boosters (SodaUtil.useRemovePropInKey) nor from markTileNeedRemove:
	/// it leaves the board only here, when a group is cleared beside it. The removal pass counts it
	/// toward the rainbowcake goal.
	/// </summary>
	public class SodaRainbowCakeUtil
	{
		public static void checkRainbowCake(ref List<Tile> tiles)
		{
			TileMap map = TileMap.GetInstance();
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			int width = (int)map.MapSize.x;
			int[] rowOffsets = new int[] { 0, 0, -1, 1 };
			int[] colOffsets = new int[] { -1, 1, 0, 0 };
			for (int t = 0; t < tiles.Count; t++)
			{
				for (int i = 0; i < 4; i++)
				{
					int r = tiles[t].m_nRow + rowOffsets[i];
					int c = tiles[t].m_nCol + colOffsets[i];
					if (r < map.getSubBoardStartY() || r >= map.getSubBoardEndY() || c < map.getSubBoardStartX() || c >= map.getSubBoardEndX())
					{
						continue;
					}
					Tile cake = layerElem.Tiles[width * r + c];
					if (null != cake && cake.isRainbowCake() && !SodaUtil.isNetTileKey(width * r + c))
					{
						cake.m_bIsNeedRemove = true;
					}
				}
			}
		}
	}
}
