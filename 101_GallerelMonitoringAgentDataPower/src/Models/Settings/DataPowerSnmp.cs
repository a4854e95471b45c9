/*
 * Settings for one monitored device that SnmpConnector consumes: trap port, SNMP version,
 * communities for v1 and v2, v3 user settings, and the rules and health checks for that device.
 */
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class DataPowerSnmp
    {
        /// <summary>
        /// Skipped by JSON, so the id has to be assigned in code after the settings are loaded.
        /// </summary>
        [JsonIgnore]
        public Guid? DataPowerId { get; set; }

        public string Name { get; set; }
        public int TrapPort { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public VersionCode SnmpVersion { get; set; }

        public string ReadCommunity { get; set; }
        public string WriteCommunity { get; set; }

        public string SecurityName { get; set; }
        /// <summary>
        /// SnmpConnector treats 0 as no v3 user, 1 as authentication only, and 2 as authentication
        /// plus privacy.
        /// </summary>
        public int SecurityLevel { get; set; }
        public int AuthenticationProtocol { get; set; }
        public string AuthenticationPassword { get; set; }

        /// <summary>
        /// SnmpConnector maps 1 to DES and 4 to AES; any other value uses the default privacy
        /// provider.
        /// </summary>
        public int PrivacyProtocol { get; set; }
        public string PrivacyPassword { get; set; }

        public string ContextName { get; set; }
        /// <summary>
        /// Hex text parsed by StringToByteArray, so it must have an even number of digits.
        /// </summary>
        public string ContextEngineID { get; set; }

        public List<DataPowerNotificationRule> NotificationRules { get; set; }
        public DataPowerServiceRule Service { get; set; }
        public List<DataPowerServiceRuleSpecific> SpecificServices { get; set; }
        public DataPowerHealthCheck HealthCheck { get; set; }
    }
}
