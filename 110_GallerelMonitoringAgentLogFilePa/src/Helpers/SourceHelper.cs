/*
 * Formats a file timestamp with the culture named in the settings, falling back to the current
 * culture.
 */
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;
using System;
using System.Globalization;

namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
    public class SourceHelper
    {
        internal static string GetFormattedFileTime(SettingsModel settingsModel, DateTimeOffset dateTime)
        {
            var cultureInfo = CultureInfo.CurrentCulture;
            try
            {
                // An unknown, malformed or null culture name throws here; the empty catch keeps
                // the current culture.
                cultureInfo = new CultureInfo(settingsModel.CultureInfo);
            }
            catch (Exception)
            { }

            return dateTime.ToString(cultureInfo.DateTimeFormat);
        }
    }
}
