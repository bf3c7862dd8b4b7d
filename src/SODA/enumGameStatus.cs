namespace SODA
{
    /// <summary>
    /// State of play: STATUS_NULL until the goals are shown, STATUS_RUNNING while the player plays,
    /// STATUS_OVER_MICERUNAWAY when a gingerman escapes.
    /// </summary>
    public enum enumGameStatus
    {
        STATUS_NULL = 0,
        STATUS_RUNNING,
        STATUS_OVER_MICERUNAWAY,
    }
}
