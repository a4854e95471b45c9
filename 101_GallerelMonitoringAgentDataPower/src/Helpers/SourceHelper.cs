using Gallerel.Libraries.Common.Generic;
using System;

namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    public static class SourceHelper
    {
        /// <summary>
        /// The date and time in the configured culture's format.
        /// </summary>
        internal static string GetCultureDateTimeFormat(string cultureInfo, DateTime dateTime)
        {
            return dateTime.ToFormattedDateTime(cultureInfo);
        }
    }
}
