using UnityEngine;
using SODA;

public partial class LevelDataMapUtil : MonoBehaviour
{
	/// <summary>
	/// Start and end map positions of the multi-nut big-board preview scroll. The scroll ends on the
	/// 9x9 window where play begins, the one that holds the followed nut (the lowest), and starts on
	/// the window at the other end of the map, in the same columns.
	/// </summary>
	private void getPreviewOrderPos(out Vector3 pos1, out Vector3 pos2)
	{
		m_curTileMap.m_followNutTile = getFollowNutTile ();
		Grid gridEnd = m_curTileMap.getNutWindowStart ();
		m_curTileMap.m_gridSubBoardStart = gridEnd;
		pos1 = m_curTileMap.getWindowPos (new Grid (m_curTileMap.m_nTotalMapHeight - 9 - gridEnd.nRow, gridEnd.nCol));
		pos2 = m_curTileMap.getWindowPos (gridEnd);
	}
}
