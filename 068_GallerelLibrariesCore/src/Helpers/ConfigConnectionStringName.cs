/*
 * Tags a configuration connection string with the calling component's Application Name, which SQL
 * Server reports for each session opened with it. Apply returns its input untouched when it is
 * empty, marked protected, unparsable or already names an application. Only in the remaining case
 * does it rebuild the string with the name added.
 */
using System;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.Core.Helpers;

/// <summary>
/// <para>Apply canonical <c>Application Name=...</c> to a Config connection string before we
/// hand it to a DAL or a Manager.</para>
/// <para>Every <see cref="SqlConnection" /> opened with the result carries the name into
/// <c>sys.dm_exec_sessions.program_name</c>.</para>
/// </summary>
/// <remarks>
/// <para>Caller-wins: if the caller did not set <c>Application Name=</c>, we add
/// the canonical name; if the caller did set one, we leave it alone.</para>
/// </remarks>
public static class ConfigConnectionStringName
{
    /// <summary>
    /// <para>Canonical <c>Application Name</c> for the Web API.</para>
    /// </summary>
    public const string WebApi = "Gallerel Web API";

    /// <summary>
    /// <para>Canonical <c>Application Name</c> for the MCP server.</para>
    /// </summary>
    public const string McpServer = "Gallerel MCP Server";

    /// <summary>
    /// <para>Canonical <c>Application Name</c> for the Logging Service.</para>
    /// </summary>
    public const string LoggingService = "Gallerel Logging Service";

    /// <summary>
    /// <para>Canonical <c>Application Name</c> for the Monitoring Service.</para>
    /// </summary>
    public const string MonitoringService = "Gallerel Monitoring Service";

    /// <summary>
    /// <para>Source name for upgrades.</para>
    /// </summary>
    public const string UpgradeSource = "Upgrade";

    /// <summary>
    /// <para><c>Application Name</c> marker for upgrades.</para>
    /// </summary>
    public const string UpgradeMarker = "Gallerel Upgrade";

    /// <summary>
    /// The keyword looked up on the parsed builder to see whether the caller already set a name.
    /// </summary>
    private const string ApplicationNameKeyword = "Application Name";

    /// <summary>
    /// Matched at the very start of the string, case-sensitively.
    /// </summary>
    private const string ProtectedPrefix = "PROTECTED_";

    /// <summary>
    /// <para>Stamps the canonical <c>Application Name</c> onto a Config connection string
    /// if the string has not already declared one.</para>
    /// </summary>
    /// <remarks>
    /// <para>A protected connection string (<c>PROTECTED_...</c>) is returned verbatim, as is one
    /// that cannot be parsed.</para>
    /// </remarks>
    /// <param name="connectionString">The connection string. Returned as it is if empty or whitespace.</param>
    /// <param name="applicationName">The canonical <c>Application Name</c> for the calling component.</param>
    /// <returns>A connection string with <c>Application Name=&lt;canonical&gt;</c> in it (or the
    /// original <paramref name="connectionString"/> verbatim if the caller had already declared an
    /// <c>Application Name=</c>, or if the input was empty / whitespace).</returns>
    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(connectionString))]
    public static string Apply(string? connectionString, string applicationName)
    {
        // A null input returns null and a whitespace-only one returns itself, before any parsing.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return connectionString!;
        }

        // Checked before parsing, so a string with this prefix never goes through the builder; a
        // lower-case prefix does not match.
        if (connectionString.StartsWith(
                ProtectedPrefix,
                StringComparison.Ordinal))
        {
            return connectionString;
        }

        SqlConnectionStringBuilder builder;

        try
        {
            // Parsing can fail for several reasons. Each catch below returns the input unchanged,
            // so Apply never throws for these exception types.
            builder = new SqlConnectionStringBuilder(connectionString);
        }
        catch (ArgumentException)
        {
            // Malformed connection string — leave it to the downstream consumer.
            return connectionString;
        }
        catch (FormatException)
        {
            return connectionString;
        }
        catch (OverflowException)
        {
            return connectionString;
        }
        catch (NotSupportedException)
        {
            return connectionString;
        }
        catch (InvalidOperationException)
        {
            return connectionString;
        }

        // ShouldSerialize is true when the parsed string set Application Name; the original text
        // is then returned, not the builder's rebuilt form.
        if (builder.ShouldSerialize(ApplicationNameKeyword))
        {
            // Caller-wins.
            return connectionString;
        }

        builder.ApplicationName = applicationName;

        // The builder rebuilds the whole string, so keywords may come back reordered or in their
        // canonical spelling. For example, Server=x;Database=y with the Web API name comes back as
        // Data Source=x;Initial Catalog=y;Application Name=Gallerel Web API.
        return builder.ConnectionString;
    }
}
