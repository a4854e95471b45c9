/*
 * Holds the settings for one SSIS package to watch, read from XML, with its warning and error
 * thresholds kept as text. IsValid checks that both thresholds parse as a TimeSpan and reports the
 * outcome.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using Gallerel.MonitoringAgent.SQL.Helpers;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    public class SpecificSSIS
    {
        public string PackageName { get; set; }

        public string ProjectName { get; set; }

        public string FolderName { get; set; }

        public string Description { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Skipped by the XML serializer, and IsValid does not fill it in.
        /// </summary>
        [XmlIgnore]
        public int DurationWarning { get; set; }

        [XmlIgnore]
        public int DurationError { get; set; }

        public ValidationResponse IsValid()
        {
            TimeSpan ts;
            // Warning is checked first, so if both values are bad only the warning message is
            // returned. The parsed value is thrown away.
            if (!TimeSpan.TryParse(WarningTimeSpan, out ts))
            {
                return new ValidationResponse() { Successful = false, Information = "Invalid Warning Time Span in Specific SSIS Packages" };
            }
            if (!TimeSpan.TryParse(ErrorTimeSpan, out ts))
            {
                return new ValidationResponse() { Successful = false, Information = "Invalid Error Time span Specific SSIS Packages" };
            }
            return new ValidationResponse() { Successful = true, Information = String.Empty };
        }
    }
}
