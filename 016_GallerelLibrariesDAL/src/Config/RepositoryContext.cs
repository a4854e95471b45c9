/*
 * Gathers item search candidates in one stored procedure call. The search scope becomes scalar
 * flags plus table-valued lists of words, config types, role ids and readable diagram set ids. The
 * procedure's rows are mapped to candidates, with tag rows and metadata rows attached through two
 * read methods and RowId passed as the candidate key.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class RepositoryContext : DataAccess
{
   public RepositoryContext(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    #region gallerel dataservice


    public List<ItemSearchCandidate> SelectSearchCandidates(ItemSearchScope scope)
    {
        // A null scope throws before any parameter is built.
        ArgumentNullException.ThrowIfNull(scope);

        // Set parameters
        DynamicParameters param = new();
        // Each list travels as a table-valued parameter named by the last argument, and the scalar
        // switches follow as plain parameters.
        StringArrayTableType.AddStringTable(param, scope.LikePatterns, "words");
        IntArrayTableType.AddIntTable(param, scope.ConfigTypes, "permittedConfigTypes");
        IdArrayTableType.AddIdTable(param, scope.RoleIds, "roleIds");
        param.Add("@searchNames", scope.SearchNames);
        param.Add("@searchDescriptions", scope.SearchDescriptions);
        param.Add("@searchTags", scope.SearchTags);
        param.Add("@searchMetadata", scope.SearchMetadata);
        param.Add("@includeDeleted", scope.IncludeDeleted);
        param.Add("@maxItems", scope.MaxItems);
        param.Add("@allResources", scope.AllResources);

        // Diagram sets the caller is permitted to read. Unset defaults to None.
        var diagramSetScope = scope.C4DiagramSets ?? C4DiagramSetScope.None;
        // Both the All flag and the id list are sent, so the procedure gets the flag alongside the
        // ids rather than one replacing the other.
        param.Add("@allC4DiagramSets", diagramSetScope.All);
        IdArrayTableType.AddIdTable(param, diagramSetScope.SetIds, "readableC4DiagramSetIds");

        param.Add("@returnTags", scope.ReturnTags);
        param.Add("@excludeDefaults", scope.ExcludeDefaults);

        // Query
        PropertyInfo[] properties = typeof(ItemSearchCandidate).GetProperties();
        // Each read method pairs a child row type with a column name and the candidate list
        // property it fills, Tags or MetadataValues. The property array is computed once and
        // shared by both.
        var queries = new List<QueryMultiSelectData<ItemSearchCandidate>>()
        {
            this.MakeReadMethod<ItemSearchCandidate, ContentSearchCandidateTag>(
                DefaultReadMethod_List<ItemSearchCandidate, ContentSearchCandidateTag>,
                "TagId",
                properties,
                "Tags"),
            this.MakeReadMethod<ItemSearchCandidate, ContentSearchCandidateMetadata>(
                DefaultReadMethod_List<ItemSearchCandidate, ContentSearchCandidateMetadata>,
                "CustomValueId",
                properties,
                "MetadataValues"),
        };

        return this.QueryMultiSelect(
            param,
            "cnfg_Items_SelectSearchCandidates",
            queries,
            c => c.RowId);
    }

    #endregion

/// <summary>
/// Search that passes permitted config types and role ids as table-valued parameters so the
/// procedure can filter by permission; paging is done server-side from numberOfItems and
/// page.
/// </summary>
public List<GallerelSearchResult> GallerelSearch(string filter, List<int> permittedConfigTypes, List<int> roleIds,
                                          int numberOfItems, int page)
{
    var p = new DynamicParameters();
    p.Add("@filter", filter);
    // Integer list and id list use different table-type helpers, matching the procedure's
    // declared parameter types.
    p.AddIntTable(permittedConfigTypes, "permittedConfigTypes");
    p.AddIdTable(roleIds, "roleIds");
    p.Add("@numberOfItems", numberOfItems);
    p.Add("@page", page);

    var items = QueryLight<GallerelSearchResult>(p, "cnfg_GallerelSearch");
    return items;
}
}
