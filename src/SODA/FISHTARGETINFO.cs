using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Where a flying fish lands, and whether it carries jam.
    /// </summary>
    public class FISHTARGETINFO
    {
        public Vector3 pos;
        public bool bJamFish;
    }
}
