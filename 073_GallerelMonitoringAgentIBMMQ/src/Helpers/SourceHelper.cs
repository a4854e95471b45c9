/*
 * Formats a date with a culture named in settings, and falls back to the current culture when that
 * name is rejected.
 */
using System;
using System.Globalization;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
    public class SourceHelper
    {
        public static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                culture = new CultureInfo(settingsCultureInfo);
            }
            catch { /* Not valid value */ }

            return dateTime.ToString(culture.DateTimeFormat);
        }
    }
}
