using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Azure.Services;

using System.Text.RegularExpressions;

/// <summary>
/// Implementation of filter service for evaluating resource exclusion filters.
/// </summary>
/// <remarks>
/// Filters support both exact case-insensitive matching and regular expressions.
/// A value is first compared to the filter by exact case-insensitive string matching;
/// if that fails, the filter is evaluated as a case-insensitive regular expression.
/// An invalid regular expression never matches.
/// </remarks>
public class FilterService : IFilterService
{
    private readonly ILogger<FilterService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterService"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    public FilterService(ILogger<FilterService> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Evaluates whether a resource name matches any of the enabled exclusion filters.
    /// </summary>
    public bool ShouldExclude(string resourceName, IEnumerable<ExcludeFilter> filters)
    {
        // Blank names are never excluded, so unnamed resources always pass through the filter.
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return false;
        }

        if (filters == null)
        {
            return false;
        }

        foreach (var filter in filters)
        {
            // Null and disabled filters are skipped, and the first enabled match wins. Later
            // filters are not evaluated, so only that filter is logged.
            if (filter is { Enabled: true } && ShouldExclude(resourceName, filter))
            {
                _logger.LogDebug("Resource '{ResourceName}' excluded by filter: {FilterValue}",
                    resourceName, filter.Filter);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Evaluates whether a resource name matches a single exclusion filter.
    /// </summary>
    public bool ShouldExclude(string resourceName, ExcludeFilter filter)
    {
        if (string.IsNullOrWhiteSpace(resourceName) || filter == null)
        {
            return false;
        }

        // A filter with blank text never matches, which keeps an empty pattern from behaving as a
        // regex that matches everything.
        if (!filter.Enabled || string.IsNullOrWhiteSpace(filter.Filter))
        {
            return false;
        }

        return MatchesPattern(resourceName, filter.Filter);
    }

    /// <summary>
    /// Evaluates whether a Logic App Standard resource matches any exclusion filter.
    /// </summary>
    public bool ShouldExclude(string resourceName, string? resourceType, IEnumerable<ExcludeFilter> filters)
    {
        // Excluded when either the name or the type matches. A resource is only skipped outright
        // when both are blank; one blank side just leaves that check out.
        if (string.IsNullOrWhiteSpace(resourceName) && string.IsNullOrWhiteSpace(resourceType))
        {
            return false;
        }

        if (filters == null)
        {
            return false;
        }

        foreach (var filter in filters)
        {
            if (filter == null || !filter.Enabled || string.IsNullOrWhiteSpace(filter.Filter))
            {
                continue;
            }

            // Check name match
            if (!string.IsNullOrWhiteSpace(resourceName) && MatchesPattern(resourceName, filter.Filter))
            {
                _logger.LogDebug("Resource '{ResourceName}' excluded by filter: {FilterValue}",
                    resourceName, filter.Filter);
                return true;
            }

            // Check type match
            if (!string.IsNullOrWhiteSpace(resourceType) && MatchesPattern(resourceType, filter.Filter))
            {
                _logger.LogDebug("Resource '{ResourceName}' of type '{ResourceType}' excluded by filter: {FilterValue}",
                    resourceName, resourceType, filter.Filter);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Filters a collection of resources based on exclusion filters.
    /// </summary>
    public IEnumerable<T> FilterResources<T>(
        IEnumerable<T> resources,
        Func<T, string> nameSelector,
        IEnumerable<ExcludeFilter> filters)
    {
        if (resources == null)
        {
            return [];
        }

        if (nameSelector == null)
        {
            throw new ArgumentNullException(nameof(nameSelector));
        }

        // Filters are copied to a list once, because the lazy Where below would otherwise
        // re-enumerate the source for every resource.
        var filterList = filters?.ToList();
        if (filterList == null || filterList.Count == 0)
        {
            // No filters returns the input unchanged, without wrapping it.
            return resources;
        }

        // Evaluation is deferred: selectors and filters run only when the result is enumerated,
        // and again on each enumeration.
        return resources.Where(resource =>
        {
            var name = nameSelector(resource);
            return !ShouldExclude(name, filterList);
        });
    }

    /// <summary>
    /// Filters a collection of resources based on exclusion filters, using both name and type.
    /// </summary>
    public IEnumerable<T> FilterResources<T>(
        IEnumerable<T> resources,
        Func<T, string> nameSelector,
        Func<T, string?> typeSelector,
        IEnumerable<ExcludeFilter> filters)
    {
        if (resources == null)
        {
            return [];
        }

        if (nameSelector == null)
        {
            throw new ArgumentNullException(nameof(nameSelector));
        }

        if (typeSelector == null)
        {
            throw new ArgumentNullException(nameof(typeSelector));
        }

        var filterList = filters?.ToList();
        if (filterList == null || filterList.Count == 0)
        {
            return resources;
        }

        return resources.Where(resource =>
        {
            var name = nameSelector(resource);
            var type = typeSelector(resource);
            return !ShouldExclude(name, type, filterList);
        });
    }

    /// <summary>
    /// Thread-safe cache of compiled regex patterns. Avoids recompiling Regex instances on every call.
    /// Key = pattern string, Value = compiled Regex.
    /// </summary>
    private static readonly Dictionary<string, Regex> RegexCache = new();
    /// <summary>
    /// Dictionary is not thread-safe, so every read and write of the cache goes through this single
    /// lock.
    /// </summary>
    private static readonly object RegexCacheLock = new();

    /// <summary>
    /// Checks if a value matches a pattern.
    /// </summary>
    public bool MatchesPattern(string value, string pattern)
    {
        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(pattern))
        {
            return false;
        }

        // Try exact case-insensitive match first (faster)
        if (string.Equals(value, pattern, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Try case-insensitive regex match
        try
        {
            // The regex is unanchored, so it matches anywhere in the value: the pattern "prod"
            // excludes "my-prod-app". Anchor it with ^ and $ to require a whole-name match.
            var regex = GetOrCreateRegex(pattern);
            return regex.IsMatch(value);
        }
        catch (ArgumentException)
        {
            // Invalid regex pattern, fall back to exact match (already failed above)
            return false;
        }
    }

    /// <summary>
    /// Gets a compiled <see cref="Regex"/> from the cache or creates and caches it.
    /// Cache size is bounded to prevent unbounded heap growth in long-running services.
    /// </summary>
    private static Regex GetOrCreateRegex(string pattern)
    {
        lock (RegexCacheLock)
        {
            if (RegexCache.TryGetValue(pattern, out var cached))
            {
                return cached;
            }

            // The regex is compiled while the lock is held, so concurrent callers wait for it.
            var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Bound cache size to prevent unbounded heap growth in long-running services
            if (RegexCache.Count >= 1000)
            {
                RegexCache.Clear();
            }

            RegexCache[pattern] = regex;
            return regex;
        }
    }

    /// <summary>
    /// Validates if a pattern is a valid regular expression.
    /// </summary>
    public bool IsValidPattern(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
        {
            return false;
        }

        try
        {
            // Validation uses the same options as matching except Compiled, which does not affect
            // whether a pattern is valid; nothing is cached here.
            _ = new Regex(pattern, RegexOptions.IgnoreCase);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Parses a filter type string into a <see cref="FilterType"/> enum value.
    /// </summary>
    public FilterType ParseFilterType(string? filterTypeString)
    {
        if (string.IsNullOrWhiteSpace(filterTypeString))
        {
            return FilterType.Unknown;
        }

        // Surrounding spaces and letter case are ignored, so " Name " parses as Name. Any
        // unrecognized text maps to Unknown rather than throwing.
        return filterTypeString.Trim().ToLowerInvariant() switch
        {
            "name" => FilterType.Name,
            "type" => FilterType.Type,
            "tag" => FilterType.Tag,
            _ => FilterType.Unknown
        };
    }

    /// <summary>
    /// Checks if a filter type string represents a name filter.
    /// </summary>
    public bool IsNameFilter(string? filterType)
    {
        if (string.IsNullOrWhiteSpace(filterType))
        {
            return false;
        }

        return filterType.Trim().Equals("name", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks if a filter type string represents a type filter (Logic App Standard).
    /// </summary>
    public bool IsTypeFilter(string? filterType)
    {
        if (string.IsNullOrWhiteSpace(filterType))
        {
            return false;
        }

        return filterType.Trim().Equals("type", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks if a filter type string represents a tag filter.
    /// </summary>
    public bool IsTagFilter(string? filterType)
    {
        if (string.IsNullOrWhiteSpace(filterType))
        {
            return false;
        }

        return filterType.Trim().Equals("tag", StringComparison.OrdinalIgnoreCase);
    }
}
