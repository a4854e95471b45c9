/*
 * Reads single settings from a semicolon-separated key=value connection string for a message
 * broker endpoint. Each getter passes its own list of accepted key spellings to GetValue, which
 * parses the whole string on every call and returns the value of the first alias present, in list
 * order.
 */
namespace Gallerel.WebAPICore.Helper
{
    internal class ActiveMqHelper
    {
        /// <summary>
        /// Alias order sets precedence: if both "server" and "host" are present, the value under
        /// "server" is returned.
        /// </summary>
        private static readonly string[] serverAliases =
        {
            "server", "host", "uri", "address", "addr", "network address", "broker"
        };

        private static readonly string[] queueAliases = {"queue"};
        private static readonly string[] topicAliases = {"topic"};
        private static readonly string[] usernameAliases = {"user id", "uid", "username", "user name", "user"};
        private static readonly string[] passwordAliases = {"password", "pwd"};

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
            // Parts without '=' are dropped, and each part splits only at its first '=', so
            // "password=a=b" yields "a=b". Keys are trimmed and compared case-insensitively. A key
            // repeated in the string, even with different case, makes ToDictionary throw
            // ArgumentException.
            var keyValuePairs = connectionString
                .Split(';')
                .Where(kvp => kvp.Contains('='))
                .Select(kvp => kvp.Split(new[] {'='}, 2))
                .ToDictionary(kvp => kvp[0].Trim(), kvp => kvp[1].Trim(),
                    StringComparer.InvariantCultureIgnoreCase);
            foreach (var key in keyAliases)
            {
                if (keyValuePairs.TryGetValue(key, out var value))
                {
                    return value;
                }
            }

            // When no alias matches, the result is string.Empty rather than null.
            return string.Empty;
        }
    }
}
