/*
 * Holds the settings for one Anypoint MQ log source: the queue, dead-letter queue, organization,
 * region and host selection, plus two credential sets. UseConnectedApp chooses which credential
 * pair the HTTP client sends when it polls. ActiveConsumers sets the poll batch size.
 */
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models
{
    public class AnypointMqConfiguration : LogSourceConfig
    {
        /// <summary>
        /// The poll batch is ActiveConsumers times 10, so the default of 3 gives 30 messages per
        /// poll.
        /// </summary>
        public int ActiveConsumers { get; set; } = 3;

        // used only when UseConnectedApp == false
        public string Username { get; set; } = string.Empty;


        [Gallerel.Libraries.SettingsProtection.Protect]
        public string Password { get; set; } = string.Empty;

        public string Environment { get; set; } = string.Empty;

        public string EnvironmentId { get; set; } = string.Empty;

        public string OrganizationId { get; set; } = string.Empty;

        public string RegionId { get; set; } = string.Empty;

        public string Queue { get; set; } = string.Empty;

        public string DeadLetterQueue { get; set; } = string.Empty;

        public string ClientId { get; set; } = string.Empty;

        [Gallerel.Libraries.SettingsProtection.Protect]
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// When true, ClientId and ClientSecret are sent when polling, and Username and Password
        /// are ignored.
        /// </summary>
        public bool UseConnectedApp { get; set; } = false;

        /// <summary>
        /// Selects the eu1 regional host instead of the default one for every request.
        /// </summary>
        public bool IsEuPanel { get; set; } = false;
    }
}
