namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// How long (minutes) the request work item keeps what it read from Azure.
    /// </summary>
    public static class CachingTime
    {
        public const int Five = 5;
        public const int Fifteen = 15;
    }
}
