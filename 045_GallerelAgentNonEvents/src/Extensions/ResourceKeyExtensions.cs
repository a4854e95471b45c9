/*
 * Formats a ResourceKey for display in single quotes, showing only the application when the name
 * is blank or equals it ignoring case. For example, Orders with name orders gives 'Orders', and
 * with name Inbound gives 'Orders/Inbound'.
 */
using System;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Extensions;

/// <summary>
/// Extension methods for <see cref="ResourceKey"/>.
/// </summary>
public static class ResourceKeyExtensions
{
    /// <summary>
    /// Returns a friendly display string: 'Application/Name' or 'Application' when Name == Application.
    /// </summary>
    public static string ToDisplayString(this ResourceKey key)
    {
        return !string.IsNullOrWhiteSpace(key.Name) && !string.Equals(key.Application, key.Name, StringComparison.OrdinalIgnoreCase)
            ? $"'{key.Application}/{key.Name}'"
            : $"'{key.Application}'";
    }
}
