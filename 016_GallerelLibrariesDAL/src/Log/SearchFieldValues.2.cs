using Dapper;
using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using System.Data;


namespace Gallerel.Libraries.DAL.Log
{
    /// <summary>
    /// Handle all access to  SearchFieldValues
    /// </summary>
    public class SearchFieldValues : DataAccess
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldValues"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public SearchFieldValues(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        #endregion

        /// <summary>
        /// Delete entry
        /// </summary>
        /// <param name="messageToProcess"></param>
        /// 
        /// <returns>int</returns>
        public virtual int Delete(EventToProcess messageToProcess)
        {
            var parameters = new DynamicParameters();

            // The server and database name the log database whose rows for this event the
            // procedure removes.
            parameters.Add("@eventId", messageToProcess.EventId);
            parameters.Add("@logServerName", messageToProcess.LogDatabase.Server);
            parameters.Add("@logDatabaseName", messageToProcess.LogDatabase.Database);

            return this.ExecuteAndCount(parameters, "Log_SearchFieldValues_Delete");
        }

        /// <summary>
        /// Insert bulk of values to log database SearchFieldValue table
        /// </summary>
        /// <param name="messageToProcess"></param>
        /// <param name="searchFieldValuesToInsert"></param>
        /// <returns>Int32 - Number of searchFieldValues inserted</returns>
        public virtual int Insert(EventToProcess messageToProcess, Dictionary<int, HashSet<string>> searchFieldValuesToInsert)
        {
            // Builds the table-valued parameter rows for this event from each search field id and
            // its distinct values.
            var dataTable = SearchFieldValuesTableType.Create(messageToProcess.EventId, searchFieldValuesToInsert);

            // An empty table is never sent, so the stored procedure runs only when there is at
            // least one value to insert.
            if(Gallerel.Libraries.Common.Data.DataTable.HasData(dataTable))
            {
                var parameters = new DynamicParameters();

                // The data table is passed as DbType.Object so it goes to the procedure as one
                // table-valued parameter.
                parameters.Add("@data", dataTable, DbType.Object);
                parameters.Add("@logServerName", messageToProcess.LogDatabase.Server);
                parameters.Add("@logdatabaseName", messageToProcess.LogDatabase.Database);

                return this.ExecuteAndCount(parameters, "Log_SearchFieldValues_BulkInsert");
            }
            else
            {
                // Nothing was inserted, so zero is returned without a database call.
                return 0;
            }
        }
    }
}
