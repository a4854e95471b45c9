/*
 * Holds one SSIS message with its source, package and time, and turns the integer MessageType into
 * an icon class and a severity name.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SSISMessageViewModel
    {
        public long MessageId { get; set; }

        public string Message { get; set; }

        public string MessageSourceName { get; set; }

        public int MessageType { get; set; }

        public int MessageSourceType { get; set; }

        public string PackageName { get; set; }
        public DateTimeOffset MessageTime { get; set; }

        /// <summary>
        /// Only types 120, 130 and 110 get error and warning styling; every other type shows as
        /// information.
        /// </summary>
        public string MessageTypeIcon
        {
            get
            {
                // Codes 120 and 130 fall through to the same danger icon.
                switch (MessageType)
                {
                    case 120:
                    case 130:
                        return "fa-exclamation-circle text-danger";

                    case 110:
                        return "fa-exclamation-triangle text-warning";
                }

                return "fa-info-circle text-info";
            }
        }

        public string MessageTypeName
        {
            get
            {
                // Uses the same code groups as MessageTypeIcon, so 120 and 130 read Error, 110
                // Warning and everything else Information; the two switches must change together.
                switch (MessageType)
                {
                    case 120:
                    case 130:
                        return "Error";

                    case 110:
                        return "Warning";
                }

                return "Information";
            }
        }
    }
}
