/*
 * Mirrors the contents of Settings.json. RefreshToLatestVersion migrates it by Version, from "1.0"
 * to "1.1" to "1.2". UpdateServiceSettingsFromModel copies it into the running settings and shares
 * the ActiveMQ and IBMMQs objects by reference.
 */
using System.Collections.Generic;

namespace Gallerel.Service.CloudLoggerService.Models.Settings
{
    public class SettingsModel
    {
        public string Customer { get; set; }

        public string Environment { get; set; }

        public bool Debug { get; set; }

        public string Version { get; set; }

        public string ConnectionString { get; set; }

        public int LogAgentValueId { get; set; }

        public int EndPointTypeId { get; set; }

        public string OriginalMessageTypeName { get; set; }

        public bool AdjustUnspecifiedLogDateTimeToUtc { get; set; }

        public ActiveMQSettings ActiveMQ { get; set; }

        public List<IBMMQ> IBMMQs { get; set; }
    }
}
