/*
 * Turns a DateTime into text with the culture named in settings, keeping the current culture if
 * that name is null or unknown and cannot be built.
 */
using System;
using Newtonsoft.Json;
using Gallerel.Libraries.Common;
using System.Globalization;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
    public class SourceHelper
    {
        public SourceHelper() { }


        public static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
        {

            CultureInfo CustomCulture = CultureInfo.CurrentCulture;
            try
            {
                CustomCulture = new CultureInfo(settingsCultureInfo);
            }
            catch
            {

            }

            // Passing DateTimeFormat as the provider, with no format string, gives that culture's
            // general short-date and long-time pattern.
            return dateTime.ToString(CustomCulture.DateTimeFormat);

        }
    }

}
