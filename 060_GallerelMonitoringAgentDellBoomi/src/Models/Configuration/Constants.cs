/*
 * Collects shared constants: a Boomi date-time format string, help texts for configuration fields,
 * validation and status messages, and an item count. The format writes a literal Z and no offset,
 * so values need to be in UTC before formatting. For example, 14:30:05 UTC prints its time part as
 * T14:30:05Z.
 */
using System;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration
{
    /// <summary>
    /// The constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The boomi datetime format.
        /// </summary>
        public const string BOOMIDATETIMEFORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// The example 7.12:30:59 reads as 7 days, 12 hours, 30 minutes and 59 seconds, the
        /// d.hh:mm:ss layout that TimeSpan uses.
        /// </summary>
        public const string WarningTimeSpanDescription = "The longest allowed time span for a specific process to be In Process status before a warning arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";
        public const string errorTimeSpanDescription = "The longest allowed time span for a specific process to be In Process status before an error arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";
        public const string maxLookbackDaysDescription = "The maximum number of days to look back for process execution records. The recommended values is 7 days, max value is 30 days";

        public const string AccountId_Error = "Account id must not be empty";

        public const string BoomiErrorMessaeg = "Failed to get Boomi resources. Please check the Diagnostics file for further details.";

        /// <summary>
        /// Status messages for failed executions, for error-prone processes, and for executions
        /// that ran past the error or warning time span of TimeSpanThreshold.
        /// </summary>
        public const string FAILED_EXECUTIONS_FOUND = "Failed execution records found";
        public const string ERROR_PRONE_PROCESS = "The process is error-prone, experiencing more failed executions than the permitted number of retries";
        public const string EXECUTIONS_EXCEEDED_ERRORTIMESPAN = "Found executions that exceeded the Error Time Span";
        public const string EXECUTIONS_EXCEEDED_WARNINGTIMESPAN = "Found executions that exceeded the Warning Time Span";

        public const string Purge_History_After_X_Days_Description = "Sets the number of days following a process execution that the purging of logs, processed documents, and temporary data occurs. The number of days is calculated based on the time that a file was most recently modified; it is not based on the actual day on which the file was modified. You should never set your purge history to a value that is less than the longest amount of time that you expect a process to run successfully. However, any value that is specified can remove current files if a process runs longer than expected";

        /// <summary>
        /// Help text stating that zero or a negative value disables forced restarts. It fits the
        /// integer ForceRestartTime in MoleculeCluster and the string one in AtomEditViewModel.
        /// </summary>
        public const string Force_Restart_After_X_Minutes_Description = "After you make changes to your Atom, your Atom must restart itself before the changes take effect. Your Atom will not restart itself while processes are running. While it waits for the processes to finish, it does not start any more processes.You can specify the number of minutes that the platform will wait for the processes to finish before it forces the Atom to restart.If the processes have not completed in that number of minutes, the processes will be aborted, and the Atom will restart.An integer less than or equal to 0 disables forced restarts.";

        /// <summary>
        /// Unlike the others, this is a mutable static field, so any assignment changes it for
        /// every reader in the process.
        /// </summary>
        public static int numberOfItems = 25;
    }
}
