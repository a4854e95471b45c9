using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Helper for filtering context properties.
/// </summary>
public static class ContextPropertiesFiltersHelper
{
    /// <summary>
    /// This method removes context properties according to the passed filters.
    /// </summary>
    /// <param name="contextPropertiesFilters">Holding the regular expression filter on context property keys</param>
    /// <param name="contextProperties">The key-value pairs that hold the context properties of the intercepted message</param>
    /// <returns>True if any context property was removed; otherwise, false.</returns>
    public static bool RemoveContextProperties(ContextPropertiesFilters contextPropertiesFilters, ref IDictionary<string, string> contextProperties)
    {
        var didRemoveCPs = false;

        // When filtering is disabled, the dictionary is left untouched and false is returned.
        if (contextPropertiesFilters.Enabled)
        {
            // Loop through all the enabled filters
            foreach (var filter in contextPropertiesFilters.Filters.Where(f => f.Enabled))
            {
                // Keys are copied to a list first because removing from a dictionary while
                // enumerating it directly throws; each filter takes a fresh snapshot, so keys
                // removed by an earlier filter are not tested again.
                var keys = contextProperties.Select(c => c.Key).ToList();

                for (var i = 0; i < keys.Count; i++)
                {
                    var currentKey = keys[i];

                    if (ShouldRemoveContextPropertyByRegExFilter(filter.RegExFilter, currentKey))
                    {
                        // CP matches filter; remove it.
                        contextProperties.Remove(currentKey);

                        didRemoveCPs = true;
                    }
                }
            }
        }

        return didRemoveCPs;
    }

    /// <summary>
    /// Helper method to validate that a context property key matches a regular expression.
    /// </summary>
    /// <param name="regExpression">A regular expression for a context property key</param>
    /// <param name="contextProperty">A context property key</param>
    /// <returns>True if the context property key matches the filter; otherwise, false.</returns>
    private static bool ShouldRemoveContextPropertyByRegExFilter(string regExpression, string contextProperty)
    {
        // Blank keys or blank patterns never match, so an empty pattern cannot strip every
        // property.
        if (string.IsNullOrWhiteSpace(contextProperty) || string.IsNullOrWhiteSpace(regExpression))
        {
            return false;
        }

        // A pattern that runs past 25 ms throws RegexMatchTimeoutException out of Match, aborting
        // the whole removal pass.
        var timeout = TimeSpan.FromMilliseconds(25);

        // The regex is built on every call, once per key and filter; an invalid pattern throws
        // ArgumentException here and is not caught in this helper.
        var regex = new Regex(regExpression, RegexOptions.IgnoreCase, timeout);

        // Match is unanchored: pattern "id" removes both "Id" and "UserIdentity" because case is
        // ignored.
        var match = regex.Match(contextProperty);

        if (match.Success)
        {
            return true;
        }

        return false;
    }
}
