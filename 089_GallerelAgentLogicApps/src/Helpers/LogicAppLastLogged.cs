using System;

namespace Gallerel.Agent.LogicApps.Helpers
{
    /// <summary>
    /// Logic App last logged object
    /// </summary>
    public class LogicAppLastLogged
    {
        /// <summary>
        /// Gets or sets the Azure subscription id
        /// </summary>
        /// <value>
        /// The subscription identifier.
        /// </value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the Azure tenant id
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the Azure resource group
        /// </summary>
        /// <value>
        /// The resource group.
        /// </value>
        public string ResourceGroup { get; set; }

        /// <summary>
        /// Gets or sets the name of the logic app
        /// </summary>
        /// <value>
        /// The name of the logic app.
        /// </value>
        public string LogicApp { get; set; }

        /// <summary>
        /// Gets or sets the last logged event
        /// </summary>
        /// <value>
        /// The last logged event.
        /// </value>
        public DateTime LastLoggedEvent { get; set; }
    }
}
