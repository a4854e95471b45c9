/*
 * One row of the event detail view. It holds the event's value and time, where its start and end
 * matches were found, its status, its durations and the captured regex groups, plus the file
 * fields inherited from the base models. The display properties are derived from StatusCode and
 * the match data: a status label, an icon class, text and alert colour classes, and a duration
 * icon. MatchedValue holds one captured group number and its value.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    public class LogFileEventsDetailsRowViewModel : BaseViewModel
    {
        public int Index { get; set; }
        public string Value { get; set; }

        public DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// UTC: Date Time au ISO8601
        /// </summary>
        public string Time { get { return this.DateTime.ToString("u"); } }
        /// <summary>
        /// Unlike Time, which the "u" format renders in UTC, this keeps the value's own offset
        /// through K and shows seven fractional digits.
        /// </summary>
        public string FullTimeUTC { get { return this.DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK"); } }
        public string TimeUTC { get { return $"UTC: {this.Time}"; } }


        public string StartMatchLineNumber { get; set; }
        public string StartMatchFilename { get; set; }
        public string StartMatchFullFilePath { get; set; }
        /// <summary>
        /// Builds "parent folder\file name" from the directory of StartMatchFullFilePath and from
        /// StartMatchFilename. It throws if StartMatchFullFilePath is null, because FileInfo
        /// rejects null.
        /// </summary>
        public string FileNameWithParentFolder { get { System.IO.FileInfo info = new System.IO.FileInfo(this.StartMatchFullFilePath); return info.Directory.Name + "\\" + this.StartMatchFilename; } }
        /// <summary>
        /// A null value selects the question icon in DurationIcon.
        /// </summary>
        public int? EndMatchLineNumber { get; set; }
        public string EndMatchFilename { get; set; }
        public string EndMatchFullFilePath { get; set; }

        public ResourceStatusCode StatusCode { get; set; }

        /// <summary>
        /// Eg 2m 23s
        /// </summary>
        public string Duration { get; set; }
        
        /// <summary>
        /// Eg 2 minutes 23 seconds
        /// </summary>
        public string DurationFull { get; set; }
        public string ErrorDescription { get; set; }
        /// <summary>
        /// State and Icon cover Warning, Error and Unavailable. StatusText, TextColour and
        /// AlertColour cover only Warning and Error, so Unavailable gets an empty string there.
        /// Every other status gives an empty string everywhere.
        /// </summary>
        public string State
        {
            get
            {
                // Status:: 0=Ok, 1=Warning, 2=Error, 3=Unavailable, 4=No schedule
                if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning) { return "Warning"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error) { return "Error"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable) { return "Unavailable"; }
                else { return ""; }
            }
        }

        public string Icon
        {
            get
            {
                // Status:: 0=Ok, 1=Warning, 2=Error, 3=Unavailable, 4=No schedule
                if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning) { return "fa-exclamation-triangle text-warning"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error) { return "fa-times-circle text-danger"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable) { return "fa-times-circle"; }
                else { return string.Empty; }
            }
        }
        public string DurationIcon
        {
            get
            {
                // The missing end line is checked first, so a late row without an end line number
                // still shows the question icon, not the late icon.
                if (this.EndMatchLineNumber == null) { return "fa-circle-question"; }
                if (this.IsLate == true) { return "fa-turtle"; }

                return "";
            }
        }
        public string StatusText
        {
            get
            {
                if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning) { return "Warning"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error) { return "Error"; }
                else { return ""; }
            }
        }
        public string TextColour
        {
            get
            {
                // Status:: 0=Ok, 1=Warning, 2=Error, 3=Unavailable, 4=No schedule
                if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning) { return "text-warning"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error) { return "text-danger"; }
                else { return ""; }
            }
        }
        public string AlertColour
        {
            get
            {

                // Status:: 0=Ok, 1=Warning, 2=Error, 3=Unavailable, 4=No schedule
                if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning) { return "alert-warning"; }
                else if (this.StatusCode == Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error) { return "alert-danger"; }
                else { return ""; }
            }
        }

        /// <summary>
        /// Only this assembly can set this flag. It switches DurationIcon to the late icon when an
        /// end line number exists.
        /// </summary>
        internal bool IsLate { get; set; }
        public string StartMatchLine { get; internal set; }
        public string EndMatchLine { get; internal set; }
        public List<MatchedValue> MatchedValues { get; set; }
        public string ErrorText { get; set; }
        public string OverTime { get; internal set; }
        public string OverTimeFull { get; internal set; }
    }

    public class MatchedValue
    {
        public string GroupNumber { get; set; }
        public string Value { get; set; }
    }
}
