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
			SodaPretzelUtil.markNeighbours(key, isBalloonKey);
		}
	}
}
