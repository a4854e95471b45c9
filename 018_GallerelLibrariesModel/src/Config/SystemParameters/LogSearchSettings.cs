/*
 * Holds one switch for where message-body search runs and reads it from the stored JSON. Parse
 * throws ArgumentException on empty or malformed input. FromStoredValue never throws: it picks a
 * fallback instead and reports the parse message through its out parameter.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Settings for full-text search of log message bodies. Stored as the JSON value of the
    /// LogSearchSettings system parameter.
    /// </summary>
    public class LogSearchSettings
    {
        /// <summary>
        /// True to search message bodies on the Log database server.
        /// </summary>
        public bool RunOnLogDatabaseServer { get; set; } = true;

        /// <summary>
        /// Parses a LogSearchSettings JSON value.
        /// </summary>
        /// <param name="json">JSON string to deserialize.</param>
        /// <returns>Parsed settings.</returns>
        public static LogSearchSettings Parse(string json)
        {
            LogSearchSettings parsed;
            try
            {
                // No validation follows deserialization, since the single boolean has no invalid
                // values; a missing property keeps the default true.
                parsed = string.IsNullOrWhiteSpace(json)
                    ? null
                    : JsonConvert.DeserializeObject<LogSearchSettings>(json);
            }
            catch (JsonException exc)
            {
                throw new ArgumentException("The value is not valid json for LogSearchSettings: " + exc.Message, exc);
            }

            // Catches blank input as well as the JSON literal null, which deserializes to null.
            if (parsed == null)
            {
                throw new ArgumentException("The value for LogSearchSettings must not be empty.");
            }

            return parsed;
        }

        /// <summary>
        /// Parses a stored value tolerantly: an empty value yields the default, and a malformed
        /// value yields RunOnLogDatabaseServer=false with the reason returned in error.
        /// </summary>
        /// <param name="json">Stored JSON, possibly malformed.</param>
        /// <param name="error">Parse error message, or null when parsed.</param>
        /// <returns>Parsed settings, an untouched default, or RunOnLogDatabaseServer=false.</returns>
        public static LogSearchSettings FromStoredValue(string json, out string error)
        {
            error = null;

            // Blank input is handled before Parse so that it counts as not configured. It gets the
            // default true with no error, instead of the empty-value error Parse would raise.
            if (string.IsNullOrWhiteSpace(json))
            {
                return new LogSearchSettings();
            }

            try
            {
                return Parse(json);
            }
            catch (ArgumentException exc)
            {
                error = exc.Message;
                // Malformed input turns server-side search off rather than keeping the default:
                // the value "{" returns false and sets error to the parse message prefixed with
                // the LogSearchSettings text.
                return new LogSearchSettings { RunOnLogDatabaseServer = false };
            }
        }
    }
}
