using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;
using System;
using System.Globalization;

namespace Gallerel.MonitoringAgent.LogFileEvents.Helpers
{
    public static class SourceHelper
    {
        /// <summary>
        /// Formats the time in the culture of the settings (en-US when empty or unknown); without
        /// includeTime only the date is given.
        /// </summary>
        internal static string GetFormattedFileTime(SettingsModel settingsModel, DateTime dateTime, bool includeTime)
        {
            var cultureInfo = CultureInfo.GetCultureInfo("en-US");
            try
            {
                cultureInfo = new CultureInfo(settingsModel.CultureInfo);
            }
            catch (Exception)
            { }

            return includeTime ? dateTime.ToString(cultureInfo) : dateTime.ToString("d", cultureInfo);
        }
    }
}
