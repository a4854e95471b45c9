using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Contracts;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.RelationsFlow.Generic;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Helpers;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    private ImmutableList<(MapType from, MapType to)> RelationStructure; // Pre-computed list of map type pairs that are valid relationships
    private Dictionary<(MapType from, MapType to), DBRelationList> DBRelationStructure; // Pre-computed DB relationship methods and tables used to fetch relationships between two map types
    private bool UseContracts;
    private bool _includeDeleted;

    private string? _currentFilterAlias;
    private MapType? _currentFilterMapType; // Track the map type for the current filter
    private readonly MapifyFields _repositoryMapifyFieldsContext;

    /// <summary>
    /// The '#' prefix makes these SQL Server local temporary tables, visible only to the connection
    /// that creates them, so the graph search must keep one connection open across all steps.
    /// </summary>
    private const string DiscoveredNodesTableName = "#DiscoveredNodes";
    private const string EligibleNodesTableName = "#EligibleNodes";
    private const string DiscoveredRelationsTableName = "#DiscoveredRelations";
    private const string FrontierTableName = "#Frontier";
    private const string NextFrontierTableName = "#NextFrontier";
    private const string SeenStatesTableName = "#SeenStates";
    private const string CandidateStatesTableName = "#CandidateStates";
    private const string PagedNodeCandidatesTableName = "#PagedNodeCandidates";
    private const string PagedNodesTableName = "#PagedNodes";
    /// <summary>
    /// The '@' prefix marks a T-SQL variable, so it is valid only within the batch that declares
    /// it.
    /// </summary>
    private const string TotalEligibleNodeCountVariableName = "@TotalEligibleNodeCount";

    private int? _exactMatchMapifyFieldId;
    private const string AllMapItemsTableName = "#AllMapItems";
    private const string FilteredMapItemsTableName = "#FilteredMapItems";
    private const string RequestedMapItemsTableName = "#RequestedMapItems";
    private const string ResolvedMapItemsTableName = "#ResolvedMapItems";
    /// <summary>
    /// Row count threshold compared against when choosing how distances are computed; 256 is the
    /// boundary.
    /// </summary>
    private const int SimplifiedDistanceRowCountCutoff = 256;
    /// <summary>
    /// Exposes each top-level article (no ParentId) as a relation target linked to itself, so
    /// articles can be joined like any other relationship table.
    /// </summary>
    private const string ArticleTargetSourceSql = "(SELECT [ArticleId], [ArticleId] AS [OtherArticleId], [IsDeleted] FROM [Articles] WITH (NOLOCK) WHERE [ParentId] IS NULL)";

    private readonly List<string> _filterParameters = [];
    private readonly Dictionary<MapType, string> _selectionFilterClauses = [];
    private readonly Dictionary<int, string> _mapifyFieldNamesById = [];
    // Local class to build relationships between MapTypes, and get DBRelationshipMethods and DBRelationshipTables to find the relationships in the DB
    private class DBRelationList
    {
        public List<DBRelationshipMethodAndTables> DBRelationshipMethods = [];
    }

    /// Constructs a repository relations helper for contract or repository-backed relationship exploration.
    /// <param name="connectionString">Database connection used for repository-backed filter metadata lookups.</param>
    /// <param name="currentUser">Current user identity used for audit context.</param>
    /// <param name="useContracts">When <see langword="true" />, the relation structures are built for contracts.</param>
    public RepositoryRelationsHelper(string connectionString, string currentUser, bool useContracts = false) : base(connectionString, currentUser)
    {
        this.UseContracts = useContracts;
        _repositoryMapifyFieldsContext = new MapifyFields(connectionString: connectionString, currentUser: currentUser);
        // Runs after UseContracts is assigned, because the DB structure it builds depends on that
        // flag; calling it first would build the repository version even for a contract helper.
        RefreshRelationStructure();

        // RelationStructure and DBRelationStructure are both keyed by map type pairs and built
        // from the same UseContracts value, so a pair found in one is expected to have matching
        // query methods in the other.
        RelationStructure = CreateRelationStructure(useContracts);
    }

    /// <summary>
    /// Rebuilds only the DB query structure from the current UseContracts value and leaves
    /// RelationStructure as it is.
    /// </summary>
    private void RefreshRelationStructure()
    {
        DBRelationStructure = CreateDBRelationStructure(UseContracts);
    }
}
