namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// The direction of the end point.
    /// </summary>
    public enum LogEventEndPointDirectionDto
    {
        /// <summary>
        /// Negative values mark a direction that is absent or not yet known. The non-negative
        /// values are the real directions.
        /// </summary>
        None = -2,

        Unknown = -1,

        Receive = 0,

        Send = 1,

        TwoWayReceive = 10,

        TwoWaySend = 11
    }
}
