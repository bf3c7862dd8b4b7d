namespace SODA
{
    /// <summary>
    /// Fall direction of a cell: top to bottom, bottom to top, left to right, right to left.
    /// NULL and NONE are the same "no direction" value.
    /// </summary>
    public enum enumDropDir
    {
        DropDir_NULL = 0,
        DropDir_NONE = 0,
        DropDir_TB,
        DropDir_BT,
        DropDir_LR,
        DropDir_RL,
    }
}
