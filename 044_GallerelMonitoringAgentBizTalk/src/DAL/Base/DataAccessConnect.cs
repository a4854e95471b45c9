using Gallerel.MonitoringAgent.BizTalk.Const;
using System;
using System.Data.Common;
using log4net;
using Gallerel.MonitoringAgent.BizTalk.DAL.Models;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.Base
{
    /// <summary>
    /// DataAccessConnect class
    /// </summary>
    public abstract class DataAccessConnect : DataAccess
    {
        /// <summary>
        /// Gets the can connect.
        /// </summary>
        /// <value>
        /// The can connect.
        /// </value>
        public bool CanConnect { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessConnect"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public DataAccessConnect(string connectionString)
            : base(connectionString)
        {
            // Every construction opens a test connection, so a failure is logged but does not stop
            // the object being built.
            this.TestConnection();
        }

        /// <summary>
        /// Test Connection
        /// </summary>
        /// <returns></returns>
        public bool TestConnection()
        {
            return TestConnection(false);
        }

        /// <summary>
        /// Test Connection with Exception Option
        /// </summary>
        /// <param name="throwException">if set to <c>true</c> [throw exception].</param>
        /// <returns></returns>
        public bool TestConnection(bool throwException)
        {
            try
            {
                using (this.GetSqlConnection())
                {
                }
                this.CanConnect = true;
            }
            catch (Exception ex)
            {
                // Reset even after an earlier success, so CanConnect always reflects the latest
                // test.
                this.CanConnect = false;
                if (throwException) throw;

                try
                {
                    // Parsing again only to name the server and database in the log, so a bad
                    // string fails here and falls to the inner catch.
                    var c = new DbConnectionStringBuilder { ConnectionString = connectionString };
                    object server;
                    // TryGetValue leaves the value null when the key is absent, so the message
                    // then shows an empty name rather than failing.
                    c.TryGetValue("server", out server);
                    object database;
                    c.TryGetValue("database", out database);
                    _log.Error(string.Format("Could not connect to {0} on server {1}", database, server), ex);
                }
                catch (Exception e2)
                {
                    // Unreachable when throwException is true, because the outer catch has already
                    // rethrown, so a malformed connection string only ever gets logged here.
                    if (throwException) throw;
                    _log.Error("ConnectionString is not correct formated", e2);
                }
            }
            return this.CanConnect;
        }
    }
}
