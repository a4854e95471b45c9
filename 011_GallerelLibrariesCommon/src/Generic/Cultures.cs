namespace Gallerel.Libraries.Common.Generic;

using System.Globalization;

public static class Cultures
{
    /// <summary>
    /// A new, writable culture of the name, or a copy of the current culture when the name is empty
    /// or no culture; callers may change its formats without touching the thread's culture.
    /// </summary>
    public static CultureInfo TryCultureOrCurrent(this string cultureInfoName)
    {
        if (!string.IsNullOrWhiteSpace(cultureInfoName))
        {
            try
            {
                return new CultureInfo(cultureInfoName);
            }
            catch (CultureNotFoundException)
            {
            }
        }

        return (CultureInfo)CultureInfo.CurrentCulture.Clone();
    }
}
