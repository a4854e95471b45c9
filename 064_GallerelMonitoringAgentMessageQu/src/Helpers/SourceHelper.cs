using System;
using System.Globalization;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers;

public class SourceHelper
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SourceHelper" /> class
    /// </summary>
    public SourceHelper()
    {
    }

    /// <summary>
    /// Gets the culture date time format.
    /// </summary>
    /// <param name="settingsCultureInfo">The settings culture information.</param>
    /// <param name="dateTime">The date time.</param>
    public static string GetCultureDateTimeFormat(string settingsCultureInfo, DateTime dateTime)
    {
        // The current culture is the fallback when the configured name is null or not a recognised
        // culture.
        var ci = CultureInfo.CurrentCulture;

        // Any failure to build the configured culture is swallowed so date formatting never throws
        // on bad settings.
        try
        {
            ci = new CultureInfo(settingsCultureInfo);
        }
        catch
        {
        }

        // Uses the culture's default pattern, for example "en-GB" gives day before month and
        // "en-US" month before day.
        return dateTime.ToString(ci.DateTimeFormat);
    }
}
