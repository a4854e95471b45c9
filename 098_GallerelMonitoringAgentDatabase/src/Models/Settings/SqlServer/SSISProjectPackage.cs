using System;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SSISProjectPackage.
    /// </summary>
    public class SSISProjectPackage
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SSISProjectPackage" /> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        public string PackageName { get; set; }

        /// <summary>
        /// Datetime SSIS project's package is cleared/acknowledged by user.
        /// </summary>
        /// <value>The clear dateTime.</value>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Gets the dateTimeOffset for <see cref="ClearDateTime" />
        /// </summary>
        /// <returns>datetimeoffset? of <see cref="ClearDateTime" />.</returns>
        public DateTimeOffset? GetClearDateTime()
        {
            // Null, empty or unparsable text gives null rather than an exception.
            if (DateTimeOffset.TryParse(this.ClearDateTime, out DateTimeOffset dateTimeOffset))
            {
                return dateTimeOffset;
            }

            return null;
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        public static SSISProjectPackage DefaultSettings()
        {
            // Only Enabled is set; PackageName and ClearDateTime stay null, so GetClearDateTime
            // returns null.
            var pkg = new SSISProjectPackage
            {
                Enabled = true,
            };

            return pkg;
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        public static SSISProjectPackage DefaultSettings(string packageName, DateTime clearTime)
        {
            // GetClearDateTime can parse this text back without losing precision. A clearTime of
            // Unspecified kind is written without an offset and is then read in the local offset.
            var pkg = new SSISProjectPackage
            {
                Enabled = true,
                PackageName = packageName,
                ClearDateTime = clearTime.ToString("O")  // O = Round-trip Pattern
            };

            return pkg;
        }
    }
}
