using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a <see cref="Gallerel.Libraries.Models.Generic.IMonitorAgent"></see> that will report back.
    /// </summary>
    [Serializable]
    public class MonitorAgent : MonitorItem, ITaggable
    {
        public List<Tag> Tags { get; set; }

        /// <summary>
        /// Represents the unique id of MonitorAgent object in the config database
        /// </summary>
        public Int32? MonitorAgentId { get; set; }
        /// <summary>
        /// Represents a <see cref="Guid"/> Unique Id
        /// </summary>
        public Guid UniqueId { get; set; }

        /// <summary>
        /// GetField the ReturnType of <see cref="Gallerel.Libraries.Models.Generic.EnterpriseService"></see> config connection
        /// </summary>
        public ConnectionType ConnectionType
        {
            // Derived on every read and never stored, so it follows AuthenticationKey as it
            // changes.
            get
            {
                // A key containing "SharedAccessKeyName" in any letter case selects the relay
                // connection; with authentication on, a null key throws here.
                if (AuthenticationEnabled && AuthenticationKey.IndexOf("SharedAccessKeyName", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return ConnectionType.ServiceBusRelay;

                // Authentication off, or a key without that marker, gives the default connection.
                return ConnectionType.Default;
            }
        }

        /// <summary>
        /// Indiciates if the monitor is using authentication
        /// </summary>
        public bool AuthenticationEnabled { get; set; }

        /// <summary>
        /// GetField the Authentication key to be used.
        /// </summary>
        public string AuthenticationKey { get; set; }

        /// <summary>
        /// The Timeout in seconds.
        /// </summary>
        public Int32? Timeout { get; set; }

        /// <summary>
        /// The RetryCount
        /// </summary>
        public Int32? RetryCount { get; set; }

        /// <summary>
        /// The RetryInterval
        /// </summary>
        public Int32? RetryInterval { get; set; }

        /// <summary>
        /// Indicates if the Nodinte is still alive
        /// </summary>
        public bool IsAlive { get; set; }
        /// <summary>
        /// GetField last ping date
        /// </summary>
        public DateTime LastPing { get; set; }

        /// <summary>
        /// GetField the ServiceURL
        /// </summary>
        public string ServiceURL { get; set; }

        /// <summary>
        /// The Polling Interval (E.g. Sleep mode). Minimum value is 30 seconds.
        /// </summary>
        [Range(30, Int32.MaxValue)]
        public Int32 PollingInterval { get; set; }


        /// <summary>
        /// The Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Environment - Test or Production
        /// </summary>
        public string Environment { get; set; }

        /// <summary>
        /// Version of Monitor
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Monitor Agent Type
        /// </summary>
        public string AgentType { get; set; }
        /// <summary>
        /// Indicator indication if the MonitorAgent are supporting Metrics
        /// </summary>
        public bool IsSupportingMetrics { get; set; }
        /// <summary>
        /// Indicator indication if the MonitorAgent are supporting Dynamic Values
        /// </summary>
        public bool IsSupportingDynamicValues { get; set; }
        /// <summary>
        /// GetField last status messages
        /// </summary>
        public string LogText { get; set; }
        /// <summary>
        /// Install path for the Monitor
        /// </summary>
        public string? InstallationPath { get; set; }

        /// <summary>
        /// GetField or set the Applications.
        /// </summary>
        /// <value>
        /// The Applications.
        /// </value>
        public List<Application> Applications { get; set; }
        /// <summary>
        /// GetField or set the Categories.
        /// </summary>
        /// <value>
        /// The Categories.
        /// </value>
        public List<Category> Categories { get; set; }
        /// <summary>
        /// GetField or set the Resources.
        /// </summary>
        /// <value>
        /// The Resources.
        /// </value>
        public List<Resource> Resources { get; set; }

        /// <summary>
        /// Configuration backups of the MonitorAgent.
        /// </summary>
        public List<MonitorAgentConfigurationBackup>? ConfigurationBackups { get; set; }


        /// <summary>
        /// GetField the ConfigItemTypes
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Fixes this type's identity for the config item handling in the base class.
            return ConfigItemTypes.MonitorAgent;
        }
    }
}
