using System.Collections.Generic;
using Flurl;

using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.Tenants;

namespace Gallerel.Libraries.Azure.Managers
{
    /// <summary>
    /// Tenant Manager
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Azure.Managers.Base._BaseResourceManager" />
    public class TenantManager : _BaseResourceManager
    {
        /// <summary>
        /// Used to receive list of tenants.
        /// </summary>
        /// <param name="azureConnectionManager">The azure connection manager.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        public TenantManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId, null, null)
        {
        }

        /// <summary>
        /// Get all tenants that the current subscription has access to.
        /// </summary>
        /// <returns></returns>
        public List<Tenant> GetAll()
        {
            // The path is account-wide and uses no subscription, so the result depends only on the
            // credentials behind the connection, not on the subscriptionId passed in.
            return GetList<Tenant>($"tenants", apiVersion: ApiVersion.V_2020_01_01);
        }
    }
}
