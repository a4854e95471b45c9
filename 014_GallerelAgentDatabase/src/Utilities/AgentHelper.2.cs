using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.Models.Generic.Diagnostics;

namespace Gallerel.Agent.Database.Utilities;

/// <summary>
/// Helpers shared by the settings conversion, validation and data-access code.
/// </summary>
public static class AgentHelper
{
    /// <summary>
    /// Compares by the current culture, so the result can differ between machines with different
    /// culture settings.
    /// </summary>
    public static bool Compare(string firstString, string secondString, bool ignoreCase = true)
    {
        return string.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;
    }

    /// <summary>
    /// A whitespace-only original counts as empty and is dropped, so no leading blank line or
    /// newline is produced.
    /// </summary>
    public static string AppendLineIfNotEmpty(this string original, string toAppend)
    {
        if (string.IsNullOrWhiteSpace(original))
        {
            return toAppend;
        }
        else
        {
            return original + Environment.NewLine + toAppend;
        }
    }

    /// <summary>
    /// Returns an empty string if the input is null or whitespace; otherwise, returns the original text.
    /// Used to ensure JSON-safe strings.
    /// </summary>
    public static string JsonSafeName(string? text)
    {
        return string.IsNullOrWhiteSpace(text) ? "" : text;
    }

    /// <summary>
    /// Only enabled connections take part; a disabled connection keeps its own description even if
    /// its name matches one that is merged.
    /// </summary>
    public static void MergeDuplicateDescriptions(Monitoring settings)
    {
        // Only consider enabled connections.
        var allConnections = settings.Connections
            .Where(s => s.Enabled)
            .Select(s => (ConnectionBase)s)
            .ToList();
        allConnections.AddRange(settings.PostgreSqlDatabases
            .Where(s => s.Enabled)
            .Select(s => (ConnectionBase)s));
        allConnections.AddRange(settings.AzureSqlDatabases
            .Where(s => s.Enabled)
            .Select(s => (ConnectionBase)s));

        // Group connections by the Name property in a case-insensitive manner.
        var groups = allConnections.GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var group in groups)
        {
            // A single connection under a name keeps its description untouched.
            if (group.Count() > 1)
            {
                // Build a merged description: all nonempty descriptions concatenated,
                // with a delimiter that appears only once per merge (between each existing description).
                StringBuilder mergedBuilder = new();
                bool first = true;
                foreach (var conn in group)
                {
                    if (!string.IsNullOrWhiteSpace(conn.Description))
                    {
                        // The separator goes only between nonempty descriptions, so two
                        // descriptions "A" and "B" give "A", a dash line, then "B".
                        if (!first)
                        {
                            mergedBuilder.AppendLine("------------------------------------------");
                        }
                        mergedBuilder.AppendLine(conn.Description);
                        first = false;
                    }
                }
                // TrimEnd removes the final newline left by AppendLine.
                string merged = mergedBuilder.ToString().TrimEnd();

                // Update every connection in the group with the merged description.
                foreach (var conn in group)
                {
                    // Every member gets the same merged text, including ones that had no
                    // description; if all were blank the result is empty.
                    conn.Description = merged;
                }
            }
        }
    }

    /// <summary>
    /// Joins all logged messages with ". " into one line; returns an empty string when there are
    /// none.
    /// </summary>
    public static string GetDataAccessErrorText(DataAccessConnect dataAccess)
    {
        var errorMessages = dataAccess.LogGetMessages();
        var errorMessage = string.Empty;

        if (errorMessages.Count > 0)
        {
            // Aggregate without a seed is safe here only because the count check above guarantees
            // at least one message.
            errorMessage = errorMessages
                .Select(l => l.message)
                .Aggregate((current, next) => current + ". " + next);
        }

        return errorMessage;
    }

    /// <summary>
    /// No overflow check: input above 2,147,483 seconds wraps around in the int multiply.
    /// </summary>
    public static int SecondsToMilliseconds(int seconds)
    {
        return (seconds * 1000);
    }

    /// <summary>
    /// Reads an embedded resource file from the specified assembly and returns its content as a string.
    /// </summary>
    /// <param name="resourceName">The full name of the embedded resource, including the default namespace and file path.</param>
    /// <param name="assembly">The assembly containing the resource (default: current executing assembly).</param>
    /// <returns>The contents of the embedded resource as a string.</returns>
    public static string GetString(string resourceName, Assembly? assembly = null)
    {
        assembly ??= Assembly.GetExecutingAssembly();

        // Returns null rather than throwing when the name does not match a resource exactly, hence
        // the explicit check below.
        using var stream = assembly.GetManifestResourceStream(resourceName);

        if (stream == null)
        {
            throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        }

        using var reader = new StreamReader(stream);

        return reader.ReadToEnd();
    }

    /// <summary>
    /// Legacy settings stored a protected value either as a plain JSON string or as an object with
    /// a "Protected" string property; both map to the same result.
    /// </summary>
    public static Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString NormalizeProtectedString(System.Text.Json.JsonElement? el)
    {
        // Missing, null-kind, numeric or otherwise shaped values all fall through to an empty
        // Protected value rather than throwing.
        if (!el.HasValue)
            return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };

        var val = el.Value;

        // scalar string
        if (val.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            var s = val.GetString();
            return string.IsNullOrWhiteSpace(s) ? new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty } : new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = s };
        }

        // object with Protected
        if (val.ValueKind == System.Text.Json.JsonValueKind.Object && val.TryGetProperty("Protected", out var p) && p.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            var s = p.GetString();
            return string.IsNullOrWhiteSpace(s) ? new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty } : new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = s };
        }

        return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };
    }

    /// <summary>
    /// A null result from decryption is turned into an empty string so callers always get a
    /// non-null value.
    /// </summary>
    public static string ConvertLegacyProtectedString(System.Text.Json.JsonElement protectedValue)
    {
        var normalized = NormalizeProtectedString(protectedValue);
        return UpdateSettingsSchema.DecryptOldString(normalized.Protected) ?? string.Empty;
    }
}
