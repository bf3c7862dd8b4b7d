using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Balloon rules. A balloon is a piece on the "elem" layer that never matches and keeps pieces from
	/// falling into its cell; it pops in one hit: a hit where it stands, or a piece of a cleared group
	/// beside it (SodaUtil.markTileNeedRemove). The removal pass counts it toward the balloon goal.
	/// </summary>
	public class SodaBalloonUtil
	{
		public static bool isBalloonKey(int key)
		{
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			Tile elem = layerElem.Tiles[key];
			return null != elem && elem.m_strTag.Contains("balloon");
		}

		/// <summary>
		/// A piece was cleared at key: the balloons beside it pop, unless a net shields them, as it
		/// shields neighbouring coc.
		/// </summary>
		public static void checkRemoveBalloon(int key)
		{
			TileMap map = TileMap.GetInstance();
			int width = (int)map.MapSize.x;
			int row = key / width;
			int col = key % width;
			int[] rowOffsets = new int[] { 0, 0, -1, 1 };
			int[] colOffsets = new int[] { -1, 1, 0, 0 };
			for (int i = 0; i < 4; i++)
			{
				int r = row + rowOffsets[i];
				int c = col + colOffsets[i];
				if (r < map.getSubBoardStartY() || r >= map.getSubBoardEndY() || c < map.getSubBoardStartX() || c >= map.getSubBoardEndX())
				{
					continue;
				}
				int nKey = width * r + c;
				if (isBalloonKey(nKey) && !SodaUtil.isNetTileKey(nKey))
				{
					SodaUtil.getLayerByName("elem").Tiles[nKey].m_bIsNeedRemove = true;
				}
			}
		}
	}
}
