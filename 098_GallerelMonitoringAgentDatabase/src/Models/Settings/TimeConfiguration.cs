using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    public class TimeConfiguration
    {
        /// <summary>
        /// Intervals starts empty; IgnoreDates is not initialized and may be null.
        /// </summary>
        public TimeConfiguration()
        {
            Intervals = [];
        }

        /// <summary>
        /// Gets or sets the time span for the operation. This acts as a "time out"
        /// </summary>
        public string TimeSpan { get; set; }

        /// <summary>
        ///     Contents between..-.. presenting a warning if the actual value is within range.
        /// </summary>
        public MinMax Warning { get; set; }

        /// <summary>
        /// Property determining the maximum  and minimum for a Error value
        /// </summary>
        public MinMax Error { get; set; }

        /// <summary>
        /// A list of the ignore after execution time element
        /// </summary>
        public List<IgnoreDate> IgnoreDates { get; set; }

        /// <summary>
        /// Only act at the intervals listed
        /// </summary>
        public List<PartialInterval> Intervals { get; set; }
    }

    /// <summary>
    /// Both spans are parsed with TimeSpan.TryParse, so values such as "1.00:10:00" meaning one day
    /// and ten minutes are accepted.
    /// </summary>
    public class TimeDuration : Duration
    {
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Indicates that the item is valid
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public virtual bool IsValid(List<Error> errors)
        {
            // A null or empty span fails to parse and is reported.
            if (!System.TimeSpan.TryParse(WarningTimeSpan, out _))
            {
                errors.Add(new Error
                {
                    Code = "TSWARN01",
                    Title = "Invalid Warning Timespan",
                    Message = "Invalid Warning Time Span: " + WarningTimeSpan
                });
            }

            if (!System.TimeSpan.TryParse(ErrorTimeSpan, out _))
            {
                errors.Add(new Error
                {
                    Code = "TSERR01",
                    Title = "Invalid Error Timespan",
                    Message = "Invalid Error Time Span: " + ErrorTimeSpan
                });
            }

            // Any earlier error in the shared list makes this return false even when both spans
            // parse.
            return errors.Count == 0;
        }
    }
}
