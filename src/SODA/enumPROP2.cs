namespace SODA
{
    /// <summary>
    /// Random booster kind, drawn as Random.Range(1, 6).
    /// </summary>
    public enum enumPROP2
    {
        E_P2_FISH = 1,
        E_P2_V = 2,
        E_P2_H = 3,
        E_P2_T = 4,
        E_P2_5 = 5,
    }
}
