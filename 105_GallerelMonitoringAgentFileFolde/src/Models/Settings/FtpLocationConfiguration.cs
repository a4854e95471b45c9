/*
 * Settings for an FTP location on a host, adding credentials, FluentFTP encryption and data
 * connection modes, and a time zone to the host location settings. NullCheck fills a blank time
 * zone with "local" and replaces a null password with an empty one. DefaultSettings builds an
 * enabled location on localhost, port 21, rooted at "/".
 */
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;

using FluentFTP;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using Gallerel.Libraries.Models.Generic.Base.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class FtpLocationConfiguration : BaseHostLocationConfiguration
    {
        public string Username { get; set; }

        public ProtectedString Password { get; set; }

        public FtpEncryptionMode EncryptionMode { get; set; }

        public FtpDataConnectionType ConnectionMode { get; set; }

        public string TimeZone { get; set; }

        public override void NullCheck()
        {
            base.NullCheck();

            // Whitespace-only text counts as blank, so a time zone of "  " also becomes "local".
            if (string.IsNullOrWhiteSpace(TimeZone))
            {
                TimeZone = Constants.Settings_TimeZoneLocal;
            }

            // The empty string reaches the ProtectedString property through its implicit
            // conversion from string.
            if (Password == null)
            {
                Password = string.Empty;
            }
        }
        internal static FtpLocationConfiguration DefaultSettings()
        {
            // Unlike the folder defaults, count evaluation starts off here. The encryption and
            // connection modes are not set, so they take their enums' zero values.
            return new FtpLocationConfiguration
            {
                ApplicationId = 0,
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                WarningTimeSpan = "00:10:00",
                ErrorTimeSpan = "00:20:00",

                Filter = string.Empty,
                Folder = "/",
                IncludeChildFolders = false,
                ExcludeChildFolders = new List<ExcludeChildFolder>(),
                ExcludeChildFoldersByRegEx = new List<ExcludeChildFolderRegEx>(),

                CountEvaluationEnabled = false,
                ErrorCount = 1000,
                WarningCount = 500,

                FilterSizeEnabled = false,
                FilterSizeMax = 1024 * 1024,
                FilterSizeMin = 0,

                SchedulingEnabled = false,
                SchedulingIntervals = new List<ScheduleInterval>(),
                TimeZone = Constants.Settings_TimeZoneLocal,
                Host = Constants.Settings_Localhost,
                Port = 21,
                Username = string.Empty,
                Password = string.Empty
            };
        }
    }
}
