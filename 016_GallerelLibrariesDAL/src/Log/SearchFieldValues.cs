/*
 * Writes and purges the searchable field values of one logged event through two stored procedures.
 * Each call also passes the server and database names of the event's log database. Delete clears
 * the values by event id, and Insert sends all new values at once as a single table parameter.
 */
using Dapper;

using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.Common.Sql;

using Gallerel.Libraries.DAL.Base;

using Gallerel.Libraries.Model.Log;

using System;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.Log
{
    using Gallerel.Libraries.Model.Log.MessageProcessing;

    using TableTypes;

    public class SearchFieldValues : DataAccess
    {
        #region Construct.Init

        public SearchFieldValues(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Removes every stored value for this event id in the named log database and returns the
        /// count that ExecuteAndCount reports.
        /// </summary>
        public virtual int Delete(EventToProcess messageToProcess)
        {
            // purge records based on eventid
            DynamicParameters paramsDELETE = new DynamicParameters();
            paramsDELETE.Add("@eventId", messageToProcess.EventId);
            paramsDELETE.Add("@logServerName", messageToProcess.LogDatabase.Server);
            paramsDELETE.Add("@logDatabaseName", messageToProcess.LogDatabase.Database);

            return ExecuteAndCount(paramsDELETE, "Log_SearchFieldValues_Delete");
        }

        /// <summary>
        /// The dictionary maps an int key to its set of values, so each value appears at most once
        /// per key. The table is built from the event id plus those pairs.
        /// </summary>
        public virtual int Insert(EventToProcess messageToProcess, Dictionary<int, HashSet<string>> searchFieldValuesToInsert)
        {
            System.Data.DataTable dataInTable = SearchFieldValuesTableType.Create(messageToProcess.EventId, searchFieldValuesToInsert);

            // When the built table holds no data, no procedure runs and 0 is returned.
            if (Gallerel.Libraries.Common.Data.DataTable.HasData(dataInTable))
            {
                DynamicParameters paramsINSERT = new DynamicParameters();
                // The whole table goes in one parameter, so every value for the event reaches the
                // bulk insert procedure in a single call.
                paramsINSERT.Add("@data", dataInTable, DbType.Object);
                paramsINSERT.Add("@logServerName", messageToProcess.LogDatabase.Server);
                paramsINSERT.Add("@logdatabaseName", messageToProcess.LogDatabase.Database);
                
                return this.ExecuteAndCount(paramsINSERT, "Log_SearchFieldValues_BulkInsert");
            }

            return 0;
        }

        #endregion
    }
}
