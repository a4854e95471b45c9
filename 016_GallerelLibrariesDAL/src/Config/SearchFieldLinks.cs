/*
 * Manages search field link records through stored procedures, using Dapper. Each public Insert,
 * Update and Delete wraps an internal WithoutTransaction_ counterpart in a TransactionScope with
 * the Required option. That scope joins any transaction already open, so other code in the
 * assembly can call the internal methods as steps of a larger unit. Insert and Update build their
 * shared fields with CreateDefaultParameters and then add the one key each needs. All reads go
 * through Query, which returns a fully built list.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
    public class SearchFieldLinks : DataAccess
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldLinks"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public SearchFieldLinks(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }
        #endregion


        public SearchFieldLink SelectById(int searchFieldLinkId)
        {
            var p = new DynamicParameters();
            p.Add("@searchFieldLinkId", searchFieldLinkId);

            // Returns null when no link has this id.
            return Query(p, "cnfg_SearchFieldLinks_SelectById").FirstOrDefault();
        }

        public List<SearchFieldLink> SelectAllBySearchFieldId(int searchFieldId)
        {
            var p = new DynamicParameters();
            p.Add("@SearchFieldId", searchFieldId);

            // Returns an empty list when the search field has no links.
            return Query(p, "cnfg_SearchFieldLinks_SelectAllBySearchFieldId");
        }

        public SearchFieldLink Insert(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            SearchFieldLink result;

            // Must commit all steps as one transaction, or revert all steps.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Any exception skips Complete, so the scope rolls the insert back when disposed.
                result = WithoutTransaction_Insert(searchFieldLink, correlationId);
                scope.Complete();
            }

            return result;
        }

        /// <summary>
        /// Has no scope of its own, so it commits or rolls back with whatever ambient transaction
        /// the caller holds.
        /// </summary>
        internal SearchFieldLink WithoutTransaction_Insert(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            // Create default parameters
            var p = CreateDefaultParameters(searchFieldLink, correlationId);
            // An insert ties the new link to its parent search field, while an update identifies
            // the link by its own id instead.
            p.Add("@searchFieldId", searchFieldLink.SearchFieldId);

            // Single throws unless the procedure returns exactly one row, so a failed or
            // duplicated insert surfaces as an exception.
            return Query(p, "cnfg_SearchFieldLinks_Insert").Single();
        }

        public void Delete(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            // Must commit all steps as one transaction, or revert all steps.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                WithoutTransaction_Delete(searchFieldLink, correlationId);
                scope.Complete();
            }
        }

        internal void WithoutTransaction_Delete(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            // Delete needs only the link id plus the audit values. CreateDefaultParameters is not
            // used here.
            var p = new DynamicParameters();
            p.Add("@searchFieldLinkId", searchFieldLink.SearchFieldLinkId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_SearchFieldLinks_Delete");
        }

        public SearchFieldLink Update(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            SearchFieldLink result;

            // Must commit all steps as one transaction, or revert all steps.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Same pattern as Insert: the scope completes only after the internal update
                // returns.
                result = WithoutTransaction_Update(searchFieldLink, correlationId);
                scope.Complete();
            }

            return result;
        }

        internal SearchFieldLink WithoutTransaction_Update(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            // Create default parameters
            var p = CreateDefaultParameters(searchFieldLink, correlationId);
            p.Add("@searchFieldLinkId", searchFieldLink.SearchFieldLinkId);

            // As with insert, anything other than exactly one returned row throws.
            return Query(p, "cnfg_SearchFieldLinks_Update").Single();
        }

        private List<SearchFieldLink> Query(DynamicParameters p, string procedureName)
        {
            using (var connection = CreateConnection())
            {
                // ToList reads every row while the connection is still open, before the using
                // block disposes it.
                return connection.Query<SearchFieldLink>(
                        procedureName,
                        p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        private DynamicParameters CreateDefaultParameters(SearchFieldLink searchFieldLink, Guid correlationId)
        {
            // Holds the fields and audit values common to insert and update. Callers add the
            // identifying key afterwards.
            var p = new DynamicParameters();

            p.Add("@name", searchFieldLink.Name);
            p.Add("@webSite", searchFieldLink.WebSite);
            p.Add("@description", searchFieldLink.Description);
            p.Add("@order", searchFieldLink.Order);
            p.Add("@isActive", searchFieldLink.IsActive);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }
    }
}
