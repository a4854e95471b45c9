using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Transactions;

using Gallerel.Libraries.DAL.Contexts.Repository;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Immutable;
using Gallerel.Libraries.Common;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Manages Maps.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.DAL.Base.DataAccess" />
    public class Maps : DataAccess
    {
        private static readonly List<DisplayFieldType> MapifyDisplayFieldTypes = new List<DisplayFieldType>(1)
        {
            DisplayFieldType.Name,
        };

        /// <summary>
        /// The data to fetch
        /// </summary>
        private List<QueryMultiSelectData<Mapify>> _dataToFetch;

        private List<QueryMultiSelectData<Mapify>> _dataToFetch_WithCustomMetaData;
        private List<QueryMultiSelectData<Mapify>> _dataToFetch_WithCustomMetaDataFilter;

        private readonly DisplayFields _displayFields;

        /// <summary>
        /// Initializes a new instance of the <see cref="Maps"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user from Gallerel.</param>
        public Maps(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _displayFields = new DisplayFields(connectionString, currentUser);
        }

        /// <summary>
        /// Gets the recommended default selected map types for new map searches.
        /// </summary>
        /// <param name="useContracts">if set to <c>true</c>, contract types are included.</param>
        /// <returns>The recommended default map types.</returns>
        public static ImmutableList<MapType> GetDefaultSelectedMapTypes(bool useContracts = false)
        {
            return RepositoryRelationsHelper.GetDefaultSelectedMapTypes(useContracts);
        }

        /// <summary>
        /// Gets all map types included in the requested map configuration.
        /// </summary>
        /// <param name="useContracts">if set to <c>true</c>, contract types are included.</param>
        /// <returns>The selectable map types.</returns>
        public static ImmutableList<MapType> GetAllMapTypes(bool useContracts = false)
        {
            return RepositoryRelationsHelper.GetAllMapTypes(useContracts);
        }

        /// <summary>
        /// Gets the recommended default relation structure for new map searches.
        /// </summary>
        /// <param name="useContracts">if set to <c>true</c>, contract types are included.</param>
        /// <returns>The recommended directional relations, ordered by matching depth descending.</returns>
        public static ImmutableList<(MapType ParentType, MapType ChildType)> GetDefaultRelationStructure(bool useContracts = false)
        {
            return RepositoryRelationsHelper.GetDefaultRelations(useContracts);
        }

        /// <summary>
        /// Gets all directional relations included in the requested map configuration.
        /// </summary>
        /// <param name="useContracts">if set to <c>true</c>, contract types are included.</param>
        /// <returns>The selectable directional relations, ordered by matching depth descending.</returns>
        public static ImmutableList<(MapType ParentType, MapType ChildType)> GetAllRelationStructure(bool useContracts = false)
        {
            return RepositoryRelationsHelper.CreateRelationStructure(useContracts);
        }

        /// <summary>
        /// Searches objects in maps from a filter.
        /// </summary>
        /// <param name="parameters">The search parameters.</param>
        /// <param name="useContracts">if set to <c>true</c>, contracts are searched; otherwise applications are searched.</param>
        /// <returns>
        /// Map result.
        /// </returns>
        public Map SearchMapRelations(ISearchMapRelationsParameters parameters, bool useContracts = false)
        {
            ArgumentNullException.ThrowIfNull(parameters);

            var helper = new RepositoryRelationsHelper(connectionString, currentUser, useContracts);

            var query = helper.GetQuery(parameters, out var baseResultSets);
            var parameterDefinitions = helper.VariableDeclaration(parameters);

            var mapItems = new List<MapObject>();
            var mapRelations = new List<MapRelation>();
            var totalNumberOfItems = 0l;

            using (var connection = CreateConnection())
            {
                using (var reader = connection.QueryMultiple(query, parameterDefinitions, commandType: CommandType.Text))
                {
                    // The query is built with baseResultSets leading object grids; each is read in
                    // order so MapObjects from every grid land in one list before the count grid
                    // is reached.
                    for (int i = 0; i < baseResultSets; i++)
                    {
                        mapItems.AddRange(reader.Read<MapObject>());
                    }

                    // The count grid is optional: if the query ends after the object grids, the
                    // total stays 0 rather than Read throwing on a consumed reader.
                    if (!reader.IsConsumed)
                    {
                        // SingleOrDefault gives 0 when the count grid has no row, and throws if it
                        // has more than one.
                        totalNumberOfItems = reader.Read<long>().SingleOrDefault();
                    }

                    // Every grid after the count holds relations; their number is not fixed, so
                    // reading continues until the reader reports it is consumed.
                    while (!reader.IsConsumed)
                    {
                        mapRelations.AddRange(reader.Read<MapRelation>());
                    }
                }
            }

            var map = new Map()
            {
                MapObjects = mapItems,
                MapRelations = mapRelations,
            };

            // NumberOfItems counts what was returned on this page, not the page size asked for;
            // TotalNumberOfItemsAvailable is the server-side total.
            map.Pagination = new Pagination()
            {
                TotalNumberOfItemsAvailable = totalNumberOfItems,
                NumberOfItems = mapItems.Count,
                Page = parameters as SearchMapRelationsParameters is { } builderParameters && builderParameters.Page > 0
                    ? builderParameters.Page
                    : 1,
            };

            return map;
        }

        /// <summary>
        /// Searches objects in maps from a filter.
        /// This is a legacy overload that preserves the old baseline traversal behavior.
        /// </summary>
        /// <param name="parameters">The search parameters.</param>
        /// <param name="useContracts">if set to <c>true</c>, contracts are searched; otherwise applications are searched.</param>
        /// <returns>
        /// Map result.
        /// </returns>
        public Map SearchMapRelations(SearchMapRelationsParameters parameters, bool useContracts = false)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            // The cast selects the interface overload; without it this call would bind back to
            // this method and recurse forever.
            return SearchMapRelations((ISearchMapRelationsParameters)parameters, useContracts);
        }

        /// <summary>
        /// Searches objects in GallerelCMDB by map type within the requested map configuration.
        /// </summary>
        /// <param name="totalNumberOfItems">
        /// When this method ends, contains the total number of items available, or -1 if the count could not be determined.
        /// </param>
        /// <param name="totalUnfilteredNumberOfItems">
        /// When this method ends, contains the total number of items available before any filtering was applied.
        /// </param>
        /// <param name="numberOfItems">The number of items to return. Only relevant if <paramref name="page"/> is also specified. Default is -1.</param>
        /// <param name="page">Which page to fetch when paging is enabled. Default is -1.</param>
        /// <param name="filter">The filter to apply on the objects returned.</param>
        /// <param name="includeDeleted">if set to <c>true</c>, deleted objects are included.</param>
        /// <param name="selectedMapTypes">The selected map types. If null, all types contained in the requested map configuration are included.</param>
        /// <param name="useContracts">if set to <c>true</c>, contracts are searched; otherwise applications are searched.</param>
        /// <returns>A collection of objects of the requested type.</returns>
        public List<MapObject> SearchMapItems(out int totalNumberOfItems, out int totalUnfilteredNumberOfItems, int numberOfItems = -1, int page = -1, string filter = "", bool includeDeleted = false, List<MapType> selectedMapTypes = null, bool useContracts = false)
        {
            var helper = new RepositoryRelationsHelper(connectionString, currentUser, useContracts);
            var query = helper.GetSearchMapItemsQuery(selectedMapTypes, includeDeleted);

            var parameters = new DynamicParameters();
            // A blank or whitespace-only filter is sent as NULL, so the SQL sees no filter instead
            // of matching an empty string.
            parameters.Add("@filter", string.IsNullOrWhiteSpace(filter) ? null : filter, DbType.String);
            parameters.Add("@numberOfItems", numberOfItems, DbType.Int32);
            parameters.Add("@page", page, DbType.Int32);

            using (var connection = CreateConnection())
            {
                using (var multi = connection.QueryMultiple(query, parameters, commandType: CommandType.Text))
                {
                    // Grids must be read in the order the query emits them: objects, then filtered
                    // count, then unfiltered count. ToList is needed before the next Read, because
                    // the grid reader moves forward only.
                    var objects = multi.Read<MapObject>().ToList();
                    totalNumberOfItems = multi.Read<int>().SingleOrDefault();
                    totalUnfilteredNumberOfItems = multi.Read<int>().SingleOrDefault();
                    return objects;
                }
            }
        }

        /// <summary>
        /// Fetches map items with relation data.
        /// </summary>
        /// <param name="mapItems">A list of id and map type pairs.</param>
        /// <param name="useContracts">if set to <c>true</c>, contracts are used; otherwise relation contracts.</param>
        /// <returns>A collection of <see cref="MapObject"/>.</returns>
        public List<MapObject> GetMapItems(List<(int MapItemId, MapType MapType)> mapItems, bool useContracts)
        {
            ArgumentNullException.ThrowIfNull(mapItems);

            // An empty list returns at once, so no query with an empty id set is built or sent.
            if (mapItems.Count == 0)
            {
                return new List<MapObject>();
            }

            var helper = new RepositoryRelationsHelper(connectionString, currentUser, useContracts);
            var query = helper.GetMapItemsQuery(mapItems);

            using (var connection = CreateConnection())
            {
                // The query carries its ids in the text built by the helper, so no parameters
                // object is passed.
                return connection
                    .Query<MapObject>(query, null, buffered: true, commandType: CommandType.Text)
                    .ToList();
            }
        }

        /// <summary>
        /// Gets the map filter fields that respect the current user's ownership.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c>, deleted map filter fields are included.</param>
        /// <param name="numberOfItems">The number of map filter fields to return when paging is enabled.</param>
        /// <param name="page">Which page to fetch when paging is enabled.</param>
        /// <param name="filter">An optional case-insensitive filter applied to map filter field names.</param>
        /// <param name="orderBy">Optional ORDER BY SQL expression.</param>
        /// <returns>A collection of map filter fields.</returns>
        public List<DisplayField> GetMapifyFields(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null)
        {
            return _displayFields.SelectAll(includeDeleted, numberOfItems, page, filter, MapifyDisplayFieldTypes, orderBy);
        }

        /// <summary>
        /// Counts the map filter fields that respect the current user's ownership.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c>, deleted map filter fields are included.</param>
        /// <param name="filter">An optional case-insensitive filter applied to map filter field names.</param>
        /// <returns>The total number of available map filter fields.</returns>
        public int CountMapifyFields(bool includeDeleted = false, string filter = "")
        {
            return _displayFields.CountAll(includeDeleted, filter, MapifyDisplayFieldTypes);
        }

        /// <summary>
        /// Loads Maps.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c>, deleted maps are included.</param>
        /// <param name="numberOfItems">The number of maps to return. Only relevant if <paramref name="page" /> is also specified. Default is -1.</param>
        /// <param name="page">Which page to fetch when paging is enabled. Default is -1.</param>
        /// <param name="filter">An optional case-insensitive filter applied to map name or map description.</param>
        /// <param name="orderBy">Optional ORDER BY SQL expression.</param>
        /// <param name="customMetaDataFilters">The custom meta data filters to apply to the result set.</param>
        /// <returns>A collection of maps.</returns>
        public List<Mapify> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            // The filter variant of the fetch list is used here so the custom meta data grid
            // returned by the select-all procedure is read as filter results rather than as full
            // meta data.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            parameters.AddCustomMetaDataFilters(customMetaDataFilters);

            // Get all items
            var result = QueryMultiSelect(parameters, "cnfg_Maps_SelectAll", GetDataToFetch(withCustomMetaData: false, withCustomMetaDataFilter: true), item => item.MapId!.Value, null);

            // Populate context properties.
            PopulateFilterGroups(result);

            return result;
        }

        /// <summary>
        /// Counts the maps available to the user.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c>, deleted maps are included.</param>
        /// <param name="filter">An optional case-insensitive filter applied to map name or map description.</param>
        /// <param name="customMetaDataFilters">The custom meta data filters to apply to the count.</param>
        /// <returns>A count with total number of maps available.</returns>
        public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            var parameters = GetDefaultCountParameters(includeDeleted, filter);
            parameters.AddCustomMetaDataFilters(customMetaDataFilters);

            var result = Count(parameters, "cnfg_Maps_CountAll");
            return result;
        }

        /// <summary>
        /// Loads single Map.
        /// </summary>
        /// <param name="mapId">The map id.</param>
        /// <returns>A Map.</returns>
        public Mapify SelectById(int mapId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@mapId", mapId);
            parameters.Add("@simple", 0);

            // If no map has this id, FirstOrDefault yields null and PopulateFilterGroups leaves it
            // as is, so null is returned.
            var result = QueryMultiSelect(parameters, "cnfg_Maps_SelectById", GetDataToFetch(withCustomMetaData: true), item => item.MapId!.Value, null)
                .FirstOrDefault();

            // Populate context properties.
            PopulateFilterGroups(result);

            return result;
        }

        /// <summary>
        /// Loads single map.
        /// </summary>
        /// <param name="name">The map name.</param>
        /// <param name="lightModel">if set to <c>true</c>, a map is populated without filters and custom meta data.</param>
        /// <returns>A map.</returns>
        public Mapify SelectByName(string name, bool lightModel = true)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);
            // The same procedure serves both models; @simple tells it whether to return only the
            // map row or the extra grids the full reader expects.
            parameters.Add("@simple", lightModel);

            if (lightModel)
            {
                // The light model skips filter groups, selected types and custom meta data, so
                // only the map row is mapped.
                return QueryLight<Mapify>(parameters, "cnfg_Maps_SelectByName")
                    .FirstOrDefault();
            }

            // Like SelectById, the full model here populates FilterGroups.
            var result = QueryMultiSelect(parameters, "cnfg_Maps_SelectByName", GetDataToFetch(withCustomMetaData: true), item => item.MapId!.Value, null)
                    .FirstOrDefault();

            PopulateFilterGroups(result);

            return result;
        }

        /// <summary>
        /// Verifies if a name is available.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The unique identifier.</param>
        /// <returns>True if name is allowed.</returns>
        public bool IsNameAvailable(string name, int? id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);

            // Without @mapId every existing map with this name counts as a clash; with it the map
            // being edited is excluded so it can keep its own name.
            if (id is not null)
            {
                parameters.Add("@mapId", id.Value);
            }

            // Single throws unless the procedure returns exactly one row; only a value of 1 means
            // available.
            return QueryLight<int>(parameters, "cnfg_Maps_IsNameAvailable").Single() == 1;
        }

        /// <summary>
        /// Saves a new Map.
        /// </summary>
        /// <param name="map">The Map.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>An object</returns>
        public Mapify Insert(Mapify map, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(map);

            var filterGroupsContext = new FilterGroups(connectionString, currentUser);
            var customMetaDatasContext = new CustomMetaDatas(connectionString, currentUser);
            var defaultParameters = CreateDefaultInsertUpdateParameters(map, correlationId, includeIsActiveAndDeleted: false);

            Mapify result;

            // The map row, its filter groups and its custom meta data commit together; if any step
            // throws, Complete is never reached and the insert rolls back.
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // This section must be run in the same transaction.
                // We assume the save is a new Map and therefore there should not be a collision.
                // Clear FilterGroupId and FilterId to get correct result.
                filterGroupsContext.ClearFilterGroupIdsAndFilterIds(map.FilterGroups);

                // The new MapId is copied onto the input map because the custom meta data step
                // reads the id from the map itself.
                result = QueryLight<Mapify>(defaultParameters, "cnfg_Maps_Insert").Single();
                map.MapId = result.MapId;

                filterGroupsContext.WithoutTransaction_InsertOrUpdateByMap(result.MapId!.Value, RestrictionType.Map, map.FilterGroups, correlationId: correlationId);
                customMetaDatasContext.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(map, correlationId: correlationId);

                scope.Complete();
            }

            // The map is read back after the scope is disposed so the result reflects committed
            // data, including selected types and meta data.
            return SelectById(result.MapId!.Value);
        }

        /// <summary>
        /// Updates a Map.
        /// </summary>
        /// <param name="map">The Map.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>An updated Map.</returns>
        /// <exception cref="ArgumentException">Thrown when MapId is null.</exception>
        public Mapify Update(Mapify map, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(map);

            // Checked before any context is built or any transaction opened, so a missing id
            // touches nothing.
            if (map.MapId == null)
            {
                throw new ArgumentException("MapId is required when updating a saved map.", nameof(map));
            }

            var filterGroupsContext = new FilterGroups(connectionString, currentUser);
            var customMetaDatasContext = new CustomMetaDatas(connectionString, currentUser);

            var defaultParameters = CreateDefaultInsertUpdateParameters(map, correlationId);
            // Added after the defaults so the update procedure gets the id alongside the shared
            // insert/update fields.
            defaultParameters.Add("@mapId", map!.MapId!.Value);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Current state is loaded inside the scope, so the delete and re-insert below are
                // measured against rows read in the same transaction. Only map-level groups are
                // kept, matching those saved by this class.
                var currentFilterGroups = filterGroupsContext.SelectByMap(map.MapId.Value)
                    .Where(filterGroup => filterGroup.RestrictionType == RestrictionType.Map)
                    .ToList();
                var currentCustomMetaDatas = customMetaDatasContext.SelectByMapId(map.MapId.Value);

                // Removals run before the map row update and the inserts; the current lists let
                // the helpers tell which saved groups and meta data are missing from the new map.
                filterGroupsContext.WithoutTransaction_DeleteByMap(map.MapId.Value, RestrictionType.Map, map.FilterGroups, currentFilterGroups, correlationId);
                customMetaDatasContext.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(map, currentCustomMetaDatas, correlationId);

                var result = QueryLight<Mapify>(defaultParameters, "cnfg_Maps_Update").Single();

                // The same current lists are passed again so existing rows are updated rather than
                // inserted twice.
                filterGroupsContext.WithoutTransaction_InsertOrUpdateByMap(map.MapId.Value, RestrictionType.Map, map.FilterGroups, currentFilterGroups, correlationId);
                customMetaDatasContext.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(map, currentCustomMetaDatas, correlationId);

                scope.Complete();
            }

            return SelectById(map.MapId.Value);
        }


        /// <summary>
        /// Deletes a map.
        /// </summary>
        /// <param name="mapId">The map id.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void Delete(int mapId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@mapId", mapId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Maps_Delete");
        }

        /// <summary>
        /// Restores a deleted map.
        /// </summary>
        /// <param name="mapId">The map id.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void Restore(int mapId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@mapId", mapId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_Maps_Restore");
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(Mapify map, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            var parameters = this.GetDefaultInsertUpdateParameters(map, correlationId, includeIsActiveAndDeleted);

            // These settings travel with the map row; selected types and relations go as one
            // table-valued parameter built from the map.
            parameters.Add("@includeDeleted", map.IncludeDeleted);
            parameters.Add("@includeRelated", map.IncludeRelated);
            parameters.Add("@onlyWithRelations", map.OnlyWithRelations);
            parameters.Add("@searchDepth", map.SearchDepth);
            parameters.Add("@allowBackwardsTraversal", map.AllowBackwardsTraversal);
            // DbType.Object lets the DataTable be passed as a table-valued parameter.
            parameters.Add("@mapTypesInMaps", CreateMapTypesInMapsTable(map), DbType.Object);

            return parameters;
        }

        private void PopulateFilterGroups(List<Mapify> maps)
        {
            // Null or empty lists return early so no FilterGroups context is created.
            if (maps is null || maps.Count == 0)
            {
                return;
            }

            // One context is shared across all maps rather than created per map.
            var filterGroupsContext = new FilterGroups(connectionString, currentUser);

            foreach (var map in maps)
            {
                PopulateFilterGroups(map, filterGroupsContext);
            }
        }

        private void PopulateFilterGroups(Mapify map, FilterGroups filterGroupsContext = null)
        {
            // Maps with no id are skipped, since filter groups are looked up by MapId.
            if (map is null || !map.MapId.HasValue)
            {
                return;
            }

            filterGroupsContext ??= new FilterGroups(connectionString, currentUser);

            // Existing FilterGroups are replaced, not merged; only groups restricted at map level
            // are kept.
            map.FilterGroups = filterGroupsContext.SelectByMap(map.MapId.Value)
                .Where(filterGroup => filterGroup.RestrictionType == RestrictionType.Map)
                .ToList();
        }

        /// <summary>
        /// Gets the data to fetch.
        /// </summary>
        /// <param name="withCustomMetaData">if set to <c>true</c>, include custom meta data; otherwise do not.</param>
        /// <param name="withCustomMetaDataFilter">if set to <c>true</c> include custom meta data filtering.</param>
        /// <returns>
        /// Data instructions to fetch.
        /// </returns>
        private List<QueryMultiSelectData<Mapify>> GetDataToFetch(bool withCustomMetaData = false, bool withCustomMetaDataFilter = false)
        {
            // All three lists are built together on first use and cached per instance; the null
            // check on one stands for all.
            if (_dataToFetch_WithCustomMetaData is null)
            {
                _dataToFetch = new List<QueryMultiSelectData<Mapify>>()
                {
                    this.MakeReadMethod<Mapify, MapTypeInMapRow>(MapTypeInMapReader),
                };

                _dataToFetch_WithCustomMetaData = new List<QueryMultiSelectData<Mapify>>()
                {
                    _dataToFetch[0],
                    this.MakeReadMethod<Mapify, CustomMetaData>(DefaultReadMethod_CustomMetaDatasIn),
                };

                _dataToFetch_WithCustomMetaDataFilter = new List<QueryMultiSelectData<Mapify>>()
                {
                    _dataToFetch[0],
                    this.MakeReadMethod<Mapify, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult),
                };
            }

            // Filter wins when both flags are set, so the meta data grid is read as filter
            // results.
            if (withCustomMetaDataFilter)
            {
                return _dataToFetch_WithCustomMetaDataFilter;
            }

            if (withCustomMetaData)
            {
                return _dataToFetch_WithCustomMetaData;
            }

            return _dataToFetch;
        }

        /// <summary>
        /// One grid holds both selected types and relations; Type tells them apart. Rows for maps
        /// not in the result are ignored.
        /// </summary>
        private void MapTypeInMapReader(QueryMultiSelectData<Mapify> tpl, Dictionary<int, Mapify> itemDictionary, SqlMapper.GridReader grid)
        {
            var mapTypesInMaps = grid.Read<MapTypeInMapRow>();

            foreach (var mapTypeInMapRow in mapTypesInMaps)
            {
                if (itemDictionary.TryGetValue(mapTypeInMapRow.MapId, out var map))
                {
                    if (mapTypeInMapRow.Type)
                    {
                        // A relation row without a second type has no child and is dropped.
                        if (mapTypeInMapRow.MapType2.HasValue)
                        {
                            map.SelectedRelations.Add(((MapType)mapTypeInMapRow.MapType1, (MapType)mapTypeInMapRow.MapType2.Value));
                        }
                    }
                    else
                    {
                        map.SelectedMapTypes.Add((MapType)mapTypeInMapRow.MapType1);
                    }
                }
            }
        }

        /// <summary>
        /// Column names, order and types must match the table type the procedures expect; MapType2
        /// is the only nullable column.
        /// </summary>
        private static DataTable CreateMapTypesInMapsTable(Mapify map)
        {
            var data = new DataTable();
            data.Columns.Add(new DataColumn("MapId", typeof(int)));
            data.Columns.Add(new DataColumn("Type", typeof(bool)));
            data.Columns.Add(new DataColumn("MapType1", typeof(int)));

            var mapType2Column = new DataColumn("MapType2", typeof(int))
            {
                AllowDBNull = true,
            };
            data.Columns.Add(mapType2Column);

            // Types become rows with Type false and no MapType2; relations become rows with Type
            // true, the parent in MapType1 and the child in MapType2. For example, two types and
            // one relation give three rows.
            if (map.SelectedMapTypes is not null)
            {
                foreach (var mapType in map.SelectedMapTypes)
                {
                    AddMapTypeInMapRow(data, false, (int)mapType, null);
                }
            }

            if (map.SelectedRelations is not null)
            {
                foreach (var relation in map.SelectedRelations)
                {
                    AddMapTypeInMapRow(data, true, (int)relation.ParentType, (int)relation.ChildType);
                }
            }

            return data;
        }

        private static void AddMapTypeInMapRow(DataTable data, bool type, int mapType1, int? mapType2)
        {
            var row = data.NewRow();
            // MapId is always 0 in the table; the procedure receives the real id through its own
            // @mapId parameter or creates it on insert.
            row["MapId"] = 0;
            row["Type"] = type;
            row["MapType1"] = mapType1;
            // A nullable int cannot be stored in a DataRow directly, so a missing value must be
            // written as DBNull.Value.
            row["MapType2"] = mapType2.HasValue ? (object)mapType2.Value : DBNull.Value;

            data.Rows.Add(row);
        }

        /// <summary>
        /// Matches the columns of the selected-types grid so Dapper can map each row by name; Type
        /// is true for relation rows.
        /// </summary>
        private sealed class MapTypeInMapRow
        {
            public int MapId { get; set; }

            public bool Type { get; set; }

            public int MapType1 { get; set; }

            public int? MapType2 { get; set; }
        }
    }
}
