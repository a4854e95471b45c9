/*
 * Reads and writes the list of extra Service Bus host endings kept in a system parameter. Parse
 * requires a JSON array of strings and trims and lower-cases each entry. It checks each one with
 * RelayConnectionString.IsValidRelayHostSuffix and drops repeats. It throws ArgumentException with
 * a readable message at the first bad input. ToJson writes a list back as a plain JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Azure Service Bus host endings allowed in relay URLs. Stored as the JSON value of the
    /// ServiceBusRelayHostSuffixes system parameter.
    /// </summary>
    public static class ServiceBusRelayHostSuffixes
    {
        /// <summary>Name of the system parameter that stores the extra host endings.</summary>
        public const string Key = "ServiceBusRelayHostSuffixes";

        /// <summary>
        /// Parses and validates the JSON array. Every entry must be a well-formed Service Bus host
        /// ending (see <see cref="RelayConnectionString.IsValidRelayHostSuffix"/>).
        /// </summary>
        /// <param name="json">JSON array of host endings, for example ["servicebus.sovcloud-api.fr"].</param>
        /// <returns>
        /// The parsed host endings, normalized to lower case with duplicates removed; empty when the
        /// array is empty.
        /// </returns>
        /// <exception cref="ArgumentException">The value is not a valid JSON array of host endings.</exception>
        public static IReadOnlyList<string> Parse(string json)
        {
            // Blank input is an error, not an empty list; an explicit [] is the way to store no
            // entries.
            if (json is null || string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException(
                    $"The value for '{Key}' must be a JSON array of strings, for example [] or [\"servicebus.sovcloud-api.fr\"].");
            }

            JToken token;
            try
            {
                // JToken.Parse accepts any JSON value, so scalars and objects get past here and
                // are rejected by the array check below.
                token = JToken.Parse(json);
            }
            catch (JsonReaderException exc)
            {
                throw new ArgumentException($"The value for '{Key}' is not valid JSON: {exc.Message}", exc);
            }

            if (token is not JArray array)
            {
                throw new ArgumentException(
                    $"The value for '{Key}' must be a JSON array of strings, for example [] or [\"servicebus.sovcloud-api.fr\"].");
            }

            var result = new List<string>();
            foreach (var item in array)
            {
                // Numbers, nulls and nested values are refused rather than converted, so [1] fails
                // here.
                if (item.Type != JTokenType.String)
                {
                    throw new ArgumentException($"Every entry in '{Key}' must be a string; found {item.ToString(Formatting.None)}.");
                }

                // Entries are normalized before validation and duplicate removal, so "
                // ServiceBus.Sovcloud-API.fr " is checked and stored as
                // "servicebus.sovcloud-api.fr", while the error message below quotes the original
                // text.
                var suffix = ((string)item).Trim().ToLowerInvariant();
                if (!RelayConnectionString.IsValidRelayHostSuffix(suffix))
                {
                    throw new ArgumentException(
                        $"'{(string)item}' in '{Key}' is not a Service Bus host ending. An entry must start with \"servicebus.\" and hold only letters, digits, '-' and '.', for example \"servicebus.sovcloud-api.fr\".");
                }

                // An ordinal comparison after lower-casing removes repeats that differ only in
                // case or surrounding spaces; the first occurrence keeps its position.
                if (!result.Contains(suffix, StringComparer.Ordinal))
                {
                    result.Add(suffix);
                }
            }

            return result;
        }

        /// <summary>Formats host endings as the JSON stored in the <c>ServiceBusRelayHostSuffixes</c> system parameter.</summary>
        /// <param name="suffixes">Host endings.</param>
        /// <returns>A JSON array, for example [] or [&quot;servicebus.sovcloud-api.fr&quot;].</returns>
        public static string ToJson(IEnumerable<string> suffixes)
        {
            // No normalization or validation happens here, so entries are written exactly as
            // given; passing the output of Parse keeps the stored value valid.
            return JsonConvert.SerializeObject(suffixes.ToArray());
        }
    }
}
