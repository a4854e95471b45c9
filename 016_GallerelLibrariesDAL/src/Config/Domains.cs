/*
 * Reads and writes domains at two depths. Full reads go through QueryMultiSelect with cached lists
 * of extra readers: SelectAll gets custom metadata and tags, and SelectById gets tags only. Light
 * reads go through QueryLight and return only the domain rows. Insert and Update write the domain
 * row, its custom metadata through a CustomMetaDatas instance, and its tags inside one
 * TransactionScope. After the scope ends they re-read the domain with SelectById, so the caller
 * gets the stored domain with its tags. Delete and Restore are single procedure calls that record
 * currentUser and the correlation id.
 */
#nullable enable
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Class Domains - CRUD operations for the Gallerel database table/entity (cnfg_Domains).
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.DAL.Base.DataAccess" />
    public class Domains : DataAccess
    {
        /// <summary>
        /// Cached reader list for SelectAll, holding custom metadata plus tags. It is null until
        /// GetDataToFetch first runs, and is then reused by every later call on this instance.
        /// </summary>
        List<QueryMultiSelectData<Domain>>? _dataToFetch_WithCustomMetaData;
        /// <summary>
        /// Cached reader list for SelectById, holding tags only. It is built on first use by
        /// GetTagsOnlyDataToFetch.
        /// </summary>
        List<QueryMultiSelectData<Domain>>? _dataToFetch_tagsOnly;

        public Domains(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        // SELECT /////////////////////////////////////////////////////////////

        /// <summary>Selects all instances.</summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List&lt;Domain&gt;.</returns>
        public List<Domain> SelectAll(
            bool includeDeleted,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            List<int>? bpmIds = null,
            List<CustomMetaDataFilter>? customMetaDataFilters = null,
            string? orderBy = null,
            string? componentTypeCategory = null,
            int? componentTypeId = null,
            List<int>? tagIds = null)
        {
            // SelectAll and CountAll add the same filter parameters, so a count matches the list
            // it pages over. A new filter added here must also go into CountAll.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            // The bpmIds list is passed as a table-valued parameter named bpmIds.
            IntArrayTableType.AddIntTable(parameters, bpmIds, "bpmIds");
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            parameters.Add("@componentTypeCategory", componentTypeCategory);
            parameters.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(parameters, tagIds);
            // The lambda gives QueryMultiSelect each domain's DomainId as an int. A domain row
            // with no DomainId would fail that cast.
            return QueryMultiSelect<Domain>(parameters, "cnfg_Domains_SelectAll", GetDataToFetch(), (q) => { return (int)q.DomainId!; });
        }

        /// <summary>Counts all.</summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountAll(
            bool includeDeleted,
            string filter = "",
            List<int>? bpmIds = null,
            List<CustomMetaDataFilter>? customMetaDataFilters = null,
            string? componentTypeCategory = null,
            int? componentTypeId = null,
            List<int>? tagIds = null)
        {
            // The count parameters carry no paging or ordering, so the count covers every matching
            // domain, not one page.
            var parameters = GetDefaultCountParameters(includeDeleted, filter);
            IntArrayTableType.AddIntTable(parameters, bpmIds, "bpmIds");
            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            parameters.Add("@componentTypeCategory", componentTypeCategory);
            parameters.Add("@componentTypeId", componentTypeId);
            AddTagIdsFilter(parameters, tagIds);
            return Count(parameters, "cnfg_Domains_CountAll");
        }

        /// <summary>Selects  by identifier.</summary>
        /// <param name="domainId">The Domain identifier.</param>
        /// <returns></returns>
        public Domain? SelectById(int domainId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@domainId", domainId);

            // Uses the tags-only reader list, so a single domain comes back with its tags.
            // FirstOrDefault yields null when no domain has this id.
            return QueryMultiSelect<Domain>(parameters, "cnfg_Domains_SelectById", GetTagsOnlyDataToFetch(), (q) => { return (int)q.DomainId!; }).FirstOrDefault();
        }

        /// <summary>
        ///     Selects a Domain by Name.
        /// </summary>
        /// <param name="name">Value for property Name</param>
        /// <returns></returns>
        public Domain? SelectByName(string name)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);

            // The light query fetches no tags or metadata. The first matching row is returned, or
            // null if none match.
            return QueryLight<Domain>(parameters, "cnfg_Domains_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// Selects multiple Domains by their IDs in a single call (light version).
        /// </summary>
        /// <param name="domainIds">List of Domain IDs to select.</param>
        /// <param name="includeDeleted">Whether to include deleted domains.</param>
        /// <returns>List of Domains.</returns>
        public virtual List<Domain> SelectLightByDomainIds(List<int> domainIds, bool includeDeleted = false)
        {
            var parameters = new DynamicParameters();
            // The ids go in as one table-valued parameter, so any number of domains is read in a
            // single call. With includeDeleted false by default, deleted domains are left out.
            IntArrayTableType.AddIntTable(parameters, domainIds, "domainIds");
            parameters.Add("@includeDeleted", includeDeleted);
            return QueryLight<Domain>(parameters, "cnfg_Domains_SelectLightByDomainIds");
        }

        /// <summary>Inserts the specified Domain.</summary>
        /// <param name="domain">The Domain.</param>
        /// <param name="correlationId">The Correlation ID of the performed operation. Used to track changes and for auditing.</param>
        /// <returns>The Inserted object.</returns>
        public Domain Insert(Domain domain, Guid correlationId)
        {
            // Created with the same connection string and user, so the metadata calls made inside
            // the scope below act as the same user.
            var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);

            var parameters = GetDefaultInsertUpdateParameters(domain, correlationId);
            parameters.Add("@componentTypeId", domain.ComponentTypeId);
            parameters.Add("@defaultBoundaryType", domain.DefaultBoundaryType);
            parameters.Add("@defaultTypeLabel", domain.DefaultTypeLabel);

            Domain insertedDomain;
            // With TransactionScopeOption.Required, the scope joins the caller's ambient
            // transaction if there is one, or starts a new one. Connections opened inside it
            // enlist, so if a metadata or tag step fails, Complete is never reached and the domain
            // insert rolls back with it.
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws if the procedure returns no row or more than one row, which aborts
                // the scope before any metadata is written.
                insertedDomain = QueryLight<Domain>(parameters, "cnfg_Domains_Insert").Single();
                // Copies the new id onto the caller's domain object. The metadata and tag helpers
                // below take that object and need its id, and the caller's instance keeps the id
                // afterwards.
                domain.DomainId = insertedDomain.DomainId;

                // Passes null as the stored metadata, because a domain that was just inserted has
                // none yet.
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(domain, null, correlationId);

                WithoutTransaction_SetTagsForItem(domain, correlationId);

                // Complete only marks the scope as done. The commit happens when the scope is
                // disposed at the end of the using block, provided this scope owns the
                // transaction.
                scope.Complete();
            }

            // The domain is re-read after the scope so the result includes tags, which the light
            // insert result lacks.
            return SelectById(insertedDomain!.DomainId!.Value)!;
        }

        /// <summary>Updates the specified Domain.</summary>
        /// <param name="domain">The Domain.</param>
        /// <param name="correlationId">The Correlation ID of the performed operation. Used to track changes and for auditing.</param>
        /// <returns>The Updated object.</returns>
        public Domain Update(Domain domain, Guid correlationId)
        {
            var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);

            var parameters = GetDefaultInsertUpdateParameters(domain, correlationId, true);
            parameters.Add("@domainId", domain.DomainId);
            parameters.Add("@componentTypeId", domain.ComponentTypeId);
            parameters.Add("@defaultBoundaryType", domain.DefaultBoundaryType);
            parameters.Add("@defaultTypeLabel", domain.DefaultTypeLabel);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // DomainId must be set: .Value throws before any write if it is null. The stored
                // metadata is read once, and the same snapshot is passed to both the delete step
                // and the insert/update step, so each compares the domain against the state from
                // before this update.
                var customMetaDataInDatabase = customMetaDatas.SelectByDomainId(domain.DomainId!.Value);
                customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(domain, customMetaDataInDatabase, correlationId);
                // The returned row is discarded. Single still requires exactly one row, so an
                // update that returns none throws and rolls back the metadata already deleted
                // above.
                _ = QueryLight<Domain>(parameters, "cnfg_Domains_Update").Single();
                customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(domain, customMetaDataInDatabase, correlationId);

                WithoutTransaction_SetTagsForItem(domain, correlationId);

                scope.Complete();
            }

            // Returns the domain as re-read after the transaction, including its tags.
            return SelectById(domain.DomainId!.Value)!;
        }


        /// <summary>Deletes the specified identifier.</summary>
        /// <param name="domainId">The Domain identifier.</param>
        /// <param name="correlationId">The Correlation ID of the performed operation. Used to track changes and for auditing.</param>
        public void Delete(int domainId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@domainId", domainId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // This is a single call outside any TransactionScope. The domain's custom metadata and
            // tags are not touched here.
            Execute(parameters, "cnfg_Domains_Delete");
        }

        /// <summary>Restores the deleted instance.</summary>
        /// <param name="domainId">The Domain identifier.</param>
        /// <param name="correlationId">The Correlation ID of the performed operation. Used to track changes and for auditing.</param>
        public void Restore(int domainId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@domainId", domainId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Domains_Restore");
        }

        /// <summary>
        /// Builds the list once, with the custom metadata readers from MakeReadMethods and the tags
        /// reader appended, then returns the same cached list on every call. Changing the returned
        /// list would affect all later SelectAll calls on this instance.
        /// </summary>
        private List<QueryMultiSelectData<Domain>> GetDataToFetch(bool withCustomMetaData = true)
        {
            if (_dataToFetch_WithCustomMetaData == null)
            {
                _dataToFetch_WithCustomMetaData = MakeReadMethods<Domain, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult<Domain>);
                _dataToFetch_WithCustomMetaData.Add(MakeTagsReadMethod<Domain>());
            }
            return _dataToFetch_WithCustomMetaData;
        }

        private List<QueryMultiSelectData<Domain>> GetTagsOnlyDataToFetch()
        {
            if (_dataToFetch_tagsOnly == null)
            {
                // Builds a single-element list holding just the tags reader.
                _dataToFetch_tagsOnly =
                [
                    MakeTagsReadMethod<Domain>()
                ];
            }
            return _dataToFetch_tagsOnly;
        }

        /// <summary>Selects Domains by article ID.</summary>
        /// <param name="articleId">The article identifier.</param>
        /// <returns>List of domains (lightweight) for the specified article.</returns>
        public virtual List<Domain> SelectLightByArticleId(int articleId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@articleId", articleId);
            // Returns light domain rows with no tags or metadata, so it is suited to lookups that
            // need only the domain fields.
            return QueryLight<Domain>(parameters, "cnfg_Domains_SelectLightByArticleId");
        }
    }
}
