/*
 * Agent application properties, carrying only the application name as a string.
 */
namespace Gallerel.Agent.Mule.Models.CloudHubs {
    public class CloudHub2MuleAgentAppProps {
        public string ApplicationName {
            get; set;
        }
    }
}
