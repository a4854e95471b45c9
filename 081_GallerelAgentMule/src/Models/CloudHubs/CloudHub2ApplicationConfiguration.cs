/*
 * Configuration wrapper that holds only the agent application properties object.
 */
namespace Gallerel.Agent.Mule.Models.CloudHubs {
    public class CloudHub2ApplicationConfiguration {
        public CloudHub2MuleAgentAppProps MuleAgentAppProperies {
            get; set;
        }
    }
}
