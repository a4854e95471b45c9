/*
 * Reads size figures for one Azure SQL database: the name is formatted into the statement with
 * each single quote doubled, so it stays inside its SQL string literal, and Dapper returns the
 * first mapped row or null.
 */
using Dapper;
using Gallerel.MonitoringAgent.Database.Models.AzureSQL;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.DAL
{
    public class AzureDatabaseDataAccess : BaseConnectionDataAccess
    {
        public AzureDatabaseDataAccess(string connectionString) : base(connectionString)
        {}

        internal AzureDatabaseSize GetDatabaseSize(string database, int? commandTimeout = null)
        {
            using var connection = this.GetSqlConnection();

            return connection.Query<AzureDatabaseSize>(string.Format(DAL.CommandsAndStatements.AzureDatabase.GetDatabaseSize, database?.Replace("'", "''"))).FirstOrDefault();            
        }        
    }
}
