/*
 * Holds the state and constructor for a relation-search helper built on FlowSearchHelper. On
 * construction it keeps the contracts flag, opens field and custom metadata contexts on the same
 * connection and user, and builds both relation structures from that flag. The constants name SQL
 * Server temporary tables used by the search; the '#' prefix makes each table local to its
 * connection session. The id-keyed dictionaries start empty and serve as lookups for field names
 * and metadata types.
 */
using Dapper;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using System.Collections.Immutable;

namespace Gallerel.Libraries.DAL.Helpers;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    #region Private variables
    /// <summary>
    /// Source and target map type pairs, built in the constructor from the contracts flag passed
    /// in.
    /// </summary>
    private ImmutableList<(MapType from, MapType to)> RelationStructure;
    /// <summary>
    /// Database relation list for each type pair, rebuilt by RefreshRelationStructure from the
    /// current UseContracts value.
    /// </summary>
    private Dictionary<(MapType sourceType, MapType targetType), DBRelationList> DBRelationStructure;
    private readonly List<string> _filterParameters = [];
    private readonly Dictionary<MapType, string> _selectionFilterClauses = [];
    private bool UseContracts;
    private bool _includeDeleted;
    private string _currentFilterAlias;
    private MapType? _currentFilterMapType;
    private readonly MapifyFields _repositoryMapifyFieldsContext;
    private readonly Dictionary<int, string> _mapifyFieldNamesById = [];
    private const string DiscoveredNodesTableName = "#DiscoveredNodes";
    private const string EligibleNodesTableName = "#EligibleNodes";
    private const string DiscoveredRelationsTableName = "#DiscoveredRelations";
    private const string FrontierTableName = "#Frontier";
    private const string NextFrontierTableName = "#NextFrontier";
    private const string SeenStatesTableName = "#SeenStates";
    private const string CandidateStatesTableName = "#CandidateStates";
    private const string PagedNodeCandidatesTableName = "#PagedNodeCandidates";
    private const string PagedNodesTableName = "#PagedNodes";
    private const string TotalEligibleNodeCountVariableName = "@TotalEligibleNodeCount";
    private int? _exactMatchMapifyFieldId;

    private const string AllMapItemsTableName = "#AllMapItems";
    private const string FilteredMapItemsTableName = "#FilteredMapItems";
    private const string RequestedMapItemsTableName = "#RequestedMapItems";
    private const string ResolvedMapItemsTableName = "#ResolvedMapItems";
    private const int SimplifiedDistanceRowCountCutoff = 256;

    #endregion Private variables

    #region Constructors and Destructors
    public RepositoryRelationsHelper(string connectionString, string currentUser, bool useContracts = false) : base(connectionString, currentUser)
    {
        UseContracts = useContracts;
        _repositoryMapifyFieldsContext = new MapifyFields(connectionString, currentUser);
        _repositoryCustomMetaDatasContext = new CustomMetaDatas(connectionString, currentUser);

        // Both structures are built from the same contracts flag, so the pair list and the
        // database relations agree on that setting.
        RefreshRelationStructure();
        RelationStructure = CreateRelationStructure(useContracts);
    }
    #endregion Constructors and Destructors


    /// <summary>
    /// Recreates the "DB" relation structure
    /// </summary>
    private void RefreshRelationStructure()
    {
        DBRelationStructure = CreateDBRelationStructure(UseContracts);
    }


    private const string EmptyOperatorName = "Empty";

    private const string NotEmptyOperatorName = "Not Empty";

    private readonly CustomMetaDatas _repositoryCustomMetaDatasContext;

    private readonly Dictionary<int, CustomMetaDataType?> _customMetaDataTypesById = [];
    #region Related
    private int? _tagsMapifyFieldId;
    /// <summary>
    /// Derived table of top-level articles (ParentId IS NULL), each paired with its own id as
    /// OtherArticleId and carrying IsDeleted; NOLOCK reads rows without waiting on locks held by
    /// other transactions.
    /// </summary>
    private const string ArticleTargetSourceSql = "(SELECT [ArticleId], [ArticleId] AS [OtherArticleId], [IsDeleted] FROM [Articles] WITH (NOLOCK) WHERE [ParentId] IS NULL)";
    #endregion Related
}
