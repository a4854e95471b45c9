namespace Gallerel.WebAPICore.Helper
{
    /// <summary>
    /// Turns the URI an MSMQ end point was logged with into the queue path a message is sent to,
    /// dropping the format-name prefix (FormatName:DIRECT=OS:server\private$\queue gives
    /// server\private$\queue).
    /// </summary>
    internal static class MsmqHelper
    {
        private static readonly string[] prefixes = ["FormatName:", "DIRECT=OS:", "DIRECT=TCP:", "net.msmq://", "msmq://"];

        internal static string GetDestination(string endPointUri)
        {
            var destination = endPointUri?.Trim() ?? string.Empty;
            foreach (var prefix in prefixes)
            {
                if (destination.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    destination = destination.Substring(prefix.Length);
                }
            }

            return destination;
        }
    }
}
