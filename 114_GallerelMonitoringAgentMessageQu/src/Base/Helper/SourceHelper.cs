using System;
using System.Globalization;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Helper
{
    /// <summary>
    /// Some common helper methods.
    /// </summary>
    public class SourceHelper
    {
        public SourceHelper()
        {

        }

        /// <summary>
        /// Gets the datetime in culture format
        /// </summary>
        /// <param name="settingsCultureInfo">The settings culture information.</param>
        /// <param name="dateTime">The datetime.</param>
        /// <returns>System.String.</returns>
        internal static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
        {
            // Fallback used whenever the configured culture cannot be built.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            try
            {
                // An unknown or malformed culture name throws CultureNotFoundException and a null
                // name throws ArgumentNullException; both are swallowed so the current culture is
                // kept.
                cultureInfo = new CultureInfo(settingsCultureInfo);
            }
            catch { }

            // Passing the DateTimeFormatInfo uses that culture's general "G" pattern, short date
            // plus long time.
            return dateTime.ToString(cultureInfo.DateTimeFormat);
        }
    }
}
