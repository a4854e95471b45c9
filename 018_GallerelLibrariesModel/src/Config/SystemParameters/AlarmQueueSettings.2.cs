using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Hold-down retry semantics for the Alarm Queue dispatcher.
    /// 
    /// SEMANTICS: <see cref="MaxRetries"/> counts retries AFTER the first attempt.
    /// </summary>
    public class AlarmQueueSettings
    {
        /// <summary>
        /// Retries after the first attempt (first attempt excluded). Range 0..int.MaxValue.
        /// Value 0 = retry forever.
        /// </summary>
        public int MaxRetries { get; set; } = 3;

        /// <summary>
        /// Per-dispatch timeout in seconds. Range 1..int.MaxValue.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 120;

        /// <summary>
        /// Validates both properties' ranges; throws <see cref="System.ArgumentException"/>.
        /// </summary>
        public void Validate()
        {
            // Zero means retry forever rather than no retries, so the lowest finite setting is one
            // retry.
            if (this.MaxRetries < 0)
            {
                throw new System.ArgumentException(
                    "MaxRetries must be 0 or greater. Use 0 to retry forever.");
            }

            if (this.TimeoutSeconds <= 0)
            {
                throw new System.ArgumentException(
                    "TimeoutSeconds must be greater than 0.");
            }
        }

        /// <summary>
        /// Parses the <c>AlarmQueue</c> Json (e.g.
        /// <c>{"MaxRetries":3,"TimeoutSeconds":120}</c>). Any null/empty/garbage/<see cref="System.ArgumentException"/>/
        /// out-of-range result falls back to the built-in defaults.
        /// </summary>
        public static AlarmQueueSettings FromJsonOrDefault(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new AlarmQueueSettings();
            }

            try
            {
                // Members missing from the JSON keep their initialiser values, so {"MaxRetries":5}
                // keeps TimeoutSeconds at 120.
                AlarmQueueSettings value = JsonConvert.DeserializeObject<AlarmQueueSettings>(json);
                if (value == null)
                {
                    return new AlarmQueueSettings();
                }

                // An out-of-range value throws here and the catch below swaps in the defaults for
                // the whole object, including any field that was valid.
                value.Validate();
                return value;
            }
            catch
            {
                return new AlarmQueueSettings();
            }
        }
    }
}
