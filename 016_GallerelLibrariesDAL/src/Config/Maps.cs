/*
 * Reads and saves relation maps and searches the items they are built from. Searches build SQL
 * through RepositoryRelationsHelper. They read the Dapper grid results into map objects, a total
 * count and relations. Field listings go to DisplayFields with a fixed set of field types. Saved
 * maps load through stored procedures whose extra result sets are read by reader lists built once
 * per instance; filter groups are then loaded with a separate query per map. Insert and Update
 * write the map row, its filter groups, custom metadata and tags inside one TransactionScope, then
 * reload the map through SelectById after the scope ends.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Immutable;
using System.Data;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Provides data access methods for managing maps.
    /// </summary>
    public class Maps : DataAccess
    {
        /// <summary>
        /// Field types passed to DisplayFields when custom metadata is not requested. Both lists
        /// are static and shared by every instance and every call, so any change to them would
        /// affect all later field queries.
        /// </summary>
        private static readonly List<DisplayFieldType> MapifyDisplayFieldTypes = [DisplayFieldType.MapifyField];
        /// <summary>
        /// Used instead when includeCustomMetaData is true, together with
        /// CustomMetaData.MapifySearchableTypes and the Mapify repository type, for both listing
        /// and counting fields.
        /// </summary>
        private static readonly List<DisplayFieldType> MapifyAndCustomMetaDataDisplayFieldTypes = [DisplayFieldType.MapifyField, DisplayFieldType.CustomMetaData];

        /// <summary>
        /// Reader lists for QueryMultiSelect, built on first use by GetDataToFetch and reused for
        /// every later query on this instance. This base list holds only the map type reader and
        /// the tags reader.
        /// </summary>
        List<QueryMultiSelectData<Mapify>> _dataToFetch;
        /// <summary>
        /// Same as the base list plus a custom metadata reader between them; SelectById uses this
        /// shape.
        /// </summary>
        List<QueryMultiSelectData<Mapify>> _dataToFetch_WithCustomMetaData;
        /// <summary>
        /// Same as the base list plus the custom metadata filter result reader between them;
        /// SelectAll uses this shape.
        /// </summary>
        List<QueryMultiSelectData<Mapify>> _dataToFetch_WithCustomMetaDataFilter;

        /// <summary>
        /// Field listing and counting go through this single DisplayFields instance, created in the
        /// constructor with the same connection string and user as this object.
        /// </summary>
        readonly DisplayFields _displayFields;

        /// <summary>
        /// Initializes a new instance of the <see cref="Maps"/> class using a specified connection string and current user.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public Maps(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            _displayFields = new DisplayFields(connectionString, currentUser);
        }

        /// <summary>
        /// Gets the default selected map types. Backward compatible method.
        /// </summary>
        /// <param name="useContracts">Flag indicating whether to use contract map types.</param>
        /// <returns>A list of default selected map types.</returns>
        public static ImmutableList<MapType> GetDefaultSelectedMapTypes(bool useContracts = false) => RepositoryRelationsHelper.GetDefaultSelectedMapTypes(useContracts);

        /// <summary>
        /// Gets all map types across all domains. Backward compatible method.
        /// </summary>
        /// <param name="useContracts">Flag indicating whether to use contract map types.</param>
        /// <returns>A list of all map types.</returns>
        public static ImmutableList<MapType> GetAllMapTypes(bool useContracts = false) => RepositoryRelationsHelper.GetAllMapTypes(useContracts);

        /// <summary>
        /// Gets the default relation structure. Backward compatible method.
        /// </summary>
        /// <param name="useContracts">Flag indicating whether to use contract map types.</param>
        /// <returns>A list of default relations.</returns>
        public static ImmutableList<(MapType Parent, MapType Child)> GetDefaultRelationStructure(bool useContracts = false) => RepositoryRelationsHelper.GetDefaultRelations(useContracts);

        /// <summary>
        /// Gets the all relation structure. Backward compatible method.
        /// </summary>
        /// <param name="useContracts">Flag indicating whether to use contract map types.</param>
        /// <returns>A list of default relations.</returns>
        public static ImmutableList<(MapType Parent, MapType Child)> GetAllRelationStructure(bool useContracts = false) => RepositoryRelationsHelper.CreateRelationStructure(useContracts);

        /// <summary>
        /// Searches for relations and mapobjects based on the provided parameters.
        /// </summary>
        /// <param name="parameters">The search parameters.</param>
        /// <returns>A Map object containing the search results.</returns>
        public Map SearchMapRelations(ISearchMapRelationsParameters parameters, bool useContracts = false)
        {
            // Throws before any SQL is built, since both GetQuery and VariableDeclaration read the
            // parameters.
            ArgumentNullException.ThrowIfNull(parameters);

            // A new helper per call, created with this object's connection string and user and the
            // caller's useContracts flag.
            RepositoryRelationsHelper repositoryRelationsHelper = new(connectionString, currentUser, useContracts);

            // GetQuery returns one SQL batch and reports through numberOfQueries how many leading
            // result sets hold map objects; the reading loop below depends on that count matching
            // the batch.
            var query = repositoryRelationsHelper.GetQuery(parameters, out var numberOfQueries);

            // Values used by the batch are supplied as Dapper parameters built from the same
            // search parameters, not embedded by this method.
            var dynamicParameter = repositoryRelationsHelper.VariableDeclaration(parameters);

            List<MapObject> mapObjects;
            List<MapRelation> mapRelations;
            // Stays 0 when the batch returns no result set after the map object sets.
            long totalNumberOfItems = 0;

            // The connection and grid are disposed when this block ends, so every result set must
            // be read inside it.
            using (var connection = CreateConnection())
            {
                using SqlMapper.GridReader results = connection.QueryMultiple(query, dynamicParameter, commandType: CommandType.Text);

                mapObjects = [];
                mapRelations = [];

                // Result sets are read strictly in order. First come numberOfQueries sets of map
                // objects, appended into one list. For example, with numberOfQueries 3 the first
                // three sets are merged into mapObjects.
                for (int i = 0; i < numberOfQueries; i++)
                {
                    mapObjects.AddRange(results.Read<MapObject>());
                }

                // The next set, if one is left, holds the total count. SingleOrDefault gives 0 for
                // an empty set and throws if it holds more than one row.
                if (!results.IsConsumed)
                {
                    totalNumberOfItems = results.Read<long>().SingleOrDefault();
                }

                // Every set that remains is read as relations, so relations may arrive in any
                // number of result sets, including none.
                while (!results.IsConsumed)
                {
                    mapRelations.AddRange(results.Read<MapRelation>());
                }
            }

            // The map is built after the connection is closed. Page falls back to 1 unless the
            // parameters are the concrete SearchMapRelationsParameters with Page above 0. For
            // example, Page 0 or an interface-only implementation reports page 1, and Page 3
            // reports page 3.
            Map map = new()
            {
                MapObjects = mapObjects,
                MapRelations = mapRelations
            };

            // Add meta information for pagination
            map.Pagination = new Pagination
            {
                TotalNumberOfItemsAvailable = totalNumberOfItems,
                NumberOfItems = mapObjects.Count,
                Page = parameters is SearchMapRelationsParameters parameters1 && parameters1.Page > 0 ? parameters1.Page : 1
            };

            return map;
        }

        /// <summary>
        /// Searches for map relations based on the provided search parameters.
        /// </summary>
        /// <param name="parameters">The search parameters.</param>
        /// <returns>A Map object containing the search results.</returns>
        public Map SearchMapRelations(SearchMapRelationsParameters parameters, bool useContracts = false)
        {
            ArgumentNullException.ThrowIfNull(parameters);

            // The cast selects the interface overload. Without it, overload resolution would pick
            // this same method again and recurse until the stack overflows.
            return SearchMapRelations((ISearchMapRelationsParameters)parameters, useContracts);
        }

        /// <summary>
        /// Searches for map items based on the specified parameters.
        /// </summary>
        /// <param name="totalNumberOfItems">The total number of items found.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The page number.</param>
        /// <param name="filter">The filter string.</param>
        /// <param name="includeDeleted">Flag indicating whether to include deleted items.</param>
        /// <param name="selectedMapTypes">The selected map types.</param>
        /// <returns>A list of map objects.</returns>
        public List<MapObject> SearchMapItems(out int totalNumberOfItems, out int totalUnfilteredNumberOfItems, int numberOfItems = -1, int page = -1, string filter = "", bool includeDeleted = false, List<MapType> selectedMapTypes = null, bool useContracts = false)
        {
            // The query text depends on the selected map types and includeDeleted; filter and
            // paging values are passed as parameters below.
            RepositoryRelationsHelper repositoryRelationsHelper = new(connectionString, currentUser, useContracts);
            var query = repositoryRelationsHelper.GetSearchMapItemsQuery(selectedMapTypes, includeDeleted);

            // Create and add parameters
            DynamicParameters dynamicParameters = new();
            // Blank or whitespace-only filters are sent as SQL NULL, so "" and "   " give the same
            // search.
            dynamicParameters.Add("@filter", string.IsNullOrWhiteSpace(filter) ? null : filter, DbType.String);
            // The -1 defaults for numberOfItems and page are passed unchanged; this method does
            // not translate them.
            dynamicParameters.Add("@numberOfItems", numberOfItems, DbType.Int32);
            dynamicParameters.Add("@page", page, DbType.Int32);

            // The batch must return its sets in this order: map objects, then the filtered count,
            // then the unfiltered count. Each count reads as 0 when its set is empty.
            using var connection = CreateConnection();
            using SqlMapper.GridReader results = connection.QueryMultiple(query, dynamicParameters, commandType: CommandType.Text);

            // Read the map object results
            var mapObjects = results.Read<MapObject>().ToList();

            // Read the total number of items available in database
            totalNumberOfItems = results.Read<int>().SingleOrDefault();

            // Read the total number of unfiltered items available in database
            totalUnfilteredNumberOfItems = results.Read<int>().SingleOrDefault();

            // Both counts reach the caller through the out parameters, and the returned list holds
            // only the first result set.
            return mapObjects;
        }

        /// <summary>
        /// Retrieves the details of all map objects based on the provided list of map items.
        /// </summary>
        /// <param name="mapItems">The list of map items.</param>
        /// <returns>A list of map objects.</returns>
        public List<MapObject> GetMapItems(List<(int Id, MapType Type)> mapItems, bool useContracts)
        {
            // A null list throws, while an empty list is handled just below.
            ArgumentNullException.ThrowIfNull(mapItems);

            // An empty list returns an empty result without building a query or opening a
            // connection.
            if (mapItems.Count == 0)
            {
                return [];
            }

            RepositoryRelationsHelper repositoryRelationsHelper = new(connectionString, currentUser, useContracts);
            // The helper builds the ids and types into the query text, so the call below passes no
            // parameters.
            var query = repositoryRelationsHelper.GetMapItemsQuery(mapItems);

            using var connection = CreateConnection();
            // All rows are read into the list before the using declaration disposes the connection
            // at the end of the method.
            return connection.Query<MapObject>(query, commandType: CommandType.Text, buffered: true).ToList();
        }

        /// <summary>
        /// Retrieves the list of searchable display fields. Can be Shared, User or Maps.
        /// </summary>
        /// <returns>A list of display fields.</returns>
        public List<DisplayField> GetMapifyFields(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null, bool includeCustomMetaData = false) =>
            includeCustomMetaData
            ? _displayFields.SelectAll(includeDeleted, numberOfItems, page, filter, MapifyAndCustomMetaDataDisplayFieldTypes, orderBy, CustomMetaData.MapifySearchableTypes, CustomMetaDataRepositoryTypes.Mapify)
            : _displayFields.SelectAll(includeDeleted, numberOfItems, page, filter, MapifyDisplayFieldTypes, orderBy);

        /// <summary>
        /// Counts the number of display fields that include the specified search words.
        /// </summary>
        /// <param name="filter">The search string.</param>
        /// <returns>The number of display fields that include the search words.</returns>
        public int CountMapifyFields(bool includeDeleted = false, string filter = "", bool includeCustomMetaData = false) =>
            includeCustomMetaData
            ? _displayFields.CountAll(includeDeleted, filter, MapifyAndCustomMetaDataDisplayFieldTypes, CustomMetaData.MapifySearchableTypes, CustomMetaDataRepositoryTypes.Mapify)
            : _displayFields.CountAll(includeDeleted, filter, MapifyDisplayFieldTypes);

        /// <summary>
        /// Gets a list of misc information for all Maps.
        /// </summary>
        /// <param name="includeDeleted">Flag indicating whether to include deleted items.</param>
        /// <param name="numberOfItems">The number of items to retrieve.</param>
        /// <param name="page">The page number.</param>
        /// <param name="filter">The filter string.</param>
        /// <param name="orderBy">The sorting order.</param>
        public List<Mapify> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> tagIds = null)
        {
            // Base parameters carry deleted rows, paging, filter and ordering. The custom metadata
            // and tag filters below are added to the same object, passed as given, including null.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            AddTagIdsFilter(parameters, tagIds);

            // Uses the reader list with custom metadata filter results, keyed by MapId. Every
            // returned map must carry a MapId, since .Value throws on null.
            var maps = QueryMultiSelect<Mapify>(parameters, "cnfg_Maps_SelectAll", GetDataToFetch(withCustomMetaDataFilter: true), map => map.MapId.Value);
            // Filter groups are not among the procedure's result sets. They are loaded afterwards
            // with one SelectByMap call per returned map.
            PopulateFilterGroups(maps);

            return maps;
        }

        /// <summary>
        /// Gets a list of misc information for all Maps.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        /// <param name="customMetaDataFilters">The custom meta data filters.</param>
        /// <param name="tagIds">The tag IDs for filtering.</param>
        /// <returns>The total count of maps.</returns>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> tagIds = null)
        {
            // Builds the same custom metadata and tag filters as SelectAll, on count parameters
            // that carry no paging or ordering.
            var parameters = GetDefaultCountParameters(includeDeleted, filter);

            CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters);
            AddTagIdsFilter(parameters, tagIds);

            return Count(parameters, "cnfg_Maps_CountAll");
        }

        /// <summary>
        /// Selects the map by identifier.
        /// </summary>
        /// <param name="mapId">The map identifier.</param>
        public Mapify SelectById(int mapId)
        {
            var dynamicParameter = new DynamicParameters();

            dynamicParameter.Add("@mapId", mapId);
            // SelectById sends @simple false, while SelectByName sends true. This call also uses
            // the reader list that includes custom metadata.
            dynamicParameter.Add("@simple", false);

            // FirstOrDefault returns null for an unknown id. PopulateFilterGroups then does
            // nothing, so the method returns null.
            var map = QueryMultiSelect<Mapify>(dynamicParameter, "cnfg_Maps_SelectById", GetDataToFetch(true), item => item.MapId.Value).FirstOrDefault();
            PopulateFilterGroups(map);
            return map;
        }

        /// <summary>
        /// Selects the map by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public Mapify SelectByName(string name, bool lightModel = true)
        {
            var dynamicParameter = new DynamicParameters();
            dynamicParameter.Add("@name", name);
            // The name lookup reads only the light row through QueryLight, with no extra result
            // sets, tags or metadata.
            dynamicParameter.Add("@simple", true);

            var map = QueryLight<Mapify>(dynamicParameter, "cnfg_Maps_SelectByName").FirstOrDefault();

            // When the full model is wanted and a map was found, it is reloaded by id in a second
            // round trip and gets the same shape as SelectById. A missing map returns null either
            // way.
            return !lightModel && map?.MapId != null ? SelectById(map.MapId.Value) : map;
        }

        /// <summary>
        /// Indicates if the name is available for use
        /// </summary>
        public bool IsNameAvailable(string name, int? id)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@name", name);

            // With no id, @mapId is left out entirely rather than sent as null.
            if (id != null)
            {
                parameters.Add("@mapId", id.Value);
            }

            // Single throws unless exactly one row comes back. Any value other than 1 reports the
            // name as unavailable.
            return QueryLight<int>(parameters, "cnfg_Maps_IsNameAvailable").Single() == 1;
        }

        /// <summary>
        /// Insert a new map.
        /// </summary>
        /// <param name="map">A map with the necessary information to create the map.</param>
        /// <returns>
        /// The map item, including its generated <c>MapId</c> and saved filter groups.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="map"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.Transactions.TransactionException">The transaction could not be started, committed, or completed.</exception>
        /// <exception cref="Microsoft.Data.SqlClient.SqlException">A SQL Server error occurred while inserting the map or its related data.</exception>
        public Mapify Insert(Mapify map, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(map);

            // Both helper contexts use the same connection string and user. Their commands run
            // inside the scope opened below, so they share its outcome.
            var filterGroupsContext = new FilterGroups(connectionString, currentUser);
            var customMetaDatasContext = new CustomMetaDatas(connectionString, currentUser);
            // false leaves out the is-active and deleted values for a new map; Update keeps the
            // default true.
            var dynamicParameter = CreateDefaultInsertUpdateParameters(map, correlationId, false);

            Mapify result;

            // Required joins an ambient transaction if one exists, and otherwise starts a new one.
            // Everything written before Complete commits or rolls back together.
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // Give repository a new chance to set default values.
                filterGroupsContext.ClearFilterGroupIdsAndFilterIds(map.FilterGroups);

                // The insert procedure returns the new row. Single throws unless exactly one row
                // comes back, which skips Complete and rolls back the scope.
                result = QueryLight<Mapify>(dynamicParameter, "cnfg_Maps_Insert").Single();
                // The new id is copied onto the input map because the custom metadata and tag
                // helpers take the whole map object.
                map.MapId = result.MapId;

                // Call filter specific logic
                filterGroupsContext.WithoutTransaction_InsertOrUpdateByMap(result.MapId.Value, RestrictionType.FilterGroup, map.FilterGroups, null, correlationId);
                // Both helpers receive null for the previous values, because a map just inserted
                // has nothing saved yet. Update passes the lists it read before deleting.
                customMetaDatasContext.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(map, null, correlationId);

                map.MapId = result.MapId;
                // Tags are written last, still inside the same scope, from the map carrying its
                // new id.
                WithoutTransaction_SetTagsForItem(map, correlationId);

                // If any step above throws, Complete is never reached. Disposing the scope then
                // rolls back the map row and all its related data.
                scope.Complete();
            }

            // The map is reloaded after the scope has ended, so the result is read from what was
            // stored, including its saved filter groups.
            return SelectById(result.MapId.Value);
        }

        /// <summary>
        /// Updates the map.
        /// </summary>
        /// <param name="map">The map with updated information.</param>
        /// <returns>The updated map.</returns>
        public Mapify Update(Mapify map, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(map);

            if (map.MapId == null)
            {
                // An update needs the id both for @mapId and for reading and replacing the map's
                // related data.
                throw new ArgumentException("MapId is required when updating a saved map.", nameof(map));
            }

            var filterGroupsContext = new FilterGroups(connectionString, currentUser);
            var customMetaDatasContext = new CustomMetaDatas(connectionString, currentUser);
            // includeIsActiveAndDeleted keeps its default true here, unlike Insert.
            var dynamicParameter = CreateDefaultInsertUpdateParameters(map, correlationId);

            // @mapId is added only for updates; the rows of the map type table still carry MapId
            // 0.
            dynamicParameter.Add("@mapId", map.MapId.Value);

            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // Only FilterGroup restriction rows are treated as the map's filter groups,
                // matching PopulateFilterGroups. They are read inside the scope, before anything
                // is deleted.
                List<FilterGroup> previousFilterGroups = filterGroupsContext.SelectByMap(map.MapId.Value).Where(filterGroup => filterGroup.RestrictionType == RestrictionType.FilterGroup).ToList();
                // Previous custom metadata is captured before the delete so it can be handed to
                // both the delete and the insert calls.
                List<CustomMetaData> previousCustomMetaDatas = customMetaDatasContext.SelectByMapId(map.MapId.Value);

                // Delete first
                filterGroupsContext.WithoutTransaction_DeleteByMap(map.MapId.Value, RestrictionType.FilterGroup, map.FilterGroups, previousFilterGroups, correlationId);
                // Deletion runs before the map row update and the re-insert. The delete and insert
                // calls each receive both the new and the previous lists.
                customMetaDatasContext.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(map, previousCustomMetaDatas, correlationId);

                // Single throws unless the procedure returns exactly one row. That leaves the
                // scope incomplete, so the deletes above roll back too.
                var result = QueryLight<Mapify>(dynamicParameter, "cnfg_Maps_Update").Single();

                // Insert again
                filterGroupsContext.WithoutTransaction_InsertOrUpdateByMap(map.MapId.Value, RestrictionType.FilterGroup, map.FilterGroups, previousFilterGroups, correlationId);
                customMetaDatasContext.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(map, previousCustomMetaDatas, correlationId);
                // Tags are set from the map's current tag list, after the filter groups and
                // metadata.
                WithoutTransaction_SetTagsForItem(map, correlationId);

                scope.Complete();
            }

            // As in Insert, the saved map is reloaded by id after the scope has ended.
            return SelectById(map.MapId.Value);
        }

        /// <summary>
        /// Deletes the map.
        /// </summary>
        /// <param name="mapId">The map id to delete.</param>
        public void Delete(int mapId, Guid correlationId)
        {
            var dynamicParameter = new DynamicParameters();

            dynamicParameter.Add("@mapId", mapId);
            // The procedure receives the id, the current user and the correlation id. No result is
            // read.
            dynamicParameter.Add("@domainUser", currentUser);
            dynamicParameter.Add("@correlationId", correlationId);

            Execute(dynamicParameter, "cnfg_Maps_Delete");
        }

        /// <summary>
        /// Restores the map.
        /// </summary>
        /// <param name="mapId">The map id to restore.</param>
        public void Restore(int mapId, Guid correlationId)
        {
            var dynamicParameter = new DynamicParameters();

            // Restore sends the same three parameters as Delete, to its own procedure.
            dynamicParameter.Add("@mapId", mapId);
            dynamicParameter.Add("@domainUser", currentUser);
            dynamicParameter.Add("@correlationId", correlationId);

            Execute(dynamicParameter, "cnfg_Maps_Restore");
        }

        /// <summary>
        /// Creates the dynamic parameters used when saving a map.
        /// </summary>
        /// <param name="map">The map being saved.</param>
        /// <returns>Dynamic parameters for the stored procedure.</returns>
        private DynamicParameters CreateDefaultInsertUpdateParameters(Mapify map, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            // Starts from the shared insert and update parameters, then adds the map's search
            // settings.
            var dynamicParameters = GetDefaultInsertUpdateParameters(map, correlationId, includeIsActiveAndDeleted);

            dynamicParameters.Add("@includeDeleted", map.IncludeDeleted);
            dynamicParameters.Add("@includeRelated", map.IncludeRelated);
            dynamicParameters.Add("@onlyWithRelations", map.OnlyWithRelations);
            dynamicParameters.Add("@searchDepth", map.SearchDepth);
            dynamicParameters.Add("@allowBackwardsTraversal", map.AllowBackwardsTraversal);
            // Selected map types and relations go together in one DataTable built by
            // CreateMapTypesInMapsTable.
            dynamicParameters.Add("@mapTypesInMaps", CreateMapTypesInMapsTable(map), DbType.Object);

            return dynamicParameters;
        }

        /// <summary>
        /// Populates the saved filter groups on the supplied maps.
        /// </summary>
        /// <param name="maps">The maps to populate with filter groups.</param>
        private void PopulateFilterGroups(List<Mapify> maps)
        {
            // A null or empty list returns early, so no FilterGroups instance is created.
            if (maps == null || maps.Count == 0)
            {
                return;
            }

            // One FilterGroups instance is shared by all maps in the list, but each map still gets
            // its own SelectByMap query.
            var filterGroupsContext = new FilterGroups(connectionString, currentUser);

            foreach (var map in maps)
            {
                PopulateFilterGroups(map, filterGroupsContext);
            }
        }

        /// <summary>
        /// Populates the saved filter groups on the supplied map.
        /// </summary>
        /// <param name="map">The map to populate with filter groups.</param>
        /// <param name="filterGroupsContext">An optional existing filter group context to reuse.</param>
        /// <remarks>
        /// Filter group data is data related to a map and is fetched from <c>cnfg.tblFilterGroups</c> and
        /// relations in <c>cnfg.tblRestrictions</c> separately from the map stored procedures but here it makes sense to include it.
        /// </remarks>
        private void PopulateFilterGroups(Mapify map, FilterGroups filterGroupsContext = null)
        {
            // Null maps, such as SelectById's result for an unknown id, and maps without an id are
            // left unchanged.
            if (map == null || !map.MapId.HasValue)
            {
                return;
            }

            // Reuse the existing instance of FilterGroups data access if provided.
            filterGroupsContext ??= new FilterGroups(connectionString, currentUser);

            // FilterGroups is replaced rather than merged, and groups of other restriction types
            // returned by SelectByMap are dropped.
            map.FilterGroups = filterGroupsContext.SelectByMap(map.MapId.Value)
                .Where(filterGroup => filterGroup.RestrictionType == RestrictionType.FilterGroup)
                .ToList();
        }

        /// <summary>
        /// Returns data fetch instructions based on the requested result shape.
        /// </summary>
        /// <param name="withCustomMetaData">Whether custom meta data results should be fetched.</param>
        /// <param name="withCustomMetaDataFilter">Whether custom meta data filter results should be fetched.</param>
        /// <returns>The data fetch instructions for the requested data shape.</returns>
        private List<QueryMultiSelectData<Mapify>> GetDataToFetch(bool withCustomMetaData = false, bool withCustomMetaDataFilter = false)
        {
            // The three lists are built together on first use. The null check on one of them
            // stands for all three, and later calls reuse them.
            if (_dataToFetch_WithCustomMetaData == null)
            {
                // The map type reader is created once, and the same entry is placed first in all
                // three lists.
                _dataToFetch =
                [
                    MakeReadMethod<Mapify, MapTypeInMapRow>(MapTypeInMapReader),
                ];

                _dataToFetch_WithCustomMetaData =
                [
                    _dataToFetch[0],
                    MakeReadMethod<Mapify, CustomMetaData>(DefaultReadMethod_CustomMetaDatasIn)
                ];

                // Holds the custom metadata filter result reader in place of the plain custom
                // metadata reader.
                _dataToFetch_WithCustomMetaDataFilter =
                [
                    _dataToFetch[0],
                    MakeReadMethod<Mapify, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult)
                ];

                // Each list gets its own tags reader, added last. Each reader takes the next
                // result set from the grid, so this order must follow the order of the procedure's
                // result sets.
                _dataToFetch.Add(MakeTagsReadMethod<Mapify>());
                _dataToFetch_WithCustomMetaData.Add(MakeTagsReadMethod<Mapify>());
                _dataToFetch_WithCustomMetaDataFilter.Add(MakeTagsReadMethod<Mapify>());
            }

            // The filter flag takes precedence, so GetDataToFetch(true, true) also returns the
            // filter list.
            if (withCustomMetaDataFilter)
            {
                return _dataToFetch_WithCustomMetaDataFilter;
            }

            if (withCustomMetaData)
            {
                return _dataToFetch_WithCustomMetaData;
            }

            // With both flags false, only map types and tags are read.
            return _dataToFetch;
        }

        /// <summary>
        /// Reads map type in map rows and adds the matching map type or relation to the identified map.
        /// </summary>
        /// <param name="tpl">The query multi-select template.</param>
        /// <param name="itemDictionary">The maps indexed by identifier.</param>
        /// <param name="grid">The Dapper grid reader.</param>
        private void MapTypeInMapReader(QueryMultiSelectData<Mapify> tpl, Dictionary<int, Mapify> itemDictionary, SqlMapper.GridReader grid)
        {
            // Each row belongs to a map by MapId. Rows for maps not in the dictionary are skipped.
            foreach (MapTypeInMapRow mapTypeInMap in grid.Read<MapTypeInMapRow>())
            {
                if (!itemDictionary.TryGetValue(mapTypeInMap.MapId, out Mapify map))
                {
                    continue;
                }

                // A Type of true marks a relation row, and false a single map type. For example,
                // {MapId 7, Type true, MapType1 2, MapType2 5} adds (2, 5) to map 7's
                // SelectedRelations. With Type false, only 2 is added to SelectedMapTypes.
                if (mapTypeInMap.Type)
                {
                    // Relation
                    if (mapTypeInMap.MapType2.HasValue)
                    {
                        // A relation row is kept only when MapType2 has a value; otherwise it is
                        // ignored.
                        map.SelectedRelations.Add(((MapType)mapTypeInMap.MapType1, (MapType)mapTypeInMap.MapType2.Value));
                    }
                }
                else
                {
                    // MapType
                    map.SelectedMapTypes.Add((MapType)mapTypeInMap.MapType1);
                }
            }
        }

        /// <summary>
        /// Creates the <c>MapTypesInMaps</c> table type from the map selection.
        /// </summary>
        /// <param name="map">The map containing selected map types and relations.</param>
        /// <returns>A data table matching <c>cnfg.MapTypesInMaps</c>.</returns>
        private static DataTable CreateMapTypesInMapsTable(Mapify map)
        {
            // Columns are added in the same order as MapTypeInMapRow: MapId, Type, MapType1,
            // MapType2. Table-valued parameter columns are matched by position, so this order
            // matters.
            DataTable data = new();

            data.Columns.Add(new DataColumn("MapId", typeof(int)));
            data.Columns.Add(new DataColumn("Type", typeof(bool)));
            data.Columns.Add(new DataColumn("MapType1", typeof(int)));

            // Only MapType2 allows DBNull, since single map type rows have no child type.
            DataColumn column = new("MapType2", typeof(int))
            {
                AllowDBNull = true
            };

            data.Columns.Add(column);

            // Null collections add no rows, so a map with neither sends an empty table. For
            // example, SelectedMapTypes [A] with SelectedRelations [(A, B)] gives rows (0, false,
            // A, null) and (0, true, A, B).
            if (map.SelectedMapTypes != null)
            {
                foreach (MapType mapType in map.SelectedMapTypes)
                {
                    AddMapTypeInMapRow(data, false, (int)mapType, null);
                }
            }

            if (map.SelectedRelations != null)
            {
                foreach (var (parent, child) in map.SelectedRelations)
                {
                    AddMapTypeInMapRow(data, true, (int)parent, (int)child);
                }
            }

            return data;
        }

        /// <summary>
        /// Adds a map type or relation row to the <c>MapTypesInMaps</c> table.
        /// </summary>
        /// <param name="data">The table being populated.</param>
        /// <param name="type">Whether the row represents a relation (<see langword="true"/>) or a map type (<see langword="false"/>).</param>
        /// <param name="mapType1">The parent map type or single map type.</param>
        /// <param name="mapType2">The child map type when the row represents a relation.</param>
        private static void AddMapTypeInMapRow(DataTable data, bool type, int mapType1, int? mapType2)
        {
            DataRow row = data.NewRow();

            // The table never carries a real map id; Update supplies the id separately as @mapId.
            row["MapId"] = 0;
            row["Type"] = type;
            row["MapType1"] = mapType1;
            // A null child is stored as DBNull.Value because a DataRow column cannot be set to
            // null. The object cast gives both sides of ?? one type.
            row["MapType2"] = mapType2 ?? (object)DBNull.Value;

            data.Rows.Add(row);
        }

        /// <summary>
        /// Represents a row from the <c>MapTypesInMaps</c> table.
        /// </summary>
        private sealed class MapTypeInMapRow
        {
            /// <summary>
            /// Gets or sets the map identifier.
            /// </summary>
            public int MapId { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the row represents a relation.
            /// </summary>
            public bool Type { get; set; }

            /// <summary>
            /// Gets or sets the parent or single map type identifier.
            /// </summary>
            public int MapType1 { get; set; }

            /// <summary>
            /// Gets or sets the child map type identifier for relations.
            /// </summary>
            public int? MapType2 { get; set; }
        }
    }
}
