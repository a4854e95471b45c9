/*
 * Settings for an NFS location: host, user and group ids with a switch for using them,
 * privileged-port use, protocol version, encoding, impersonation and the time type to evaluate.
 * DefaultSettings builds an enabled location on localhost at "/", using version 3, ASCII encoding,
 * privileged ports and ids of 0. NullCheck makes sure that impersonation and its password are not
 * null.
 */
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;
using NFSLibrary.NFSClient;
using System.Collections.Generic;
using static NFSLibrary.NFSClient.NFSClient;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class NfsLocationConfiguration : BaseLocationConfiguration
    {
        public TimeEvaluationType TimeEvaluationType { get; set; }
        public string Host { get; set; }
        public bool UsePrivilegedPorts { get; set; }
        /// <summary>
        /// Copied into NfsConnectionGroup but not part of its equality.
        /// </summary>
        public bool UseIdEnabled { get; set; }
        public int GroupId { get; set; }
        public int UserId { get; set; }
        public NFSVersion Version { get; set; }
        public NfsEncoding Encoding { get; set; }       
        public Impersonation Impersonation { get; set; }

        /// <summary>
        /// UseIdEnabled is not set, so it stays false, while UsePrivilegedPorts starts true; count
        /// evaluation starts off.
        /// </summary>
        internal static NfsLocationConfiguration DefaultSettings()
        {
            return new NfsLocationConfiguration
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
                Host = Constants.Settings_Localhost,
                UsePrivilegedPorts = true,
                UserId = 0,
                GroupId = 0,
                Impersonation = Impersonation.DefaultSettings(),
                Encoding = NfsEncoding.ASCII,
                Version = NFSVersion.V3,
                TimeEvaluationType = TimeEvaluationType.Created
            };
        }

        public override void NullCheck()
        {
            base.NullCheck();

            if (Impersonation == null)
            {
                // Static factory call: the name resolves to the Impersonation type, as in
                // FolderConfiguration. There is no network credential to repair here.
                Impersonation = Impersonation.DefaultSettings();
            }
            else if (Impersonation.Password == null)
            {
                Impersonation.Password = string.Empty;
            }
        }
    }
}
