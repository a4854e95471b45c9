using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using static Gallerel.Libraries.DAL.Base.DataAccess;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
///     Data access class that handles CRUD operations of instances in Gallerel database in the table Gallerel.Resources
/// </summary>
public class Resources : DataAccess
{
    /// <summary>
    /// Standard constructor for the Gallerel data access class
    /// </summary>
    /// <param name="connectionString">The Gallerel databaser connection string</param>
    /// <param name="currentUser">The current user (name) that are using the CRUD methods. </param>
    public Resources(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    #region Select

/// <summary>
///     Returns a list of Resource objects from the Gallerel database, containing all Resources
/// </summary>
/// <param name="includeDeleted">If <c>true</c> the deleted Resource rows will be included in the result.</param>
/// <param name="numberOfItems">No number of items that will be returned, used to in paging</param>
/// <param name="page">@Paging input number that defines the page of the paged result</param>
/// <param name="filter">
///     The filter to be used in startswith for name, description and tech name for the Resource.
/// </param>
/// <param name="statusCodes">The status codes to filter by</param>
/// <param name="monitorAgentIds">The monitorAgentIds to filter by</param>
/// <param name="categoryIds">The categoryIds to filter by</param>
/// <param name="applicationIds">The applicationIds to filter by</param>
/// <param name="autoHealingStates">The autoHealings to filter by</param>
/// <param name="customMetaDataFilters">The list(or)/lists(and) of customMetaDataFilters</param>
/// <param name="resourceIds">The specific resources to filter by</param>
/// <param name="includedNames">The specific names to filter by</param>
/// <param name="includedApplicationNames">The specific application names to filter by</param>
/// <param name="excludedResourceIds">The resources to exclude from the result</param>
/// <param name="orderBy">
///     @Paging input string that defines the expression OrderBy (<c>2 DESC, 1 ASC</c>), corresponding to the enum
///     string
///     <see cref="Resource.ResourceOrderByFields" />
///     . Sample values for method call SelectAll with orderBy and what it means:
///     <list type="bullet">
///         <item>
///             <description>OrderBy = 1</description>
///             <para>Select all instances and sort (order by) on field ResourceName in ascending order</para>
///         </item>
///         <item>
///             <description>OrderBy = -1 or -6</description>
///             <para>Select all instances and sort (order by) on field ResourceName in descending order</para>
///         </item>
///         <item>
///             <description>OrderBy = 6, -1</description>
///             <para>
///                 Select all instances and sort (order by) on field ResourceName in descending order, then order by ApplicationName in
///                 ascending order
///             </para>
///         </item>
///     </list>
/// </param>
/// <param name="andOperator"><c>true</c>When WHERE clause is AND, otherwise it is OR.</param>
/// <returns>List of Resource</returns>
public List<Model.Config.Resource> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1,
    string filter = "",
    List<Model.Config.MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null,
    List<int> categoryIds = null, List<int> applicationIds = null,
    List<Model.Config.AutoHealingState> autoHealingStates = null,
    List<Model.Config.CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null,
    List<string> includedNames = null, List<string> includedApplicationNames = null,
    List<int> excludedResourceIds = null,
    string orderBy = "", bool andOperator = true)
{
    // Create the Dapper Dynamic parameters. SP.
    var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

    // Null lists become empty lists before the casts below. The enum values are sent as their int
    // values in an id table.
    if (statusCodes == null) statusCodes = new List<Model.Config.MonitorStatusCode>();

    if (autoHealingStates == null) autoHealingStates = new List<Model.Config.AutoHealingState>();

    IdArrayTableType.AddIdTable(p, (statusCodes.Select(sc => (int)sc)).ToList(), "statusCodes");
    IdArrayTableType.AddIdTable(p, monitorAgentIds, "monitorAgentIds");
    IdArrayTableType.AddIdTable(p, categoryIds, "categoryIds");
    IdArrayTableType.AddIdTable(p, applicationIds, "applicationIds");
    IdArrayTableType.AddIdTable(p, autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
    // Passed through as given, null included. How a null filter is encoded is left to
    // CustomMetaDataFilterTableType.
    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");
    IdArrayTableType.AddIdTable(p, resourceIds, "resourceIds");
    IdArrayTableType.AddIdTable(p, excludedResourceIds, "excludedResourceIds");
    StringArrayTableType.AddStringTable(p, includedNames, "includedNames");
    StringArrayTableType.AddStringTable(p, includedApplicationNames, "includedApplicationNames");
    p.Add("@andOperator", andOperator);

    // Execute it as a MultiMapping query. The SP contains 2 Select where data should be split using data from Selected table.
    var result = QueryMultiSelect<Model.Config.Resource>(p, "cnfg_Resources_SelectAll", GetDataToFetch(true),
        r => r.ResourceId.Value);

    return result;
}

/// <summary>
///     Returns a count of Resource objects from the Gallerel database, containing all Resources
/// </summary>
/// <param name="includeDeleted">If <c>true</c> the deleted Resource rows will be included in the count.</param>
/// <param name="filter">
///     @Paging input string that defines the filter (<c>foo</c>), corresponding to the input string. If entry is
///     specified, all the Resources whose name starts with with provided string, only the Resources will be counted.
/// </param>
/// <param name="statusCodes">The status codes to filter by</param>
/// <param name="monitorAgentIds">The monitorAgentIds to filter by</param>
/// <param name="categoryIds">The categoryIds to filter by</param>
/// <param name="applicationIds">The applicationIds to filter by</param>
/// <param name="autoHealingStates">The autoHealings to filter by</param>
/// <param name="customMetaDataFilters">The list(or)/lists(and) of customMetaDataFilters</param>
/// <param name="resourceIds">The specific resources to filter by</param>
/// <param name="includedNames">The specific names to filter by</param>
/// <param name="includedApplicationNames">The specific application names to filter by</param>
/// <param name="excludedResourceIds">The resources to exclude from the result</param>
/// <param name="andOperator"><c>true</c>When WHERE clause is AND, otherwise it is OR.</param>
/// <returns>The number of Resources</returns>
public int CountAll(bool includeDeleted, string filter = "", List<Model.Config.MonitorStatusCode> statusCodes = null,
    List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null,
    List<Model.Config.AutoHealingState> autoHealingStates = null,
    List<Model.Config.CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null,
    List<string> includedNames = null, List<string> includedApplicationNames = null,
    List<int> excludedResourceIds = null, bool andOperator = true)
{
    // Builds the parameters by hand instead of with GetDefaultParameters, since a count takes no
    // paging or order by. The filter is only sent when it holds non-whitespace text.
    var p = new DynamicParameters();

    p.Add("@includeDeleted", includeDeleted);

    if (!string.IsNullOrWhiteSpace(filter))
    {
        p.Add("@filter", filter);
    }

    // Null status and auto-healing lists become empty lists before the int conversion.
    if (statusCodes == null) statusCodes = new List<Model.Config.MonitorStatusCode>();

    if (autoHealingStates == null) autoHealingStates = new List<Model.Config.AutoHealingState>();


    IdArrayTableType.AddIdTable(p, (statusCodes.Select(sc => (int)sc)).ToList(), "statusCodes");
    IdArrayTableType.AddIdTable(p, monitorAgentIds, "monitorAgentIds");
    IdArrayTableType.AddIdTable(p, categoryIds, "categoryIds");
    IdArrayTableType.AddIdTable(p, applicationIds, "applicationIds");
    IdArrayTableType.AddIdTable(p, autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");
    IdArrayTableType.AddIdTable(p, resourceIds, "resourceIds");
    IdArrayTableType.AddIdTable(p, excludedResourceIds, "excludedResourceIds");
    StringArrayTableType.AddStringTable(p, includedNames, "includedNames");
    StringArrayTableType.AddStringTable(p, includedApplicationNames, "includedApplicationNames");

    p.Add("@andOperator", andOperator);

    return Count(p, "cnfg_Resources_CountAll");
}

/// <summary>
///     Gets all Resource instances in the database filtered on a MonitorAgentId.
/// </summary>
/// <param name="monitorAgentId">
///     @Paging input string that defines the filter (<c>MonitorAgentId = 1</c>)
///     corresponding to the unique <strong>MonitorAgentId</strong> of the <em>Resource</em>.
/// </param>
/// <param name="includeDeleted">If false, it will not include deleted</param>
/// <param name="numberOfItems">@Paging input number that defines the number of items the result should be limited to.</param>
/// <param name="page">@Paging input number that defines the page of the paged result </param>
/// <returns>
///     List of Resource objects with a specific MonitorAgentId
/// </returns>
public List<Resource> SelectByMonitorAgentId(int monitorAgentId, bool includeDeleted = false, int numberOfItems = -1,
    int page = -1, string filter = "")
{
    // Create the Dapper Dynamic parameters. SP.
    var parameters = new DynamicParameters();

    // The input key for the SP.
    parameters.Add("@monitorAgentId", monitorAgentId);
    parameters.Add("@includeDeleted", includeDeleted);
    parameters.Add("@numberOfItems", numberOfItems);
    parameters.Add("@page", page);

    // Only a non-empty filter is sent, under the name @s, so an empty string and null both mean no
    // filter. Whitespace is still sent.
    if (filter is not null and not "") parameters.Add("@s", filter);

    // Uses the reader list without CustomMetaData.
    var resource = QueryMultiSelect<Resource>(parameters, "cnfg_Resources_SelectByMonitorAgentId",
        GetDataToFetch(false), r => r.ResourceId.Value);

    return resource;
}

/// <summary>
///     Gets the number of <see cref="Resource" /> instances in the database filtered on a MonitorAgentId.
/// </summary>
/// <param name="monitorAgentId">
///     @Paging input string that defines the filter (<c>MonitorAgentId = 1</c>)
///     corresponding to the unique <strong>MonitorAgentId</strong> of the <em>Resource</em>.
/// </param>
/// <param name="includeDeleted">If false, it will not include deleted</param>
/// <returns>
///     The number of <see cref="Resource" /> instances with a specific MonitorAgentId
/// </returns>
public int CountByMonitorAgentId(int monitorAgentId, bool includeDeleted)
{
    var parameters = new DynamicParameters();

    // The input key for the SP.
    parameters.Add("@monitorAgentId", monitorAgentId);
    parameters.Add("@includeDeleted", includeDeleted);

    return Count(parameters, "cnfg_Resources_CountByMonitorAgentId");
}

/// <summary>
///     Get specific excluded resources on a MonitorView.
/// </summary>
/// <param name="monitorViewId">The intended MonitorView by using the unique(PK)
///     <strong>MonitorViewId</strong>.
/// </param>
/// <returns>
///     List of <see cref="ResourceExcluded" /> objects
/// </returns>
public List<ResourceExcluded> SelectExcludedByMessageViewId(int monitorViewId)
{
    // Create the Dapper Dynamic parameters. SP.
    var parameters = new DynamicParameters();

    // The input key for the SP.
    parameters.Add("@messageViewId", monitorViewId);

    return Query_Excluded(parameters, "cnfg_ResourcesExcludedFromMessageView_SelectByMessageViewId");
}

/// <summary>
///     Gets a specific <see cref="Resource" /> instance in the database filtered on a
///     <see cref="Resource.ResourceId" />
/// </summary>
/// <param name="resourceId">The intended resource by using the unique(PK) <strong>ResourceId</strong> of the <em>Resource</em>.</param>
/// <returns>
///     <see cref="Resource" />
/// </returns>
public Resource SelectById(int resourceId)
{
    var parameters = new DynamicParameters();

    parameters.Add("@resourceId", resourceId);

    // FirstOrDefault returns null when no resource has this id.
    var resource = QueryMultiSelect<Resource>(parameters, "cnfg_Resources_SelectByKey", GetDataToFetch_Single(),
        r => r.ResourceId.Value).FirstOrDefault();

    return resource;
}


/// <summary>
///     Gets all <see cref="Resource" /> instances in the database linked to an Article
/// </summary>
/// <param name="articleId">The intended Article by using the unique(PK) <strong>ArticleId</strong>.</param>
/// <returns>
///     List of <see cref="Resource" /> objects
/// </returns>
public List<Resource> SelectAllByArticleId(int articleId)
{
    var p = new DynamicParameters();

    p.Add("@articleId", articleId);

    // Goes through the adjacency-merging Query, so the procedure must return rows grouped by
    // ResourceId.
    return Query(p, "cnfg_Resources_SelectByArticleId");
}

/// <summary>
/// Optional filters are sent only when they have a value, so the procedure's own defaults apply
/// otherwise. The filter text is always sent, even when empty.
/// </summary>
public List<Resource> SelectAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1,
    string filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null,
    int? statusCode = null, string orderBy = null, List<AutoHealingState> autoHealingStates = null,
    List<CustomMetaDataFilter> customMetaDataFilters = null)
{
    var parameters = new DynamicParameters();

    // The input key for the SP.
    parameters.Add("@messageViewid", messageViewId);
    parameters.Add("@numberOfItems", numberOfItems);
    parameters.Add("@page", page);
    parameters.Add("@filter", filter);

    // Filters
    if (monitorAgentId.HasValue) parameters.Add("@monitorAgentId", monitorAgentId);
    if (categoryId.HasValue) parameters.Add("@categoryId", categoryId);
    if (applicationId.HasValue) parameters.Add("@applicationId", applicationId);
    if (statusCode.HasValue) parameters.Add("@statusCode", statusCode);

    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");

    // A null list sends no auto-healing table. An empty list is still sent as a table with no
    // rows.
    if (autoHealingStates != null)
        IdArrayTableType.AddIdTable(parameters, autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");

    if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

    var resource = QueryMultiSelect<Resource>(parameters, "cnfg_Resources_SelectAllByMessageViewId",
        GetDataToFetch(true), r => r.ResourceId.Value);

    return resource;
}

/// <summary>
/// Select the resources part of the MonitorView filtered with resourceIds
/// </summary>
/// <param name="monitorViewIds">The monitorviewIds to filter out the result on</param>
/// <param name="resourceIds">The resourceIds to filter out the result on</param>
/// <param name="includeDeleted">If true the deleted Resources will be included in the result</param>
/// <returns>Resource objects</returns>
public Dictionary<int, List<Resource>> SelectAllIdsByMonitorViewIds(List<int> monitorViewIds = null,
    List<int> resourceIds = null, bool includeDeleted = false)
{
    var p = new DynamicParameters();

    // Add input parameters
    IdArrayTableType.AddIdTable(p, monitorViewIds, "monitorViewIds");
    IdArrayTableType.AddIdTable(p, resourceIds, "resourceIds");
    p.Add("@includeDeleted", includeDeleted);

    // Temporary table will be deleted after SP is executed
    p.Add("@deleteTempTableAfter", true);

    using (var connection = CreateConnection())
    {
        var what = new Dictionary<int, List<Resource>>();


        // Each row is split at the ResourceId column: the leading int is the MonitorViewId and the
        // rest maps to a Resource. A resource in several views appears in each of those views'
        // lists.
        connection.Query<int, Resource, int>("cnfg_ResourcesInMonitorViews_SelectAllIds", (monitorViewId, resource) =>
        {
            // A view gets a key only when at least one row exists for it, so views with no
            // resources are absent from the dictionary, not mapped to an empty list.
            if (!what.ContainsKey(monitorViewId)) what[monitorViewId] = new List<Resource>();
            what[monitorViewId].Add(resource);

            return 1;
        }, p, null, true, "ResourceId", null, CommandType.StoredProcedure);

        return what;
    }
}

public List<Resource> SelectAllWithAutoHealingOccurred()
{
    var p = new DynamicParameters();
    return QueryWithAutoHealing(p, "cnfg_ResourcesWithAutoHealingOccurred_SelectAll");
}

/// <summary>
/// Unlike SelectAllByMessageViewId, every scalar filter is always sent, null ids included. A
/// statusCode of -1 is the value passed when no status was chosen.
/// </summary>
public int CountAllByMessageViewId(int messageViewId, string filter = "", int? monitorAgentId = null,
    int? categoryId = null,
    int? applicationId = null, int statusCode = -1, List<AutoHealingState> autoHealingStates = null,
    List<CustomMetaDataFilter> customMetaDataFilters = null)
{
    var p = new DynamicParameters();

    // Filter input parameters
    p.Add("@messageViewId", messageViewId);
    p.Add("@filter", filter);
    p.Add("@monitorAgentId", monitorAgentId);
    p.Add("@categoryId", categoryId);
    p.Add("@applicationId", applicationId);
    p.Add("@statusCode", statusCode);

    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");

    if (autoHealingStates != null)
        IdArrayTableType.AddIdTable(p, autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");

    return Count(p, "cnfg_Resources_CountAllByMessageViewId");
}

/// <summary>
///     Gets all Resource instances in the database filtered on a
///     <see cref="RoleInService.ServiceId" />.
/// </summary>
/// <param name="serviceId">
///     The intended resource by using the unique(PK) <strong>ResourceId</strong> of the
///     <em>Resource</em>.
/// </param>
/// <param name="roleIds">The role ids for the user</param>
/// <param name="numberOfItems">
///     @Paging input number that defines the number of items the result
///     should be limited to.
/// </param>
/// <param name="page">@Paging input number that defines the page of the paged result </param>
/// <param name="includeDeleted">If true, include deleted</param>
/// <returns>
///     List of <see cref="Resource" /> objects
/// </returns>
public List<Resource> SelectByServiceId(List<int> roleIds, int serviceId, int numberOfItems = -1, int page = -1,
    bool includeDeleted = false)
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");

    p.Add("@serviceId", serviceId);
    p.Add("@numberOfItems", numberOfItems);
    p.Add("@page", page);
    p.Add("@includeDeleted", includeDeleted);

    // Execute it as a MultiMapping query. The SP contains 2 Select where data should be split using data from Selected table.
    var result = QueryMultiSelect<Resource>(p, "cnfg_ResourcesInServices_SelectByServiceId",
        GetDataToFetch(), r => r.ResourceId.Value);

    return result;
}

public Dictionary<int, MonitorStatusCode> StatusByServiceIds(List<int> roleIds, List<int> serviceIds)
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
    IdArrayTableType.AddIdTable(p, serviceIds, "serviceIds");

    var result = new Dictionary<int, MonitorStatusCode>();

    using (var connection = CreateConnection())
    {
        // The leading int is the id and the row splits at StatusCode into the status. If the
        // procedure returns the same serviceId twice, the later row overwrites the earlier one.
        connection.Query<int, int, int>("cnfg_ResourcesInServices_StatusByServiceIds", (serviceId, statusCode) =>
        {
            //each new serviceId from the SP means we should add to result (we combine the two as dictionary)
            result[serviceId] = (MonitorStatusCode)statusCode;

            //need to indicate to dapper how many mapped objects we are providing. 1 in this case.
            return 1;
        }, p, null, true, "StatusCode", null, CommandType.StoredProcedure);
    }

    return result;
}

/// <summary>
///     Gets all Resource instances in the database filtered on a
///     <see cref="RoleInContract.ContractId" />.
/// </summary>
/// <param name="contractId">
///     The intended resource by using the unique(PK) <strong>ResourceId</strong> of the
///     <em>Resource</em>.
/// </param>
/// <param name="roleIds">The role ids for the user</param>
/// <param name="numberOfItems">
///     @Paging input number that defines the number of items the result
///     should be limited to.
/// </param>
/// <param name="page">@Paging input number that defines the page of the paged result </param>
/// <param name="includeDeleted">If true, include deleted</param>
/// <returns>
///     List of <see cref="Resource" /> objects
/// </returns>
public List<Resource> SelectByContractId(List<int> roleIds, int contractId, int numberOfItems = -1, int page = -1,
    bool includeDeleted = false)
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
    p.Add("@contractId", contractId);
    p.Add("@numberOfItems", numberOfItems);
    p.Add("@page", page);
    p.Add("@includeDeleted", includeDeleted);

    // Execute it as a MultiMapping query. The SP contains 2 Select where data should be split using data from Selected table.
    var result = QueryMultiSelect<Resource>(p, "cnfg_ResourcesInContracts_SelectByContractId",
        GetDataToFetch(), r => r.ResourceId.Value);

    return result;
}

public Dictionary<int, MonitorStatusCode> StatusByContractIds(List<int> roleIds, List<int> contractIds)
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
    IdArrayTableType.AddIdTable(p, contractIds, "contractIds");

    var result = new Dictionary<int, MonitorStatusCode>();

    using (var connection = CreateConnection())
    {
        // Same shape as StatusByServiceIds: ids with no rows are missing from the dictionary, and
        // a repeated contractId keeps its last status.
        connection.Query<int, int, int>("cnfg_ResourcesInContracts_StatusByContractIds", (contractId, statusCode) =>
        {
            //each new contractId from the SP means we should add to result (we combine the two as dictionary)
            result[contractId] = (MonitorStatusCode)statusCode;

            //need to indicate to dapper how many mapped objects we are providing. 1 in this case.
            return 1;
        }, p, null, true, "StatusCode", null, CommandType.StoredProcedure);
    }

    return result;
}

/// <summary>
///     Gets all Resource instances in the database filtered on a
///     <see cref="RoleInService.ServiceId" /> or
///     <see cref="RoleInContract.ContractId" />. (can also be filted as<see cref="MonitorAgentId" />,
///     <see cref="Category" />, <see cref="Application" />
/// </summary>
/// <param name="serviceIds">The intended resource by using the unique(PK) <strong>ServiceIds</strong> of the
///     <em>Resource</em>.
/// </param>
/// <param name="contractIds">The intended resource by using the unique(PK) <strong>ContractIds</strong> of  of the
///     <em>Resource</em>.
/// </param>
/// <param name="roleIds">The role ids for the user</param>
/// <param name="monitorAgentId">The filter by MonitorAgentId</param>
/// <param name="categoryId">The filter by CategoryId</param>
/// <param name="applicationId">The filter by applicationid</param>
/// <param name="filter">The filter by the user in the UI when e.g. searching for something in the grid</param>
/// <param name="orderBy">How to sort the list depending on e.g sorting of datetime in the UI</param>
/// <param name="numberOfItems">
///     @Paging input number that defines the number of items the result
///     should be limited to.
/// </param>
/// <param name="page">@Paging input number that defines the page of the paged result </param>
/// <returns>
///     List of <see cref="Resource" /> objects
/// </returns>
public List<Resource> SelectByServiceIdsOrContractIds(List<int> roleIds, List<int> serviceIds, List<int> contractIds,
    int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1,
    string filter = "", string orderBy = "StatusCode DESC")
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
    IdArrayTableType.AddIdTable(p, serviceIds, "serviceIds");
    IdArrayTableType.AddIdTable(p, contractIds, "contractIds");

    // Filter input parameters
    p.Add("@monitorAgentId", monitorAgentId);
    p.Add("@categoryId", categoryId);
    p.Add("@applicationId", applicationId);

    p.Add("@numberOfItems", numberOfItems);
    p.Add("@page", page);
    p.Add("@includeDeleted", false);

    // A whitespace-only filter or orderBy is not sent. The orderBy default is "StatusCode DESC".
    if (!string.IsNullOrWhiteSpace(filter)) p.Add("@filter", filter);

    if (!string.IsNullOrWhiteSpace(orderBy)) p.Add("@orderBy", orderBy);

    // Execute it as a MultiMapping query. The SP contains 2 Select where data should be split using data from Selected table.
    var result = QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByServiceIdsOrContractIds",
        GetDataToFetch(), r => r.ResourceId.Value);

    return result;
}

/// <summary>
/// Flag values can be combined. A value of 3 means the resource was both edited and added to a
/// monitor view.
/// </summary>
[Flags]
public enum ChangeKind
{
    None = 0,
    Edited = 1,
    AddedToMonitorView = 2,
}

internal class TempObj
{
    public int Id { get; set; }

    public string What { get; set; }
}

/// <summary>
/// A Resource row extended with the change-log row id. SelectChangedBetweenTimes keys on
/// ChangedResourceId, so one resource can appear once per change.
/// </summary>
public class ChangedResource : Resource
{
    /// <summary>
    ///     The id of the change row
    /// </summary>
    public int ChangedResourceId { get; set; }

    public ChangeKind ChangeKind { get; set; }

    //fully indicating the MonitorView that had change as well
    public int? ChangedMonitorViewId { get; set; }
}

/// <summary>
///     Select Resources since DateTime
/// </summary>
/// <param name="from">
///     The intended resource by using the DateTime from part of the SQL where statement
/// </param>
/// <param name="to">
///     The intended resource by using the DateTime to part of the SQL where statement
/// </param>
/// <param name="includeDeleted">If true the deleted Resources will be included in the result</param>
/// <returns>
///     List of <see cref="ChangedResource" /> objects
/// </returns>
public List<ChangedResource> SelectChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
{
    var p = new DynamicParameters();

    // Add input parameters
    p.Add("@fromDateTime", from);
    p.Add("@toDateTime", to);
    p.Add("@includeDeleted", includeDeleted);

    // The rows are merged by ChangedResourceId rather than ResourceId, so each change row stays a
    // separate entry. The four null arguments let MakeReadMethods use its default readers for
    // MonitorAgent, Category, Application and AutoHealing.
    var result = QueryMultiSelect<ChangedResource>(p, "cnfg_Resources_SelectChangedBetweenTimes",
        MakeReadMethods<ChangedResource, MonitorAgent, Category, Application, AutoHealing>(null, null, null, null),
        r => r.ChangedResourceId);

    return result;
}

/// <summary>
///     Gets all Resource instances in the database filtered on list of ResourceIds Primary Keys in the format of 1,2,3
/// </summary>
/// <param name="resourceIds">
///     The list of ResourceId corresponding to the unique <strong>ResourceId</strong> of the <em>Parent</em>.
/// </param>
/// <returns>
///     List of <see cref="Resource" /> objects
/// </returns>
public List<Resource> SelectByIds(List<int> resourceIds)
{
    var p = new DynamicParameters();

    // The input key for the SP.
    IdArrayTableType.AddIdTable(p, resourceIds, "resourceIds");
    
    // Execute it as a MultiMapping query. The SP contains 2 Select where data should be split using data from Selected table.
    var result = QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByIds", GetDataToFetch(), r => r.ResourceId.Value);

    return result;
}

#endregion

#region Create

/// <summary>
///     Inserts <see cref="Resources" /> objects collection (a <see cref="List{Resource}" />) to the database.
/// </summary>
/// <param name="resources">The <see cref="List{Resource}" /> that should be inserted to the database</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
public void BulkInsert(List<Resource> resources, Guid correlationId)
{
    // A null or empty list returns without touching the database.
    if (resources != null && resources.Count() > 0)
    {
        // Create the dynamic parameters object used by Dapper.
        var p = new DynamicParameters();

        p.AddResourcesTable(resources, "data");
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Execute it (insert Resources to database).
        Execute(p, "cnfg_Resources_BulkInsert");
    }
}

/// <summary>
///     Update <see cref="Resources" /> objects collection (a <see cref="List{Resource}" />) to the database.
/// </summary>
/// <param name="resources">The <see cref="List{Resource}" /> that should be updated to the database</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
public void BulkUpdate(List<Resource> resources, Guid correlationId)
{
    // A null or empty list does nothing and logs nothing.
    if (resources != null && resources.Count() > 0)
    {
        // Logs the number of rows before the procedure runs.
        LoggerExtensions.LogInformation(StaticLoggerFactory.GallerelLoggerFactory.CreateLogger(typeof(Resources)), "Gallerel Monitoring Service: Found {count} rows of data to update", resources.Count());

        // Create the dynamic parameters object used by Dapper.
        var p = new DynamicParameters();

        p.AddResourcesTable(resources, "data");
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Execute it (update Resources to database).
        Execute(p, "cnfg_Resources_BulkUpdate");
    }
}

/// <summary>
///     Populates <see cref="Resource.MonitorViewsCount" /> of each <see cref="Resource" /> in the collection from the database.
/// </summary>
/// <param name="resources">The <see cref="List{Resource}" /> whose MonitorView counts should be populated</param>
/// <returns>The same <see cref="List{Resource}" /> with the MonitorView counts set</returns>
public List<Resource> MonitorViewsCount(List<Resource> resources)
{
    // For a null or empty list no query runs, and the same reference, possibly null, is returned.
    if (resources != null && resources.Count() > 0)
    {
        // Create the dynamic parameters object used by Dapper.
        var p = new DynamicParameters();

        // Only the resource ids are sent. The procedure returns one row per resource with its
        // MonitorViewsCount.
        p.AddResourcesIdsTable(resources, "data"); //just pass the IDs of resources to this SP
        
        using (var connection = CreateConnection())
        {
            // Execute it and read the count of MonitorViews for each Resource.
            var rows = connection.Query<Resource>("cnfg_Resources_MonitorViewsCount", p, commandType: CommandType.StoredProcedure).ToList();

            foreach (var row in rows)
            {
                //update the existing resource in the List
                resources.Single(r => r.ResourceId==row.ResourceId).MonitorViewsCount = row.MonitorViewsCount;
            }
        }            
    }
    return resources;
}
#endregion

#region Delete

/// <summary>
///     Deletes a <see cref="Resource" /> object from the database
/// </summary>
/// <param name="resources">The <see cref="List{Resource}" /> that should be deleted from the database</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
public void BulkDelete(List<Resource> resources, Guid correlationId)
{
    // A null or empty list returns without calling the procedure.
    if (resources != null && resources.Count() > 0)
    {
        // Create the dynamic parameters object used by Dapper.
        var p = new DynamicParameters();

        p.AddResourcesTable(resources, "data");

        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Execute it (delete Resources in database).
        Execute(p, "cnfg_Resources_BulkDelete");
    }
}

/// <summary>
///     Hard deletes Resources from the database. This is only done if the Resource is marked as deleted in the database
/// </summary>
/// <param name="resourceIds">The list of IDs of Resources that should be hard deleted</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
/// <returns>If any errors occured, the List&lt;HardDeleteRefusal&gt; of the Resource that could not be deleted</returns>
public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId)
{
    var p = new DynamicParameters();

    IdArrayTableType.AddIdTable(p, resourceIds, "resourceIds");
    p.Add("@domainUser", currentUser);
    p.Add("@correlationId", correlationId);

    using (var connection = CreateConnection())
    {
        // Resources that could not be hard deleted come back as refusal rows. An empty list means
        // none were refused.
        return Query<HardDeleteRefusal>(p, "cnfg_Resources_HardDelete", connection);
    }
}

#endregion

#region Update

/// <summary>
///     Updates a <see cref="Resource" /> object in the database.
/// </summary>
/// <param name="resource">The <see cref="Resource" /> that should be updates in database</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
/// <returns>
///     Updated <see cref="Resource" /> object.
/// </returns>
public Resource Update(Resource resource, Guid correlationId)
{
    // The helpers are built with the same connection string and user, so their calls join the
    // TransactionScope opened below.
    var autoHealings = new AutoHealings(connectionString, currentUser);
    var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);
    var articleData = new Articles(connectionString, currentUser);

    // Create the dynamic parameters object used by Dapper.
    var p = new DynamicParameters();

    // Add input parameters
    p.Add("@resourceId", resource.ResourceId);
    p.Add("@website", resource.WebSite);
    p.Add("@isDeleted", resource.IsDeleted);
    p.Add("@expectedOkStatusCode", resource.ExpectedOkStatusCode);
    p.Add("@expectedWarningStatusCode", resource.ExpectedWarningStatusCode);
    p.Add("@expectedErrorStatusCode", resource.ExpectedErrorStatusCode);
    p.Add("@expectedUnavailableStatusCode", resource.ExpectedUnavailableStatusCode);
    p.Add("@expectedOkStatusCodeComment", resource.ExpectedOkStatusCodeComment);
    p.Add("@expectedWarningStatusCodeComment", resource.ExpectedWarningStatusCodeComment);
    p.Add("@expectedErrorStatusCodeComment", resource.ExpectedErrorStatusCodeComment);
    p.Add("@expectedUnavailableStatusCodeComment", resource.ExpectedUnavailableStatusCodeComment);
    p.Add("@domainUser", currentUser);
    p.Add("@correlationId", correlationId);
    
    // Everything inside the scope runs as one ambient transaction. The helper objects use their
    // WithoutTransaction_ methods so they enlist in this scope instead of opening their own. If
    // any step throws before Complete, all deletes, updates and inserts roll back together.
    using (var scope = new TransactionScope(TransactionScopeOption.Required))
    {
        // Get the autoHealings currently stored for the resource
        var oldAutoHealings = autoHealings.SelectByResourceId(resource.ResourceId.Value);

        // Get the CustomMetaDatas currently stored for the resource
        var oldCustomMetaDatas = customMetaDatas.SelectByResourceId(resource.ResourceId.Value);

        // Delete autoHealings not used anymore in resource
        DeleteAutoHealingsInResource(resource, oldAutoHealings, correlationId);

        // Delete custom meta datas not used anymore
        if (resource.CustomMetaDatas != null)
        {
            customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(resource, oldCustomMetaDatas,
                correlationId);
        }

        // Update resource
        QueryMultiSelect<Resource>(p, "cnfg_Resources_Update", GetDataToFetch_Single(), r => r.ResourceId.Value);
        
        // Update or insert autoHealings
        InsertOrUpdateAutoHealingsInResource(resource, correlationId);

        // Update or insert CustomMetaDatas
        if (resource.CustomMetaDatas != null)
        {
            customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(resource,
                oldCustomMetaDatas, correlationId);
        }

        // Update articles
        articleData.LinkToResourcesCategoriesApplications(resource.Articles, resource.ResourceId.Value,
            resource.Category?.CategoryId,
            resource.Application?.ApplicationId, correlationId);

        // Without Complete, disposing the scope rolls back every change made above.
        scope.Complete();
    }

    // Reads the resource after the scope has committed, so the caller gets the state stored by the
    // database rather than the object that was passed in.
    return SelectById(resource.ResourceId.Value);
}

#endregion

#region Delete

/// <summary>
///     Deletes a <see cref="Resource" /> object from the database
/// </summary>
/// <param name="resourceId">The ID of the <see cref="Resource" /> that should be deleted from the database</param>
/// <param name="correlationId">The user correlation id to be used in the audit log</param>
public void Delete(int resourceId, Guid correlationId)
{
    // Create the dynamic parameters object used by Dapper.
    var p = new DynamicParameters();

    p.Add("@resourceId", resourceId);
    p.Add("@domainUser", currentUser);
    p.Add("@correlationId", correlationId);

    // Execute it (delete Resource in database).
    Execute(p, "cnfg_Resources_Delete");
}

#endregion


public List<ResourceStatus> SelectAllStatusByMessageViewId(int monitorViewId)
{
    // Create the Dapper Dynamic parameters. SP.
    var p = new DynamicParameters();

    // The input key for the SP.
    p.Add("@messageViewId", monitorViewId);

    using (var connection = CreateConnection())
    {
        // Mapped directly, with no multi-mapping, and buffered. ToList materialises the rows
        // before the connection is disposed.
        var items = connection.Query<ResourceStatus>("cnfg_Resources_Status_SelectByMessageViewId", p, null, true, null,
            CommandType.StoredProcedure);

        // Populate them first in .Net
        return items.ToList();
    }
}

#region Helper methods

/// <summary>
/// Merges the flat multi-mapped rows into one Resource per ResourceId. A new Resource starts only
/// when the ResourceId differs from the previous row, so the procedure must return all rows for a
/// resource next to each other. Rows for the same id that are not adjacent would produce duplicate
/// entries in the list.
/// </summary>
protected List<Resource> Query(DynamicParameters p, string procedureName)
{
    Resource current = null;
    var resources = new List<Resource>();

    // The call chain result.
    using (var connection = CreateConnection())
    {
        // Dapper splits every row at the MonitorAgentId, CategoryId and ApplicationId columns, in
        // that order. The procedure must select those columns in this sequence, each starting its
        // own object. A split column that is missing makes Dapper throw.
        connection.Query<Resource, MonitorAgent, Category, Application, Resource>(
            procedureName,
            (r, s, c, a) =>
            {
                // The first row of each resource becomes the instance kept in the list. Rows that
                // follow with the same id only contribute their joined MonitorAgent, Category and
                // Application, and a non-null value from a later row overwrites an earlier one.
                if (current == null || current.ResourceId != r.ResourceId)
                {
                    resources.Add(r);

                    //update current Resource to the one that is being built
                    current = r;
                }

                // Sub data
                if (s != null) current.MonitorAgent = s;
                if (c != null) current.Category = c;
                if (a != null) current.Application = a;

                // The value returned to Dapper is discarded. The result is the resources list
                // built by the closure.
                return current;
            },
            p,
            null,
            true,
            "MonitorAgentId,CategoryId,ApplicationId",
            null,
            CommandType.StoredProcedure);
    }

    return resources;
}

/// <summary>
/// Same adjacency-based merge as Query, but for ResourceExcluded rows. The procedure has to group
/// rows by ResourceId in the same way.
/// </summary>
private List<ResourceExcluded> Query_Excluded(DynamicParameters p, string procedureName)
{
    ResourceExcluded current = null;
    var resources = new List<ResourceExcluded>();

    // The call chain result.
    using (var connection = CreateConnection())
    {
        connection.Query<ResourceExcluded, MonitorAgent, Category, Application, ResourceExcluded>(
            procedureName,
            (r, ma, c, a) =>
            {
                if (current == null || current.ResourceId != r.ResourceId)
                {
                    resources.Add(r);

                    //update current Resource to the one that is being built
                    current = r;
                }

                // Sub data
                if (ma != null) current.MonitorAgent = ma;
                if (c != null) current.Category = c;
                if (a != null) current.Application = a;

                return current;
            },
            p,
            null,
            true,
            "MonitorAgentId,CategoryId,ApplicationId",
            null,
            CommandType.StoredProcedure);
    }

    return resources;
}

/// <summary>
///     Returns a list of <see cref="Resource" /> objects, each with its MonitorAgent, Category, Application and
///     AutoHealings, using a Dapper multi mapping query.
/// </summary>
/// <param name="p">the DynamicParamenters object to be passed to DAPPER</param>
/// <param name="procedureName">The name of the SP to be executed</param>
/// <returns>List of <see cref="Resource" /> objects</returns>
protected List<Resource> QueryWithAutoHealing(DynamicParameters p, string procedureName)
{
    // Like Query, but each row can also carry one AutoHealing. A resource with several
    // auto-healings arrives as several adjacent rows that differ only in the AutoHealing columns.
    Resource current = null;
    var resources = new List<Resource>();

    // The call chain result.
    using (var connection = CreateConnection())
    {
        connection.Query<Resource, MonitorAgent, Category, Application, AutoHealing, Resource>(
            procedureName,
            (r, ma, c, a, ah) =>
            {
                if (current == null || current.ResourceId != r.ResourceId)
                {
                    resources.Add(r);

                    //update current Resource to the one that is being built
                    current = r;
                    // The list is reset only when a new resource starts. Each later row for that
                    // resource appends to it, so three rows with the same ResourceId and three
                    // AutoHealingIds yield one Resource with three AutoHealings.
                    current.AutoHealings = new List<AutoHealing>();
                }

                // Sub data
                if (ma != null) current.MonitorAgent = ma;
                if (c != null) current.Category = c;
                if (a != null) current.Application = a;
                // A left-joined row with no auto-healing maps to null here. Such a resource ends
                // with an empty list rather than a null one.
                if (ah != null) current.AutoHealings.Add(ah);


                return current;
            },
            p,
            null,
            true,
            "MonitorAgentId,CategoryId,ApplicationId,AutoHealingId",
            null,
            CommandType.StoredProcedure);
    }

    return resources;
}

private List<QueryMultiSelectData<Resource>> _dataToFetch;

private List<QueryMultiSelectData<Resource>> _dataToFetch_withCustomMetaData;
private List<QueryMultiSelectData<Resource>> _dataToFetch_Single;

/// <summary>
///     Used by QueryMultiSelect method to determine how to split <see cref="Resource" /> SQL output into objects.
/// </summary>
/// <returns>List of <see cref="QueryMultiSelectData{Resource}" /></returns>
private List<QueryMultiSelectData<Resource>> GetDataToFetch(bool includeCustomMetaData = false)
{
    if (_dataToFetch == null)
    {
        _dataToFetch_withCustomMetaData =
            MakeReadMethods<Resource, MonitorAgent, Category, Application, AutoHealing>(null, null, null, null);
        // The fifth entry reads CustomMetaData. It is only useful for procedures that return that
        // extra result set after the four others.
        _dataToFetch_withCustomMetaData.Add(MakeReadMethod<Resource, CustomMetaData>(
            DefaultReadMethod_CustomMetaDataFilterResult<Resource>));

        // Take(4) keeps the MonitorAgent, Category, Application and AutoHealing readers and drops
        // the CustomMetaData reader. The two lists share the same reader instances, and the order
        // of result sets must match this order.
        _dataToFetch = _dataToFetch_withCustomMetaData
            .Take(4) // Without CustomMetaData
            .ToList();
    }

    // Passing true for a procedure that does not return the CustomMetaData result set, or false
    // for one that does, misaligns the result sets the readers consume.
    if (includeCustomMetaData)
    {
        return _dataToFetch_withCustomMetaData;
    }

    return _dataToFetch;
}


/// <summary>
///     Used by QueryMultiSelect method to determine how to split a single <see cref="Resource" /> SQL output into objects.
///     The list is built on the first call and reused afterwards.
/// </summary>
/// <returns>List of <see cref="QueryMultiSelectData{Resource}" /></returns>
private List<QueryMultiSelectData<Resource>> GetDataToFetch_Single()
{
    // Cached after the first build. Unlike GetDataToFetch, every reader here targets one parent
    // Resource, for the single-row lookups SelectById, SelectByName and Update.
    if (_dataToFetch_Single != null) return _dataToFetch_Single;

    _dataToFetch_Single = MakeReadMethods<Resource, MonitorAgent, Category, Application, AutoHealing, CustomMetaData>(
        DefaultReadMethod_Object_Single<Resource, MonitorAgent>,
        DefaultReadMethod_Object_Single<Resource, Category>,
        DefaultReadMethod_Object_Single<Resource, Application>,
        DefaultReadMethod_List_Single<Resource, AutoHealing>,
        DefaultReadMethod_CustomMetaDatasIn<Resource>);

    return _dataToFetch_Single;
}

/// <summary>
///     Deletes autoHealings in the database in a <see cref="Resource" /> if they are not included in the new list of
///     autoHealings
/// </summary>
/// <param name="resource">The <see cref="Resource" /> that should have autoHealings in it</param>
/// <param name="oldAutoHealings">The current list of autoHealings</param>
/// <param name="correlationId">Correlation id of the user to be used in the audit log</param>
private void DeleteAutoHealingsInResource(Resource resource, List<AutoHealing> oldAutoHealings, Guid correlationId)
{
    // The new list of autoHealings
    if (resource.AutoHealings == null) resource.AutoHealings = new List<AutoHealing>();

    // Get autoHealings not included in the new list of AutoHealings
    var autoHealingsToDelete = oldAutoHealings.Except(resource.AutoHealings,
        new AutoHealing_Id_Comparer()).ToList();

    var autoHealings = new AutoHealings(connectionString, currentUser);

    // Delete them
    foreach (var autoHealing in autoHealingsToDelete)
    {
        autoHealings.WithoutTransaction_Delete(autoHealing, correlationId);
    }
}

/// <summary>
///     Inserts or updates autoHealings in the database in a <see cref="Resource" />
/// </summary>
/// <param name="resource">The <see cref="Resource" /> holding the autoHealings</param>
/// <param name="correlationId">Correlation id of the user to be used in the audit log</param>
private void InsertOrUpdateAutoHealingsInResource(Resource resource, Guid correlationId)
{
    // With no auto-healings there is nothing to write. Removals were already handled by
    // DeleteAutoHealingsInResource.
    if (resource.AutoHealings == null || resource.AutoHealings.Count == 0)
    {
        return; // no autohealings to insert or update
    }

    var autoHealings = new AutoHealings(connectionString, currentUser);

    foreach (var autoHealing in resource.AutoHealings)
    {
        // An item with an id is treated as existing and updated. An item without one is inserted,
        // so a new auto-healing must leave AutoHealingId null.
        if (autoHealing.AutoHealingId.HasValue)
            autoHealings.WithoutTransaction_Update(autoHealing, correlationId);
        else
            autoHealings.WithoutTransaction_Insert(autoHealing, correlationId);
    }
}

#endregion


public List<Resource>
    GetSpecificallyIncludedResourcesByMonitorViewId(
        int monitorViewId) // get all Resources that match specific inclusion/exclusions set in the filter for the MonitorView
{
    // Create the Dapper Dynamic parameters. SP.
    var p = new DynamicParameters();

    // The input key for the SP.
    p.Add("@messageViewId", monitorViewId);

    // Uses the reader list without CustomMetaData.
    return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByMessageViewId",
        GetDataToFetch(), r => r.ResourceId.Value);
}

#region Preview methods

private void ParametersForPreview(DynamicParameters p, MonitorView monitorView, bool includeDeleted,
    string filter,
    List<MonitorStatusCode> statusCodes,
    List<AutoHealingState> autoHealingStates,
    List<CustomMetaDataFilter> customMetaDataFilters)
{
    // Each part of the monitor view's filter is sent only when that collection is non-null.
    if (monitorView.FilteredResources != null)
        ResourcesFilterArrayTableType.AddFilteredResources(p, monitorView.FilteredResources, "resourceFilters");

    // Every included resource must have a ResourceId, since .Value throws on null.
    if (monitorView.Resources != null)
        IdArrayTableType.AddIdTable(p, monitorView.Resources.Select(r => r.ResourceId.Value).ToList(),
            "includedResources");

    if (monitorView.ExcludedResources != null)
        IdArrayTableType.AddIdTable(p,
            monitorView.ExcludedResources.Select(r => ((Resource)r).ResourceId.Value).ToList(),
            "excludedResources");

    if (statusCodes != null)
        IdArrayTableType.AddIdTable(p, statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");

    if (autoHealingStates != null)
        IdArrayTableType.AddIdTable(p, autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");

    CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters, "customMetaDataFilters");
}

/// <summary>
///     Count all Resources for a MonitorView. The method will run query the same way as Resources_GetPreviewForMonitorView
///     answers.
///     But there will be no paging or ordering in this method, because it is not needed.
/// </summary>
/// <param name="monitorView">The filter to be used.</param>
/// <param name="includeDeleted">Include deleted Resources.</param>
/// <param name="filter">The filter entered in the user interface, corresponding to the input string (<c>foo</c>).</param>
/// <param name="statusCodes">List of filtered statuscodes to use in filter</param>
/// <param name="autoHealingStates">List of filtered autohealigtstates to use in filter</param>
/// <param name="customMetaDataFilters">List(Or)/Lists(And) of Lists(or) of filtered customMetaData operator and values to filter on</param>
/// <returns>Number of Resources that the passed filter included and Role matches</returns>
public int CountPreviewForMonitorView(MonitorView monitorView, bool includeDeleted, string filter,
    List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates,
    List<CustomMetaDataFilter> customMetaDataFilters)
{
    // The count variants use the count defaults and then add the same preview parameters as the
    // select, so the count and the page are computed from the same filter.
    var parameters = GetDefaultCountParameters(includeDeleted, filter);

    ParametersForPreview(parameters, monitorView, includeDeleted, filter, statusCodes, autoHealingStates,
        customMetaDataFilters);

    return Count(parameters, "cnfg_Resources_CountPreviewForMonitorView");
}

/// <summary>
///     Select all Resources for a MonitorView with filter. The method will run query the same way as
///     cnfg.Resources_SelectAll
///     but the row set that should be included will be manually built upon the MonitorViews filter.
/// </summary>
/// <param name="monitorView">The filter to be used.</param>
/// <param name="includeDeleted">Include deleted Resources.</param>
/// <param name="filter">The filter entered in the user interface, corresponding to the input string (<c>foo</c>).</param>
/// <param name="statusCodes">List of filtered statuscodes to use in filter</param>
/// <param name="autoHealingStates">List of filtered autohealigtstates to use in filter</param>
/// <param name="customMetaDataFilters">List(Or)/Lists(And) of Lists(or) of filtered customMetaData operator and values to filter on</param>
/// <param name="numberOfItems">No number of items to be returned.</param>
/// <param name="page">The page to be displayed.</param>
/// <param name="orderBy">How to sort the result.</param>
/// <returns>List of Resources.</returns>
public List<Resource> GetPreviewForMonitorView(MonitorView monitorView, bool includeDeleted, string filter,
    List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates,
    List<CustomMetaDataFilter> customMetaDataFilters,
    int numberOfItems, int page, string orderBy)
{
    var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

    ParametersForPreview(parameters, monitorView, includeDeleted, filter, statusCodes, autoHealingStates,
        customMetaDataFilters);

    // Uses the reader list with CustomMetaData, so this procedure must return that result set
    // last.
    var what = QueryMultiSelect<Resource>(parameters, "cnfg_Resources_GetPreviewForMonitorView",
        GetDataToFetch(true),
        r => r.ResourceId.Value);

    return what;
}


/// <summary>
///     Count all AutoHealings for a MonitorView. The method will run query the same way as
///     AutoHealings_GetPreviewForMonitorView
///     answers.
///     But there will be no paging or ordering in this method, because it is not needed.
/// </summary>
/// <param name="monitorView">The filter to be used.</param>
/// <param name="includeDeleted">Include deleted Resources.</param>
/// <param name="filter">The filter entered in the user interface, corresponding to the input string (<c>foo</c>).</param>
/// <param name="statusCodes">List of filtered statuscodes to use in filter</param>
/// <param name="autoHealingStates">List of filtered autohealigtstates to use in filter</param>
/// <param name="customMetaDataFilters">List(Or)/Lists(And) of Lists(or) of filtered customMetaData operator and values to filter on</param>
/// <returns>Number of Resources that the passed filter included and Role matches</returns>
public int CountAutoHealingsForPreviewMonitorView(MonitorView monitorView, bool includeDeleted, string filter,
    List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates,
    List<CustomMetaDataFilter> customMetaDataFilters)
{
    var parameters = GetDefaultCountParameters(includeDeleted, filter);

    ParametersForPreview(parameters, monitorView, includeDeleted, filter, statusCodes, autoHealingStates,
        customMetaDataFilters);

    // Counts auto-healings rather than resources, using the same preview filter parameters.
    return Count(parameters, "cnfg_AutoHealings_CountPreviewForMonitorView");
}

#endregion

#region StatusCodeMonitoring

public void SetStatusCodeAndLogTextByMonitorAgentId(int monitorAgentId, MonitorStatusCode statusCode,
    string logText, int errorCode, Guid correlationId) // sets the monitor status of the resource
{
    // Create the dynamic parameters object used by Dapper.  
    var p = new DynamicParameters();

    // Add input parameters
    p.Add("@monitorAgentId", monitorAgentId);
    // The status is sent as its int value.
    p.Add("@statusCode", (int)statusCode);
    p.Add("@logText", logText);
    p.Add("@errorCode", errorCode);
    p.Add("@correlationId", correlationId); 
    p.Add("@domainUser", currentUser);

    // Execute it
    Execute(p, "cnfg_Resources_SetStatusCodeAndLogTextByMonitorAgentId");
}

#endregion
}
