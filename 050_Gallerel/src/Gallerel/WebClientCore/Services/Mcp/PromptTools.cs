using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The rule for which of a prompt's required tools are not available.
/// </summary>
public static class PromptTools
{
    /// <summary>
    /// Required tools the server did not advertise. Duplicates are listed once.
    /// </summary>
    public static IReadOnlyList<string> Missing(IEnumerable<string> requiredTools, IEnumerable<string> availableTools)
    {
        // Matching is ordinal and case-sensitive, so "Search" does not satisfy a requirement for
        // "search".
        var available = availableTools.ToHashSet(StringComparer.Ordinal);
        // Order follows the first appearance in the required list, so ["a","b","a"] against ["b"]
        // gives ["a"].
        return requiredTools.Distinct(StringComparer.Ordinal).Where(name => !available.Contains(name)).ToList();
    }
}
