using System.Data.SqlClient;

namespace Gallerel.MonitoringAgent.DataPower.DAL.Data
{
    /// <summary>
    /// The agent's own SQL Server database (tables in Sql/DataPower.sql); each call opens its own
    /// connection.
    /// </summary>
    public abstract class DataAccessBase
    {
        private readonly string _connectionString;

        protected DataAccessBase(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// True when a connection to the database opens.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                try
                {
                    using (var connection = Open())
                        return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        protected SqlConnection Open()
        {
            var connection = new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }
    }
}
