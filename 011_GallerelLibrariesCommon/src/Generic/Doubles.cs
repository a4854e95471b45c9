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

    /// <summary>
    /// Extension form of <see cref="ConvertByteSizeToString(double, int)"/> for a whole byte count.
    /// </summary>
    public static string ConvertByteSizeToString(this long byteSize, int decimals = 1) =>
        ConvertByteSizeToString((double)byteSize, decimals);

    /// <summary>
    /// Writes a bit rate in the largest decimal unit that keeps it at 1 or more, e.g. 1500000 gives "1.5 Mbps".
    /// </summary>
    public static string ConvertBitsToString(this double bits, int decimals = 1)
    {
        string[] units = ["bps", "Kbps", "Mbps", "Gbps", "Tbps"];
        var unit = 0;
        while (Math.Abs(bits) >= 1000 && unit < units.Length - 1)
        {
            bits /= 1000;
            unit++;
        }

        return $"{Math.Round(bits, decimals).ToString(CultureInfo.InvariantCulture)} {units[unit]}";
    }
}
