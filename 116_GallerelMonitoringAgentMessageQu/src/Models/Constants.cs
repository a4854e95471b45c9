/*
 * Shared string constants: three message tab names and an error-message suffix.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    public class Constants
    {
        public const string TabActive = "Active";
        public const string TabDeadLetter = "DeadLetter";
        public const string TabScheduled = "Scheduled";

        /// <summary>
        /// Begins with a period and a space, so append it to text that has no closing punctuation.
        /// </summary>
        public const string FURTHER_DETAILS_MSG = ". Please review the diagnostics files for additional information or contact the System Administrator";
    }
}
