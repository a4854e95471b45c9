/*
 * Writes monitoring-agent and log-agent rows into the configuration database with parameterised
 * SQL, then asks the monitoring service over HTTP to pick up a monitoring agent straight away.
 * IsConfigDatabaseInitializedAsync reports whether the schema is in place. The upserts fail with a
 * SQL error if their tables are missing. UpsertMonitoringAgentAsync returns the SourceId that
 * TrySyncMonitorAgentAsync then posts. Each method opens and disposes its own connection from the
 * shared connection string, so an instance keeps no open state between calls.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Aspire.Hosting.ApplicationModel;

/// <summary>
/// Config-DB registration of monitoring and log agent rows.
/// </summary>
internal sealed class GallerelAgentRegistrar
{
    /// <summary>
    /// Written to CreatedBy and ChangedBy on every row this class inserts or updates, so rows
    /// written by the registrar carry one fixed user name.
    /// </summary>
    private const string RegistrarUser = "Gallerel.Aspire.Hosting";
    private readonly string _connectionString;
    private readonly ILogger _logger;

    /// <summary>
    /// Nothing is opened here; the connection string is used afresh by each method call.
    /// </summary>
    public GallerelAgentRegistrar(string connectionString, ILogger logger)
    {
        _connectionString = connectionString;
        _logger = logger;
    }

    /// <summary>
    /// Returns true when the config database holds the DacPac checksum row.
    /// </summary>
    public async Task<bool> IsConfigDatabaseInitializedAsync(CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // The OBJECT_ID check lets this run against a database whose schema is not deployed yet:
        // it yields 0 instead of failing on a missing table.
        command.CommandText = "IF OBJECT_ID('dbo.SystemParameters', 'U') IS NULL SELECT 0 ELSE SELECT COUNT(1) FROM [dbo].[SystemParameters] WHERE [Key] = @Key;";
        command.Parameters.AddWithValue("@Key", "ConfigDatabaseDacpacChecksum");
        // Both branches return a single int, so the scalar is never null. Any count above zero,
        // duplicates included, counts as initialized.
        var count = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        return count > 0;
    }

    /// <summary>
    /// Idempotent upsert of a [dbo].[Sources] row (MonitoringAgent) keyed on
    /// UniqueId (then Name). Returns the resulting SourceId.
    /// </summary>
    /// <remarks><paramref name="uniqueId"/> null ⇒ the column default
    /// generates the identity on insert; non-null = pinned identity.</remarks>
    public async Task<int> UpsertMonitoringAgentAsync(string name, Guid? uniqueId, string serviceUrl,
        int pollingInterval, string authenticationKey, string? description, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // Branches run in priority order. A row with the given UniqueId is updated. Otherwise the
        // oldest row with the same Name is adopted. Otherwise a new row is inserted, and the
        // column default supplies the UniqueId when none is given. Every branch ends with one
        // SELECT of an int, so ExecuteScalarAsync reads the SourceId. The update branches leave
        // Name and Description untouched. For example, uniqueId null and no row named 'A' reaches
        // the third branch and returns the new identity.
        command.CommandText = """
            IF @UniqueId IS NOT NULL AND EXISTS (SELECT 1 FROM [dbo].[Sources] WHERE [UniqueId] = @UniqueId)
            BEGIN
                UPDATE [dbo].[Sources]
                   SET [ServiceURL] = @ServiceURL,
                       [PollingInterval] = @PollingInterval,
                       [AuthenticationEnabled] = 1,
                       [AuthenticationKey] = @AuthenticationKey,
                       [IsDeleted] = 0,
                       [ChangedBy] = @User,
                       [Changed] = SYSUTCDATETIME()
                 WHERE [UniqueId] = @UniqueId;
                SELECT [SourceId] FROM [dbo].[Sources] WHERE [UniqueId] = @UniqueId;
            END
            ELSE IF EXISTS (SELECT 1 FROM [dbo].[Sources] WHERE [Name] = @Name)
            BEGIN
                -- Setting [UniqueId] adopts the pre-existing registrar row so the row identity
                -- converges with the UniqueId the AppHost injects into the agent — a
                -- self-registering agent then finds THIS row instead of inserting a
                -- Name-colliding duplicate (SelfRegisteringAgents.md R3). Pinned to ONE row
                -- (Sources.Name has no unique constraint and duplicate names are a reachable
                -- state per R2): stamping @UniqueId onto several rows in one statement would
                -- violate UQ_Sources_UniqueId. The oldest row wins, deterministically; no row
                -- reached here carries @UniqueId, so the single-row write cannot collide.
                DECLARE @adoptedSourceId INT = (SELECT MIN([SourceId]) FROM [dbo].[Sources] WHERE [Name] = @Name);
                UPDATE [dbo].[Sources]
                   SET [UniqueId] = ISNULL(@UniqueId, [UniqueId]),
                       [ServiceURL] = @ServiceURL,
                       [PollingInterval] = @PollingInterval,
                       [AuthenticationEnabled] = 1,
                       [AuthenticationKey] = @AuthenticationKey,
                       [IsDeleted] = 0,
                       [ChangedBy] = @User,
                       [Changed] = SYSUTCDATETIME()
                 WHERE [SourceId] = @adoptedSourceId;
                SELECT @adoptedSourceId;
            END
            ELSE IF @UniqueId IS NULL
            BEGIN
                -- [UniqueId] is omitted so DF_Sources_UniqueId (NEWSEQUENTIALID()) fires;
                -- NEWSEQUENTIALID() is only legal as a column default, so the null case cannot
                -- be folded into the insert below via ISNULL(@UniqueId, NEWSEQUENTIALID()).
                INSERT INTO [dbo].[Sources]
                    ([Name], [Description], [AuthenticationEnabled], [AuthenticationKey], [IsDeleted],
                     [ServiceURL], [PollingInterval], [CreatedBy], [Created], [ChangedBy], [Changed])
                VALUES
                    (@Name, @Description, 1, @AuthenticationKey, 0,
                     @ServiceURL, @PollingInterval, @User, SYSUTCDATETIME(), @User, SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS INT);
            END
            ELSE
            BEGIN
                INSERT INTO [dbo].[Sources]
                    ([UniqueId], [Name], [Description], [AuthenticationEnabled], [AuthenticationKey], [IsDeleted],
                     [ServiceURL], [PollingInterval], [CreatedBy], [Created], [ChangedBy], [Changed])
                VALUES
                    (@UniqueId, @Name, @Description, 1, @AuthenticationKey, 0,
                     @ServiceURL, @PollingInterval, @User, SYSUTCDATETIME(), @User, SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS INT);
            END
            """;
        command.Parameters.AddWithValue("@Name", name);
        // The explicit UniqueIdentifier type keeps the parameter typed the same whether it holds a
        // Guid or DBNull. The IS NULL tests and the UniqueId comparisons both read it.
        command.Parameters.Add(new SqlParameter("@UniqueId", System.Data.SqlDbType.UniqueIdentifier)
        {
            Value = (object?)uniqueId ?? DBNull.Value
        });
        // Description only reaches the inserts, so re-registering an existing agent never changes
        // its description.
        command.Parameters.AddWithValue("@Description", (object?)description ?? DBNull.Value);
        command.Parameters.AddWithValue("@AuthenticationKey", authenticationKey);
        command.Parameters.AddWithValue("@ServiceURL", serviceUrl);
        command.Parameters.AddWithValue("@PollingInterval", pollingInterval);
        command.Parameters.AddWithValue("@User", RegistrarUser);

        // A failing statement throws from here, and nothing is logged for it. On success the
        // logged SourceId is the one returned to the caller.
        var sourceId = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        _logger.LogInformation("Registered monitoring agent '{Name}' (SourceId {SourceId}) → {ServiceURL}.",
            name, sourceId, serviceUrl);
        return sourceId;
    }

    /// <summary>
    /// Idempotent upsert of a [dbo].[LogAgentSources] row keyed on [Name].
    /// Returns the resulting LogAgentSourceId.
    /// </summary>
    /// <remarks>
    /// The update resurrects a soft-deleted row (IsDeleted = 0).
    /// </remarks>
    public async Task<int> UpsertLogAgentAsync(string name, long logAgentValueId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // Matches on Name alone. If several rows share a Name, the update touches all of them and
        // the SELECT returns several rows, of which ExecuteScalarAsync reads only the first.
        command.CommandText = """
            IF EXISTS (SELECT 1 FROM [dbo].[LogAgentSources] WHERE [Name] = @Name)
            BEGIN
                UPDATE [dbo].[LogAgentSources]
                   SET [LogAgentValueId] = @LogAgentValueId,
                       [IsActive] = 1,
                       [IsDeleted] = 0,
                       [ChangedBy] = @User,
                       [Changed] = SYSUTCDATETIME()
                 WHERE [Name] = @Name;
                SELECT [LogAgentSourceId] FROM [dbo].[LogAgentSources] WHERE [Name] = @Name;
            END
            ELSE
            BEGIN
                INSERT INTO [dbo].[LogAgentSources]
                    ([LogAgentValueId], [Name], [IsActive], [IsDeleted], [CreatedBy], [Created], [ChangedBy], [Changed])
                VALUES
                    (@LogAgentValueId, @Name, 1, 0, @User, SYSUTCDATETIME(), @User, SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS INT);
            END
            """;
        command.Parameters.AddWithValue("@Name", name);
        // A long is sent as bigint, matching whatever width the LogAgentValueId column accepts.
        command.Parameters.AddWithValue("@LogAgentValueId", logAgentValueId);
        command.Parameters.AddWithValue("@User", RegistrarUser);

        // The insert branch casts SCOPE_IDENTITY to INT. A new row with identity 42 therefore
        // yields 42, which is also what the update branch would return on the next run.
        var sourceId = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        _logger.LogInformation("Registered log agent '{Name}' (LogAgentSourceId {LogAgentSourceId}, LogAgentValueId {LogAgentValueId}).",
            name, sourceId, logAgentValueId);
        return sourceId;
    }

    /// <summary>
    /// Best-effort immediate agent-list pickup by the Monitoring Service.
    /// Every failure other than cancellation is logged and swallowed.
    /// </summary>
    public async Task TrySyncMonitorAgentAsync(string monitoringServiceBaseUrl, int sourceId, CancellationToken cancellationToken)
    {
        // Registration never fails because of this call: apart from cancellation, the caller
        // always gets a completed task.
        try
        {
            // A new client is created and disposed on each call. The 10-second timeout bounds how
            // long this call waits on an unresponsive service.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(10);
            // The body is the bare SourceId, so SourceId 7 is sent as the JSON number 7.
            using var content = new StringContent(sourceId.ToString(), Encoding.UTF8, "application/json");
            // TrimEnd stops a base URL that ends in '/' from producing a double slash before
            // Service/Monitoring/SyncMonitorAgent.
            using var response = await httpClient.PostAsync(
                    $"{monitoringServiceBaseUrl.TrimEnd('/')}/Service/Monitoring/SyncMonitorAgent", content, cancellationToken)
                .ConfigureAwait(false);
            // PostAsync does not throw on HTTP error codes, so a non-success status is only logged
            // here and is not raised.
            _logger.LogInformation("Immediate MonitoringService sync for SourceId {SourceId} returned {StatusCode}.",
                sourceId, (int)response.StatusCode);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Logged at Information level, because the periodic rescan named in the message still
            // registers the agent later. Cancellation of the caller's token skips this
            // handler through the filter and reaches the caller.
            _logger.LogInformation(exception, "Immediate MonitoringService sync for SourceId {SourceId} failed; the 30 s rescan will pick it up.", sourceId);
        }
    }
}
