/*
 * Helpers that the agent's settings code calls. They compare and join strings, give descriptions
 * of same-named enabled connections one shared text, and flatten data-access errors into one
 * message. They also read embedded text resources and turn legacy protected JSON values into
 * decrypted text. The methods hold no state of their own. MergeDuplicateDescriptions changes the
 * objects inside the settings passed to it. ConvertLegacyProtectedString always runs
 * NormalizeProtectedString before it hands the text to UpdateSettingsSchema.DecryptOldString.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;
using Humanizer;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Templates;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.Models.Generic.Diagnostics;

namespace Gallerel.Agent.Database.Utilities;

/// <summary>
/// Contains common methods that help when handling the Agent configurations.
/// </summary>
public static class AgentHelper
{
    public static bool Compare(string firstString, string secondString, bool ignoreCase = true)
    {
        // The comparison uses the current culture, so the result can differ between machines with
        // different culture settings. With string.Compare, two nulls count as equal, while null
        // against any string, even an empty one, does not.
        return string.Compare(firstString, secondString, ignoreCase, System.Globalization.CultureInfo.CurrentCulture) == 0;
    }

    public static string AppendLineIfNotEmpty(this string original, string toAppend)
    {
        // A null, empty or whitespace-only original is dropped, not kept: ("  ", "b") gives "b",
        // while ("a", "b") gives "a" followed by Environment.NewLine and then "b". toAppend itself
        // is never checked.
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
    /// Returns an empty string for blank input, otherwise the provided text unchanged.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string JsonSafeName(string text)
    {
        // Non-blank text comes back untrimmed, so " x " keeps its spaces.
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        return text;
    }

    /// <summary>
    /// Disabled connections are skipped even when they share a name with an enabled one. The items
    /// are the same objects held in the three lists, so the merged description lands directly in
    /// settings. A second call merges the already merged text again, so each description then holds
    /// every part twice.
    /// </summary>
    public static void MergeDuplicateDescriptions(Monitoring settings)
    {
        // Get all enabled SQL Server settings and consolidate duplicates by name
        var enabledSqlSettings = settings.Connections                                   // SettingsAgent.Settings.Monitoring.Connections
            .Where(s => s.Enabled == true)
            .Select(s => (ConnectionBase)s)
            .ToList();

        // Get all enabled PostgreSQL settings and consolidate duplicates by name
        enabledSqlSettings.AddRange(settings.PostgreSqlDatabases                      // SettingsAgent.Settings.Monitoring.PostgreSqlDatabases
            .Where(s => s.Enabled == true)
            .Select(s => (ConnectionBase)s)
            .ToList());

        // Get all enabled Azure SQL settings and consolidate duplicates by name
        enabledSqlSettings.AddRange(settings.AzureSqlDatabases                         // SettingsAgent.Settings.Monitoring.AzureSqlDatabases
            .Where(s => s.Enabled == true)
            .Select(s => (ConnectionBase)s)
            .ToList());

        // Group by name to find duplicates
        var duplicateGroups = enabledSqlSettings
            .GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase);

        // For each group with duplicates, set the same description for all
        foreach (var group in duplicateGroups)
        {
            // Names are matched ordinally and without regard to case, so "Prod" on SQL Server and
            // "prod" on Azure SQL form one group. A connection whose name appears only once keeps
            // its own description.
            if (group.Count() > 1)
            {
                var combinedDescriptions = new StringBuilder();
                var isFirst = true;

                foreach (var item in group)
                {
                    // Blank descriptions add nothing, and isFirst stays true until real text is
                    // written, so the separator only ever sits between two descriptions. Example:
                    // SQL Server "A", PostgreSQL "", Azure SQL "B" gives "A", the separator line,
                    // then "B". Descriptions follow the order in which the list was built: SQL
                    // Server, then PostgreSQL, then Azure SQL.
                    if (!string.IsNullOrWhiteSpace(item.Description))
                    {
                        if (!isFirst)
                        {
                            combinedDescriptions.AppendLine("------------------------------------------");
                        }
                        combinedDescriptions.AppendLine(item.Description);
                        isFirst = false;
                    }
                }

                // Set the combined description on all items in the group
                var finalDescription = combinedDescriptions.ToString().TrimEnd();
                // If every description in the group was blank, all items, including those that
                // held null, get string.Empty. The TrimEnd above removes the newline left by the
                // last AppendLine.
                foreach (var item in group)
                {
                    item.Description = finalDescription;
                }
            }
        }
    }
    /// <summary>
    /// Converts error messages from a DAL connection into a single string.
    /// </summary>
    /// <param name="dataAccess">DAL with possible error messages.</param>
    /// <returns>All errors as a string.</returns>
    public static string GetDataAccessErrorText(DataAccessConnect dataAccess)
    {
        var allErrors = dataAccess.LogGetMessages();

        var allErrorMessages = string.Empty;

        // Aggregate without a seed throws on an empty sequence, so this guard keeps string.Empty
        // when there are no messages. Messages ["Timeout", "Login failed"] become "Timeout. Login
        // failed".
        if (allErrors.Count > 0)
        {
            allErrorMessages = allErrors.Select(l => l.message).Aggregate((current, next) => $"{current}. {next}");
        }

        return allErrorMessages;
    }

    public static int SecondsToMilliseconds(int seconds)
    {
        // 30 gives 30000. The product is an int, so above 2,147,483 seconds it no longer fits and,
        // in an unchecked context, wraps around.
        return seconds * 1000;
    }

    /// <summary>
    /// Loads a text file embedded as a resource and returns its contents as a string.
    /// </summary>
    /// <param name="resourceName">The full name of the embedded resource (e.g., "Namespace.Folder.File.html").</param>
    /// <param name="assembly">Optional: The assembly containing the resource. If null, uses the executing assembly.</param>
    /// <returns>The contents of the embedded text file as a string.</returns>
    /// <exception cref="FileNotFoundException">Thrown if the resource is not found.</exception>
    public static string GetString(string resourceName, Assembly? assembly = null)
    {
        // GetExecutingAssembly is the assembly that holds AgentHelper, not the caller's, so
        // resources in other assemblies need the assembly passed in.
        assembly ??= Assembly.GetExecutingAssembly();

        using var stream = assembly.GetManifestResourceStream(resourceName);

        // GetManifestResourceStream returns null unless the full name, namespace prefix included,
        // matches exactly. That null is turned into a FileNotFoundException instead of being
        // returned.
        if (stream == null)
        {
            throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        }

        using var reader = new StreamReader(stream);
        // StreamReader honours a byte order mark and otherwise reads UTF-8. The using declarations
        // dispose the reader and the stream when the method returns.
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Normalizes legacy protected values into the Gallerel 6.x ProtectedString shape.
    /// Accepts either a JsonElement or a string value.
    /// </summary>
    /// <param name="el">Optional legacy protected value (JsonElement or string).</param>
    /// <returns>ProtectedString with string.Empty when input is null or unrecognized.</returns>
    public static ProtectedString NormalizeProtectedString(JsonElement? el)
    {
        // Only a JsonElement is accepted. Every path returns a new ProtectedString, never null,
        // and whitespace-only values are reduced to string.Empty.
        if (el == null)
        {
            return new ProtectedString { Protected = string.Empty };
        }

        var value = el.Value;

        // A bare JSON string is taken as the protected text itself: "abc" gives Protected = "abc".
        if (value.ValueKind == JsonValueKind.String)
        {
            var raw = value.GetString();
            if (!string.IsNullOrWhiteSpace(raw))
            {
                return new ProtectedString { Protected = raw };
            }
            return new ProtectedString { Protected = string.Empty };
        }

        // The object form needs a property spelled exactly Protected, because TryGetProperty
        // matches case-sensitively. {"Protected":"abc"} gives "abc", while {"protected":"abc"} or
        // a non-string Protected value gives string.Empty.
        if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("Protected", out var protectedProp) && protectedProp.ValueKind == JsonValueKind.String)
        {
            var raw = protectedProp.GetString();
            if (!string.IsNullOrWhiteSpace(raw))
            {
                return new ProtectedString { Protected = raw };
            }
            return new ProtectedString { Protected = string.Empty };
        }

        // Numbers, arrays, JSON null and an unset default JsonElement, whose ValueKind is
        // Undefined, all end here.
        return new ProtectedString { Protected = string.Empty };
    }

    /// <summary>
    /// Converts a legacy protected JsonElement into its decrypted string.
    /// Returns string.Empty if the decryption yields nothing.
    /// </summary>
    /// <param name="protectedValue">The legacy "Protected" JsonElement.</param>
    /// <returns>The decrypted string or string.Empty if conversion failed.</returns>
    public static string ConvertLegacyProtectedString(System.Text.Json.JsonElement protectedValue)
    {
        // The JsonElement converts to JsonElement? implicitly, so the null branch in
        // NormalizeProtectedString is never taken from here. An Undefined or unrecognised element
        // still reaches DecryptOldString, as string.Empty.
        var normalized = NormalizeProtectedString(protectedValue);
        var encrypted = normalized.Protected;

        var decrypted = UpdateSettingsSchema.DecryptOldString(encrypted);

        // A null from DecryptOldString becomes string.Empty, so callers always get a string.
        return decrypted ?? string.Empty;
    }
}
