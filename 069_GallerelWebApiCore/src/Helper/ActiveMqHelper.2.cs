/*
 * Reads named values out of a semicolon-separated connection string whose keys may be spelled
 * several ways. Each getter hands its own alias list to GetValue, which parses the whole string
 * again on every call.
 */
using System;
using System.Linq;
namespace Gallerel.WebAPICore.Helper
{
    internal class ActiveMqHelper
    {
        /// <summary>
        ///     A mapping from various possible configuration setting names to a canonical form we can use later.
        /// </summary>
        private static readonly string[] serverAliases = { "server", "host", "uri", "address", "addr", "network address", "broker" };
        private static readonly string[] queueAliases = { "queue" };
        private static readonly string[] topicAliases = { "topic" };
        private static readonly string[] usernameAliases = { "user id", "uid", "username", "user name", "user" };
        private static readonly string[] passwordAliases = { "password", "pwd" };

        internal static string GetPassword(string endPointUri)
        {
            return GetValue(endPointUri, passwordAliases);
        }

        internal static string GetUsername(string endPointUri)
        {
            return GetValue(endPointUri, usernameAliases);
        }

        internal static string GetQueueName(string endPointUri)
        {
            return GetValue(endPointUri, queueAliases);
        }

        internal static string GetServer(string endPointUri)
        {
            return GetValue(endPointUri, serverAliases);
        }

        private static string GetValue(string connectionString, params string[] keyAliases)
        {
            var dictionary = connectionString.Split(';')
                .Where(kvp => kvp.Contains('='))
                .Select(kvp => kvp.Split(new[] { '=' }, 2))
                .ToDictionary(kvp => kvp[0].Trim(), kvp => kvp[1].Trim(),
                    StringComparer.InvariantCultureIgnoreCase);

            // Aliases are tried in array order and the first one present wins; if none is present
            // the result is an empty string.
            foreach (var alias in keyAliases)
            {
                if (dictionary.TryGetValue(alias, out var value))
                    return value;
            }

            return string.Empty;
        }
    }
}
