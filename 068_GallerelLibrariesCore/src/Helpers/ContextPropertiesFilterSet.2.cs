using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.SystemParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.Helpers
{
    /// <summary>
    /// Compiled view of the <see cref="SystemParameterKeys.ContextPropertiesFilters"/> system parameter.
    /// <para>
    /// Distributed through the standard System Parameters Cache Refresh notification (see
    /// <see cref="DAL.Config.ContextPropertiesFilters.SelectAll(int?)"/>), so every process keeps its own
    /// compiled copy with no additional cross process plumbing.
    /// </para>
    /// </summary>
    public sealed class ContextPropertiesFilterSet
    {
        /// <summary>
        /// Upper bound for a single regular expression evaluation. User supplied patterns must not be able to
        /// stall endpoint processing, so a pattern that takes longer than this throws instead of hanging.
        /// </summary>
        private static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A shared instance with no filters and no error. RemoveMatching on it always returns
        /// false.
        /// </summary>
        public static readonly ContextPropertiesFilterSet Empty = new ContextPropertiesFilterSet(new Regex[0], null);

        private readonly Regex[] _filters;

        private ContextPropertiesFilterSet(Regex[] filters, Exception error)
        {
            _filters = filters;
            Error = error;
        }

        /// <summary>Reason this set could not be compiled. Null when compiled cleanly.</summary>
        public Exception Error { get; }

        /// <summary>
        /// Compiles the JSON value of the Context properties filter system parameter. A null/whitespace value
        /// yields <see cref="Empty"/> (filtering disabled, identical to a missing parameter). An value that can
        /// not be read or deserialized also yields <see cref="Empty"/> and puts the reason in <see cref="Error"/>.
        /// </summary>
        public static ContextPropertiesFilterSet Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return Empty;
            }

            ContextPropertiesFilters parsed;
            try
            {
                // Only a JsonException becomes an Error. Any other exception from deserialization
                // propagates to the caller.
                parsed = JsonConvert.DeserializeObject<ContextPropertiesFilters>(json);
            }
            catch (JsonException e)
            {
                return new ContextPropertiesFilterSet(new Regex[0], e);
            }

            // JSON such as "null" deserializes to null and is reported as an error rather than as
            // disabled filtering.
            if (parsed == null)
            {
                return new ContextPropertiesFilterSet(
                    new Regex[0],
                    new ArgumentException($"There is a problem with the value for System Parameter {SystemParameterKeys.ContextPropertiesFilters}. Value='{json}'"));
            }

            return Compile(parsed);
        }

        /// <summary>
        /// Compiles the list of patterns. Disabled rules or a disabled configuration are dropped. A pattern that
        /// can not be compiled throws <see cref="ArgumentException"/> when the regular expression is constructed,
        /// it is dropped at compile time and collected in <see cref="Error"/> so the failure is not silently
        /// missed.
        /// </summary>
        public static ContextPropertiesFilterSet Compile(ContextPropertiesFilters contextPropertiesFilters)
        {
            if (contextPropertiesFilters == null || !contextPropertiesFilters.Enabled || contextPropertiesFilters.Filters == null)
            {
                return Empty;
            }

            var regexFilters = new List<Regex>();
            var errors = new List<Exception>();
            // Null, disabled or blank rules are skipped silently. Only patterns that fail to
            // compile are reported.
            foreach (var filter in contextPropertiesFilters.Filters.Where(f => f != null && f.Enabled && !string.IsNullOrWhiteSpace(f.RegExFilter)))
            {
                try
                {
                    // Matching ignores case. The timeout makes IsMatch throw
                    // RegexMatchTimeoutException, and RemoveMatching does not catch it.
                    regexFilters.Add(new Regex(filter.RegExFilter, RegexOptions.IgnoreCase, MatchTimeout));
                }
                catch (ArgumentException e)
                {
                    errors.Add(new ArgumentException(
                        $"The Context properties filter '{filter.RegExFilter}' is not a valid regular expression and is ignored. {e.Message}",
                        e));
                }
            }

            // Valid patterns still apply when others fail, so a set can filter and carry an Error
            // at the same time.
            return new ContextPropertiesFilterSet(regexFilters.ToArray(), CreateError(errors));
        }

        /// <summary>
        /// Removes every context property which name matches one or more of the filters.
        /// Requires a writable <paramref name="contextProperties"/>, read only projections can not be passed in here.
        /// </summary>
        /// <returns>True when one or more context properties were removed, otherwise false.</returns>
        public bool RemoveMatching(IDictionary<string, string> contextProperties)
        {
            if (_filters.Length == 0 || contextProperties == null || contextProperties.Count == 0)
            {
                return false;
            }

            var removedAny = false;

            // The keys are copied first, because removing entries while enumerating the dictionary
            // would throw.
            foreach (var key in contextProperties.Keys.ToList())
            {
                // Blank keys are never removed, even by a pattern that would match them.
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                if (_filters.Any(filter => filter.IsMatch(key)))
                {
                    contextProperties.Remove(key);
                    removedAny = true;
                }
            }

            return removedAny;
        }

        private static Exception CreateError(List<Exception> errors)
        {
            if (errors.Count == 0)
            {
                return null;
            }

            // A single error is returned as is so its message is not wrapped. Two or more are
            // combined.
            return errors.Count == 1 ? errors[0] : new AggregateException(errors);
        }
    }
}
