using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Pretzel rules. A pretzel is a piece on the "elem" layer that never matches; it stops a rocket's
	/// line after its cell (a lone rocket only when no net covers it) and breaks in one hit: a hit
	/// where it stands, or a piece cleared beside it (SodaUtil.markTileNeedRemove).
	/// </summary>
	public class SodaPretzelUtil
	{
		public static bool isPretzelKey(int key)
		{
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			Tile elem = layerElem.Tiles[key];
			return null != elem && elem.m_strTag.Contains("pretzel");
		}

		public static bool isNoNetPretzelKey(int key)
		{
			return isPretzelKey(key) && !SodaUtil.isNetTileKey(key);
		}

		/// <summary>
		/// A piece was cleared at key: the pretzels beside it break, unless a net shields them, as it
		/// shields neighbouring coc.
		/// </summary>
		public static void checkRemovePretzel(int key)
		{
			markNeighbours(key, isPretzelKey);
		}

		/// <summary>
		/// Marks for removal the pieces beside key, in the window in play, that isKind picks and no
		/// net covers.
		/// </summary>
		public static void markNeighbours(int key, System.Func<int, bool> isKind)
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
				if (!map.isInSubBoard(r, c))
				{
					continue;
				}
				int nKey = width * r + c;
				if (isKind(nKey) && !SodaUtil.isNetTileKey(nKey))
				{
					SodaUtil.getLayerByName("elem").Tiles[nKey].m_bIsNeedRemove = true;
				}
			}
		}
	}
}
