/*
 * Turns the context-properties filter setting into case-insensitive key regexes and uses them to
 * delete matching entries from a message's context-property dictionary. Parse deserializes the
 * JSON and hands the result to Compile. Compile keeps only enabled, non-blank rules and collects
 * compile failures into Error instead of throwing. A set with an Error still runs whatever regexes
 * did compile, so one bad rule doesn't disable the rest.
 */
using Gallerel.Libraries.Model.Config.SystemParameters;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.Helpers;

/// <summary>
/// Compiled set of compiled context-property filters from a
/// <see cref="ContextPropertiesFilters" /> <see cref="SystemParameter" />.
/// </summary>
public sealed class ContextPropertiesFilterSet
{
    /// <summary>
    /// Bounds each IsMatch call. A key that takes longer makes IsMatch throw
    /// RegexMatchTimeoutException to the caller of RemoveMatching.
    /// </summary>
    private static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Shared no-op set with no regexes and a null Error. It is returned for blank JSON and for a
    /// disabled or null configuration.
    /// </summary>
    public static readonly ContextPropertiesFilterSet Empty =
        new(new Regex[0], null);

    private readonly Regex[] _filters;

    private ContextPropertiesFilterSet(Regex[] filters, Exception error)
    {
        _filters = filters;
        Error = error;
    }

    /// <summary>
    /// Gets the validation error captured while compiling filters.
    /// </summary>
    public Exception Error { get; }

    /// <summary>
    /// Parses and compiles a serialized <see cref="ContextPropertiesFilters" /> value.
    /// Invalid inputs produce <see cref="Error" /> and an empty runnable filter set.
    /// </summary>
    public static ContextPropertiesFilterSet Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Empty;
        }

        ContextPropertiesFilters contextPropertiesFilters;
        try
        {
            contextPropertiesFilters = JsonConvert.DeserializeObject<ContextPropertiesFilters>(json);
        }
        catch (JsonException ex)
        {
            return new ContextPropertiesFilterSet(new Regex[0], ex);
        }
        // The JSON literal null deserializes without error to a null object, so it is reported
        // here rather than by the catch above.
        if (contextPropertiesFilters == null)
        {
            return new ContextPropertiesFilterSet(
                        new Regex[0],
                        new ArgumentException(
                            $"There is a problem with the value for System Parameter {SystemParameterKeys.ContextPropertiesFilters}. Value='{json}'"));
        }

        return Compile(contextPropertiesFilters);
    }

    /// <summary>
    /// Compiles enabled regex filter rules; disabled, empty, or invalid regex filter rules are ignored.
    /// </summary>
    public static ContextPropertiesFilterSet Compile(ContextPropertiesFilters contextPropertiesFilters)
    {
        if (contextPropertiesFilters == null
            || !contextPropertiesFilters.Enabled
            || contextPropertiesFilters.Filters == null)
        {
            return Empty;
        }

        var filters = new List<Regex>();
        var errors = new List<Exception>();

        // Null, disabled and blank rules are skipped silently and produce no error.
        foreach (var rule in contextPropertiesFilters.Filters.Where(
                     f => f != null && f.Enabled && !string.IsNullOrWhiteSpace(f.RegExFilter)))
        {
            try
            {
                filters.Add(new Regex(rule.RegExFilter, RegexOptions.IgnoreCase, MatchTimeout));
            }
            catch (ArgumentException ex)
            {
                errors.Add(new ArgumentException(
                    $"The Context properties filter '{rule.RegExFilter}' is not a valid regular expression and is ignored. {ex.Message}",
                    ex));
            }
        }

        // With the rules "token" and "([", the first compiles and the second fails. The result is
        // a one-regex set whose Error is that single ArgumentException.
        return new ContextPropertiesFilterSet(filters.ToArray(), CreateError(errors));
    }

    /// <summary>
    /// Removes matching context properties by key only; values are not used because they
    /// may contain sensitive data and must never be evaluated or selected by filters.
    /// </summary>
    public bool RemoveMatching(IDictionary<string, string> contextProperties)
    {
        if (_filters.Length == 0 || contextProperties == null || contextProperties.Count == 0)
        {
            return false;
        }

        var modified = false;
        // Keys are copied to a list first because removing from a dictionary while enumerating its
        // live Keys collection throws. With the rule "token", the keys "AccessToken" and
        // "TOKEN_ID" are both removed under IgnoreCase.
        foreach (var key in contextProperties.Keys.ToList())
        {
            if (string.IsNullOrWhiteSpace(key) || !_filters.Any(f => f.IsMatch(key)))
            {
                continue;
            }

            contextProperties.Remove(key);
            modified = true;
        }

        return modified;
    }

    private static Exception CreateError(List<Exception> errors)
    {
        if (errors.Count == 0)
        {
            return null;
        }

        if (errors.Count == 1)
        {
            return errors[0];
        }

        return new AggregateException(errors);
    }
}
