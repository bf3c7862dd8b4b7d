namespace SODA
{
    /// <summary>
    /// A diagonal slide from startGrid to endGrid, kept in TileMap.m_acrossVector so that two pieces
    /// do not slide into one cell.
    /// </summary>
    public class Across
    {
        public Grid startGrid;
        public Grid endGrid;
    }
}
