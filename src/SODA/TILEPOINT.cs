using UnityEngine;

namespace SODA
{
    /// <summary>
    /// A position handed to a tween's completion callback.
    /// </summary>
    public class TILEPOINT
    {
        public Vector3 pos;
    }
}
