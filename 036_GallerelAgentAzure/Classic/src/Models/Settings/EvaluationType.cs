namespace Gallerel.Agent.Azure.Models.Settings
{
    /// <summary>
    /// EvaluationType for Alarm Levels.
    /// </summary>
    public enum EvaluationType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,
        /// <summary>
        /// Fixed Value.
        /// </summary>
        Fixed,

        /// <summary>
        /// Percent from StartTime.
        /// </summary>
        Percent,

        /// <summary>
        /// Comes First (A or B)
        /// </summary>
        ComesFirst
    }
}
