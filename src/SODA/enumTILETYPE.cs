namespace SODA
{
    /// <summary>
    /// What a fish aims at.
    /// </summary>
    public enum enumTILETYPE
    {
        TileType_NULL = 0,
        TileType_ELEM,
        TileType_NET,
        TileType_NETTERRAIN,
        TileType_COC,
        TileType_COOKIE,
        TileType_ICE,
        TileType_TRANCE,
        TileType_BUBBLE,
    }
}
