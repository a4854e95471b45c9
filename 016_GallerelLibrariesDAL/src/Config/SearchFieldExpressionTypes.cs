/*
 * Reads and writes search field expression type records through stored procedures, using Dapper to
 * pass parameters and map rows. Each read goes through Query, which splits every result row into
 * the type and its assembly details and joins them. Paged listing and CountAll accept the same
 * optional filter, so a page and its total count describe the same set of rows. Insert, Update and
 * Delete send the current user and a caller-supplied correlation id, and run the procedure inside
 * a TransactionScope that is committed only after the call returns.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
    public class SearchFieldExpressionTypes : DataAccess
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldExpressionTypes"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public SearchFieldExpressionTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }
        #endregion


        public IList<SearchFieldExpressionType> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // A null or empty filter leaves out @s entirely rather than sending an empty string,
            // so unfiltered calls carry no @s parameter.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Query(p, "cnfg_SearchFieldExpressionTypes_SelectAll").ToList();
        }

        public IList<SearchFieldExpressionType> SelectAll(bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_SearchFieldExpressionTypes_SelectAll").ToList();
        }

        public int CountAll(bool includeDeleted, string filter = "")
        {

            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            // Applies the same rule for @s as the paged SelectAll, so that the count matches the
            // filtered list.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }


            return Count(p, "cnfg_SearchFieldExpressionTypes_CountAll");
        }

        public virtual void Delete(SearchFieldExpressionType searchFieldExpressionType,
                                   System.Guid correlationId)
        {
            // Must commit all steps as one transaction, or revert all steps.
            using (var connection = CreateConnection())
            {
                var p = new DynamicParameters();

                // Only the id is read from the passed object, so a caller needs just
                // SearchFieldExpressionTypeId set to delete.
                p.Add("@searchFieldExpressionTypeId", searchFieldExpressionType.SearchFieldExpressionTypeId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Required joins an ambient transaction if one exists. Without Complete, disposing
                // the scope rolls the work back.
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    connection.Execute("cnfg_SearchFieldExpressionTypes_Delete", p, commandType: CommandType.StoredProcedure);
                    scope.Complete();
                }
            }
        }

        public SearchFieldExpressionType Insert(SearchFieldExpressionType searchFieldExpressionType, System.Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", searchFieldExpressionType.Name);
            p.Add("@description", searchFieldExpressionType.Description);
            p.Add("@webSite", searchFieldExpressionType.WebSite);
            p.Add("@settingsSchema", searchFieldExpressionType.SettingsSchema);

            // Assembly must be set on the input, or reading Version throws a
            // NullReferenceException before any database call.
            p.Add("@version", searchFieldExpressionType.Assembly.Version);
            p.Add("@pluginGUID", searchFieldExpressionType.Assembly.PluginGUID);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // The parameter is replaced by the row the procedure returns. It becomes null if
                // no row comes back, and the caller gets that null.
                searchFieldExpressionType = Query(p, "cnfg_SearchFieldExpressionTypes_Insert").FirstOrDefault();
                ts.Complete();
            }

            return searchFieldExpressionType;
        }

        public SearchFieldExpressionType Update(SearchFieldExpressionType searchFieldExpressionType, System.Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@searchFieldExpressionTypeId", searchFieldExpressionType.SearchFieldExpressionTypeId);
            p.Add("@name", searchFieldExpressionType.Name);
            p.Add("@description", searchFieldExpressionType.Description);
            p.Add("@webSite", searchFieldExpressionType.WebSite);
            p.Add("@settingsSchema", searchFieldExpressionType.SettingsSchema);
            p.Add("@isActive", searchFieldExpressionType.IsActive);
            p.Add("@isDeleted", searchFieldExpressionType.IsDeleted);

            // Unlike Insert, only the assembly version is sent here. PluginGUID is not passed on
            // update.
            p.Add("@version", searchFieldExpressionType.Assembly.Version);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                searchFieldExpressionType = Query(p, "cnfg_searchFieldExpressionTypes_Update").FirstOrDefault();
                ts.Complete();
            }

            return searchFieldExpressionType;
        }

        /// <summary>
        /// Replaced by SelectById
        /// </summary>
        [System.Obsolete("Use SelectById", true)]
        public SearchFieldExpressionType SelectByKey(int searchFieldExpressionTypeId)
        {
            // The attribute's second argument is true, so any call to this method is a compile
            // error. The body only forwards to SelectById.
            return SelectById(searchFieldExpressionTypeId);
        }

        public SearchFieldExpressionType SelectById(int searchFieldExpressionTypeId)
        {
            var p = new DynamicParameters();
            p.Add("@searchFieldExpressionTypeId", searchFieldExpressionTypeId);
            // The id lookup is served by the procedure named SelectByKey. FirstOrDefault gives
            // null when no row matches.
            return Query(p, "cnfg_SearchFieldExpressionTypes_SelectByKey").FirstOrDefault();
        }

        public SearchFieldExpressionType SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);
            // Returns the first matching row, or null when the name matches none.
            return Query(p, "cnfg_SearchFieldExpressionTypes_SelectByName").FirstOrDefault();
        }

        protected virtual IEnumerable<SearchFieldExpressionType> Query(DynamicParameters p, string procedureName)
        {
            using (var connection = CreateConnection())
            {
                // Multi-mapping: columns before PluginGUID fill the type and columns from
                // PluginGUID on fill the assembly. The lambda then sets Assembly. With Dapper's
                // default buffering the rows are read before the connection is disposed.
                return connection.Query<SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, SearchFieldExpressionType>(
                    procedureName,
                    (sfet, at) => { sfet.Assembly = at; return sfet; },
                    p, splitOn: "PluginGUID", commandType: CommandType.StoredProcedure);
            }
        }
    }
}
