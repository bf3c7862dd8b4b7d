using UnityEngine;
using SODA;

public partial class LevelDataMapUtil : MonoBehaviour
{
	/// <summary>
	/// Start and end map positions of the multi-nut big-board preview scroll. The scroll ends on the
	/// 9x9 window where play begins (m_gridSubBoardStart, which the preview leaves as it is) and
	/// starts on the window at the other end of the map, in the same columns. A window is centred
	/// on the origin, as the single-nut scroll and IsInTileMap's big-board bounds place it: on a
	/// 20-tall, 9-wide map the scroll runs from y=-5.5 (rows 11..19) to y=5.5 (rows 0..8).
	/// </summary>
	private void getPreviewOrderPos(out Vector3 pos1, out Vector3 pos2)
	{
		int totalMapWidth = m_curTileMap.m_nTotalMapWidth;
		int totalMapHeight = m_curTileMap.m_nTotalMapHeight;
		Grid gridEnd = m_curTileMap.m_gridSubBoardStart;
		int nStartRow = totalMapHeight - 9 - gridEnd.nRow;

		float x = totalMapWidth / 2.0f - (gridEnd.nCol + 4) - 0.5f;
		pos1 = new Vector3 (x, totalMapHeight / 2.0f - (nStartRow + 4) - 0.5f, 0.0f);
		pos2 = new Vector3 (x, totalMapHeight / 2.0f - (gridEnd.nRow + 4) - 0.5f, 0.0f);
	}
}
