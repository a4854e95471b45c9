using System.Text.RegularExpressions;

namespace Gallerel.Agent.IBM.Services.Utilities;

/// <summary>
/// Both IsSystemName overloads must keep the same rules; AMQ. names are always filtered, SYSTEM.
/// only when enabled, and matching ignores case.
/// </summary>
public static class MQFilterHelper
{
    /// <summary>
    /// Checks if a queue or channel name is a system name (AMQ.* or SYSTEM.*)
    /// </summary>
    /// <param name="name">Queue or channel name to check</param>
    /// <param name="config">Queue manager configuration containing filter settings</param>
    /// <returns>True if name is a system name</returns>
    public static bool IsSystemName(string name, Gallerel.Agent.IBM.Models.Settings.QueueManager config)
    {
        // Always filter AMQ.* (MQ internal objects)
        if (name.StartsWith("AMQ.", StringComparison.OrdinalIgnoreCase))
            return true;

        // Conditionally filter SYSTEM.* (MQ system objects)
        if (config.FilterSystemEnabled && name.StartsWith("SYSTEM.", StringComparison.OrdinalIgnoreCase))
            return true;

        // A name that is neither AMQ. nor SYSTEM. is never treated as a system name; user exclude
        // patterns are checked separately by IsExcluded.
        return false;
    }

    /// <summary>
    /// Checks if a queue or channel name is a system name (AMQ.* or SYSTEM.*)
    /// This overload accepts the filter setting directly for channels that use separate settings
    /// </summary>
    /// <param name="name">Queue or channel name to check</param>
    /// <param name="filterSystemEnabled">Whether SYSTEM.* filtering is enabled</param>
    /// <returns>True if name is a system name</returns>
    public static bool IsSystemName(string name, bool filterSystemEnabled)
    {
        // Always filter AMQ.* (MQ internal objects)
        if (name.StartsWith("AMQ.", StringComparison.OrdinalIgnoreCase))
            return true;

        // Conditionally filter SYSTEM.* (MQ system objects)
        if (filterSystemEnabled && name.StartsWith("SYSTEM.", StringComparison.OrdinalIgnoreCase))
            return true;

        // Same rule as the config overload; if the prefixes change, change both methods together.
        return false;
    }

    /// <summary>
    /// Compiles a list of exclude filters into compiled regex objects for repeated matching.
    /// This is a performance optimization for scenarios where many names need to be checked
    /// against the same filters (e.g., discovering large numbers of queues).
    /// </summary>
    /// <param name="filters">List of exclude filters with regex patterns</param>
    /// <param name="logger">Optional logger for warning about invalid patterns</param>
    /// <returns>List of compiled Regex objects in the same order as filters (null entries for disabled filters)</returns>
    public static List<Regex?> CompileExcludeFilters(
        List<Gallerel.Agent.IBM.Models.Settings.ExcludeFilter> filters,
        Microsoft.Extensions.Logging.ILogger? logger = null)
    {
        // The result has one entry per filter, null for disabled or invalid ones, so index i
        // always lines up with filters[i].
        var compiled = new List<Regex?>(filters.Count);

        foreach (var filter in filters)
        {
            if (!filter.Enabled)
            {
                compiled.Add(null); // Placeholder for disabled filters to maintain index alignment
                continue;
            }

            // The one second timeout applies to each match; a slow match throws
            // RegexMatchTimeoutException from IsExcluded, because this try only covers
            // construction.
            try
            {
                // Compile regex with timeout protection against ReDoS attacks
                var regex = new Regex(
                    filter.Filter,
                    RegexOptions.IgnoreCase | RegexOptions.Compiled,
                    TimeSpan.FromSeconds(1));
                compiled.Add(regex);
            }
            catch (Exception ex)
            {
                // Skip invalid regex patterns with warning log
                logger?.LogWarning(
                    "Invalid regex filter '{Filter}': {Message}",
                    filter.Filter, ex.Message);
                // An invalid pattern is logged once here and then never matches, so one bad filter
                // does not stop the others.
                compiled.Add(null); // Treat invalid patterns as non-matching
            }
        }

        return compiled;
    }

    /// <summary>
    /// Fast exclusion check using pre-compiled regex objects.
    /// Use this when checking many names against the same filters.
    /// </summary>
    /// <param name="name">Queue or channel name to check</param>
    /// <param name="compiledFilters">Pre-compiled regex filters from CompileExcludeFilters()</param>
    /// <returns>True if name matches any enabled filter</returns>
    public static bool IsExcluded(
        string name,
        List<Regex?> compiledFilters)
    {
        // An empty list, or a list of only nulls, excludes nothing.
        foreach (var regex in compiledFilters)
        {
            if (regex != null && regex.IsMatch(name))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a queue or channel name matches any enabled exclude filter (including system filters).
    /// WARNING: This method compiles regex on every call. For bulk operations, use CompileExcludeFilters() + IsExcluded(name, compiledFilters) instead.
    /// </summary>
    /// <param name="name">Queue or channel name to check</param>
    /// <param name="filters">List of exclude filters with regex patterns</param>
    /// <param name="logger">Optional logger for warning about invalid patterns</param>
    /// <returns>True if name matches an exclude filter</returns>
    public static bool IsExcluded(
        string name,
        List<Gallerel.Agent.IBM.Models.Settings.ExcludeFilter> filters,
        Microsoft.Extensions.Logging.ILogger? logger = null)
    {
        // Unlike the compiled path, a match timeout is caught here as well, logged, and treated as
        // no match.
        foreach (var filter in filters.Where(f => f.Enabled))
        {
            try
            {
                // Test name against regex pattern with timeout to prevent ReDoS attacks
                if (Regex.IsMatch(name, filter.Filter, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)))
                    return true; // Exclude this name
            }
            catch (Exception ex)
            {
                // Skip invalid regex patterns with warning log
                logger?.LogWarning(
                    "Invalid regex filter '{Filter}': {Message}",
                    filter.Filter, ex.Message);
            }
        }

        // An empty filter list, or one where every filter is disabled or invalid, never excludes a
        // name.
        return false; // No filters matched, don't exclude
    }
}
