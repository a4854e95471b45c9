/*
 * Holds three strings naming a hosted service, its deployment and its role.
 */
namespace Gallerel.Libraries.Azure.Models
{
    public class AttachedTo
    {
        public string HostedServiceName { get; set; }

        public string DeploymentName { get; set; }

        public string RoleName { get; set; }
    }
}
