/*
 * Holds a database's backup state and two text forms of the last backup time for display.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    public class BackupState
    {
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public string LastBackup
        {
            get
            {
                // A missing or minimum time shows as an empty string; otherwise the text ends in a
                // literal Z whatever the value's Kind.
                if (LastBackupDateTime == null || LastBackupDateTime == DateTime.MinValue)
                    return "";

                return ((DateTime)LastBackupDateTime).ToString("yyyy-MM-dd HH:mm:ss.fffZ");
            }
        }

        public string LastBackupTimeUTC
        {
            get
            {
                if (LastBackupDateTime == null || LastBackupDateTime == DateTime.MinValue)
                    return "";

                // Uses the culture's default date format after the UTC prefix.
                return string.Format("UTC: {0}", LastBackupDateTime);
            }
        }

        public DateTime? LastBackupDateTime { get; set; }
        public short? TimeZone { get; set; }



    }
}
