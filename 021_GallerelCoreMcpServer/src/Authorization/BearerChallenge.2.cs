using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Authorization
{
    /// <summary>
    /// Composes the <c>WWW-Authenticate</c> Bearer challenges the MCP host sends out.
    /// </summary>
    public static class BearerChallenge
    {
        /// <summary>
        /// Appends the <c>scope</c> claim to a challenge, leaving it untouched when a <c>scope</c> is already present.
        /// </summary>
        public static string WithScope(string bearerChallenge, IEnumerable<string> scopes)
        {
            if (bearerChallenge.Contains("scope=", System.StringComparison.Ordinal))
            {
                return bearerChallenge;
            }

            return bearerChallenge + ", scope=\"" + string.Join(' ', scopes) + "\"";
        }

        /// <summary>
        /// The RFC 6750 <c>insufficient_scope</c> challenge for a tool call, naming the scopes the tool needs.
        /// </summary>
        public static string InsufficientScope(
            string bearerChallenge,
            IEnumerable<string> scopes,
            string description) =>
            $"{bearerChallenge}, error=\"insufficient_scope\", scope=\"{string.Join(' ', scopes)}\", error_description=\"{description.Replace("\\", "\\\\", System.StringComparison.Ordinal).Replace("\"", "\\\"", System.StringComparison.Ordinal)}\"";
    }
}
