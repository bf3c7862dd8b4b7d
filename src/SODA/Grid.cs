namespace SODA
{
    /// <summary>
    /// A board cell by row and column. A value type: two grids are equal when both indices match.
    /// </summary>
    public struct Grid
    {
        public int nRow;
        public int nCol;

        public Grid(int row, int col)
        {
            nRow = row;
            nCol = col;
        }

        public static bool operator ==(Grid a, Grid b)
        {
            return a.nRow == b.nRow && a.nCol == b.nCol;
        }

        public static bool operator !=(Grid a, Grid b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Grid && this == (Grid)obj;
        }

        public override int GetHashCode()
        {
            return nRow * 397 ^ nCol;
        }
    }
}
