/*
 * Both builders derive one control-plane root from Address and add the API's own path to it. When
 * Address is blank they pass null as the API base and leave the manager's other addresses alone. A
 * proxy credential is built only when a proxy user name is given, and it is passed the same way to
 * both managers.
 */
using System.Net;
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.MonitoringAgent.Mule.Models.Settings;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// Builds the Anypoint connection managers of one organization and environment from its
    /// settings: sign-in, proxy, and the control plane at Address when it is set (else the Anypoint
    /// default the IsEUPanel flag picks).
    /// </summary>
    internal static class AnypointConnections
    {
        internal static HybridConnectionManager Hybrid(Mule4Object mule, AnypointEnvironment environment)
        {
            // The root is computed once and reused for the API base, the accounts address and the
            // monitoring address, so all three share one host.
            var root = ControlPlane(mule);
            var manager = new HybridConnectionManager(mule.UserName, mule.Password, mule.OrganizationId, environment.EnvironmentId,
                root == null ? null : root + "hybrid/api/v1/", environment.Environment, mule.IsEUPanel, mule.UseProxy, mule.ProxyUri, mule.ProxyPort,
                ProxyCredential(mule), mule.UseConnectedAppsAuth);

            // With a custom root, the accounts base and the monitoring query address move to it as
            // well. The monitoring address already holds this organization and environment, so
            // monitoring requests add only their query after it.
            if (root != null)
            {
                manager.AccountsBaseUri = root;
                manager._baseMonitoringUri = $"{root}monitoring/query/api/v1/organizations/{mule.OrganizationId}/environments/{environment.EnvironmentId}/";
            }

            return manager;
        }

        internal static CloudHubConnectionManager CloudHub(Mule4Object mule, AnypointEnvironment environment)
        {
            var root = ControlPlane(mule);
            // Only the accounts base is overridden here, through the initializer once the
            // constructor has run; no monitoring address is set for CloudHub.
            return new CloudHubConnectionManager(mule.UserName, mule.Password, mule.OrganizationId, environment.EnvironmentId,
                root == null ? null : root + "cloudhub/api/v2/", environment.Environment, mule.IsEUPanel, mule.UseProxy, mule.ProxyUri, mule.ProxyPort,
                ProxyCredential(mule), mule.UseConnectedAppsAuth)
            {
                AccountsBaseUri = root
            };
        }

        /// <summary>
        /// Returns null for a null, empty or whitespace Address. Otherwise trailing slashes
        /// collapse to exactly one, so "a//" and "a" both give "a/", and the paths the callers
        /// append never begin with a slash.
        /// </summary>
        private static string ControlPlane(Mule4Object mule)
        {
            return string.IsNullOrWhiteSpace(mule.Address) ? null : mule.Address.TrimEnd('/') + "/";
        }

        /// <summary>
        /// No credential when the proxy user name is null or empty, whatever the password. A
        /// whitespace-only name still yields a credential.
        /// </summary>
        private static ICredentials ProxyCredential(Mule4Object mule)
        {
            return string.IsNullOrEmpty(mule.ProxyUsername) ? null : new NetworkCredential(mule.ProxyUsername, mule.ProxyPassword);
        }
    }
}
