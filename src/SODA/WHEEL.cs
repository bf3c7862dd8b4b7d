using System.Collections.Generic;

namespace SODA
{
    /// <summary>
    /// A wheel's cells: [0] origin, [1] left, [2] top, [3] bottom.
    /// </summary>
    public class WHEEL
    {
        public List<Grid> useGrids = new List<Grid>();
    }
}
