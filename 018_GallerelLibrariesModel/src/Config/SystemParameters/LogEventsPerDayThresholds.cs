/*
 * Holds the daily log-volume warning and error limits, checks that they are in order, and converts
 * them to and from JSON. Parse is strict and throws ArgumentException for empty, malformed or
 * out-of-range input. FromJsonOrDefault wraps Parse and returns a fresh default instance instead
 * of throwing. ToJson writes the stored form back.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Daily log-volume thresholds, stored as the JSON value of the LogEventsPerDayThresholds
    /// system parameter.
    /// </summary>
    public class LogEventsPerDayThresholds
    {
        /// <summary>
        /// When false the daily check is disabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Event count above which a day is logged as Warning; strictly below ErrorThreshold.
        /// Null disables Warning-level logging. Default 5,000,000.
        /// </summary>
        public long? WarningThreshold { get; set; } = 5_000_000;

        /// <summary>
        /// Event count above which a day is logged as Critical; must be greater than 0.
        /// Default 10,000,000.
        /// </summary>
        public long ErrorThreshold { get; set; } = 10_000_000;

        /// <summary>
        /// Optional point in time at which the thresholds were cleared.
        /// </summary>
        public DateTime? ClearDateTime { get; set; }

        /// <summary>Throws when the settings are unusable.</summary>
        public void Validate()
        {
            if (ErrorThreshold <= 0)
            {
                throw new ArgumentException("ErrorThreshold must be greater than 0.");
            }

            // The pattern does not match null, so a null WarningThreshold passes this check and
            // the next one; only zero or negative values fail here.
            if (WarningThreshold is <= 0)
            {
                throw new ArgumentException("WarningThreshold must be greater than 0, or null to never warn at that level.");
            }

            // Equal values are rejected too: with ErrorThreshold 10,000,000, a warning of
            // 10,000,000 throws while 9,999,999 passes.
            if (WarningThreshold is { } warning && warning >= ErrorThreshold)
            {
                throw new ArgumentException("WarningThreshold must be lower than ErrorThreshold, or null to never warn at that level.");
            }
        }

        /// <summary>
        /// Parses and validates a JSON value.
        /// </summary>
        /// <param name="json">JSON string to deserialize.</param>
        /// <returns>Parsed settings.</returns>
        public static LogEventsPerDayThresholds Parse(string json)
        {
            LogEventsPerDayThresholds parsed;
            try
            {
                // Properties missing from the JSON keep their initializers, so {"Enabled":false}
                // gives a warning of 5,000,000 and an error limit of 10,000,000.
                parsed = string.IsNullOrWhiteSpace(json)
                    ? null
                    : JsonConvert.DeserializeObject<LogEventsPerDayThresholds>(json);
            }
            catch (JsonException exc)
            {
                // Only JsonException is wrapped, and Validate throws ArgumentException itself, so
                // every failure of Parse reaches the caller as ArgumentException.
                throw new ArgumentException("The value is not valid json for LogEventsPerDayThresholds: " + exc.Message, exc);
            }

            // Reached for blank input and for the JSON literal null, which deserializes to null.
            if (parsed == null)
            {
                throw new ArgumentException("The value for LogEventsPerDayThresholds must not be empty.");
            }

            parsed.Validate();
            return parsed;
        }

        /// <summary>
        /// Parses a stored value tolerantly: a malformed or empty value yields the defaults.
        /// </summary>
        /// <param name="json">Stored JSON, possibly malformed.</param>
        /// <returns>Parsed settings, or an untouched defaults instance.</returns>
        public static LogEventsPerDayThresholds FromJsonOrDefault(string json)
        {
            try
            {
                return Parse(json);
            }
            catch (ArgumentException)
            {
                // Because all Parse failures are ArgumentException, this covers empty, malformed
                // and out-of-order values alike.
                return new LogEventsPerDayThresholds();
            }
        }

        /// <summary>Serializes to the stored JSON form.</summary>
        /// <returns>JSON string.</returns>
        public string ToJson()
        {
            // Every property is written, including a null ClearDateTime, because no serializer
            // settings are passed.
            return JsonConvert.SerializeObject(this);
        }
    }
}
