namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Backup settings.
    /// </summary>
    public class Backup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Backup"/> class.
        /// </summary>
        public Backup()
        {
            this.SpecificBackups = new List<SpecificBackup>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether backup execution is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the application identifier for errors generated in this context
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets WarningTimeSpan
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets ErrorTimeSpan
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets Description that will be used when SQL job is written to Gallerel.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the backup configuration for specific SQL databases
        /// </summary>
        public List<SpecificBackup> SpecificBackups { get; set; }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        /// <param name="errors">The list of validation errors.</param>
        /// <param name="applications">The collection of available applications</param>
        /// <param name="connection">The current connection</param>
        /// <returns>True of OK, otherwise false</returns>
        public bool IsValid(List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors, List<Gallerel.Libraries.Contracts.DataContracts.Application> applications, Connection connection)
        {
            // Every check appends to the shared list instead of stopping, so all problems found
            // are reported together.
            TimeSpan ts;
            if (!TimeSpan.TryParse(this.WarningTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "BKUPTSWARN01", Title = "Invalid configuration", Message = "Invalid backup Warning Time Span: " + this.WarningTimeSpan });
            }

            if (!TimeSpan.TryParse(this.ErrorTimeSpan, out ts))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "BKUPTSERR01", Title = "Invalid configuration", Message = "Invalid backup Error Time Span: " + this.ErrorTimeSpan });
            }

            // Check if configured application exists.
            if (!applications.Any(cus => cus.ApplicationId == this.ApplicationId))
            {
                // A message with the connection name tells the same setting apart across different
                // connections.
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "BKUPAPP-ERR01", Title = "Mismatch", Message = $"Global backup configuration for '{connection.Name}' is configured to use ApplicationId '{this.ApplicationId}' which does not exists in the Applications collection" });
            }

            // A null list or null entries are skipped, not reported.
            if (this.SpecificBackups != null)
            {
                foreach (var specificBackup in this.SpecificBackups)
                {
                    if (specificBackup != null)
                    {
                        // Returns at the first invalid specific backup, so later entries are not
                        // checked. Only the time spans of each specific backup are checked here;
                        // its ApplicationId is not.
                        if (!specificBackup.IsValid(errors, applications, connection))
                        {
                            return false;
                        }
                    }
                }
            }

            // Earlier errors in the shared list also make this false, even when this backup
            // section added none.
            return errors.Count == 0;
        }
    }
}
