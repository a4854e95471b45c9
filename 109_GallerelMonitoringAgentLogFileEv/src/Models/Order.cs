namespace Gallerel.MonitoringAgent.LogFileEvents.Models
{
    /// <summary>
    /// Sort direction for listings.
    /// </summary>
    public enum Order
    {
        ASC,
        DESC
    }
}
