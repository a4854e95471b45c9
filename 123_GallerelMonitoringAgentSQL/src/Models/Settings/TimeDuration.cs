namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Time SLA and Durations
    /// </summary>
    public class TimeDuration
    {
        /// <summary>
        /// Gets or sets WarningTimeSpan
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets ErrorTimeSpan
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets Minutes to keep Warnings before cleared regardless if it has been alerted or not.
        /// </summary>
        public int DurationWarning { get; set; }

        /// <summary>
        /// Gets or sets Minutes to keep Errors before cleared regardless if it has been alerted or not.
        /// </summary>
        public int DurationError { get; set; }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        /// <param name="errors">The list of validation errors.</param>
        /// <param name="applications">The collection of available applications</param>
        /// <param name="connection">The current connection</param>
        /// <returns>True of OK, otherwise false</returns>
        public virtual bool IsValid(List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors, List<Gallerel.Libraries.Contracts.DataContracts.Application> applications, Connection connection)
        {
            // Neither the applications list nor the connection is used in this base check;
            // overrides use them for their own checks.
            TimeSpan ts;
            // Any value that TimeSpan.TryParse rejects, including null or empty, adds an error
            // instead of throwing.
            if (!TimeSpan.TryParse(this.WarningTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "TSWARN01", Title = "Invalid Warning Timespan", Message = "Invalid Warning Time Span: " + this.WarningTimeSpan });
            }

            if (!TimeSpan.TryParse(this.ErrorTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "TSERR01", Title = "Invalid Error Timespan", Message = "Invalid Error Time Span: " + this.ErrorTimeSpan });
            }

            // This is true only if the shared list is still empty, so earlier errors from other
            // sections also make the result false.
            return errors.Count == 0;
        }
    }
}
