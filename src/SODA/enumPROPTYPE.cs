namespace SODA
{
    /// <summary>
    /// Booster kind of a piece. NONE and NULL are the same "no booster" value; the order
    /// FISH &lt; V, H &lt; T &lt; 5 is the strength order that combos compare.
    /// </summary>
    public enum enumPROPTYPE
    {
        PropType_NULL = 0,
        PropType_NONE = 0,
        PropType_FISH = 1,
        PropType_V = 2,
        PropType_H = 3,
        PropType_T = 4,
        PropType_5 = 5,
    }
}
