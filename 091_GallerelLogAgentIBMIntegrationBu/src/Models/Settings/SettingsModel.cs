/*
 * Plain settings holder for the environment, debug flag, version and queue source list, with no
 * logic of its own.
 */
using System.Collections.Generic;

namespace Gallerel.LogAgent.IBMIntegrationBus.Models.Settings
{
    public class SettingsModel
    {
        public string Environment { get; set; }

        public bool Debug { get; set; }

        public string Version { get; set; }

        public List<WmqSource> WmqSources { get; set; }
    }
}
