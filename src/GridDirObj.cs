using UnityEngine;

/// <summary>
/// The board's drop-direction tip; LevelDataMapUtil adds it when Util.isNeedDirTip asks for it. No
/// member of it is used.
/// </summary>
public class GridDirObj : MonoBehaviour
{
}
