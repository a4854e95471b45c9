namespace Gallerel.MonitoringAgent.Database.Extensions
{
    public static class StringExtensions
    {
        public static string AppendLineIfNotEmpty(this string original, string value)
        {
            // Whitespace-only or null original is discarded, so " " plus "x" gives "x".
            if (!string.IsNullOrWhiteSpace(original)) return original + "\r\n" + value;

            return value;
        }
    }
}
