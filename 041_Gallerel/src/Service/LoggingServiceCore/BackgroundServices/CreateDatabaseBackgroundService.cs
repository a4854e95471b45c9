/*
 * Runs a periodic job that decides whether the logging system needs a new log database and, when
 * it does, deploys one from a DACPAC, verifies it, grants access and registers it in the
 * configuration database. Each run of DoWorkAsync opens a DI scope, stores the scoped managers in
 * fields that every helper uses, reads split thresholds and SQL settings from system parameters,
 * and then follows one of two paths. With no active log database it creates one straight away,
 * based on the newest registered database or, when none is registered, on the configuration
 * server. Otherwise it creates one only when CreateIfTimeExceeded or CreateIfSizeExceeded reports
 * that a threshold is reached. CreateDatabase picks a unique name and a storage location, calls
 * Deploy (plus availability group steps when a group exists), runs VerifyCreatedDatabase and saves
 * the record, and failures go to both the logger and the audit log.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Models.Generic.Base.SQL;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.DeployDatabase;
using Gallerel.Service.LoggingServiceCore.Exceptions;
using Gallerel.Service.LoggingServiceCore.Helpers;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Services;
using Gallerel.Service.LoggingServiceCore.SettingModels;
using Gallerel.Libraries.SecretManagement;
using DacDeployOptions = Microsoft.SqlServer.Dac.DacDeployOptions;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// Background worker built on AgentBackgroundService; the base class calls DoWorkAsync on the
/// interval returned by GetIntervalFromSettings and calls SettingsUpdated when the settings change.
/// </summary>
public class CreateDatabaseBackgroundService(
    ILogger<CreateDatabaseBackgroundService> logger,
    IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
    IAppCache cache,
    IServiceScopeFactory serviceScopeFactory,
    bool startImmediately = true)
    : AgentBackgroundService<LoggingServiceSettingsModel>(logger, optionsMonitor, startImmediately)
{

    private const string SQLPROCGETDATABASESIZE = @"SELECT 
          database_name = DB_NAME(database_id)
        , log_size_mb = CAST(SUM(CASE WHEN type_desc = 'LOG' THEN size END) / 128 AS INT)
        , row_size_mb = CAST(SUM(CASE WHEN type_desc = 'ROWS' THEN size END) / 128 AS INT)
        , total_size_mb = CAST(SUM(size) / 128 AS INT)
    FROM [{0}].[master].[sys].[master_files] WITH(NOWAIT)
    WHERE DB_NAME(database_id) = @databaseName
        OR @databaseName IS NULL
    GROUP BY database_id";
    private readonly IAppCache _cache = cache;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    /// <summary>
    /// The fields below are set again at the start of every DoWorkAsync run from that run's scope,
    /// so the private helpers must only be called inside DoWorkAsync, after those assignments and
    /// while the scope is still alive.
    /// </summary>
    private SystemParameterManager _systemParameterManager;
    private LogDatabasesManager _logDatabasesManager;
    private MicrosoftSqlServerManager _microsoftSqlServerManager;

    private AuditManager _auditManager;
    private UserService _userService;

    private SecretManager _secretManager;

    protected override async Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // A fresh scope per run gives each run its own scoped managers; the scope is disposed when
        // DoWorkAsync returns, so the manager fields must not be used after that.
        using var scope = _serviceScopeFactory.CreateScope();

        _systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();
        _logDatabasesManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();
        _microsoftSqlServerManager = scope.ServiceProvider.GetRequiredService<MicrosoftSqlServerManager>();

        _auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
        _userService = scope.ServiceProvider.GetRequiredService<UserService>();

        _secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

        // IOptionsSnapshot is resolved from the scope, so each run picks up the configuration
        // database connection string as it stands at that moment.
        var configurationDatabaseConnectionString = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString;

        // One correlation id is shared by every audit entry and save in this run, so all records
        // from one check can be tied together.
        var logAuditHelper = new LogAuditHelper("Logging Service", "Create Database Worker", null)
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };

        try
        {
            // Both split thresholds are read as strings and parsed further down; a value that is
            // not an int throws ArgumentException, which the outer catch records as a warning.
            var daysToSplitDatabaseOn = _systemParameterManager.GetByKey(SystemParameterKeys.DaysToSplitDatabaseOn).Value;
            var sizeToSplitDatabaseOConfig = _systemParameterManager.GetByKey(SystemParameterKeys.SizeToSplitDatabaseOn).Value;

            var sqlPackageExecutable = _systemParameterManager.GetByKey(SystemParameterKeys.SqlPackageExecutable);
            var logDatabaseDacPacPath = Path.Combine(settings.DacpacPath, "Gallerel.LogDatabase.dacpac");
            // When a SqlPackage path is resolved (the stored one, or one found by searching from
            // the current directory), it is written back to the system parameter. When nothing
            // resolves, the stored value is left untouched and only a debug message is logged.
            var resolvedSqlPackage = SqlPackageExecutableResolver.Resolve(
                sqlPackageExecutable.Value,
                () => IMDatabase.FindSqlPackage(".", 200),
                File.Exists);
            if (resolvedSqlPackage != null)
            {
                sqlPackageExecutable.Value = resolvedSqlPackage;
                _systemParameterManager.Save(sqlPackageExecutable, SequentialGuid.NewSequentialGuid());
            }
            else if (string.IsNullOrWhiteSpace(sqlPackageExecutable.Value) || !File.Exists(sqlPackageExecutable.Value))
                _logger.LogDebug("SystemParameter 'SqlPackageExecutable' ('{SqlPackageExecutable}') is not accessible from the Logging Service; it is kept as is, because the Logging Service does not use it.", sqlPackageExecutable.Value);


            if (!int.TryParse(daysToSplitDatabaseOn, out var daysToSplitDatabaseOnValue))
                throw new ArgumentException($"DaysToSplitDatabaseOn is not a valid int, value='{daysToSplitDatabaseOn}'");

            if (!int.TryParse(sizeToSplitDatabaseOConfig, out var sizeToSplitDatabaseOnValue))
                throw new ArgumentException($"SizeToSplitDatabaseOn is not a valid int, value = '{sizeToSplitDatabaseOConfig}'");

            // A missing, blank or JSON-null SqlServer parameter falls back to a local, non-cloud
            // default whose host, linked server and server are all "localhost".
            var sqlServerDetails = FetchAndDeserializeParameter<SqlServerDetails>(SystemParameterKeys.SqlServer) ?? new SqlServerDetails { IsCloudServer = false, Host = "localhost", LinkedServerName = "localhost", Server = "localhost" };
            // A missing SqlPackageParams parameter falls back to trusting no server certificate
            // and not encrypting the deploy connection.
            var sqlPackageParams = FetchAndDeserializeParameter<SqlPackageParams>(SystemParameterKeys.SqlPackageParams) ?? new SqlPackageParams { SourceTrustServerCertificate = false, SourceEncryptConnection = false };

            logAuditHelper.StartTimer();

            // A null result means no availability group; that null is passed on and switches
            // CreateDatabase, CreateIfSizeExceeded and VerifyCreatedDatabase to their
            // single-server paths.
            var alwaysOnHighAvailabilityGroup = _microsoftSqlServerManager.GetAvailabilityGroup();

            var logTable = _logDatabasesManager.SelectActiveLogDatabase();

            // No active log database: a new one is created right away without checking the split
            // thresholds, and the run ends with the return below.
            if (logTable == null)
            {
                try
                {
                    _logger.LogInformation("Time to create a new Log Database. There is no active Log Database. This usually only occurs on the very first run (but it could also occur if a user modified, or added an end date to what was once the active Log database)");

                    // The registered database with the latest EndDate serves as the template for
                    // the new one; null here means no log database has been registered yet.
                    logTable = _logDatabasesManager.GetAll().OrderByDescending(lt => lt.EndDate).FirstOrDefault();

                    if (logTable == null)
                    {
                        var serverBuilder = new SqlConnectionStringBuilder(configurationDatabaseConnectionString);
                        // The linked server starts from the configured LinkedServerName and the
                        // deploy server from the configuration database's data source; for servers
                        // that are not cloud servers, the linked server may be replaced below.
                        ServerInstance newLogDatabaseLinkedServer = sqlServerDetails.LinkedServerName;
                        ServerInstance newLogDatabaseServer = serverBuilder.DataSource;

                        if (!sqlServerDetails.IsCloudServer)
                        {
                            if (alwaysOnHighAvailabilityGroup != null)
                            {
                                // With an availability group, the configuration server's name
                                // without its port is used as the linked server.
                                newLogDatabaseLinkedServer = newLogDatabaseServer.ToStringWithoutPortConfig();
                            }
                            else
                            {
                                // Without a group, a named instance is reached through the local
                                // machine; for example, a data source of "SQLHOST\LOGS" gives the
                                // linked server "localhost\LOGS". A default instance keeps the
                                // configured LinkedServerName.
                                if (
                                    newLogDatabaseServer.HasInstance()
                                )
                                    newLogDatabaseLinkedServer = $@"localhost\{newLogDatabaseServer.GetInstance()}";
                            }
                        }

                        _logger.LogInformation(
                            $"Settings for the new none active Log database, linked server: '{newLogDatabaseLinkedServer}'");

                        try
                        {
                            // The linked server is checked before anything is deployed; any
                            // failure is logged and rethrown wrapped, so no database is created
                            // through a linked server that cannot be reached.
                            _logDatabasesManager.VerifyLinkedServer(newLogDatabaseLinkedServer);
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e,
                                "There is a critical problem accessing The SQL instance using the Linked Server '{linkedServerName}'",
                                newLogDatabaseLinkedServer);
                            throw new Exception($"There is a critical problem accessing The SQL instance using the Linked Server '{newLogDatabaseLinkedServer}'", e);
                        }

                        // The first database is given a start time at the start of the hour seven
                        // days back, which CreateDatabase then cuts to the start of that day;
                        // firstDatabase suppresses the opening "Creating a new..." audit entry.
                        CreateDatabase(newLogDatabaseServer, newLogDatabaseLinkedServer, logAuditHelper,
                            logDatabaseDacPacPath,
                            configurationDatabaseConnectionString, alwaysOnHighAvailabilityGroup, sqlServerDetails, sqlPackageParams, DateTimes.StartOf(DateTime.Now.AddDays(-7), DateTimes.Unit.Hour),
                            firstDatabase: true);
                    }
                    else
                    {
                        // The new database goes on the same server as the latest registered one
                        // and starts at that database's EndDate, so the time ranges follow on from
                        // each other.
                        var lastestLogDatabaseServer = logTable.GetFullServerName();

                        CreateDatabase(lastestLogDatabaseServer, logTable.GetFullServerName(), logAuditHelper,
                            logDatabaseDacPacPath,
                            configurationDatabaseConnectionString, alwaysOnHighAvailabilityGroup, sqlServerDetails, sqlPackageParams, logTable.EndDate, isRemoteServer: logTable.IsRemoteServer);
                    }

                    var text = "Checks whether new log database should be created, or not";
                    _logger.LogInformation(text);
                    _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.None, LogAuditLevel.Informational));
                }
                catch (Exception e)
                {
                    // Failures in the no-active-database path are audited as errors here and then
                    // rethrown, so the outer catch also records them as a warning.
                    _logger.LogError(e, "Failed to create a new Log Database");
                    _auditManager.Save(logAuditHelper.CreateLog("Failed to create a new Log Database",
                        LogAuditStatus.Failure, LogAuditLevel.Error));
                    throw;
                }


                return;
            }

            var logDatabaseServer = logTable.GetFullServerName();

            // The conditions short-circuit: when the time threshold qualifies, the size query is
            // not run at all. The else branch is reached only when both were evaluated, so
            // dateDiff and readSize are set there.
            if (CreateIfTimeExceeded(logAuditHelper, logTable, daysToSplitDatabaseOnValue, out var dateDiff) ||
                CreateIfSizeExceeded(logAuditHelper, logTable, alwaysOnHighAvailabilityGroup, configurationDatabaseConnectionString, sizeToSplitDatabaseOnValue, out var readSize))
            {
                CreateDatabase(logDatabaseServer, logTable.Server, logAuditHelper, logDatabaseDacPacPath,
                    configurationDatabaseConnectionString, alwaysOnHighAvailabilityGroup, sqlServerDetails, sqlPackageParams, isRemoteServer: logTable.IsRemoteServer);
            }
            else
            {
                // The size threshold is a GB value, multiplied by 1024 for the message; for
                // example, 50 is reported as 51200 MB.
                var text =
                    $"The system skipped creating a new Log Database as none of the split conditions qualifies. The current size is {readSize} MB. {dateDiff} days have passed since the start of the current active database ({logTable.Database}@{logTable.Server}). System Parameters for the split conditions are {sizeToSplitDatabaseOnValue * 1024} MB / {daysToSplitDatabaseOnValue} days";
                _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Info, LogAuditLevel.Informational));
                _logger.LogInformation(text);
            }
        }
        catch (Exception e)
        {
            // Any failure in the run ends here and is audited and logged, and nothing propagates
            // out of DoWorkAsync.
            var text = @"An error occurred while checking/creating the Log database, exception: '" + e.Message + @"'";
            _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Failure, LogAuditLevel.Warning));
            _logger.LogError(e, text);
        }
    }

    /// <summary>
    /// Returns true when the active database is at least daysToSplitDatabaseOn whole days old and
    /// no other registered database already covers the next 24 hours. dateDiff always gets the
    /// elapsed day count so the caller can report it.
    /// </summary>
    private bool CreateIfTimeExceeded(LogAuditHelper logAuditHelper, LogDatabase logDatabase, int daysToSplitDatabaseOn, out int dateDiff)
    {
        var text = string.Empty;
        var currentDate = DateTime.UtcNow;
        var startDate = logDatabase.StartDate;

        // TimeSpan.Days truncates, so 10 days and 20 hours counts as 10; with a threshold of 10
        // that qualifies, while 9 days and 23 hours does not.
        dateDiff = currentDate.Subtract(startDate).Days;
        if (dateDiff >= daysToSplitDatabaseOn)
        {
            // Get new database for today.
            var databasesInInterval =
                _logDatabasesManager.SelectLogDatabasesInInterval(currentDate, currentDate.AddDays(1), true);
            // The active database itself is left out, so only another database already set up for
            // the coming day suppresses the split and prevents a duplicate.
            databasesInInterval = databasesInInterval.Where(db => db.LogDatabaseId != logDatabase.LogDatabaseId)
                .ToList();
            if (databasesInInterval.Count == 0)
            {
                text =
                    $"Time to create a new Log Database. '{dateDiff}' days elapsed since the date of creation ({startDate}) which is greater than the system parameter value for the days to split: '{daysToSplitDatabaseOn}'";
                _logger.LogInformation(text);
                _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Success, LogAuditLevel.Informational));

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs SQLPROCGETDATABASESIZE through the configuration database connection and returns true
    /// when the reported size is above sizeToSplitDatabaseOn GB. readSize is left empty when no row
    /// comes back.
    /// </summary>
    private bool CreateIfSizeExceeded(LogAuditHelper logAuditHelper, LogDatabase logTable, AvailabilityGroup alwaysOnHighAvailabilityGroup, string connectionString, int sizeToSplitDatabaseOn, out string readSize)
    {
        readSize = string.Empty;
        var result = false;

        using (var con = new SqlConnection(connectionString))
        {
            con.Open();

            // Ensure for split on size we use the actual overall connection string and not the direct server
            var logTableServer = logTable.Server;

            // For cloud servers the stored Host is queried instead of Server, and with an
            // availability group the primary replica's name takes over from both.
            if (logTable.IsCloudServer.HasValue && logTable.IsCloudServer.Value)
                logTableServer = logTable.Host;

            if (alwaysOnHighAvailabilityGroup != null)
                logTableServer = alwaysOnHighAvailabilityGroup.GetPrimaryReplica().ServerName;

            // The server name is placed inside [..] in the four-part name, so any "]" is doubled
            // to keep the bracketed name intact.
            var sqlStoredProc = string.Format(SQLPROCGETDATABASESIZE, logTableServer?.Replace("]", "]]"));

            using (var cmd = new SqlCommand(sqlStoredProc, con))
            {
                // A null database name is sent as an empty string, not NULL, so the "IS NULL"
                // branch never matches and an unknown name simply returns no rows.
                cmd.Parameters.AddWithValue("@databaseName", logTable.Database ?? string.Empty);

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Column index 2 is row_size_mb, the ROWS (data) file size. If several rows
                    // came back, the last one read would decide the result.
                    readSize = reader[2]?.ToString() ?? string.Empty;
                    // int.Parse throws on an empty or non-numeric value, and that exception
                    // reaches the outer catch in DoWorkAsync.
                    var size = int.Parse(reader[2]?.ToString() ?? string.Empty);

                    // The threshold is in GB and is compared in MB; for example, with 50 the split
                    // happens only above 51200 MB, and exactly 51200 does not split.
                    result = size > sizeToSplitDatabaseOn * 1024;
                }
            }
        }


        if (result)
        {
            var text =
                $"Time to create a new Log Database. The size of the current Log Database is '{readSize}' MB, which is greater than the value for system parameter 'sizeToSplitDatabaseOn': '{sizeToSplitDatabaseOn * 1024}' MB";
            _logger.LogInformation(text);
            _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Success, LogAuditLevel.Informational));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates, verifies and registers one new log database. serverInstance is where Deploy runs
    /// when there is no availability group, and linkedServer is used only to decide whether the
    /// database is local. Any exception is audited, logged as critical and rethrown to the caller.
    /// </summary>
    private void CreateDatabase(ServerInstance serverInstance, ServerInstance linkedServer, LogAuditHelper logAuditHelper, string logDatabaseDacPacPath, string connectionString, AvailabilityGroup alwaysOnHighAvailabilityGroup, SqlServerDetails sqlServerDetails, SqlPackageParams sqlPackageParams, DateTime? startTime = null, bool firstDatabase = false, bool isRemoteServer = true)
    {
        if (!firstDatabase)
        {
            _auditManager.Save($@"Gallerel Logging Service: Creating a new Gallerel Log database on server '{serverInstance}'", LogAuditLevel.Informational);
        }

        var newDatabaseName = string.Empty;

        try
        {
            var usersToGrantAccessToDatabase = new string[] { };

            // LogServiceUsers and LogAccessRoles are semicolon-separated lists; a null value
            // leaves the list empty, which turns off all grants further down.
            var logServiceUsersValue = _systemParameterManager.GetByKey(SystemParameterKeys.LogServiceUsers).Value;

            if (logServiceUsersValue != null)
            {
                usersToGrantAccessToDatabase = logServiceUsersValue.Split(';');
            }

            var rolesToGrantAccessToDatabase = new string[] { };

            var logAccessRolesValue = _systemParameterManager.GetByKey(SystemParameterKeys.LogAccessRoles).Value;

            if (logAccessRolesValue != null)
            {
                rolesToGrantAccessToDatabase = logAccessRolesValue.Split(';');
            }
                
            var currentDateTime = DateTime.UtcNow;

            // Just in case the time it took too deploy the database, a new database must not be created (perhaps this is being written to).
            var previousDatabases = _logDatabasesManager.GetAll().Select(lt => lt.Database)
                .ToList();

            var logDatabaseNameTemplate = _systemParameterManager.GetByKey(SystemParameterKeys.LogDatabaseName).Value;

            // Placeholders are filled from the UTC date with zero padding: {year} as four digits,
            // {month} and {day} as two.
            if (logDatabaseNameTemplate.Contains("{year}", StringComparison.CurrentCulture))
                logDatabaseNameTemplate = logDatabaseNameTemplate.Replace("{year}", currentDateTime.Year.ToString("d4"));

            if (logDatabaseNameTemplate.Contains("{month}", StringComparison.CurrentCulture))
                logDatabaseNameTemplate =
                    logDatabaseNameTemplate.Replace("{month}", currentDateTime.Month.ToString("d2"));

            if (logDatabaseNameTemplate.Contains("{day}", StringComparison.CurrentCulture))
                logDatabaseNameTemplate = logDatabaseNameTemplate.Replace("{day}", currentDateTime.Day.ToString("d2"));

            var databaseName = logDatabaseNameTemplate;

            var iterator = 1;

            // A taken name gets a numeric suffix that counts up from 1 on the resolved template;
            // for example, if "Log" and "Log_1" are both taken, the result is "Log_2".
            // IsDatabaseExists checks the server behind the configuration connection string.
            while (previousDatabases.Any(lt => lt == databaseName) ||
                   IsDatabaseExists(databaseName, connectionString))
            {
                databaseName = $"{logDatabaseNameTemplate}_{iterator}";
                iterator++;
            }

            // Store so the catch statement can use it
            newDatabaseName = databaseName;


            var logLocationsParameter = _systemParameterManager.GetByKey(SystemParameterKeys.LogLocations);

            // Both stay null when LogLocations is blank or lists no configurations; Deploy then
            // passes "null" for every custom path variable and no location state is saved.
            DatabaseConfiguration databaseConfiguration = null;
            DatabaseLocations databaseLocations = null;
            // If exists return the order to deploy based on that
            if (!string.IsNullOrWhiteSpace(logLocationsParameter.Value))
            {
                databaseLocations = JsonConvert.DeserializeObject<DatabaseLocations>(logLocationsParameter.Value);

                if (databaseLocations != null && databaseLocations.Configurations != null && databaseLocations.Configurations.Count > 0)
                {
                    // Locations are used round robin by Order: the next Order above
                    // LastOrderDeployed is chosen, wrapping to the smallest lower Order when there
                    // is none. For example, with orders 1, 2 and 3 and last = 2 the result is 3;
                    // with last = 3 it is 1.
                    var nowOrderToDeploy = databaseLocations.LastOrderDeployed;

                    if (databaseLocations.Configurations.Count > 1)
                    {
                        var databaseLocationslargerThanLast = databaseLocations.Configurations
                            .Where(dl => dl.Order > databaseLocations.LastOrderDeployed).ToList();

                        if (databaseLocationslargerThanLast.Count > 0)
                        {
                            nowOrderToDeploy = databaseLocationslargerThanLast.Min(dl => dl.Order);

                            databaseConfiguration = databaseLocationslargerThanLast.First(df => df.Order == nowOrderToDeploy);
                        }
                        else
                        {
                            var databaseLocationslessThanLast = databaseLocations.Configurations
                                .Where(dl => dl.Order < databaseLocations.LastOrderDeployed).ToList();

                            if (databaseLocationslessThanLast.Count > 0)
                            {
                                nowOrderToDeploy = databaseLocationslessThanLast.Min(dl => dl.Order);

                                databaseConfiguration = databaseLocationslessThanLast.First(df =>
                                    df.Order == nowOrderToDeploy);
                            }
                            else
                                databaseConfiguration = databaseLocations.Configurations.First();
                        }
                    }
                    else
                        databaseConfiguration = databaseLocations.Configurations.Single();

                    // The advanced order is only kept in memory here; it is saved back to the
                    // system parameter only after the database has been verified and registered.
                    databaseLocations.LastOrderDeployed = nowOrderToDeploy;
                }

            }

            // A linked server whose host is "localhost" or "." marks the database as local,
            // whatever the caller passed for isRemoteServer.
            if (
                Strings.Compare(linkedServer.GetHost(), "localhost", true) ||
                Strings.Compare(linkedServer.GetHost(), ".", true)
                )
            {
                isRemoteServer = false;
            }
            
            var logTableHost = sqlServerDetails.Host;
            LogDatabase logTable;
            // If this is an AlwaysOn AvailablityGroup

            /*
             * 1. Deploy on primary
             * 2. Backup on primary
             * 3. Add database to ag
             * 4. if seeding mode is manual; backup and restore on secondary and add to ag
             */
            if (alwaysOnHighAvailabilityGroup != null)
            {
                var backupPath = _systemParameterManager.GetByKey(SystemParameterKeys.AvailabilityGroupBackupPath)
                    .Value;


                var primaryReplica = alwaysOnHighAvailabilityGroup.GetPrimaryReplica();

                // With a group, deployment targets the primary replica's server name, not
                // serverInstance.
                ServerInstance linkedServerInstanceOnPrimaryReplica = primaryReplica.ServerName;
                
                Deploy(linkedServerInstanceOnPrimaryReplica, newDatabaseName, logDatabaseDacPacPath, databaseConfiguration, connectionString,
                    sqlPackageParams, sqlServerDetails);

                // Set Recovery
                var logDatabasesManager = new LogDatabases(connectionString, _userService.GetCurrentUser());

                logDatabasesManager.SetRecoveryFull(
                    new LogDatabase() { Server = linkedServerInstanceOnPrimaryReplica, Database = newDatabaseName },
                    logAuditHelper.CorrelationId);

                // Create a backup from primary replica cluster
                var backup = _microsoftSqlServerManager.AvailabilityGroupBackupDatabaseOnPrimary(alwaysOnHighAvailabilityGroup,
                    newDatabaseName, backupPath, null);

                // Join database on primary replica
                _microsoftSqlServerManager.AvailabilityGroupAddDatabaseOnPrimary(alwaysOnHighAvailabilityGroup, newDatabaseName);

                // Restore on secondary cluster and join
                if (alwaysOnHighAvailabilityGroup.GetSecondaryReplicas()
                    .Any(r => r.SeedingMode == SeedingMode.MANUAL))
                {
                    // Blocks the worker thread for 2.5 seconds before the secondary restore.
                    Thread.Sleep(2500);
                    _microsoftSqlServerManager.AvailabilityGroupBackupRestoreDatabaseOnSecondary(alwaysOnHighAvailabilityGroup, newDatabaseName, backupPath, backup);
                    _microsoftSqlServerManager.AvailabilityGroupAddDatabaseOnSecondary(alwaysOnHighAvailabilityGroup, newDatabaseName);
                }



                _microsoftSqlServerManager.RegisterDacpacOnAllReplicas(alwaysOnHighAvailabilityGroup, newDatabaseName);



                // With a group, the stored Server is the primary replica's name; both branches
                // take Host from the SqlServer system parameter.
                logTable = new LogDatabase
                {
                    Host = logTableHost,
                    Server = primaryReplica.ServerName,
                    IsRemoteServer = isRemoteServer,
                    IsReadOnly = false,
                    Database = newDatabaseName,
                    Description = string.Empty,
                    IsCloudServer = sqlServerDetails.IsCloudServer
                };

            }
            else
            {
                Deploy(serverInstance, newDatabaseName, logDatabaseDacPacPath, databaseConfiguration, connectionString,
                    sqlPackageParams, sqlServerDetails);

                logTable = new LogDatabase
                {
                    Host = logTableHost,
                    Server = serverInstance,
                    IsRemoteServer = isRemoteServer,
                    IsReadOnly = false,
                    Database = newDatabaseName,
                    Description = string.Empty,
                    IsCloudServer = sqlServerDetails.IsCloudServer
                };
            }
            
            
            var builder = new SqlConnectionStringBuilder(connectionString);

            _logger.LogInformation("New Log Database: '{logDatabase}'", logTable.DatabaseOnServerToString());

            // The start date is cut to the start of its day; with no startTime it is now plus 10
            // minutes, so a database created at 23:55 UTC starts at the next day's midnight, and
            // one created at 10:00 starts at that day's midnight.
            logTable.StartDate = DateTimes.StartOf(startTime ?? DateTime.UtcNow.AddMinutes(10), DateTimes.Unit.Day);

            // Verify that Database created and Linked server OK
            var verifiedDatabase = VerifyCreatedDatabase(logTable, alwaysOnHighAvailabilityGroup);

            if (verifiedDatabase)
            {
                //Grant all users access to the database
                if (usersToGrantAccessToDatabase.Length > 0 && rolesToGrantAccessToDatabase.Length > 0)
                {
                    foreach (var user in usersToGrantAccessToDatabase)
                    {
                        if (string.IsNullOrWhiteSpace(user))
                        {
                            continue;
                        }

                        // Users for whom LogDatabaseGrantFilter.ShouldSkip returns true get no
                        // roles, and that skip is audited as a success.
                        if (LogDatabaseGrantFilter.ShouldSkip(user, _userService.GetCurrentUser(), connectionString))
                        {
                            var skipMessage =
                                $"Skip granting user {user} access for database {logTable.Database}, since the user created the database or is 'sa', and so already owns it";

                            _auditManager.Save(logAuditHelper.CreateLog(skipMessage, LogAuditStatus.Success, LogAuditLevel.Informational));

                            _logger.LogInformation(skipMessage);

                            continue;
                        }

                        foreach (var role in rolesToGrantAccessToDatabase)
                        {
                            if (string.IsNullOrWhiteSpace(role))
                            {
                                continue;
                            }

                            try
                            {
                                // A failed grant is audited and logged for that user and role
                                // only; the loop goes on and the database is still registered.
                                _logDatabasesManager.GrantServicesAccess(logTable, user, role, logAuditHelper.CorrelationId);

                                _logger.LogInformation($"Granted the Role: '{role}', to User: '{user}' the access for the database: {logTable.Database}");
                            }
                            catch (Exception exception)
                            {
                                var message = $"Failed to grant the role: {role}, to user: {user} access for the database {logTable.Database}";

                                _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Error));

                                _logger.LogError(exception, message);
                            }
                        }

                    }
                }

                // Store database info in Configuration database

                var updatedBuilder = new SqlConnectionStringBuilder(connectionString)
                {
                    InitialCatalog = newDatabaseName
                };
                builder.DataSource = logTable.Server;

                // The stored connection string is the configuration database connection string
                // with only its initial catalog replaced by the new name.
                logTable.ConnectionString = updatedBuilder.ConnectionString;

                // The encryption is awaited synchronously because this method is not async; if it
                // fails, the plain connection string is stored instead.
                logTable.ConnectionString = TryEncryptConnectionString(logTable).GetAwaiter().GetResult();
                _logger.LogInformation("Saving the new Log Database: '{logDatabase}'", JsonConvert.SerializeObject(logTable));
                // The new database is saved only after deployment, verification and grants, so a
                // database that fails any of these is never registered.
                _logDatabasesManager.Save(logTable, logAuditHelper.CorrelationId);

                // Update Locations (if used) with new location

                if (databaseLocations != null)
                {
                    // The location state with the advanced LastOrderDeployed is saved only here,
                    // after registration, so a failed creation tries the same location again on
                    // the next run.
                    logLocationsParameter.Value = JsonConvert.SerializeObject(databaseLocations);
                    _systemParameterManager.Save(logLocationsParameter, logAuditHelper.CorrelationId);
                }

                var text = $"Finished creating a new Gallerel Log Database '{newDatabaseName}' on server '{serverInstance}'";
                _logger.LogInformation(text);
                _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Info, LogAuditLevel.Informational));
            }
        }
        catch (Exception exception)
        {
            var innerExceptionMessage = @"Exception: '" + exception.Message + @"'";
            var innerException = exception.InnerException;
            while (innerException != null)
            {
                innerExceptionMessage += @", InnerException: '" + innerException.Message + @"'";
                innerException = innerException.InnerException;
            }

            // The rethrow lets the caller's catch record the failure as well.
            var text = $@"Error creating the new Gallerel Log Database '{newDatabaseName}' on server '{serverInstance}'";
            _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Failure, LogAuditLevel.Error));
            _logger.LogCritical(exception, text);

            throw;
        }
    }

    /// <summary>
    /// Encrypts the connection string with SecretManager and returns the result; on any exception
    /// it logs an error and returns the connection string unchanged, so saving always goes on.
    /// </summary>
    private async Task<string> TryEncryptConnectionString(LogDatabase logDatabase)
    {
        try
        {
            var encryptedConnectionString = await _secretManager
                .EncryptAsync(logDatabase.ConnectionString);

            return encryptedConnectionString;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to encrypt the connection string for the newly created log database: '{Database}' on server: '{Server}', saving unencrypted connection string instead!",
                logDatabase.Database,
                logDatabase.Server);

            return logDatabase.ConnectionString;
        }

    }

    /// <summary>
    /// Returns true only when the new database is both available and consistent; in every other
    /// case it throws a LogDatabaseException that carries the database, so this method never
    /// returns false.
    /// </summary>
    private bool VerifyCreatedDatabase(LogDatabase logDatabase, AvailabilityGroup alwaysOnHighAvailabilityGroup)
    {
        var isAvailable = false;
        var isConsistent = false;

        // If AG, only check database active on the AG instead
        if (alwaysOnHighAvailabilityGroup != null)
        {
            var primaryReplica = alwaysOnHighAvailabilityGroup.GetPrimaryReplica();

            try
            {
                // With a group, a failed availability check is only logged; isAvailable stays
                // false and the exception thrown at the end reports the failure.
                isAvailable = _logDatabasesManager.IsAvailable(logDatabase);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Check database: '{Database}' on primary replica : '{Server}' failed",
                    logDatabase.Database, logDatabase.Server);
            }

            if (isAvailable)
            {
                // Consistency is checked only for an available database, so an unavailable one
                // reports IsConsistent false without running the check.
                isConsistent = _logDatabasesManager.IsConsistent(logDatabase);
            }

            _logger.LogInformation(
                "Check database: '{Database}' on primary replica : '{ServerName}', IsAvailable: {isAvailable}, IsConsistent: {isConsistent}",
                logDatabase.Database, primaryReplica.ServerName, isAvailable, isConsistent);
        }
        else
        {
            try
            {
                // Without a group, a failed availability check is rethrown at once, wrapped with
                // the database and server in its message.
                isAvailable = _logDatabasesManager.IsAvailableOnCreate(logDatabase);
            }
            catch (Exception e)
            {
                var message =
                    "The Log Database cannot be verified. This is a critical error. Log Database: " +
                    logDatabase.DatabaseOnServerToString();
                _logger.LogError(e,
                    message);
                throw new Exception(message, e);
            }

            if (isAvailable)
            {
                isConsistent = _logDatabasesManager.IsConsistent(logDatabase);
            }
        }

        if (isAvailable & isConsistent)
        {
            return true;
        }


        var exception = new LogDatabaseException($"The newly created database could not be used and was therefore NOT added to the configuration database, {logDatabase.DatabaseOnServerToString()}, IsAvailable: {isAvailable}, IsConsistent: {isConsistent}")
        {
            LogDatabase = logDatabase
        };

        throw exception;
    }

    /// <summary>
    /// Counts rows in sys.databases with the given name on the server of connectionString; a null
    /// or non-numeric scalar leaves result at 0, which counts as not existing.
    /// </summary>
    private bool IsDatabaseExists(string databaseName, string connectionString)
    {
        var result = 0;
        using (var con = new SqlConnection(connectionString))
        {
            con.Open();

            using (var cmd = new SqlCommand("SELECT COUNT(1) FROM sys.databases WHERE name = @name", con))
            {
                cmd.Parameters.AddWithValue("@name", databaseName);
                int.TryParse(cmd.ExecuteScalar()?.ToString(), out result);
            }

            con.Close();
        }

        return result >= 1;
    }

    /// <summary>
    /// Fetch a json parameter from the database, and deserialize it to an object
    /// </summary>
    /// <param name="systemParameterKey">The key to fetch the parameter from</param>
    /// <typeparam name="T">The object type to deserialize to</typeparam>
    /// <returns></returns>
    private T? FetchAndDeserializeParameter<T>(string systemParameterKey)
        where T : class // No value type
    {
        // Returns null for a missing parameter, a blank value or the JSON literal null; malformed
        // JSON lets the JsonConvert exception propagate.
        var systemParameter = _systemParameterManager.GetByKey(systemParameterKey);

        if (systemParameter != null && !string.IsNullOrWhiteSpace(systemParameter.Value))
        {
            _logger.LogTrace(systemParameterKey + ": " + systemParameter.Value);
            var returnObj = JsonConvert.DeserializeObject<T>(systemParameter.Value);
            if (returnObj is null)
            {
                return null;
            }
            return returnObj;
        }

        _logger.LogWarning(systemParameterKey + " is null or empty. Using default value.");
        return default;
    }

    /// <summary>
    /// Deploys the DACPAC with SqlPackage as newDatabaseName using connectionString, and judges
    /// success from the text output. Any failure throws, so the caller never registers a database
    /// whose deploy failed. The server parameter is used only in the messages.
    /// </summary>
    private void Deploy(string server, string newDatabaseName, string dacPacPath, DatabaseConfiguration databaseConfiguration, string connectionString, SqlPackageParams sqlPackageParams, SqlServerDetails sqlServerDetails)
    {
        // Console output is written only when the process runs interactively; "." is shown as
        // "localhost".
        if (Environment.UserInteractive)
        {
            var displayServer = server == "." ? "localhost" : server;
            Console.WriteLine("");
            Console.WriteLine($@"Deploying a new Gallerel Log database: '{newDatabaseName}' on server: '{displayServer}'");
        }

        // Deploy database from DACPAC file and store the resulting Deploy Message that can be surfaced in UI.
        var deployMessage = string.Empty;

        try
        {
            // TrustServerCertificate and Encrypt in the connection string are replaced with the
            // SqlPackageParams values before deploying; a failure here is logged and rethrown.
            connectionString = DatabaseHelper.SetSqlDeployParams(connectionString,
                sqlPackageParams.SourceTrustServerCertificate, sqlPackageParams.SourceEncryptConnection);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception,
                "Failed to update the connection string with the new values for 'TrustServerCertificate' and 'Encrypt'");
            throw;
        }
        
        // Fetch configured recovery mode
        var logDatabaseRecoveryParameter = _systemParameterManager.GetByKey(SystemParameterKeys.LogDatabaseRecovery);
        var logDatabaseRecoveryValue = logDatabaseRecoveryParameter.Value;
        // A blank recovery mode, or any value that Strings.Compare does not match to FULL or
        // SIMPLE, is replaced by FULL.
        if (string.IsNullOrWhiteSpace(logDatabaseRecoveryValue) || (!Strings.Compare(logDatabaseRecoveryValue, "FULL") && !Strings.Compare(logDatabaseRecoveryValue, "SIMPLE")))
        {
            logDatabaseRecoveryValue = "FULL";
        }

        // The callback builds the deploy options: it registers the data-tier application and does
        // not block on data loss or drift. It passes the recovery mode, an IsCloudServer flag for
        // cloud servers only, and the three custom paths as SQLCMD variables, using the string
        // "null" where no location configuration applies.
        deployMessage = Deployer.DeployWithSqlPackage(connectionString, newDatabaseName, dacPacPath, () =>
        {
            var dacDeployOptions = new DacDeployOptions
            {
                RegisterDataTierApplication = true,
                BlockOnPossibleDataLoss = false,
                BlockWhenDriftDetected = false,
                PopulateFilesOnFileGroups = false
            };

            if (sqlServerDetails.IsCloudServer)
            {
                dacDeployOptions.SqlCommandVariableValues.Add("IsCloudServer", "true");
            }


            dacDeployOptions.SqlCommandVariableValues.Add("RecoveryMode", logDatabaseRecoveryValue);
            dacDeployOptions.SqlCommandVariableValues.Add("CustomPathData", databaseConfiguration?.CustomPathData ?? "null");
            dacDeployOptions.SqlCommandVariableValues.Add("CustomPathImagedata", databaseConfiguration?.CustomPathImagedata ?? "null");
            dacDeployOptions.SqlCommandVariableValues.Add("CustomPathIndex", databaseConfiguration?.CustomPathIndex ?? "null");

            return dacDeployOptions;
        });


        if (Environment.UserInteractive)
        {
            Console.WriteLine(deployMessage);
            Console.WriteLine("");
        }

        // Success requires both SqlPackage completion markers in the output; anything else is
        // treated as a failed deploy.
        if (deployMessage.Contains("Updating database (Complete)") &&
            deployMessage.Contains("Successfully published database"))
        {
            _logger.LogInformation("Created database\r\n" + deployMessage);
        }
        else
        {
            _logger.LogCritical("Failed to create the database\r\n" + deployMessage);


            // Only the text after the failure marker goes into the exception. The marker is 29
            // characters, so a marker at index 100 keeps text from index 129. When the marker is
            // absent (-1), or nothing follows it, the whole output is kept.
            var markerIndex = deployMessage.IndexOf("*** Could not deploy package.");
            var index = markerIndex + "*** Could not deploy package.".Length;

            var parsedDeployMessage = deployMessage;
            if (markerIndex >= 0 && index < deployMessage.Length)
            {
                parsedDeployMessage = deployMessage.Substring(index);
            }

            throw new LogDatabaseException($"Failed to create the database. The information about the new Log Database was therefore NOT added to the Config database, Log database: '{newDatabaseName}' on server: '{server}'\r\nError:{parsedDeployMessage}");
        }
    }


    /// <summary>
    /// Settings changes need no action here, because GetIntervalFromSettings and each DoWorkAsync
    /// run read the settings they need.
    /// </summary>
    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        // CreateDatabaseInterval is in seconds; for example, 3600 checks once an hour.
        return TimeSpan.FromSeconds(settings.CreateDatabaseInterval);
    }
}
