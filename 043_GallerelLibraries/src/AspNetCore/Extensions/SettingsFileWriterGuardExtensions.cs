/*
 * Edits a service collection before the provider is built. It drops two specific background worker
 * registrations only when the host's content root resolves to a different directory than the
 * application folder. A registration is dropped only when it matches both the fixed namespace and
 * one of the two class names, so types with the same name in other namespaces are kept.
 */
using System.Collections.Frozen;

using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Libraries.AspNetCore.Extensions;

/// <summary>
/// Removes the generated Settings protection background workers when the content root is not the application folder.
/// </summary>
public static class SettingsFileWriterGuardExtensions
{
    private static readonly FrozenSet<string> GeneratedWriters = new HashSet<string>(StringComparer.Ordinal)
    {
        "SettingsDataRotationService",
        "ProtectSettingsBackgroundService",
    }.ToFrozenSet(StringComparer.Ordinal);

    private const string GeneratedNamespace = "Gallerel.Libraries.SettingsProtection";

    public static IServiceCollection RemoveSettingsFileWritersOutsideTheApplicationFolder(
        this IServiceCollection services,
        string? contentRootPath)
    {
        // Uses AppContext.BaseDirectory as the application folder to compare against.
        return RemoveSettingsFileWritersOutsideTheApplicationFolder(services, contentRootPath, AppContext.BaseDirectory);
    }

    public static IServiceCollection RemoveSettingsFileWritersOutsideTheApplicationFolder(
        this IServiceCollection services,
        string? contentRootPath,
        string? applicationFolder)
    {
        ArgumentNullException.ThrowIfNull(services);

        if (IsSameDirectory(contentRootPath, applicationFolder))
        {
            return services;
        }

        // Walks backwards so that RemoveAt never shifts an entry that has not been visited yet.
        for (var index = services.Count - 1; index >= 0; index--)
        {
            // Reading ImplementationType on a keyed descriptor throws, so keyed entries get null
            // and are kept. Factory and instance registrations have no ImplementationType either,
            // so they also survive.
            var implementationType = services[index].IsKeyedService ? null : services[index].ImplementationType;
            if (implementationType?.Namespace == GeneratedNamespace
                && GeneratedWriters.Contains(implementationType.Name))
            {
                services.RemoveAt(index);
            }
        }

        return services;
    }

    private static bool IsSameDirectory(string? first, string? second)
    {
        // Both paths are made absolute, lose any trailing separator and are compared ignoring
        // case, so "C:\App\" and "c:\app" count as the same folder.
        return string.Equals(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(first!)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(second!)),
            StringComparison.OrdinalIgnoreCase);
    }
}
