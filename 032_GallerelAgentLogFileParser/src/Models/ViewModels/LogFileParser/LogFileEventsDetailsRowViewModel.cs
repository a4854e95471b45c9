using System;
using System.Collections.Generic;
using System.IO;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// ViewModel for a single row in the filelist.
    /// </summary>
    public class LogFileEventsDetailsRowViewModel : BaseViewModel
    {
        /// <summary>
        /// Index of the Variable/Data.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Value of the Variable/Data.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Source value for Time, TimeUTC and FullTimeUTC.
        /// </summary>
        public DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// Time formatted (Formatted string).
        /// </summary>
        public string Time
        {
            // For a DateTimeOffset, "u" converts to UTC before formatting and appends Z, so Time
            // is UTC whatever offset DateTime carries.
            get { return DateTime.ToString("u"); }
        }

        /// <summary>
        /// Time formatted (Formatted string).
        /// </summary>
        public string FullTimeUTC
        {
            // Unlike "u", this keeps the stored offset: K writes it as, for example, +02:00. Seven
            // fraction digits keep full tick precision.
            get { return DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK"); }
        }

        /// <summary>
        /// Time UTC formatted (Formatted string).
        /// </summary>
        public string TimeUTC
        {
            get { return "UTC: " + Time; }
        }

        /// <summary>
        /// LineNumber where the Start Regex Matched.
        /// </summary>
        public string StartMatchLineNumber { get; set; }

        /// <summary>
        /// Filename where the Start Regex Matched.
        /// </summary>
        public string StartMatchFilename { get; set; }

        /// <summary>
        /// FullpathFilename where the Start Regex Matched.
        /// </summary>
        public string StartMatchFullFilePath { get; set; }

        /// <summary>
        /// Filename with ParentFolder where the Start Regex Matched.
        /// </summary>
        public string FileNameWithParentFolder
        {
            get
            {
                // StartMatchFullFilePath must be set here, because FileInfo throws on a null path.
                var file = new FileInfo(StartMatchFullFilePath);

                // The separator is always a backslash. A full path ending app\x.log with
                // StartMatchFilename x.log gives app\x.log.
                return file.Directory.Name + @"\" + StartMatchFilename;
            }
        }

        /// <summary>
        /// LineNumber where the End Regex Matched.
        /// </summary>
        public int? EndMatchLineNumber { get; set; }

        /// <summary>
        /// Filename where the End Regex Matched.
        /// </summary>
        public string EndMatchFilename { get; set; }

        /// <summary>
        /// FullpathFilename where the End Regex Matched.
        /// </summary>
        public string EndMatchFullFilePath { get; set; }

        /// <summary>
        /// Status of the event.
        /// </summary>
        public ResourceStatusCodeDto StatusCode { get; set; }

        /// <summary>
        /// End Match - Start Match. Timespan.
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// End Match - Start Match. Timespan.
        /// </summary>
        public string DurationFull { get; set; }


        /// <summary>
        /// Error Description for event with status Error.
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// State of the event.
        /// </summary>
        public string State
        {
            // Names Unavailable as well, unlike StatusText; any other status code gives an empty
            // string.
            get
            {
                if (StatusCode == ResourceStatusCodeDto.Warning)
                {
                    return "Warning";
                }
                else if (StatusCode == ResourceStatusCodeDto.Error)
                {
                    return "Error";
                }
                else if (StatusCode == ResourceStatusCodeDto.Unavailable)
                {
                    return "Unavailable";
                }

                return "";
            }
        }

        /// <summary>
        /// Font Awesome icon plus text colour class; Unavailable has no colour class, and any other
        /// status gets no icon.
        /// </summary>
        public string Icon
        {
            get
            {
                if (StatusCode == ResourceStatusCodeDto.Warning)
                {
                    return "fa-exclamation-triangle text-warning";
                }

                if (StatusCode == ResourceStatusCodeDto.Error)
                {
                    return "fa-times-circle text-danger";
                }

                if (StatusCode == ResourceStatusCodeDto.Unavailable)
                {
                    return "fa-times-circle";
                }

                return string.Empty;
            }
        }

        public string DurationIcon
        {
            get
            {
                // A missing end match is checked before IsLate, so an event with no end always
                // shows the question mark, even if IsLate is set.
                if (!EndMatchLineNumber.HasValue)
                {
                    return "fa-circle-question";
                }

                if (IsLate)
                {
                    return "fa-turtle";
                }

                return "";
            }
        }

        /// <summary>
        /// State of the event.
        /// </summary>
        public string StatusText
        {
            // Only Warning and Error have text here; Unavailable gives an empty string, unlike
            // State.
            get
            {
                if (StatusCode == ResourceStatusCodeDto.Warning)
                {
                    return "Warning";
                }

                if (StatusCode == ResourceStatusCodeDto.Error)
                {
                    return "Error";
                }

                return "";
            }
        }

        /// <summary>
        /// Text colour for the state of the event.
        /// </summary>
        public string TextColour
        {
            get
            {
                // Colour classes exist only for Warning and Error, so other statuses render
                // uncoloured.
                if (StatusCode == ResourceStatusCodeDto.Warning)
                {
                    return "text-warning";
                }

                if (StatusCode == ResourceStatusCodeDto.Error)
                {
                    return "text-danger";
                }

                return "";
            }
        }

        /// <summary>
        /// Alert colour for the state of the event.
        /// </summary>
        public string AlertColour
        {
            get
            {
                // Same rule as TextColour, using alert classes instead of text classes.
                if (StatusCode == ResourceStatusCodeDto.Warning)
                {
                    return "alert-warning";
                }

                if (StatusCode == ResourceStatusCodeDto.Error)
                {
                    return "alert-danger";
                }

                return "";
            }
        }

        /// <summary>
        /// Duration between end date and start date exceeded the threshold.
        /// </summary>
        internal bool IsLate { get; set; }

        /// <summary>
        /// Both lines can be set only within this assembly; templates just read them.
        /// </summary>
        public string StartMatchLine { get; internal set; }
        public string EndMatchLine { get; internal set; }

        /// <summary>
        /// Strings matched.
        /// </summary>
        public List<MatchedValue> MatchedValues { get; set; }


        public string ErrorText { get; set; }

        /// <summary>
        /// time exceeded threshold
        /// </summary>
        public string OverTime { get; internal set; }

        /// <summary>
        /// Time exceeded formatted (Formatted string).
        /// </summary>
        public string OverTimeFull { get; internal set; }
    }
}
