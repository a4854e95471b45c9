using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.AnypointMQ.Models.Settings
{
    /// <summary>
    /// Settings for one monitored AnypointMQ connection, with time limits inherited from
    /// QuotaTimeLimit. None of the lists are created here, so ExcludeFilters, ExcludedQueues and
    /// SpecificQueues stay null unless they are assigned, and code that reads them must handle null
    /// as well as empty. The password is held as a ProtectedString rather than plain text, and the
    /// username sits beside it for use when the connected-applications method is not chosen.
    /// </summary>
    public class AnypointMQConfiguration : QuotaTimeLimit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnypointMQConfiguration"/> class.
        /// </summary>
        public AnypointMQConfiguration()
        {
            // A configuration made through this constructor is active by default, so only an
            // explicit false turns it off.
            Enabled = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnypointMQConfiguration"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Is it an EU Panel URI.
        /// </summary>
        /// <value>
        ///    <c>true</c> if the EU panel is used; otherwise, <c>false</c>.
        /// </value>
        public bool IsEuPanel { get; set; }
        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        public string Environment { get; set; }
        /// <summary>
        /// Gets or sets the environment identifier.
        /// </summary>
        public string EnvironmentId { get; set; }

        /// <summary>
        /// Gets or sets the organization identifier.
        /// </summary>
        public string OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets the region identifier.
        /// </summary>
        public string RegionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the agent should use ConnectedApplications Authentication method.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use ConnectedApplications authentication method]; otherwise, <c>false</c>.
        /// </value>
        public bool UseConnectedAppsAuth { get; set; }

        /// <summary>
        /// Gets or sets the excluded filters.
        /// </summary>
        /// <value>
        /// The excluded filters.
        /// </value>
        public List<ExcludeFilter> ExcludeFilters { get; set; }

        /// <summary>
        /// Gets or sets the excluded queues.
        /// </summary>
        /// <value>
        /// The excluded queues.
        /// </value>
        public List<ExcludeName> ExcludedQueues { get; set; }


        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The wrapped secret.</value>
        public ProtectedString Password { get; set; }

        /// <summary>
        /// Gets or sets the specific queues.
        /// </summary>
        /// <value>The specific queues.</value>
        public List<SpecificQueue> SpecificQueues { get; set; }
    }

}
