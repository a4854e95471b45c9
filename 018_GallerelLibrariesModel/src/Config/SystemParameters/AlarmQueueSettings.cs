/*
 * Holds the retry and timeout settings for the alarm notification queue and turns a stored JSON
 * value into a usable instance. FromJsonOrDefault deserializes the value and runs Validate. On any
 * failure it falls back to a fresh default object (3 attempts, 120 seconds), so callers never get
 * a null or invalid instance.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Settings for the alarm notification queue (persisted via the <c>AlarmQueueSettings</c> system parameter).
    /// <c>MaxRetries = 0</c> means infinite retries; other values cap total attempts.
    /// </summary>
    public class AlarmQueueSettings
    {
        /// <summary>Maximum total send attempts, including the first attempt. 0 = retry forever.</summary>
        public int MaxRetries { get; set; } = 3;

        /// <summary>HTTP timeout in seconds for each webhook POST attempt.</summary>
        public int TimeoutSeconds { get; set; } = 120;

        /// <summary>Throws when the settings are unusable.</summary>
        public void Validate()
        {
            // Zero is allowed and means retry forever, so only negative counts are rejected.
            if (MaxRetries < 0)
            {
                throw new ArgumentException("MaxRetries must be 0 or greater. Use 0 to retry forever.");
            }

            // Zero is rejected along with negatives, so there is no value that turns the timeout
            // off.
            if (TimeoutSeconds <= 0)
            {
                throw new ArgumentException("TimeoutSeconds must be greater than 0.");
            }
        }

        /// <summary>
        /// Parses stored JSON; falls back to defaults when empty or malformed.
        /// </summary>
        /// <param name="json">Stored JSON from <c>SystemParameter.Value</c>.</param>
        /// <returns>Parsed settings or defaults.</returns>
        public static AlarmQueueSettings FromJsonOrDefault(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new AlarmQueueSettings();
            }

            try
            {
                var parsed = JsonConvert.DeserializeObject<AlarmQueueSettings>(json);
                // The JSON literal null deserializes to null rather than throwing, so it is caught
                // here.
                if (parsed == null)
                {
                    return new AlarmQueueSettings();
                }

                parsed.Validate();
                return parsed;
            }
            catch
            {
                // The bare catch treats a parse error and a Validate failure alike:
                // {"MaxRetries":-1} yields the full defaults, not a partly applied value.
                return new AlarmQueueSettings();
            }
        }
    }
}
