/*
 * Raises a resource's status code without ever lowering it, comparing enum values, and returns the
 * same resource so calls can be chained.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.Database.Extensions
{
    public static class ResourceStatusCodeExtensions
    {
        public static Resource RaiseStatusCode(this Resource resource, ResourceStatusCode newResourceStatusCode)
        {
            if (resource.StatusCode < newResourceStatusCode)
            {
                resource.StatusCode = newResourceStatusCode;
            }

            return resource;
        }

        public static Resource RaiseStatusCode(this Resource resource, ResourceStatusCode newResourceStatusCode, string logText)
        {
            // The log text is replaced only when the status actually rises, so text from a worse
            // earlier status is kept.
            if (resource.StatusCode < newResourceStatusCode)
            {
                resource.StatusCode = newResourceStatusCode;
                resource.LogText = logText;
            }

            return resource;
        }
    }
}
