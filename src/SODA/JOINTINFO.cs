namespace SODA
{
    /// <summary>
    /// A cell key (row * width + col) and how many growth neighbours it has.
    /// </summary>
    public class JOINTINFO
    {
        public int nKey;
        public int nJointValue;
    }
}
