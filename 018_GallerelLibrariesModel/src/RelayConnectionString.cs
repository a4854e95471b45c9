/*
 * Parses a semicolon-separated relay connection string into RelayConnectionParameters and checks
 * it before use. TryExtractRelayConnectionParameters splits the text into case-insensitive
 * key/value pairs, requires SharedAccessKeyName, SharedAccessKey and Endpoint, and accepts only an
 * absolute sb or https endpoint on a Service Bus host. It takes the hybrid-connection name from
 * EntityPath or, failing that, from the first path segment of requestUrl, then builds the https
 * audience URI. Every failure, thrown exceptions included, returns false with its reasons joined
 * into one errors string by Append.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

    /// <summary>
    /// Filled only by a successful TryExtractRelayConnectionParameters; init-only setters keep a
    /// built instance from being changed afterward.
    /// </summary>
    public sealed class RelayConnectionParameters
    {
        /// <summary>
        /// When built by the parser, this and SharedAccessKey are never blank, since
        /// whitespace-only values are rejected as missing.
        /// </summary>
        public string SharedAccessKeyName { get; init; }
        public string SharedAccessKey { get; init; }
        public Uri Endpoint { get; init; }     // e.g. sb://mynamespace.servicebus.windows.net/
        public string EntityPath { get; init; }   // hybrid connection name
        public Uri AudienceUri { get; init; }  // derived https://{host}/{hcName}
        /// <summary>
        /// Null when the string has no ApiKey entry, and an empty string when the entry is present
        /// with no value.
        /// </summary>
        public string ApiKey { get; init; }    // optional ApiKey entry of Gallerel's own connection strings
    }

    public static class RelayConnectionString
    {
        /// <summary>
        /// On true, errors is empty; on false, parameters is null and errors holds one or more
        /// sentences.
        /// </summary>
        public static bool TryExtractRelayConnectionParameters(
            string connectionString,
            ref RelayConnectionParameters parameters,
            ref string errors,
            string requestUrl = null,
            IEnumerable<string> extraHostSuffixes = null)
        {
            // Resetting both refs first means values passed in never survive into a false result.
            parameters = null;
            errors = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    errors = "Connection string is null or empty.";
                    return false;
                }

                var kv = ParseKeyValuePairs(connectionString);

                // All three keys are checked before returning, so errors names every missing one
                // at once, e.g. 'SharedAccessKey is missing or empty. Endpoint is missing or
                // empty.'
                var foundSharedAccessKeyName = true;
                var foundSharedAccessKeyValue = true;
                var foundEndpoint = true;

                if(!TryGetNonEmpty(kv, "SharedAccessKeyName", out string sasKeyName, ref errors))
                {
                    foundSharedAccessKeyName = false;
                }
                if(!TryGetNonEmpty(kv, "SharedAccessKey", out string sasKey, ref errors))
                {
                    foundSharedAccessKeyValue = false;
                }

                if (!TryGetNonEmpty(kv, "Endpoint", out string endpointStr, ref errors))
                {
                    foundEndpoint = false;
                }
                kv.TryGetValue("EntityPath", out var entityPath); // optional
                kv.TryGetValue("ApiKey", out var apiKey); // optional

                if (!foundEndpoint || !foundSharedAccessKeyName || !foundSharedAccessKeyValue)
                    return false;

                if (!Uri.TryCreate(endpointStr, UriKind.Absolute, out var endpoint))
                {
                    errors = Append(errors, $"Endpoint is not a valid absolute URI: '{endpointStr}'.");
                    return false;
                }

                // Scheme comparison ignores case, so 'SB' passes while 'amqps' is rejected.
                if (!endpoint.Scheme.Equals("sb", StringComparison.OrdinalIgnoreCase) &&
                    !endpoint.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
                {
                    errors = Append(errors, $"Unsupported Endpoint scheme '{endpoint.Scheme}'. Expected 'sb' or 'https'.");
                    return false;
                }

                // The endpoint must be a Service Bus Relay host
                if (!endpoint.Host.EndsWith(".servicebus.windows.net", StringComparison.OrdinalIgnoreCase) &&
                    !(extraHostSuffixes?.Any(suffix => endpoint.Host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) ?? false))
                {
                    // Hosts are tested with EndsWith against '.servicebus.windows.net' and each
                    // entry of extraHostSuffixes; a null list adds no endings.
                    errors = Append(errors, $"Endpoint host '{endpoint.Host}' is not a Service Bus Relay host.");
                    return false;
                }

                // 2) Determine hybrid connection name (prefer EntityPath; otherwise derive from requestUrl)
                string hcName = FirstSegmentOrNull(entityPath);

                // EntityPath gives no name when absent, blank or only slashes; 'hc1/foo' would
                // give 'hc1'.
                if (hcName == null)
                {
                    // Try request URL: .../{hc}/{controllerRoute}/{actionRoute}
                    if (string.IsNullOrWhiteSpace(requestUrl) || !Uri.TryCreate(requestUrl, UriKind.Absolute, out var req))
                    {
                        errors = Append(errors, "EntityPath missing and requestUrl not provided or invalid.");
                        return false;
                    }

                    // Cross-check host matches the relay provided in CS
                    if (!string.Equals(req.Host, endpoint.Host, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only hosts are compared, ignoring case; the scheme and port of
                        // requestUrl are not checked.
                        errors = Append(errors, $"requestUrl host '{req.Host}' does not match Endpoint host '{endpoint.Host}'.");
                        return false;
                    }

                    // A request path '/hc1/api/values' becomes 'hc1/api/values', splits into three
                    // segments, and yields 'hc1'.
                    var path = req.AbsolutePath.Trim('/');
                    var segs = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    var derived = FirstSegmentOrNull(segs.Length > 0 ? segs[0] : null);

                    if (derived == null)
                    {
                        errors = Append(errors, "Could not derive hybrid-connection name from requestUrl.");
                        return false;
                    }
                    hcName = derived;
                }

                // 3) Build the audience (https binding URI client uses as AppliesTo scope)
                var audienceUri = BuildHttpsAudience(endpoint.Host, hcName);

                // 4) Success
                parameters = new RelayConnectionParameters
                {
                    SharedAccessKeyName = sasKeyName,
                    SharedAccessKey = sasKey,
                    Endpoint = endpoint,
                    EntityPath = hcName,
                    AudienceUri = audienceUri,
                    ApiKey = apiKey
                };
                return true;
            }
            catch (Exception ex)
            {
                // Any thrown exception becomes a false result with its message appended after
                // earlier errors.
                errors = Append(errors, ex.Message);
                return false;
            }
        }

        // --- Helpers ---

        private static Dictionary<string, string> ParseKeyValuePairs(string cs)
        {
            // Accepts: "Endpoint=sb://...;SharedAccessKeyName=...;SharedAccessKey=...;EntityPath=..."
            // Values may be quoted; keys are case-insensitive.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Every ';' ends a pair, even inside quotes; empty pieces from ';;' or a trailing ';'
            // are dropped.
            var pairs = cs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var rawPair in pairs)
            {
                var pair = rawPair.Trim();
                var idx = pair.IndexOf('=');
                // Pieces without '=' or with nothing before it, such as '=x', are skipped.
                if (idx <= 0) continue;

                // Only the first '=' splits, so 'SharedAccessKey=abc==' keeps 'abc=='; surrounding
                // double quotes are stripped, and a repeated key, compared ignoring case, keeps
                // the last value.
                var key = pair[..idx].Trim();
                var val = pair[(idx + 1)..].Trim().Trim('"');
                dict[key] = val;
            }
            return dict;
        }

        private static bool TryGetNonEmpty(IDictionary<string, string> map, string key, out string value, ref string errors)
        {
            value = null;
            // Whitespace-only counts as missing and adds '{key} is missing or empty.' to errors.
            if (!map.TryGetValue(key, out var v) || string.IsNullOrWhiteSpace(v))
            {
                errors = Append(errors, $"{key} is missing or empty.");
                return false;
            }
            value = v;
            return true;
        }

        private static string Append(string existing, string add)
        {
            // Joins with one space after trimming trailing whitespace, e.g. 'A.' plus 'B.' gives
            // 'A. B.'; an empty existing returns add alone.
            return string.IsNullOrWhiteSpace(existing) ? add : (existing.TrimEnd() + " " + add);
        }

        private static string FirstSegmentOrNull(string pathLike)
        {
            // Leading and trailing slashes are ignored, so '/hc1/x' gives 'hc1' and '///' gives
            // null.
            if (string.IsNullOrWhiteSpace(pathLike)) return null;
            // supports either a bare entity (e.g., "gallerel") or a path (e.g., "gallerel/foo")
            var first = pathLike.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            return string.IsNullOrWhiteSpace(first) ? null : first;
        }

        /// <summary>
        /// True for a Service Bus host ending such as "servicebus.sovcloud-api.fr": it starts with
        /// "servicebus." and holds only letters, digits, '-' and '.'.
        /// </summary>
        public static bool IsValidRelayHostSuffix(string suffix) =>
            suffix != null
            && suffix.StartsWith("servicebus.", StringComparison.OrdinalIgnoreCase)
            && suffix.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.');

        /// <summary>
        /// Port -1 leaves the port out of the URI, so the audience is https on the default port
        /// with path '/{hcName}'.
        /// </summary>
        private static Uri BuildHttpsAudience(string host, string hcName)
        {
            // Scope for HC management: https://{namespace}.servicebus.windows.net/{hcName}
            var ub = new UriBuilder("https", host)
            {
                Port = -1,               // default
                Path = hcName            // ensure leading '/'
            };
            return ub.Uri;
        }
    }
