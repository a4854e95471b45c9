/*
 * Pairs a resource id with its current and previous monitor status codes.
 */
namespace Gallerel.Libraries.Model.Config
{
    public class ResourceStatus
    {
        public int ResourceId { get; set; }

        public MonitorStatusCode StatusCode { get; set; }

        public MonitorStatusCode PreviousStatusCode { get; set; }
    }
}
