using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Manager for Saved Maps.
/// </summary>
public class MapManager : BaseManager
{
    private readonly Maps _maps;
    private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
    private readonly SystemParameterManager _systemParameterManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="MapManager"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public MapManager(string connectionString, string domainUser)
        : base(connectionString, domainUser)
    {
        _maps = new Maps(connectionString, domainUser);
        _mathematicalOperatorsManager = new MathematicalOperatorsManager(connectionString, domainUser);
        _systemParameterManager = new SystemParameterManager(connectionString, domainUser);
    }

    /// <summary>
    /// Gets all saved maps.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted] items.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="customMetaDataFilters">Custom metadata and system-parameter filters that must all match.</param>
    /// <returns></returns>
    public List<Mapify> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> tagIds = null)
        => _maps.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilters, tagIds);

    /// <summary>
    /// Counts all saved maps.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted] items.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="customMetaDataFilters">Custom metadata and system-parameter filters that must all match.</param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted = false, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> tagIds = null)
        => _maps.CountAll(includeDeleted, filter, customMetaDataFilters, tagIds);

    /// <summary>
    /// Searches the map relations.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">parameters</exception>
    public Map SearchMapRelations(ISearchMapRelationsParameters parameters)
    {
        // The UseContracts setting is read on every call that takes it, but is served from the
        // cache for most of them.
        ArgumentNullException.ThrowIfNull(parameters);
        return _maps.SearchMapRelations(parameters, UseContracts());
    }

    /// <summary>
    /// Search map items.
    /// </summary>
    /// <param name="totalNumberOfItems">The total number of items.</param>
    /// <param name="totalUnfilteredNumberOfItems">The total unfiltered number of items.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="selectedMapTypes">The selected map types.</param>
    /// <returns></returns>
    public List<MapObject> SearchMapItems(out int totalNumberOfItems, out int totalUnfilteredNumberOfItems, int numberOfItems = -1, int page = -1, string filter = "", bool includeDeleted = false, List<MapType> selectedMapTypes = null)
        => _maps.SearchMapItems(out totalNumberOfItems, out totalUnfilteredNumberOfItems, numberOfItems, page, filter, includeDeleted, selectedMapTypes, UseContracts());

    /// <summary>
    /// Gets the map items.
    /// </summary>
    /// <param name="mapItems">The map items.</param>
    /// <returns></returns>
    public List<MapObject> GetMapItems(List<(int objectId, MapType objectType)> mapItems)
        => _maps.GetMapItems(mapItems, UseContracts());

    /// <summary>
    /// Searches the map relations.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">parameters</exception>
    public Map SearchMapRelations(SearchMapRelationsParameters parameters)
    {
        // Casts to the interface so that this call goes to the interface overload and does not
        // call itself.
        ArgumentNullException.ThrowIfNull(parameters);
        return SearchMapRelations((ISearchMapRelationsParameters)parameters);
    }

    /// <summary>
    /// Gets the default relation structure.
    /// </summary>
    /// <returns></returns>
    public ImmutableList<(MapType Source, MapType Target)> GetDefaultRelationStructure()
        => Maps.GetDefaultRelationStructure(UseContracts());

    /// <summary>
    /// Gets the relation structure for all map items.
    /// </summary>
    /// <returns></returns>
    public ImmutableList<(MapType Source, MapType Target)> GetAllRelationStructure()
        => Maps.GetAllRelationStructure(UseContracts());

    /// <summary>
    /// Gets the default selected map types.
    /// </summary>
    /// <returns></returns>
    public ImmutableList<MapType> GetDefaultSelectedMapTypes()
        => Maps.GetDefaultSelectedMapTypes(UseContracts());

    /// <summary>
    /// Gets all map types.
    /// </summary>
    /// <returns></returns>
    public ImmutableList<MapType> GetAllMapTypes()
        => Maps.GetAllMapTypes(UseContracts());

    /// <summary>
    /// Gets the mapify fields.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <returns></returns>
    public List<DisplayField> GetMapifyFields(int numberOfItems = -1, int page = -1, string filter = "", bool includeCustomMetaData = false)
    {
        // Deleted fields are always left out here, and CountMapifyFields uses the same rule, so
        // the count matches the list for the same filter.
        var fields = _maps.GetMapifyFields(includeDeleted: false, numberOfItems: numberOfItems, page: page, filter: filter, includeCustomMetaData: includeCustomMetaData);
        // Operators are loaded once and reused for every field, rather than fetched per field.
        var mathematicalOperators = _mathematicalOperatorsManager.GetAll();
        foreach (var field in fields)
        {
            _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(field, mathematicalOperators);
        }

        return fields;
    }

    /// <summary>
    /// Counts the mapify fields.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <returns></returns>
    public int CountMapifyFields(string filter = "", bool includeCustomMetaData = false)
        => _maps.CountMapifyFields(includeDeleted: false, filter, includeCustomMetaData);

    /// <summary>
    /// Gets the saved map by identifier.
    /// </summary>
    /// <param name="mapId">The map identifier.</param>
    /// <returns></returns>
    public Mapify GetById(int mapId)
        => _maps.SelectById(mapId);

    /// <summary>
    /// Gets the saved map by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="lightModel">if set to <c>true</c> [light model].</param>
    /// <returns></returns>
    public Mapify GetByName(string name, bool lightModel = true)
        => _maps.SelectByName(name, lightModel);

    /// <summary>
    /// Determines whether a saved map name is available.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="id">The saved map identifier to exclude.</param>
    /// <returns></returns>
    public bool IsNameAvailable(string name, int? id = null)
        => _maps.IsNameAvailable(name, id);

    /// <summary>
    /// Saves a map.
    /// </summary>
    /// <param name="map">The map.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">map</exception>
    public Mapify Save(Mapify map, Guid correlationId)
    {
        ArgumentNullException.ThrowIfNull(map);

        // Attachments are compressed before either save path, so both Update and Insert store the
        // compressed form.
        map.CustomMetaDatas.CompressUploadedAttachmentFiles();

        // A map with an id is treated as existing and updated; one without is inserted. Both go
        // through the shared retry policy, so a retried insert can run more than once.
        if (map.MapId.HasValue)
        {
            // The correlation id is passed through GetGuid on each attempt, not once before the
            // call.
            return policy.Execute(() => _maps.Update(map, GetGuid(correlationId)));
        }

        return policy.Execute(() => _maps.Insert(map, GetGuid(correlationId)));
    }

    /// <summary>
    /// Deletes a map.
    /// </summary>
    /// <param name="mapId">The map identifier.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Delete(int mapId, Guid correlationId)
        => _maps.Delete(mapId, GetGuid(correlationId));

    /// <summary>
    /// Restores a map.
    /// </summary>
    /// <param name="mapId">The map identifier.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Restore(int mapId, Guid correlationId)
        => _maps.Restore(mapId, GetGuid(correlationId));

    /// <summary>
    /// Duplicates a saved map using the supplied name.
    /// </summary>
    /// <param name="mapId">The saved map identifier.</param>
    /// <param name="name">The duplicate name.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns></returns>
    public Mapify Duplicate(int mapId, string name, Guid correlationId)
    {
        // Checks run cheapest first: name format, then the name lookup, then loading the source. A
        // name taken by any existing map is rejected, because no id is passed to exclude. The
        // check and the later insert are separate calls, so a map saved in between with the same
        // name is not caught here.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        if (!IsNameAvailable(name))
        {
            throw new ArgumentException("The saved map name is already in use.", nameof(name));
        }

        // An unknown id turns into an ArgumentException on mapId, which assumes GetById returns
        // null for a missing map rather than throwing.
        var source = GetById(mapId) ?? throw new ArgumentException($"Saved map with id {mapId} was not found.", nameof(mapId));
        var duplicate = CreateDuplicate(source, name);

        return Save(duplicate, correlationId);
    }

    /// <summary>
    /// Creates a duplicate model with all copyable saved map properties for the supplied name.
    /// </summary>
    /// <param name="source">The source saved map.</param>
    /// <param name="name">The duplicate name.</param>
    /// <returns></returns>
    public static Mapify CreateDuplicate(Mapify source, string name)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        var duplicate = new Mapify
        {
            Name = name,
            Description = source.Description,
            WebSite = source.WebSite,
            ArtifactRenaming = source.ArtifactRenaming,
            IsActive = source.IsActive,
            IsDeleted = false,
            IncludeDeleted = source.IncludeDeleted,
            IncludeRelated = source.IncludeRelated,
            OnlyWithRelations = source.OnlyWithRelations,
            SearchDepth = source.SearchDepth,
            AllowBackwardsTraversal = source.AllowBackwardsTraversal,
            SelectedMapTypes = source.SelectedMapTypes?.ToList() ?? [],
            SelectedRelations = source.SelectedRelations?.ToList() ?? [],
            CustomMetaDatas = CloneCustomMetaDatas(source.CustomMetaDatas),
            FilterGroups = CloneFilterGroups(source.FilterGroups)
        };

        return duplicate;
    }

    private static List<CustomMetaData> CloneCustomMetaDatas(IEnumerable<CustomMetaData> customMetaDatas)
        => customMetaDatas?.Select(CloneCustomMetaData).ToList() ?? [];

    /// <summary>
    /// Keeps CustomMetaDataId so the duplicate refers to the same metadata definition, and rebuilds
    /// only its values. RepositoryTypes is assigned as is, not copied.
    /// </summary>
    private static CustomMetaData CloneCustomMetaData(CustomMetaData customMetaData)
    {
        return new CustomMetaData
        {
            CustomMetaDataId = customMetaData.CustomMetaDataId,
            Name = customMetaData.Name,
            Description = customMetaData.Description,
            WebSite = customMetaData.WebSite,
            RepositoryTypes = customMetaData.RepositoryTypes,
            RepositoryTypesRequired = customMetaData.RepositoryTypesRequired,
            DataType = customMetaData.DataType,
            IsActive = customMetaData.IsActive,
            IsDeleted = customMetaData.IsDeleted,
            CustomValues = CloneCustomValues(customMetaData)
        };
    }

    private static List<CustomValue> CloneCustomValues(CustomMetaData customMetaData)
        => customMetaData.CustomValues?.Select(customValue => CloneCustomValue(customMetaData, customValue)).ToList() ?? [];

    /// <summary>
    /// Copies one value field by field. File is copied into a new array, so changing the
    /// duplicate's bytes leaves the source untouched; FileBase64 and the other members are plain
    /// assignments.
    /// </summary>
    private static CustomValue CloneCustomValue(CustomMetaData customMetaData, CustomValue customValue)
    {
        var duplicate = new CustomValue
        {
            Value = customValue.Value,
            Description = customValue.Description,
            WebSite = customValue.WebSite,
            FileBase64 = customValue.FileBase64,
            ContentType = customValue.ContentType,
            FileChanged = customValue.FileChanged,
            ValueType = customValue.ValueType,
            Size = customValue.Size,
            IsActive = customValue.IsActive,
            IsDeleted = customValue.IsDeleted,
            File = customValue.File?.ToArray()
        };

        // Only values of the static choice types (radio button, drop-down, list) keep their
        // CustomValueId, so the copy still points at the same predefined option. Values of every
        // other type get no id and are stored as new values for the duplicate.
        if (ShouldReuseCustomValueId(customMetaData))
        {
            duplicate.CustomValueId = customValue.CustomValueId;
        }

        return duplicate;
    }

    private static bool ShouldReuseCustomValueId(CustomMetaData customMetaData)
        => customMetaData.DataType == CustomMetaDataType.StaticRadioButton
           || customMetaData.DataType == CustomMetaDataType.StaticDropDown
           || customMetaData.DataType == CustomMetaDataType.StaticList;

    private static List<FilterGroup> CloneFilterGroups(IEnumerable<FilterGroup> filterGroups)
        => filterGroups?.Select(CloneFilterGroup).ToList() ?? [];

    /// <summary>
    /// Recurses through nested FilterGroups with no depth limit; a group that contains itself would
    /// never finish. A null Filters or FilterGroups becomes an empty list.
    /// </summary>
    private static FilterGroup CloneFilterGroup(FilterGroup filterGroup)
    {
        return new FilterGroup
        {
            Filters = filterGroup.Filters?.Select(CloneFilter).ToList() ?? [],
            FilterGroups = CloneFilterGroups(filterGroup.FilterGroups),
            LogicalOperatorId = filterGroup.LogicalOperatorId,
            IsPostGroup = filterGroup.IsPostGroup,
            DisplayOrder = filterGroup.DisplayOrder,
            RestrictionType = filterGroup.RestrictionType
        };
    }

    /// <summary>
    /// Copies the filter's settings but not its own identifier, so the saved duplicate gets new
    /// filter rows.
    /// </summary>
    private static Filter CloneFilter(Filter filter)
    {
        return new Filter
        {
            SearchFieldId = filter.SearchFieldId,
            EventDetailId = filter.EventDetailId,
            EventCommentId = filter.EventCommentId,
            ResourceDetailId = filter.ResourceDetailId,
            MapifyFieldId = filter.MapifyFieldId,
            FilterType = filter.FilterType,
            LogicalOperatorId = filter.LogicalOperatorId,
            MathematicalOperatorId = filter.MathematicalOperatorId,
            PostGroupOperatorId = filter.PostGroupOperatorId,
            DisplayOrder = filter.DisplayOrder,
            Value = filter.Value,
            Placeholder = filter.Placeholder
        };
    }

    /// <summary>
    /// Reads the UseContracts system parameter through the shared cache under one fixed key, kept
    /// for 15 minutes, so a changed setting takes up to that long to reach this manager. If the
    /// lookup or bool.Parse throws, for example on a missing parameter or a value other than "true"
    /// or "false", the exception is swallowed and false is returned; nothing is cached in that
    /// case, so the next call tries again.
    /// </summary>
    private bool UseContracts()
    {
        var useContracts = false;
        try
        {
            useContracts = _cache.GetOrAdd(
                "MapManager_UseContracts",
                () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value),
                TimeSpan.FromMinutes(15));
        }
        catch { }
        return useContracts;
    }
}
