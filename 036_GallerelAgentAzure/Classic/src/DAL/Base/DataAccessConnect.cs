/*
 * Checks at construction whether the database can be reached, stores the outcome in CanConnect,
 * and logs the server and database names on failure.
 */
using System;
using System.Data.Common;

namespace Gallerel.Agent.Azure.DAL.Base
{
    public abstract class DataAccessConnect : DataAccess
    {
        public bool CanConnect
        {
            get; private set;
        }

        public DataAccessConnect(string connectionString)
            : base(connectionString)
        {
            TestConnection();
        }
        public bool TestConnection()
        {
            try
            {
                GetSqlConnection().Dispose();
                CanConnect = true;
            }
            catch (Exception ex)
            {
                CanConnect = false;
                try
                {
                    var connectioninfo = new DbConnectionStringBuilder();
                    connectioninfo.ConnectionString = connectionString;

                    // Keys match case-insensitively; if the string uses another name such as Data
                    // Source, the value stays null and shows as empty in the message.
                    connectioninfo.TryGetValue("server", out object Server);
                    connectioninfo.TryGetValue("database", out object Database);

                    _log.Error(string.Format("Could not connect to {0} on server {1}", Database, Server), ex);
                }
                catch
                {
                    // Reached when the connection string cannot be parsed, because setting
                    // ConnectionString throws.
                    _log.Error("ConnectionString is not correct formated", ex);
                }
            }

            return CanConnect;
        }
    }
}
