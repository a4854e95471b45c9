/*
 * Source kinds grouped by platform. Their values are implicit and count up from 0, so inserting or
 * reordering a member renumbers every member after it.
 */
namespace Gallerel.Agent.Database.DataPipelines;

public enum SourceType
{
    AIDiagnostics,
    
    SqlServerDatabase,
    SqlServerInstance,
    SqlServerBackup,
    SqlServerJob,
    SqlServerLock,
    SqlServerSSIS,
    SqlServerStatement,
    SqlServerService,
    SqlServerSizeCheck,
    SqlServerError,
    SqlServerInitialized,

    AzureSqlInstance,
    AzureSqlSizeCheck,
    AzureSqlStatement,
    AzureSqlDatabase,
    AzureSqlSize,
    
    AzureSqlError,
    
    PostgreSqlInstance,
    
    PostgreSqlStatement,
    
    PostgreSqlDatabase,
    PostgreSqlSize,
    PostgreSqlConnections,
    PostgreSqlError
}
