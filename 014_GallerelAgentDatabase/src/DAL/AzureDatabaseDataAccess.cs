using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.DAL;

public class AzureDatabaseDataAccess : BaseConnectionDataAccess
{
    public AzureDatabaseDataAccess(string connectionString)
        : base(connectionString)
    {
    }

    public AzureDatabaseDataAccess()
        : base(string.Empty)
    {
    }

    /// <summary>
    /// Uses the instance connection string when none is given. The returned connection is already
    /// open, and the caller owns it.
    /// </summary>
    private SqlConnection GetSqlConnection(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString)) return GetSqlConnection();
        var result = new SqlConnection(connectionString);
        result.Open();
        return result;
    }

    /// <summary>
    /// Returns the current size of a database using parameterized query to prevent SQL injection.
    /// </summary>
    /// <param name="connectionString">Sql connection string</param>
    /// <param name="database">Database name (validated)</param>
    /// <param name="commandTimeout">Command Timeout</param>
    /// <returns>Database size information</returns>
    public AzureDatabaseSize GetDatabaseSize(string connectionString, string database, int? commandTimeout = null)
    {
        // Validate database name (not empty and at most 128 characters)
        if (string.IsNullOrWhiteSpace(database) || database.Length > 128)
        {
            // 128 characters is the SQL Server identifier limit. Empty and whitespace-only names
            // are rejected before any connection opens.
            throw new ArgumentException("Invalid database name", nameof(database));
        }

        using (var sqlConnection = GetSqlConnection(connectionString))
        {
            // Use parameterized query to prevent SQL injection
            var parameters = new DynamicParameters();
            parameters.Add("@databaseName", database);

            // Returns null when the query yields no row.
            return sqlConnection
                .Query<AzureDatabaseSize>(AzureDatabase.GetDatabaseSizeSecure, 
                    parameters, 
                    commandTimeout: commandTimeout,
                    commandType: CommandType.Text)
                .FirstOrDefault();
        }
    }
}
