namespace Gallerel.Libraries.AspNetCore.Helpers
{
  using System;
  using System.Linq;

  /// <summary>
  /// Contains Log helpers.
  /// </summary>
  public static class LogHelper
  {
    /// <summary>
    /// Maximum allowed length for log fields to prevent log injection attacks.
    /// </summary>
    private const int MaxLogLength = 10000;

    /// <summary>
    /// Cleans a string for safe logging by removing control characters, line breaks and Unicode line separators.
    /// Prevents log injection and Unicode line terminator attacks.
    /// </summary>
    /// <param name="str">The string to clean.</param>
    /// <returns>A cleaned string safe for logging.</returns>
    /// <remarks>
    /// Removes dangerous characters that could be used for log injection attacks:
    /// - Carriage return (\r)
    /// - Line feed (\n) 
    /// - Unicode line separator (U+2028 / LS)
    /// - Unicode paragraph separator (U+2029 / PS)
    /// - Next line (U+0085 / NEL) - Unicode Cc control
    /// 
    /// Preserves tab character (\x09) as it's safe and useful for log formatting.
    /// This prevents attackers from:
    /// - Creating fake log entries
    /// - Spoofing security events
    /// - Bypassing log monitoring systems
    /// - Using Unicode line terminators to disrupt log parsing
    /// </remarks>
    public static string CleanString(string str)
    {
      if (string.IsNullOrEmpty(str))
      {
        return string.Empty;
      }

      // Limit length to prevent log flooding attacks
      if (str.Length > MaxLogLength)
      {
        str = str.Substring(0, MaxLogLength) + "...[truncated]";
      }

      // First, replace \r and \n with visible representations to maintain information
      str = str.Replace("\r", "\\r").Replace("\n", "\\n");

      // Then remove other control characters and Unicode line terminators
      return new string([.. str.Where(c => !char.IsControl(c) 
        && c != '\u0085' 
        && c != '\u2028' 
        && c != '\u2029'
        || c == '\x09')]);
    }
  }
}
