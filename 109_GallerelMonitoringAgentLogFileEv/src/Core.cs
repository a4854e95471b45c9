/*
 * Upgrades a deserialized settings model in place to the 1.1 schema and returns the same instance.
 * Null lists are first replaced with empty ones. A model marked 1.0 is then relabelled 1.1, and
 * every log file event gets default file time filter values.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic;
using log4net;
using log4net.Repository.Hierarchy;
using Gallerel.MonitoringAgent.LogFileEvents.Helpers;
using Gallerel.MonitoringAgent.LogFileEvents.Models;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;
using Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.LogFileEvents
{
    public class Core
    {
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // 1.0 to 1.1
            if (settingsModel.Applications == null)
                settingsModel.Applications = new List<Application>();

            if (settingsModel.LogFileEvents == null)
                settingsModel.LogFileEvents = new List<LogFileEvent>();

            if (settingsModel.LogFileContents == null)
                settingsModel.LogFileContents = new List<LogFileContent>();

            // Runs only for a model marked 1.0, so calling this again on an upgraded model changes
            // nothing beyond the null checks.
            if (Strings.Compare(settingsModel.Version, "1.0", true))
            {
                settingsModel.Version = "1.1";

                // Cannot throw on a null list because LogFileEvents was made non-null above;
                // values already set on each event are overwritten.
                foreach (var l in settingsModel.LogFileEvents)
                {
                    l.IncludeFileByTime = IncludeFileByTime.Modified;
                    // One day, written in TimeSpan's d.hh:mm:ss form.
                    l.IncludeFileTimeSpan = "1.00:00:00";
                }
            }

            return settingsModel;

        }
    }
}
