namespace Gallerel.Libraries.Common.Generic;

using System.Globalization;

public static class Doubles
{
    /// <summary>
    /// Writes a byte count in the largest unit that keeps it at 1 or more, e.g. 1536 gives "1.5 KB".
    /// </summary>
    public static string ConvertByteSizeToString(this double byteSize, int decimals = 1)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        var unit = 0;
        while (Math.Abs(byteSize) >= 1024 && unit < units.Length - 1)
        {
            byteSize /= 1024;
            unit++;
        }

        return $"{Math.Round(byteSize, decimals).ToString(CultureInfo.InvariantCulture)} {units[unit]}";
    }
}
