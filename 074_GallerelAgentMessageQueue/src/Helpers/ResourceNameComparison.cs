using System;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Case-insensitive comparison for persisted resource-name reconciliation.
/// </summary>
public static class ResourceNameComparison
{
    /// <summary>
    /// Cached comparer for reconciliation while rendered resource names can preserve runtime casing.
    /// </summary>
    public static StringComparer Comparer { get; } = StringComparer.InvariantCultureIgnoreCase;

    /// <summary>
    /// Compares two resource names without regard to their case.
    /// </summary>
    public static bool AreEqual(string a, string b) => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
}
