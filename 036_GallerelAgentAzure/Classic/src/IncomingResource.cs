/*
 * Carries a resource name together with its category name and application name as plain settable
 * strings.
 */
namespace Gallerel.Agent.Azure
{
    public class IncomingResource
    {
        public string resourceName { get; set; }

        public string categoryName { get; set; }

        public string applicationName { get; set; }
    }
}
