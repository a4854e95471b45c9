/*
 * Turns a Service Bus exception into a one-line log message. BuildLogText combines the caller's
 * context, an optional configuration name, a cause from ExtractCause and an HTTP status from
 * ExtractStatus, then ends with a fixed pointer to the diagnostics files. Both extractors walk the
 * exception and its InnerException chain from the outermost exception inward. The cause comes from
 * the first Detail element found in a message, HTML-decoded and cut to its first non-empty line.
 */
using Azure;

using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public static partial class ServiceBusErrorTextHelper
    {
        /// <summary>
        /// The match is lazy and uses Singleline, so a Detail body may span several lines and only
        /// the first element in a message is captured.
        /// </summary>
        [GeneratedRegex("<Detail>(?<detail>.*?)</Detail>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
        private static partial Regex DetailRegex();

        public static string BuildLogText(string context, Exception exception, string? configurationName = null)
        {
            string cause = ExtractCause(exception);
            int? status = ExtractStatus(exception);

            string text = string.IsNullOrWhiteSpace(configurationName)
                ? context
                : $"{context} for Service Bus configuration '{configurationName}'";

            if (!string.IsNullOrWhiteSpace(cause))
            {
                text += ": " + cause;
            }

            if (status.HasValue)
            {
                text += $" (Status: {status})";
            }

            // Trailing dots and spaces are trimmed so the fixed suffix doesn't double the period.
            // For example, cause "Entity not found." with no status gives "ctx: Entity not found"
            // before the suffix. With status 404 the text ends in ")", so nothing is trimmed and
            // the result reads "ctx: Entity not found. (Status: 404). Please review...".
            text = text.TrimEnd('.', ' ');
            return text + ". Please review the diagnostics files for additional information or contact the System Administrator";
        }

        public static string ExtractCause(Exception exception)
        {
            Exception? current = exception;

            while (current is not null)
            {
                Match match = DetailRegex().Match(current.Message ?? string.Empty);
                if (match.Success)
                {
                    return FirstLine(WebUtility.HtmlDecode(match.Groups["detail"].Value));
                }

                current = current.InnerException;
            }

            // When no message in the chain has a Detail element, the fallback uses the outermost
            // exception's message, not an inner one.
            return FirstLine(exception.Message);
        }

        private static int? ExtractStatus(Exception exception)
        {
            Exception? current = exception;

            while (current is not null)
            {
                // A RequestFailedException with a status of 0 or less is skipped, and the walk
                // continues inward.
                if (current is RequestFailedException failed && failed.Status > 0)
                {
                    return failed.Status;
                }

                current = current.InnerException;
            }

            return null;
        }

        private static string FirstLine(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            return text
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .FirstOrDefault(line => line.Length > 0) ?? string.Empty;
        }
    }
}
