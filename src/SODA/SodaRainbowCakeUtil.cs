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
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			int width = (int)TileMap.GetInstance().MapSize.x;
			foreach (Tile tile in tiles)
			{
				SodaPretzelUtil.markNeighbours(width * tile.m_nRow + tile.m_nCol, delegate(int key) { return null != layerElem.Tiles[key] && layerElem.Tiles[key].isRainbowCake(); });
			}
		}
	}
}
