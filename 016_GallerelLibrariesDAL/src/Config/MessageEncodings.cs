using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Each call opens and disposes its own connection; changes run through stored procedures
    /// inside a TransactionScope.
    /// </summary>
    public class MessageEncodings : DataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEncodings"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string for the database.</param>
        /// <param name="currentUser">The current user.</param>
        public MessageEncodings(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {

        }

        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public int CountAll(bool includeDeleted, string filter = "")
        {

            DynamicParameters p = new();
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean);
            // An empty or null filter is left out so the procedure's own default applies; sending
            // an empty string would be a different value.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter, DbType.String);
            }

            return this.Count(p, "cnfg_MessageEncodings_CountAll");

        }

        /// <summary>
        /// Selects a list with Message Encodings.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">Number of items included in the result.</param>
        /// <param name="page">Which page to return.</param>
        /// <param name="filter">The filter string. Optional</param>
        /// <param name="orderBy">Which column to sort by. Optional</param>
        /// <returns></returns>
        public List<MessageEncoding> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            // Paging values are passed unchecked; the procedure decides what zero or negative page
            // and size mean.
            DynamicParameters p = new();
            p.Add("@includeDeleted", includeDeleted, DbType.Boolean);
            p.Add("@numberOfItems", numberOfItems, DbType.Int32);
            p.Add("@page", page, DbType.Int32);
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter, DbType.String);
            }

            // Whitespace-only ordering is dropped here, while the filter check only drops null or
            // empty, so a filter of spaces is still passed on.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy, DbType.String);
            }

            return this.Query(p, "cnfg_MessageEncodings_SelectAll");
        }

        /// <summary>
        /// Returns the Message Encoding with the MessageEncodingId
        /// </summary>
        /// <param name="messageEncodingId"></param>
        /// <returns></returns>
        public MessageEncoding SelectById(int messageEncodingId)
        {
            DynamicParameters p = new();
            p.Add("@messageEncodingId", messageEncodingId, DbType.Int32);

            // FirstOrDefault gives null when no encoding matches, and only the first row is used
            // if several come back.
            return this.Query(p, "cnfg_MessageEncodings_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// Returns the Message Encoding with the Message Encoding Name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MessageEncoding SelectByName(string name)
        {
            DynamicParameters p = new();
            p.Add("@name", name, DbType.String);

            // Returns null when no encoding has this name; if names repeat, only the first row the
            // procedure returns is used.
            return this.Query(p, "cnfg_MessageEncodings_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// Returns the Message Encoding with the defined GUID value
        /// </summary>
        /// <param name="pluginGUID"></param>
        /// <returns></returns>
        public MessageEncoding SelectByPluginGUID(Guid pluginGUID)
        {
            DynamicParameters p = new();
            p.Add("@pluginGUID", pluginGUID, DbType.Guid);

            // Returns null when no encoding has this plugin GUID.
            return this.Query(p, "cnfg_MessageEncodings_SelectByPluginGUID").FirstOrDefault();
        }

        /// <summary>
        /// Inserts the specified Message Encoding into config database.
        /// </summary>
        /// <param name="messageEncoding">The message encoding.</param>
        /// <param name="correlationId">The correlation id to use when creating audit records for this action</param>
        /// <returns>The inserted Message Encoding.</returns>
        public virtual MessageEncoding Insert(MessageEncoding messageEncoding, Guid correlationId)
        {            
            using (DbConnection conn = this.CreateConnection())
            {
                DynamicParameters parameters = this.CreateDefaultInsertUpdateParameters(messageEncoding, correlationId);

                // The connection is opened before the scope exists, so it is not enlisted in the
                // transaction automatically; the scope here only matters if the caller already has
                // an ambient transaction or the connection enlists later.
                using (TransactionScope scope = new(TransactionScopeOption.Required))
                {
                    // First() throws if the insert procedure returns no row, unlike Update, which
                    // returns null in that case. The returned row replaces the passed object, so
                    // generated values such as the id come from the database.
                    messageEncoding = conn.Query<MessageEncoding>("cnfg_MessageEncodings_Insert", parameters, commandType: CommandType.StoredProcedure).First();
                    scope.Complete();
                }
            }

            return messageEncoding;
        }

        /// <summary>
        /// Updates the specified Message Encoding object in the database.
        /// </summary>
        /// <param name="messageEncoding">The message encoding object.</param>
        /// <param name="correlationId">The correlation id to use when creating audit records for this action</param>
        /// <returns></returns>
        public MessageEncoding Update(MessageEncoding messageEncoding, Guid correlationId)
        {

            DynamicParameters parameters = this.CreateDefaultInsertUpdateParameters(messageEncoding, correlationId);
            parameters.Add("@messageEncodingId", messageEncoding.MessageEncodingId, DbType.Int32);
            parameters.Add("@isActive", messageEncoding.IsActive, DbType.Boolean);
            parameters.Add("@isDeleted", messageEncoding.IsDeleted, DbType.Boolean);

            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // Query opens its own connection inside the scope, so it enlists in the ambient
                // transaction; with TransactionScopeOption.Required this joins a caller's
                // transaction instead of starting a new one.
                messageEncoding = this.Query(parameters, "cnfg_MessageEncodings_Update").FirstOrDefault();
                // Without Complete the scope rolls back when disposed, including any outer
                // transaction this call has joined.
                scope.Complete();
            }

            return messageEncoding;
        }

        /// <summary>
        /// Deletes the specified Message Encoding object from the database.
        /// </summary>
        /// <param name="messageEncoding">The message encoding.</param>
        public void Delete(MessageEncoding messageEncoding)
        {

            DynamicParameters parameters = new();
            parameters.Add("@messageEncodingId", messageEncoding.MessageEncodingId, DbType.Int32);
            // Delete records only the acting user and no correlation id, unlike Insert and Update.
            parameters.Add("@domainUser", currentUser, DbType.String);


            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                this.Execute(parameters, "cnfg_MessageEncodings_Delete");
                scope.Complete();
            }
        }

        /// <summary>
        /// Shared by Insert and Update so both send the same fields, the acting user and the
        /// correlation id; Update then adds its id and state flags.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(MessageEncoding messageEncoding, Guid correlationId)
        {
            DynamicParameters parameters = new();
            parameters.Add("@pluginGUID", messageEncoding.PluginGUID, DbType.Guid);
            parameters.Add("@name", messageEncoding.Name, DbType.String);
            parameters.Add("@description", messageEncoding.Description, DbType.String);
            parameters.Add("@webSite", messageEncoding.WebSite, DbType.String);
            parameters.Add("@version", messageEncoding.Version, DbType.String);
            parameters.Add("@domainUser", currentUser, DbType.String);
            parameters.Add("@correlationId", correlationId, DbType.Guid);

            return parameters;
        }

        /// <summary>
        /// Materialises the results into a list before the connection is disposed, so callers never
        /// read from a closed reader.
        /// </summary>
        private List<MessageEncoding> Query(DynamicParameters p, string procedureName)
        {
            using DbConnection conn = this.CreateConnection();
            return [.. conn.Query<MessageEncoding>(procedureName, p, commandType: CommandType.StoredProcedure)];
        }

    }
}
