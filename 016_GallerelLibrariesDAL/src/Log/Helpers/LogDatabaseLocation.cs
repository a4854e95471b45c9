/*
 * Answers yes-or-no questions about where a Log Database sits relative to the SQL Server that a
 * configuration connection string reaches, by running short probe queries over that connection and
 * caching each answer. Every public question goes through Cached, which stores the answer under a
 * key built from the connection string and the question's arguments and keeps it for CacheTime.
 * When the probe fails with a SQL, invalid-operation or timeout error, Cached stores false
 * instead. IsOnConfigInstance chains a database probe with the cached server-identity check, and
 * AcceptsRemoteCalls checks time-limited refusals before its cached 'rpc out' probe. Forget clears
 * every cache and refusal for one connection string, and ForgetIfStale does so only for the listed
 * SQL error numbers.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.DAL.Log.Helpers;

/// <summary>
/// Knows which SQL Server a Log Database lives on,
/// and whether remote calls to that SQL Server may be used.
/// </summary>
public static class LogDatabaseLocation
{
    /// <summary>
    /// Applied as the command timeout of each probe; how long opening the connection may take is
    /// left to the connection string.
    /// </summary>
    private const int ProbeTimeoutSeconds = 5;

    /// <summary>
    /// The System Parameter key read by ReadLogSearchSettings, also named in the warning when its
    /// value cannot be read.
    /// </summary>
    public const string LogSearchSettingsKey = "LogSearchSettings";

    /// <summary>
    /// Forget what is read about a SQL Server.
    /// Its Log Databases are looked for again at once.
    /// </summary>
    public static void Forget(string configConnectionString)
    {
        // Key joins parts with a newline, so this prefix is the connection string followed by a
        // newline. A longer connection string that merely begins with this one does not match,
        // because the character after the shared part is not a newline.
        var prefix = Key(configConnectionString, string.Empty);

        // These four caches key on the connection string first and then the question's arguments,
        // so a prefix match removes every answer for that connection string.
        foreach (var cache in new[] { _cache, _serverCache, _rpcOutCache, _ownNameCache })
        {
            // The matching keys are copied to a list first, so removal does not run while the keys
            // are still being filtered.
            foreach (var key in cache.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                cache.TryRemove(key, out _);
            }
        }

        // The setting cache is keyed by the connection string alone, with no trailing newline, so
        // the prefix does not match it; it is removed by its exact key.
        _settingCache.TryRemove(Key(configConnectionString), out _);

        // Refusals hold expiry times rather than answers, so they are cleared in a separate loop;
        // Forget therefore also lifts refusals still in force.
        foreach (var key in _refusedUntilUtc.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            _refusedUntilUtc.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// Forget what is read about a SQL Server,
    /// when the exception says that reading is stale.
    /// </summary>
    public static void ForgetIfStale(Exception exception, string configConnectionString)
    {
        // Any other exception, including a SqlException with an unlisted number, leaves the caches
        // and refusals untouched.
        if (IsStaleLocationError(exception))
        {
            Forget(configConnectionString);
        }
    }

    /// <summary>
    /// Does the exception say that a reading of where a Log Database lives is stale?
    /// </summary>
    public static bool IsStaleLocationError(Exception exception) =>
        exception is SqlException sql && IsStaleLocationError(sql.Number);

    /// <summary>208, 911, 916, 942, 976, 978, 983 and 4060.</summary>
    public static bool IsStaleLocationError(int sqlErrorNumber) => sqlErrorNumber is
        208  /* Invalid object name. */ or
        911  /* Database does not exist. */ or
        916  /* Server principal ... is not able to access the database. */ or
        942  /* Database cannot be opened because it is offline. */ or
        976  /* Database in an availability group is not accessible for queries. */ or
        978  /* Database in an availability group is accessible only with read-only intent. */ or
        983  /* Availability database replica is not in the PRIMARY or SECONDARY role. */ or
        4060 /* Cannot open database requested by the login. */;

    /// <summary>
    /// How long an answer about a SQL Server or a Log Database is remembered.
    /// </summary>
    public static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(60);

    /// <summary>
    /// How long a refusal of remote calls to a SQL Server is remembered.
    /// </summary>
    public static readonly TimeSpan RemoteCallRefusalTime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Keyed by connection string, server and database: whether the database is readable on the
    /// configuration's instance and the server is that instance.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CachedAnswer> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by connection string and server: whether the server, seen through the linked server of
    /// that name, is the configuration's own instance.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CachedAnswer> _serverCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by connection string and server only, so every RemoteSearchForm shares one 'rpc out'
    /// answer.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CachedAnswer> _rpcOutCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by connection string, server and form name; the value is the UTC moment the refusal
    /// ends.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> _refusedUntilUtc = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<string, CachedAnswer> _settingCache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by connection string and server: whether sys.servers lists that name as the local
    /// server.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CachedAnswer> _ownNameCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Immutable, so a reader always sees an answer together with its own expiry; a new answer
    /// replaces the whole object.
    /// </summary>
    private sealed class CachedAnswer
    {
        public CachedAnswer(bool answer, DateTime validUntilUtc)
        {
            Answer = answer;
            ValidUntilUtc = validUntilUtc;
        }

        public bool Answer { get; }

        public DateTime ValidUntilUtc { get; }
    }

    /// <summary>
    /// For example, Key("cs", "SRV", "Logs") gives "cs\nSRV\nLogs", and Key("cs", "") gives "cs\n",
    /// the prefix Forget uses.
    /// </summary>
    private static string Key(params string[] parts) => string.Join("\n", parts);

    /// <summary>
    /// Returns the stored answer while now is before its expiry, otherwise asks again. Example: an
    /// answer stored at t = 0 with keepFor 60 s is reused at t = 59 s, and at t = 60 s the probe
    /// runs again. Two callers that miss at the same time may both probe; the later write wins.
    /// </summary>
    private static bool Cached(ConcurrentDictionary<string, CachedAnswer> cache, string key, DateTime now, TimeSpan keepFor, Func<bool> ask)
    {
        if (cache.TryGetValue(key, out var cached) && now < cached.ValidUntilUtc)
        {
            return cached.Answer;
        }

        bool answer;

        try
        {
            answer = ask();
        }
        catch (Exception exception) when (exception is SqlException or InvalidOperationException or TimeoutException)
        {
            // A probe failing with one of these exception types counts as no, and that no is
            // cached like any answer, so a failing server is not probed again until keepFor
            // passes. Other exceptions propagate and store nothing.
            answer = false;
        }

        cache[key] = new CachedAnswer(answer, now.Add(keepFor));

        return answer;
    }

    /// <summary>Same server name (case-insensitive) and same instance start time.</summary>
    public static bool IsSameInstance(string localName, DateTime? localStarted, string remoteName, DateTime? remoteStarted)
    {
        if (string.IsNullOrWhiteSpace(localName) || string.IsNullOrWhiteSpace(remoteName) || !localStarted.HasValue || !remoteStarted.HasValue)
        {
            // Not knowing is not yes.
            return false;
        }

        // Both must agree: the same name with a different start time is a different start of an
        // instance and gives false.
        return string.Equals(localName.Trim(), remoteName.Trim(), StringComparison.OrdinalIgnoreCase)
               && localStarted.Value == remoteStarted.Value;
    }

    /// <summary>
    /// Is the database online, and may the login access it?
    /// </summary>
    public static bool IsReadableHere(string databaseStatus, bool hasAccess)
        => hasAccess && string.Equals(databaseStatus, "ONLINE", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// DATABASEPROPERTYEX gives NULL for a database it cannot find, which IsReadableHere treats as
    /// unreadable. ISNULL turns an unknown HAS_DBACCESS into 0, so the column always holds a bit.
    /// </summary>
    private const string DatabaseProbeSql = @"
SET NOCOUNT ON;
SELECT
    CONVERT(NVARCHAR(60), DATABASEPROPERTYEX(@database, 'Status')) AS [DatabaseStatus],
    CONVERT(BIT, ISNULL(HAS_DBACCESS(@database), 0)) AS [HasAccess];";

    /// <summary>Reads the name and start time of this instance, and of the linked server with the given name.</summary>
    private const string ServerProbeSql = @"
SET NOCOUNT ON;
DECLARE @remoteName NVARCHAR(256), @remoteStarted DATETIME, @sql NVARCHAR(MAX);
IF EXISTS (SELECT 1 FROM sys.servers WHERE [name] = @server AND [is_linked] = 1)
BEGIN
    SET @sql = N'SELECT @n = [n], @s = [s] FROM OPENQUERY(' + QUOTENAME(@server) + N', ''SELECT CONVERT(NVARCHAR(256), SERVERPROPERTY(''''ServerName'''')) AS [n], (SELECT [create_date] FROM [master].[sys].[databases] WHERE [database_id] = 2) AS [s]'')';
    EXEC sp_executesql @sql, N'@n NVARCHAR(256) OUTPUT, @s DATETIME OUTPUT', @n = @remoteName OUTPUT, @s = @remoteStarted OUTPUT;
END
SELECT
    CONVERT(NVARCHAR(256), SERVERPROPERTY('ServerName')) AS [LocalName],
    (SELECT [create_date] FROM [master].[sys].[databases] WHERE [database_id] = 2) AS [LocalStarted],
    @remoteName AS [RemoteName],
    @remoteStarted AS [RemoteStarted];";

    /// <summary>
    /// Uses the real probe, which reads the database first and checks the server only when the
    /// database is readable, together with the system clock.
    /// </summary>
    public static bool IsOnConfigInstance(string configConnectionString, string server, string database)
        => IsOnConfigInstance(configConnectionString, server, database, Probe, () => DateTime.UtcNow);

    /// <summary>
    /// The probe and clock are parameters so callers can supply their own. An empty server or
    /// database is answered false, with no probe and no cache entry.
    /// </summary>
    public static bool IsOnConfigInstance(string configConnectionString, string server, string database, Func<string, string, string, bool> probe, Func<DateTime> utcNow)
    {
        if (string.IsNullOrWhiteSpace(server) || string.IsNullOrWhiteSpace(database))
        {
            return false;
        }

        // The database is part of the key, so each database on a server gets its own answer.
        return Cached(_cache, Key(configConnectionString, server, database), utcNow(), CacheTime, () => probe(configConnectionString, server, database));
    }

    /// <summary>
    /// Is <paramref name="server"/> the SQL Server the connection string points to?
    /// </summary>
    public static bool IsThisInstance(string configConnectionString, string server, Func<string, string, bool> probe, Func<DateTime> utcNow)
    {
        if (string.IsNullOrWhiteSpace(server))
        {
            return false;
        }

        // Only the server is in the key, so every database probed on that server shares this
        // answer.
        return Cached(_serverCache, Key(configConnectionString, server), utcNow(), CacheTime, () => probe(configConnectionString, server));
    }

    /// <summary>
    /// The SQL compares this instance's name and tempdb creation time (database_id 2, recreated at
    /// each start of an instance) with the same values read through the linked server named server.
    /// When no linked server has that name, the remote columns are NULL and the result is false.
    /// </summary>
    private static bool ProbeServer(string configConnectionString, string server)
    {
        using var connection = new SqlConnection(configConnectionString);
        using var command = new SqlCommand(ServerProbeSql, connection);

        command.CommandTimeout = ProbeTimeoutSeconds;
        // Passed as a parameter; the SQL wraps it in QUOTENAME before building the OPENQUERY text.
        command.Parameters.Add("@server", SqlDbType.NVarChar, 256).Value = server;

        connection.Open();

        using var reader = command.ExecuteReader();

        if (!reader.Read())
        {
            return false;
        }

        // 'as' turns DBNull into null, so any column the query could not fill makes IsSameInstance
        // answer false.
        return IsSameInstance(
            reader["LocalName"] as string,
            reader["LocalStarted"] as DateTime?,
            reader["RemoteName"] as string,
            reader["RemoteStarted"] as DateTime?);
    }

    /// <summary>
    /// Stop making remote calls to an instance for <see cref="RemoteCallRefusalTime"/>.
    /// </summary>
    public static void RefuseRemoteCalls(string configConnectionString, string server)
        => RefuseRemoteCalls(configConnectionString, server, RemoteSearchForm.Branch, () => DateTime.UtcNow);

    /// <summary>
    /// Stop making remote calls to an instance for <see cref="RemoteCallRefusalTime"/>.
    /// </summary>
    public static void RefuseRemoteCalls(string configConnectionString, string server, Func<DateTime> utcNow)
        => RefuseRemoteCalls(configConnectionString, server, RemoteSearchForm.Branch, utcNow);

    /// <summary>
    /// Stop making remote calls of the given form to an instance for <see cref="RemoteCallRefusalTime"/>.
    /// </summary>
    public static void RefuseRemoteCalls(string configConnectionString, string server, RemoteSearchForm form)
        => RefuseRemoteCalls(configConnectionString, server, form, () => DateTime.UtcNow);

    /// <summary>See <see cref="RemoteSearchForm"/>.</summary>
    public static void RefuseRemoteCalls(string configConnectionString, string server, RemoteSearchForm form, Func<DateTime> utcNow)
    {
        if (string.IsNullOrWhiteSpace(server))
        {
            return;
        }

        // The refusal ends RemoteCallRefusalTime after now. Refusing again while one holds moves
        // its end further out; for example, a refusal at t = 0 lasts until t = 10 min.
        _refusedUntilUtc[Key(configConnectionString, server, form.ToString())] = utcNow().Add(RemoteCallRefusalTime);
    }

    /// <summary>
    /// Are remote calls of the given form to <paramref name="server"/> refused at this time?
    /// </summary>
    private static bool IsRefused(string configConnectionString, string server, RemoteSearchForm form, DateTime now)
        => _refusedUntilUtc.TryGetValue(Key(configConnectionString, server, form.ToString()), out var until) && now < until;

    /// <summary>
    /// Is <paramref name="server"/> a linked server with 'rpc out' enabled that is not refused?
    /// </summary>
    public static bool AcceptsRemoteCalls(string configConnectionString, string server)
        => AcceptsRemoteCalls(configConnectionString, server, ProbeRpcOut, () => DateTime.UtcNow);

    /// <summary>
    /// Is <paramref name="server"/> a linked server with 'rpc out' enabled that is not refused?
    /// </summary>
    public static bool AcceptsRemoteCalls(string configConnectionString, string server, Func<string, string, bool> probe, Func<DateTime> utcNow)
        => AcceptsRemoteCalls(configConnectionString, server, RemoteSearchForm.Branch, probe, utcNow);

    /// <summary>
    /// Is <paramref name="server"/> a linked server with 'rpc out' enabled
    /// that is not refused for <paramref name="form"/>?
    /// </summary>
    public static bool AcceptsRemoteCalls(string configConnectionString, string server, RemoteSearchForm form)
        => AcceptsRemoteCalls(configConnectionString, server, form, ProbeRpcOut, () => DateTime.UtcNow);

    /// <summary>See <see cref="RemoteSearchForm"/>.</summary>
    public static bool AcceptsRemoteCalls(string configConnectionString, string server, RemoteSearchForm form, Func<string, string, bool> probe, Func<DateTime> utcNow)
    {
        // An empty server is answered false, with no probe and no cache entry.
        if (string.IsNullOrWhiteSpace(server))
        {
            return false;
        }

        // One clock reading serves both the refusal checks and the cache, so they agree on the
        // moment.
        var now = utcNow();

        // A refusal of the Branch form holds for every form; a refusal of this form holds for it.

        if (IsRefused(configConnectionString, server, RemoteSearchForm.Branch, now) || IsRefused(configConnectionString, server, form, now))
        {
            return false;
        }

        // Refusals are checked before this and are never cached, so the end of a refusal takes
        // effect at once. The 'rpc out' answer itself may be up to CacheTime old.
        return Cached(_rpcOutCache, Key(configConnectionString, server), now, CacheTime, () => probe(configConnectionString, server));
    }

    /// <summary>
    /// server_id 0 is the local server's own entry in sys.servers. COUNT(*) converted to BIT is 1
    /// when a row matches and 0 otherwise.
    /// </summary>
    private const string OwnServerNameSql = "SELECT CONVERT(BIT, COUNT(*)) FROM sys.servers WHERE [server_id] = 0 AND [name] = @server;";

    /// <summary>
    /// Is <paramref name="server"/> the name this SQL Server has for itself?
    /// </summary>
    public static bool IsOwnServerName(string configConnectionString, string server)
        => IsOwnServerName(configConnectionString, server, ProbeOwnServerName, () => DateTime.UtcNow);

    /// <summary>
    /// Is <paramref name="server"/> the name this SQL Server has for itself?
    /// </summary>
    public static bool IsOwnServerName(string configConnectionString, string server, Func<string, string, bool> probe, Func<DateTime> utcNow)
    {
        if (string.IsNullOrWhiteSpace(server))
        {
            return false;
        }

        return Cached(_ownNameCache, Key(configConnectionString, server), utcNow(), CacheTime, () => probe(configConnectionString, server));
    }

    private static bool ProbeOwnServerName(string configConnectionString, string server)
    {
        using var connection = new SqlConnection(configConnectionString);
        using var command = new SqlCommand(OwnServerNameSql, connection);

        command.CommandTimeout = ProbeTimeoutSeconds;
        command.Parameters.Add("@server", SqlDbType.NVarChar, 256).Value = server;

        connection.Open();

        // A BIT comes back as bool; any other value counts as no.
        return command.ExecuteScalar() is bool own && own;
    }

    /// <summary>
    /// Does the "LogSearchSettings" System Parameter let Log View searches run
    /// on the Log Database servers? A value that cannot be read is logged.
    /// </summary>
    public static bool SearchesMayRunOnLogDatabaseServers(string configConnectionString)
        => SearchesMayRunOnLogDatabaseServers(configConnectionString, ReadLogSearchSettings, () => DateTime.UtcNow);

    /// <summary>
    /// The only key part is the connection string, so one answer is cached per connection string.
    /// While the value stays unreadable, the warning below is therefore written at most once per
    /// CacheTime.
    /// </summary>
    public static bool SearchesMayRunOnLogDatabaseServers(string configConnectionString, Func<string, string> storedValue, Func<DateTime> utcNow)
        => Cached(_settingCache, Key(configConnectionString), utcNow(), CacheTime, () =>
    {
        // storedValue may pass null on, since ReadLogSearchSettings reads Value through ?. when
        // the parameter is absent; parsing reports any problem through the out parameter.
        var parsed = LogSearchSettings.FromStoredValue(storedValue(configConnectionString), out var problem);

        if (problem != null)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogDatabaseLocation)).LogWarning("The System Parameter '{Key}' cannot be read ({Error}). Log View searches read every Log Database on another SQL Server through its linked server until it is corrected.", LogSearchSettingsKey, problem);
        }

        // The parsed result is returned even when a problem was reported, so its
        // RunOnLogDatabaseServer value decides the answer either way.
        return parsed.RunOnLogDatabaseServer;
    });

    /// <summary>
    /// Reads the stored value of the "LogSearchSettings" System Parameter.
    /// </summary>
    private static string ReadLogSearchSettings(string configConnectionString)
        => new SystemParameters(configConnectionString, "LogDatabaseLocation").SelectByKey(LogSearchSettingsKey)?.Value;

    /// <summary>Is 'rpc out' enabled on the linked server?</summary>
    private const string RpcOutSql = "SELECT CONVERT(BIT, MAX(CONVERT(INT, [is_rpc_out_enabled]))) FROM sys.servers WHERE [name] = @server AND [is_linked] = 1;";

    /// <summary>
    /// Answers false both when 'rpc out' is off and when no linked server has that name, because
    /// MAX over no rows gives NULL, which is not a bool.
    /// </summary>
    private static bool ProbeRpcOut(string configConnectionString, string server)
    {
        using var connection = new SqlConnection(configConnectionString);
        using var command = new SqlCommand(RpcOutSql, connection);

        command.CommandTimeout = ProbeTimeoutSeconds;
        command.Parameters.Add("@server", SqlDbType.NVarChar, 256).Value = server;

        connection.Open();

        var value = command.ExecuteScalar();

        // Only an existing linked server with 'rpc out' off is logged. Because the answer is
        // cached, the warning repeats at most once per CacheTime for each connection string and
        // server.
        if (value is bool enabled && !enabled)
        {
            GallerelLoggerFactory.CreateLogger(typeof(LogDatabaseLocation)).LogWarning("The linked server '{LinkedServer}' does not have the option 'rpc out'. Log View searches read its Log Databases through the linked server, which is slower. Enable it with: EXEC sp_serveroption N'{LinkedServer}', 'rpc out', 'true';", server, server);
        }

        return value is bool rpcOut && rpcOut;
    }

    /// <summary>Is the database readable on the configuration's instance, and is <paramref name="server"/> that instance?</summary>
    private static bool Probe(string configConnectionString, string server, string database)
        => ProbeDatabase(configConnectionString, database)
           && IsThisInstance(configConnectionString, server, ProbeServer, () => DateTime.UtcNow);

    /// <summary>
    /// Is the database online on the configuration's instance, and may the login access it?
    /// </summary>
    private static bool ProbeDatabase(string configConnectionString, string database)
    {
        // The @database parameter names the target for DATABASEPROPERTYEX and HAS_DBACCESS, so it
        // need not be the database the connection string opens.
        using var connection = new SqlConnection(configConnectionString);
        using var command = new SqlCommand(DatabaseProbeSql, connection);

        command.CommandTimeout = ProbeTimeoutSeconds;
        command.Parameters.Add("@database", SqlDbType.NVarChar, 256).Value = database;

        connection.Open();

        using var reader = command.ExecuteReader();

        if (!reader.Read())
        {
            return false;
        }

        // ISNULL keeps HasAccess from being NULL; any value that is not a bool still counts as no
        // access.
        return IsReadableHere(
            reader["DatabaseStatus"] as string,
            reader["HasAccess"] is bool hasAccess && hasAccess);
    }
}
