namespace Gallerel.MonitoringAgent.MessageQueue.Base.Helper
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Source Helper.
    /// </summary>
    public class SourceHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceHelper"/> class.
        /// </summary>
        public SourceHelper()
        {
        }

        /// <summary>
        /// Gets the culture date time format.
        /// </summary>
        /// <param name="settingsCultureInfo">The settings culture information.</param>
        /// <param name="dateTime">The date time.</param>
        /// <returns>System.String.</returns>
        public static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
        {
            // The current culture is the fallback when the settings value cannot be used.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            try
            {
                // A null or unknown culture name throws here. The catch keeps the current culture,
                // so formatting never fails because of a bad setting.
                cultureInfo = new CultureInfo(settingsCultureInfo);
            }
            catch
            {
                /* Keep the current culture */
            }

            // Passing DateTimeFormat with no pattern gives that culture's general date and long
            // time format.
            return dateTime.ToString(cultureInfo.DateTimeFormat);
        }
    }
}
