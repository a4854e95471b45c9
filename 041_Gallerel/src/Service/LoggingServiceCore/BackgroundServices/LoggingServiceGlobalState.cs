/*
 * Carries state injected into the sync job: a first-sync flag, an API key that starts empty, and a
 * yield flag whose volatile field shows each thread the latest write.
 */
namespace Gallerel.Service.LoggingServiceCore.BackgroundServices
{
    public class LoggingServiceGlobalState
    {
        private volatile bool _yieldToMaintenanceRequested;

        public bool HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime { get; set; }

        public bool YieldToMaintenanceRequested
        {
            get => _yieldToMaintenanceRequested;
            set => _yieldToMaintenanceRequested = value;
        }

        public string XApiKey { get; set; } = string.Empty;
    }
}
