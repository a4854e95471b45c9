/*
 * Reads, writes and checks custom metadata definitions through two data contexts that share one
 * connection string and domain user: one for the definitions and one for their custom values.
 * Every list read passes through DecompressCustomMetaDatas, and every save compresses the custom
 * values file before writing and decompresses the result on the way back. An update of an existing
 * definition runs ThrowIfInUse and the update inside one transaction scope. Definition changes
 * then call DropRepositoryLists for all lists, and per-item saves call it only for the list mapped
 * by ListShowing. GetMissingRequiredValues loads definitions through a replaceable loader and
 * leaves the rule itself to CustomMetaDataRequiredValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manager class of Custom MetaDatas has operations for add, update, get and delete operations of Custom MetaDatas 
    /// in configuration based on operation parameters.
    /// </summary>
    public class CustomMetaDataManager : Interfaces.BaseManager
    {
        /// <summary>
        /// Context for the definitions; every read, write, delete, restore and search of
        /// definitions goes through it.
        /// </summary>
        private readonly CustomMetaDatas _customMetadataContext;
        /// <summary>
        /// Context for the custom values; only ThrowIfInUse and GetValueUses use it.
        /// </summary>
        private readonly CustomValues _customValueContext;
        /// <summary>
        /// Loader used by GetMissingRequiredValues; never null after construction, because the
        /// constructor fills in a default.
        /// </summary>
        private readonly Func<CustomMetaDataRepositoryTypes, List<CustomMetaData>> _loadDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataManager"/> class with the connection string to the Gallerel Configuration database.
        /// The required-value check then reads the definitions itself. Use the other constructor when the caller can supply them
        /// <param name="connectionString">The connection string to the Gallerel Configuration database.</param>
        /// <param name="domainUser">The domain user name for syntegrate operations.</param>
        /// </summary>
        public CustomMetaDataManager(string connectionString, string domainUser) : this(connectionString, domainUser, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataManager"/> class with the connection string to the Gallerel Configuration database.
        /// </summary>
        /// <param name="connectionString">The connection string to the Gallerel Configuration database.</param>
        /// <param name="domainUser">The domain user name for syntegrate operations.</param>
        /// <param name="loadDefinitions">The callback that reads custom metadata definitions by repository type.</param>
        public CustomMetaDataManager(string connectionString, string domainUser, Func<CustomMetaDataRepositoryTypes, List<CustomMetaData>> loadDefinitions) : base(connectionString, domainUser)
        {
            // Both contexts are built from the same connection string and domain user that are
            // also handed to the base manager.
            _customMetadataContext = new CustomMetaDatas(connectionString, domainUser);
            _customValueContext = new CustomValues(connectionString, domainUser);
            // A null loader falls back to this instance's GetCustomMetaDatasForRepositoryTypes,
            // which reads through _customMetadataContext; that context is assigned above, so it is
            // ready before the loader can run.
            _loadDefinitions = loadDefinitions ?? GetCustomMetaDatasForRepositoryTypes;
        }

        /// <summary>
        /// Gets the required custom metadata definitions whose value is missing for the submitted values.
        /// </summary>
        /// <param name="repositoryType">The repository type to test. Must be exactly one repository type.</param>
        /// <param name="submitted">The submitted custom metadata values for the repository item. A null value means
        /// the values were omitted; for some repository types omitted values are kept on save.</param>
        public List<CustomMetaData> GetMissingRequiredValues(CustomMetaDataRepositoryTypes repositoryType, List<CustomMetaData> submitted)
        {
            // The enum is read as an int so the flag test can use bit arithmetic.
            int repositoryTypeValue = (int)repositoryType;
            // Accepts only a single set bit: 4 gives 4 & 3 = 0 and passes, 6 gives 6 & 5 = 4 and
            // fails, and 0 or a negative value fails the first test.
            if (repositoryTypeValue <= 0 || (repositoryTypeValue & (repositoryTypeValue - 1)) != 0)
            {
                // Thrown before any definition is loaded, so a combined or empty type never
                // reaches the loader.
                throw new ArgumentException($"Exactly one repository type must be set, not '{repositoryType}'.", nameof(repositoryType));
            }

            // A null submission for a type that keeps omitted values returns early, before the
            // loader runs, so no definitions are read; FindMissing makes the same test but only
            // after loading.
            if (submitted == null && CustomMetaDataRequiredValues.OmittedValuesAreKept(repositoryType))
            {
                return new List<CustomMetaData>();
            }

            // Loads the definitions for exactly this one type, then lets FindMissing keep the
            // required ones whose value is missing, sorted by name.
            return CustomMetaDataRequiredValues.FindMissing(_loadDefinitions(repositoryType), repositoryType, submitted);
        }

        /// <summary>
        /// Gets allCustomMetaDatas in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="numberOfItems">How many Interfaces to fetch. -1 = All Interfaces.</param>
        /// <param name="page">What page to start fetching from.</param>
        /// <param name="filter">The filter. Empty value = no filter.</param>
        /// <param name="customMetaDataTypeId">Get only Custom Interfaces of this type. NULL = Get all.</param>
        /// <param name="repositoryTypes">Get only Custom Interfaces for this type of repository type. NULL = Get all.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="orderBy">Name or Id</param>
        /// <param name="tagIds">Tag Ids</param>
        /// <returns>IList&lt;CustomMetaData&gt;.</returns>
        public IList<CustomMetaData> GetAll(
            int numberOfItems,
            int page,
            string filter = "",
            CustomMetaDataType? customMetaDataTypeId = null,
            CustomMetaDataRepositoryTypes? repositoryTypes = null,
            bool onlySearchable = false,
            string orderBy = "",
            List<int>? tagIds = null
        )
        {
            // The leading true is the only argument that differs from GetAllActive, which passes
            // false; the paging and filter arguments go to the context unchanged.
            var customMetaDatas = _customMetadataContext.SelectAll(
                true,
                numberOfItems,
                page,
                filter,
                customMetaDataTypeId,
                repositoryTypes,
                onlySearchable,
                orderBy,
                tagIds
            );

            // Each returned definition has its custom values file decompressed in place before the
            // list is handed back.
            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets allCustomMetaDatas in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="numberOfItems">How many Interfaces to fetch. -1 = All Interfaces.</param>
        /// <param name="page">What page to start fetching from.</param>
        /// <param name="filter">The filter. Empty value = no filter.</param>
        /// <param name="customMetadataTypeId">Get only Custom Interfaces of this type. NULL = Get all.</param>
        /// <param name="repositoryTypes">Get only Custom Interfaces for this type of repository type. NULL = Get all.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="orderBy">Name or Id</param>
        /// <param name="tagIds">Tag Ids</param>
        /// <returns>IList&lt;CustomMetaData&gt;.</returns>
        public IList<CustomMetaData> GetAllActive(
            int numberOfItems,
            int page,
            string filter = "",
            CustomMetaDataType? customMetadataTypeId = null,
            CustomMetaDataRepositoryTypes? repositoryTypes = null,
            bool onlySearchable = false,
            string orderBy = "",
            List<int>? tagIds = null
        )
        {
            // Same query as GetAll except that the leading flag is false.
            var customMetaDatas = _customMetadataContext.SelectAll(
                false,
                numberOfItems,
                page,
                filter,
                customMetadataTypeId,
                repositoryTypes,
                onlySearchable,
                orderBy,
                tagIds
            );

            // Decompressed in place, as in GetAll.
            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the count of all custom metadatas in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="filter">The filter. Empty value = no filter.</param>
        /// <param name="customMetadataTypeId">Get only Custom Interfaces of this type. NULL = Get all.</param>
        /// <param name="repositoryTypes">Get only Custom Interfaces for this type of repository type. NULL = Get all.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="tagIds">Tag Ids</param>
        /// <returns>IList&lt;CustomMetaData&gt;.</returns>
        public int CountAll(
            string filter = "",
            CustomMetaDataType? customMetadataTypeId = null,
            CustomMetaDataRepositoryTypes? repositoryTypes = null,
            bool onlySearchable = false,
            List<int>? tagIds = null
        )
        {
            // Counts with the same leading flag as GetAll and takes no paging arguments, so it
            // gives the total that matches the filters.
            return _customMetadataContext.CountAll(
                true,
                filter,
                customMetadataTypeId,
                repositoryTypes,
                onlySearchable,
                tagIds
            );
        }

        /// <summary>
        /// Gets the count of all active custom metadatas in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="filter">The filter. Empty value = no filter.</param>
        /// <param name="customMetadataTypeId">Get only Custom Interfaces of this type. NULL = Get all.</param>
        /// <param name="repositoryTypes">Get only Custom Interfaces for this type of repository type. NULL = Get all.</param>
        /// <param name="onlySearchable">if set to <c>true</c> [only searchable].</param>
        /// <param name="tagIds">Tag Ids</param>
        /// <returns>IList&lt;CustomMetaData&gt;.</returns>
        public int CountAllActive(
            string filter = "",
            CustomMetaDataType? customMetadataTypeId = null,
            CustomMetaDataRepositoryTypes? repositoryTypes = null,
            bool onlySearchable = false,
            List<int>? tagIds = null
        )
        {
            // Counts with false, the same flag that GetAllActive passes.
            return _customMetadataContext.CountAll(
                false,
                filter,
                customMetadataTypeId,
                repositoryTypes,
                onlySearchable,
                tagIds
            );
        }

        /// <summary>
        /// Forwards to GetById with basicModel and includeDeletedCustomValues both false.
        /// </summary>
        [Obsolete("Use GetById")]
        public CustomMetaData? GetByKey(int id)
        {
            return GetById(id);
        }

        /// <summary>
        /// Gets the by customMetadata identifier.
        /// </summary>
        /// <param name="customMetadataId">The customMetadata identifier.</param>
        /// <param name="basicModel">if set to <c>true</c> [basic model].</param>
        /// <returns>CustomMetaData.</returns>
        public CustomMetaData? GetById(int customMetadataId, bool basicModel = false, bool includeDeletedCustomValues = false)
        {
            // Both flags go straight to the context, and the result is decompressed with the
            // DecompressCustomValuesFile step that the list getters apply.
            var customMetaData = _customMetadataContext.SelectById(customMetadataId, basicModel, includeDeletedCustomValues);

            return customMetaData?.DecompressCustomValuesFile();
        }

        /// <summary>
        /// Looks a definition up by name; IsNameAvailable relies on the same lookup.
        /// </summary>
        public CustomMetaData? GetByName(string name)
        {
            var customMetaData = _customMetadataContext.SelectByName(name);
            return customMetaData;
        }

        /// <summary>
        /// Saves the customMetadata.
        /// </summary>
        /// <param name="customMetadata">The customMetadata.</param>
        /// <param name="correlationId">The correlationId.</param>
        /// <returns>CustomMetaData.</returns>
        public CustomMetaData? Save(CustomMetaData customMetadata, Guid correlationId)
        {
            // Runs before both the update and the insert branch, and outside the transaction
            // scope.
            EnsureTagsExist(customMetadata, GetGuid(correlationId));

            CustomMetaData customMetaData;

            // Is this an existing Custom Field
            if (customMetadata.CustomMetaDataId.HasValue)
            {
                // TransactionScopeOption.Required joins an ambient transaction if one exists and
                // otherwise starts one, so the in-use reads and the update commit or roll back
                // together.
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    // Must run before Update, because it compares the stored definition with the
                    // posted one; if it throws, Complete is skipped and disposing the scope rolls
                    // the work back.
                    ThrowIfInUse(customMetadata);

                    // The posted definition is compressed before it is written, and the row the
                    // context returns becomes the result.
                    customMetaData = _customMetadataContext.Update(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId));

                    // Without Complete, disposing the scope rolls back the update even though no
                    // exception was thrown.
                    scope.Complete();
                }
            }
            else
            {
                // A definition without an id is inserted directly, with no in-use check and no
                // transaction scope, since nothing stored can refer to it yet.
                customMetaData = _customMetadataContext.Insert(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId));
            }

            // Every list is dropped after a definition save, whichever branch ran.
            DropRepositoryLists(RepositoryLists.All);

            // Decompressed so the caller receives the same shape as the getters return.
            return customMetaData.DecompressCustomValuesFile();
        }

        // Refuses a save that would affect custom values that are in use.
        private void ThrowIfInUse(CustomMetaData posted)
        {
            // Save calls this only when CustomMetaDataId has a value, so the null-forgiving read
            // holds there.
            int customMetadataId = posted.CustomMetaDataId!.Value;

            // Reads the stored definition as a basic model, which is the state the posted one is
            // compared against.
            CustomMetaData? stored = _customMetadataContext.SelectById(customMetadataId, basicModel: true);

            // Without a stored definition there is nothing to compare against, so the method
            // returns and the update goes ahead.
            if (stored == null) { return; }

            // Loads the stored options only when the posted data type has options according to
            // HasOptions and the post carries values; otherwise the stored values are set to null
            // so FindBlockers compares without them.
            stored.CustomValues = CustomMetaDataInUseGuard.HasOptions(posted.DataType) && posted.CustomValues != null
                ? _customValueContext.SelectByCustomMetaDataId(customMetadataId)
                : null;

            // The use count of each value of this definition is passed in, and FindBlockers
            // decides which differences are blocked.
            List<CustomMetaDataInUseBlocker> blockers = CustomMetaDataInUseGuard.FindBlockers(stored, posted, _customValueContext.SelectUseCounts(customMetadataId));

            if (blockers.Count > 0)
            {
                // Carries the stored name and every blocker, and is thrown inside the scope, so
                // the update never runs.
                throw new CustomMetaDataInUseException(stored.Name, blockers);
            }
        }

        /// <summary>
        /// Gets the repository assignments of each custom metadata value of the definition.
        /// </summary>
        /// <param name="customMetaDataId">The id of the custom metadata definition.</param>
        public List<CustomValueUse> GetValueUses(int customMetaDataId)
        {
            // Runs the same use-count query as ThrowIfInUse, so callers see the figures the save
            // check uses.
            return _customValueContext.SelectUseCounts(customMetaDataId);
        }

        /// <summary>
        /// Gets the custom metadata definitions of the given repository types, each with its custom values.
        /// This is the default loader of the required value check.
        /// </summary>
        /// <param name="repositoryTypes">The repository types whose definitions to load.</param>
        public List<CustomMetaData> GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes)
        {
            // Can take combined flags here, while GetMissingRequiredValues only ever passes a
            // single type.
            var customMetaDatas = _customMetadataContext.SelectCustomMetaDatasForRepositoryTypes(repositoryTypes);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by ContractId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The contract identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByContractId(int id)
        {
            // Like the other by-id getters below, selects the definitions linked to one item and
            // decompresses each before returning.
            var customMetaDatas = _customMetadataContext.SelectByContractId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by EndPointId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The end point identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByEndPointId(int id)
        {
            // Same pattern for an end point id.
            var customMetaDatas = _customMetadataContext.SelectByEndPointId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by MessageTypeId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The message type identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByMessageTypeId(int id)
        {
            // Same pattern for a message type id.
            var customMetaDatas = _customMetadataContext.SelectByMessageTypeId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by SystemId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The system identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasBySystemId(int id)
        {
            // Same pattern for a system id.
            var customMetaDatas = _customMetadataContext.SelectBySystemId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by ServiceId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The service identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByServiceId(int id)
        {
            // Same pattern for a service id.
            var customMetaDatas = _customMetadataContext.SelectByServiceId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by IntegrationId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The integration identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByIntegrationId(int id)
        {
            // Same pattern for an integration id.
            var customMetaDatas = _customMetadataContext.SelectByIntegrationId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the customMetadatas by ResourceId in a List based on Paging setting in configuration.
        /// </summary>
        /// <param name="id">The resource identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasByResourceId(int id)
        {
            // Same pattern for a resource id.
            var customMetaDatas = _customMetadataContext.SelectByResourceId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Selects by BPMId and decompresses, as the other by-id getters do.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasByBPMId(int id)
        {
            var customMetaDatas = _customMetadataContext.SelectByBPMId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Selects by domain id and decompresses, as the other by-id getters do.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasByDomainId(int id)
        {
            var customMetaDatas = _customMetadataContext.SelectByDomainId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Selects by C4 diagram id and decompresses, as the other by-id getters do.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasByC4DiagramId(int id)
        {
            var customMetaDatas = _customMetadataContext.SelectByC4DiagramId(id);

            return DecompressCustomMetaDatas(customMetaDatas);
        }

        /// <summary>
        /// Gets the Custom Fields by Resource Id. For use when editing resource properties.
        /// </summary>
        /// <param name="repositoryType">Type of the repository.</param>
        /// <param name="itemId">The identifier.</param>
        /// <returns></returns>
        public List<CustomMetaData> GetCustomMetaDatasForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int itemId)
        {
            // The repository type picks which kind of item itemId refers to.
            var customFields = _customMetadataContext.SelectByRepositoryItem(repositoryType, itemId);

            return DecompressCustomMetaDatas(customFields);
        }

        /// <summary>
        /// Saves the customMetaData items for the resourceId
        /// </summary>
        /// <param name="repositoryType">Repository Type.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="customMetaDatas">The custom meta datas.</param>
        /// <param name="correlationId">The correlationId.</param>
        /// <returns>Returns all customMetadatas for this resource.</returns>
        public List<CustomMetaData> SaveCustomMetaDatasForRepositoryItem(
                            CustomMetaDataRepositoryTypes repositoryType,
                            int itemId,
                            List<CustomMetaData> customMetaDatas,
                            Guid correlationId)
        {
            // A null list skips this step and is passed on to the context as null.
            customMetaDatas?.ForEach(cmd => cmd.CompressCustomValuesFile());

            // The context saves the whole set for the item and returns the resulting definitions.
            var customMetaDatasResult = _customMetadataContext.SaveCustomMetaDatasForRepositoryItem(repositoryType, itemId, customMetaDatas, GetGuid(correlationId));

            // Drops only the list mapped to this repository type; types without a list map to
            // None.
            DropRepositoryLists(ListShowing(repositoryType));

            // Decompressed in place before return, like the other getters.
            return DecompressCustomMetaDatas(customMetaDatasResult);
        }

        /// <summary>
        /// Maps a repository type to the list that shows it: Domains gives Domains, and a type with
        /// no case such as Resources gives None.
        /// </summary>
        public static RepositoryLists ListShowing(CustomMetaDataRepositoryTypes repositoryType)
        {
            return repositoryType switch
            {
                CustomMetaDataRepositoryTypes.Integrations => RepositoryLists.Integrations,
                CustomMetaDataRepositoryTypes.Domains => RepositoryLists.Domains,
                CustomMetaDataRepositoryTypes.BPMs => RepositoryLists.BPMs,
                _ => RepositoryLists.None
            };
        }

        /// <summary>
        /// The correlation id is passed straight to the context here, not through GetGuid as Save
        /// and Delete do.
        /// </summary>
        public void UpsertCustomValueInC4Diagram(int customValueId, int c4DiagramId, bool isActive, Guid correlationId)
        {
            _customMetadataContext.UpsertCustomFieldInC4Diagram(customValueId, c4DiagramId, isActive, correlationId);
        }

        /// <summary>
        /// Also passes the correlation id without GetGuid.
        /// </summary>
        public void DeleteCustomValueFromC4Diagram(int customValueId, int c4DiagramId, Guid correlationId)
        {
            _customMetadataContext.DeleteCustomFieldFromC4Diagram(customValueId, c4DiagramId, correlationId);
        }

        /// <summary>
        /// Counts the number of items that match the custom metadata filters.
        /// </summary>
        /// <param name="customMetadataFilters">The custom metadata definitions and the custom metadata values to match.</param>
        /// <param name="repositoryTypes">The repository types to count.</param>
        /// <param name="includeDeleted">Whether to include items that have been marked as deleted.</param>
        /// <param name="filter">A search filter.</param>
        /// <param name="roleIds">The role ids of the user, when a search filter is used.</param>
        /// <param name="linkVisibility">The articles that are cut for scoping.</param>
        public int CountUses(
            List<CustomMetaDataFilter> customMetadataFilters,
            CustomMetaDataRepositoryTypes repositoryTypes,
            bool includeDeleted = false,
            string filter = "",
            List<int>? roleIds = null,
            ArticleLinkVisibility? linkVisibility = null)
        {
            // Passes all arguments to the context unchanged, and the default includeDeleted of
            // false leaves deleted items out.
            return _customMetadataContext.CountUses(customMetadataFilters, repositoryTypes, includeDeleted, filter, roleIds, linkVisibility);
        }

        /// <summary>
        /// Gets the items that match the custom metadata filters, including the matched custom metadata, grouped by item.
        /// </summary>
        /// <param name="customMetaDataFilters">The custom metadata definitions and the custom metadata values to match.</param>
        /// <param name="repositoryTypes">The repository types to search.</param>
        /// <param name="numberOfItems">The number of items to get. -1 = all.</param>
        /// <param name="page">The page to get items from.</param>
        /// <param name="includeDeleted">Whether to include items that have been marked as deleted.</param>
        /// <param name="filter">A search filter.</param>
        /// <param name="orderBy">The sort field, Id or Name. The repository part is added.</param>
        /// <param name="roleIds">The role ids of the user.</param>
        /// <param name="linkVisibility">The articles that are cut for scoping.</param>
        public List<CustomMetaDataUses> GetUses(
            List<CustomMetaDataFilter> customMetaDataFilters,
            CustomMetaDataRepositoryTypes repositoryTypes,
            int numberOfItems = -1,
            int page = -1,
            bool includeDeleted = false,
            string filter = "",
            string orderBy = "",
            List<int>? roleIds = null,
            ArticleLinkVisibility? linkVisibility = null)
        {
            // The defaults of -1 for numberOfItems and page ask the context for every match in one
            // call.
            return _customMetadataContext.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, roleIds, linkVisibility);
        }

        /// <summary>
        /// Gets a page of items and the total match count, for the dropdowns of the document filter card.
        /// Every item is returned with its type, for the heading of the group it belongs to.
        /// The count is computed over all items that match the filter and the user's scope.
        /// </summary>
        /// <param name="totalNumberOfItems">The total number of items that match the filter.</param>
        /// <param name="repositoryTypes">The repository types to search.</param>
        /// <param name="numberOfItems">The number of items in the page. -1 = all.</param>
        /// <param name="page">The page to get. 1-based. -1 = all, when <paramref name="numberOfItems"/> is -1.</param>
        /// <param name="includeDeleted">Whether to include items that have been marked as deleted.</param>
        /// <param name="filter">The comma separated search terms, every term has to match.</param>
        /// <param name="roleIds">The role ids of the user.</param>
        public List<CustomMetaDataItem> SearchItems(
            out int totalNumberOfItems,
            CustomMetaDataRepositoryTypes repositoryTypes,
            int numberOfItems = 25,
            int page = 1,
            bool includeDeleted = false,
            string filter = "",
            List<int>? roleIds = null)
        {
            // totalNumberOfItems is assigned by the context's own out parameter.
            return _customMetadataContext.SearchItems(out totalNumberOfItems, repositoryTypes, numberOfItems, page, includeDeleted, filter, roleIds);
        }

        /// <summary>
        /// Resolves the shown label of the selected items of the document filter card.
        /// </summary>
        /// <param name="items">The selected items, every key is the repository type value and the item id.</param>
        /// <param name="roleIds">The role ids of the user.</param>
        public List<CustomMetaDataItem> SelectItemsByIds(
            List<KeyValuePair<int, int>> items,
            List<int>? roleIds = null)
        {
            // Each key pairs a repository type value with an item id, and the pairs go to the
            // context unchanged.
            return _customMetadataContext.SelectItemsByIds(items, roleIds);
        }

        public void Delete(CustomMetaData customMetadata, Guid correlationId)
        {
            // Deleting a definition affects every list, so all lists are dropped afterwards.
            _customMetadataContext.Delete(customMetadata, GetGuid(correlationId));

            DropRepositoryLists(RepositoryLists.All);
        }

        /// <summary>
        /// Restores a Custom Field by setting IsDeleted to false.
        /// </summary>
        /// <param name="customMetadata">The Custom Field to restore.</param>
        /// <param name="correlationId">The correlationId.</param>
        public void Restore(CustomMetaData customMetadata, Guid correlationId)
        {
            // Restoring affects every list as well, so all lists are dropped afterwards.
            _customMetadataContext.Restore(customMetadata, GetGuid(correlationId));

            DropRepositoryLists(RepositoryLists.All);
        }

        /// <summary>
        /// Internal and static, so other code in the assembly can decompress lists without a
        /// manager instance; it works in place on the given list.
        /// </summary>
        internal static List<CustomMetaData> DecompressCustomMetaDatas(List<CustomMetaData>? customMetadatas)
        {
            // Null and empty lists are passed over; otherwise every element is decompressed.
            if (customMetadatas != null && customMetadatas.Count > 0) customMetadatas.ForEach(cf => cf.DecompressCustomValuesFile());

            // A null input is returned as null; the null-forgiving operator only hides that from
            // the declared return type.
            return customMetadatas!;
        }

        /// <summary>
        /// Determines whether [is Custom Field name available] [id] available.
        /// </summary>
        /// <param name="customMetadataName">Name of the customMetadata.</param>
        /// <returns>
        ///   <c>true</c> if [is customMetadata name available id] [the specified customMetadata name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNameAvailable(string customMetadataName)
        {
            // The name is free exactly when SelectByName finds nothing, so how names match is
            // decided by the context.
            var result = _customMetadataContext.SelectByName(customMetadataName);

            // Any found definition, deleted or not as the context returns it, makes the name
            // unavailable.
            if (result == null) { return true; }

            // Found a Custom Field with that name ?
            return false;
        }
    }
}
