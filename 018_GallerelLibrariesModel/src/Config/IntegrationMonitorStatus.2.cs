/*
 * Pairs an integration and a message view id with an optional monitor status code, where null
 * means unset.
 */
namespace Gallerel.Libraries.Model.Config
{
    public class IntegrationMonitorStatus
    {
        public IntegrationMonitorStatus()
        {
        }

        public int IntegrationId { get; set; }

        public int MessageViewId { get; set; }

        public MonitorStatusCode? StatusCode { get; set; }
    }
}
