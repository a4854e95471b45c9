namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// SQL Server SSIS project settings
    /// </summary>
    public class SSISProject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SSISProject"/> class.
        /// </summary>
        public SSISProject()
        {
            // Starts with a non-null time configuration so code reading this property does not
            // need a null check, unless a deserializer or caller sets it to null later.
            this.TimeConfiguration = new TimeConfiguration();
        }

        /// <summary>
        /// Gets or sets ApplicationId
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets a value indicating whether execution of query is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets ProjectName.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets FolderName.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description { get; set; }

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
        /// Gets or sets Clear All Warnings and Errors on or before this date and time
        /// </summary>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Gets or sets Times configurations
        /// </summary>
        public TimeConfiguration TimeConfiguration { get; set; }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        /// <param name="errors">The list of validation errors.</param>
        /// <returns>True of OK, otherwise false</returns>
        public bool IsValid(List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
        {
            // Only the success of each parse matters here; the parsed value is thrown away.
            TimeSpan ts;
            // TimeSpan.TryParse takes the "d.hh:mm:ss" form, so "1.00:10:00" is one day and ten
            // minutes. A null or empty string fails the parse and is reported like any other bad
            // value.
            if (!TimeSpan.TryParse(this.WarningTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "SSISWarnTS01", Title = "Invalid SSIS Project Warning Timespan", Message = "Invalid Warning Time Span: " + this.WarningTimeSpan });
            }

            // Both spans are checked even when the first one fails, so one call reports every bad
            // span.
            if (!TimeSpan.TryParse(this.ErrorTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "SSISERRTS01", Title = "Invalid SSIS Project Error Timespan", Message = "Invalid Error Time Span: " + this.ErrorTimeSpan });
            }

            // The result reflects the whole shared list, so errors already added by an earlier
            // check also make this return false.
            return errors.Count == 0;
        }
    }
}
