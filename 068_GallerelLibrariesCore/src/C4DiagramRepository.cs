/*
 * Serves C4 diagram configuration: most calls pass straight to DAL context objects, while the view
 * paths combine several of them. GetViewModeAsync loads a diagram, resolves its navigation links
 * and their target diagrams and sets, and gathers enrichments, article links, descriptions, domain
 * names, operational summaries and dynamic steps. It hands all of these to the static
 * BuildViewModeModel, which projects nodes, boundaries, connectors and grouped links without
 * touching the contexts. BuildDynamicLogViewPayload separately turns ordered log trace rows into a
 * synthetic dynamic diagram numbered from 1. Contexts are built from the connection string and
 * user or injected by constructors, and the matcher loader is created lazily.
 */
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.Exceptions;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Data access/service layer BLL for reading and writing C4 diagram, set, and link configuration data on top of the DAL context.
    /// </summary>
    public class C4DiagramRepository : Gallerel.Libraries.Core.Interfaces.BaseManager, Gallerel.Libraries.Core.Interfaces.IC4DiagramService, Gallerel.Libraries.Core.Interfaces.IC4NavigationSource
    {
        /// <summary>
        /// DAL contexts this class delegates to; every constructor assigns each one, either from
        /// its arguments or by creating it with the connection string and user. The domains,
        /// systems, articles and custom metadata contexts are used only by the view-mode path, for
        /// domain names, the scope system's icon and BizTalk article inference.
        /// </summary>
        private readonly Gallerel.Libraries.DAL.Config.C4Diagrams c4DiagramsContext;
        private readonly Gallerel.Libraries.DAL.Config.C4DiagramSets c4DiagramSetsContext;
        private readonly Gallerel.Libraries.DAL.Config.C4DiagramLinks c4DiagramLinksContext;
        private readonly Gallerel.Libraries.DAL.Config.C4NodeEnrichments c4NodeEnrichmentsContext;
        private readonly Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal c4OperationalSummaryContext;
        private readonly Gallerel.Libraries.DAL.Config.Domains c4DomainsContext;
        private readonly Gallerel.Libraries.DAL.Config.Systems c4SystemsContext;
        private readonly Gallerel.Libraries.DAL.Config.Articles articlesContext;
        private readonly Gallerel.Libraries.DAL.Config.CustomMetaDatas customMetaDatasContext;
        /// <summary>
        /// Backing field for TransportContractMatcherLoader; it stays null until the property is
        /// first read or set, so no TransportContractManager is built for calls that never resolve
        /// dynamic steps.
        /// </summary>
        private Func<IEnumerable<Gallerel.Libraries.Model.Config.Types.C4EntityReference>, Task<C4TransportContractMatcher>> _transportContractMatcherLoader;

        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramRepository"/> class.
        /// </summary>
        /// <param name="connectionString">The config database connection string.</param>
        /// <param name="currentUser">The user identifier used for auditing write operations.</param>
        public C4DiagramRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            // Each context receives the same connection string and user that are passed to the
            // base manager, so every read and write in this class goes through one configuration
            // and one user identity.
            c4DiagramsContext = new Gallerel.Libraries.DAL.Config.C4Diagrams(connectionString, currentUser);
            c4DiagramSetsContext = new Gallerel.Libraries.DAL.Config.C4DiagramSets(connectionString, currentUser);
            c4DiagramLinksContext = new Gallerel.Libraries.DAL.Config.C4DiagramLinks(connectionString, currentUser);
            c4NodeEnrichmentsContext = new Gallerel.Libraries.DAL.Config.C4NodeEnrichments(connectionString, currentUser);
            c4OperationalSummaryContext = new Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal(connectionString, currentUser);
            c4DomainsContext = new Gallerel.Libraries.DAL.Config.Domains(connectionString, currentUser);
            c4SystemsContext = new Gallerel.Libraries.DAL.Config.Systems(connectionString, currentUser);
            articlesContext = new Gallerel.Libraries.DAL.Config.Articles(connectionString, currentUser);
            customMetaDatasContext = new Gallerel.Libraries.DAL.Config.CustomMetaDatas(connectionString, currentUser);
        }

        /// <summary>
        /// Constructor for unit tests. Accepts pre-built DAL context instances.
        /// </summary>
        public C4DiagramRepository(string connectionString, string currentUser,
            Gallerel.Libraries.DAL.Config.C4Diagrams c4Diagrams,
            Gallerel.Libraries.DAL.Config.C4DiagramSets c4DiagramSets,
            Gallerel.Libraries.DAL.Config.C4DiagramLinks c4DiagramLinks,
            Gallerel.Libraries.DAL.Config.C4NodeEnrichments c4NodeEnrichments,
            Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal c4OperationalSummary,
            Gallerel.Libraries.DAL.Config.Domains domains = null,
            Gallerel.Libraries.DAL.Config.Systems systems = null,
            Gallerel.Libraries.DAL.Config.Articles articles = null,
            Gallerel.Libraries.DAL.Config.CustomMetaDatas customMetaDatas = null)
            : base(connectionString, currentUser)
        {
            // The first five contexts are taken exactly as passed, with no null check, so a caller
            // must supply every one it will exercise; the four optional ones below are created
            // fresh when null.
            c4DiagramsContext = c4Diagrams;
            c4DiagramSetsContext = c4DiagramSets;
            c4DiagramLinksContext = c4DiagramLinks;
            c4NodeEnrichmentsContext = c4NodeEnrichments;
            c4OperationalSummaryContext = c4OperationalSummary;
            c4DomainsContext = domains ?? new Gallerel.Libraries.DAL.Config.Domains(connectionString, currentUser);
            c4SystemsContext = systems ?? new Gallerel.Libraries.DAL.Config.Systems(connectionString, currentUser);
            articlesContext = articles ?? new Gallerel.Libraries.DAL.Config.Articles(connectionString, currentUser);
            customMetaDatasContext = customMetaDatas ?? new Gallerel.Libraries.DAL.Config.CustomMetaDatas(connectionString, currentUser);
        }

        /// <summary>
        /// Backwards-compatible constructor that creates a fresh enrichment context (and a fresh
        /// operational-summary context). Callers that supply only the diagrams, sets, and links
        /// contexts keep working.
        /// </summary>
        public C4DiagramRepository(string connectionString, string currentUser,
            Gallerel.Libraries.DAL.Config.C4Diagrams c4Diagrams,
            Gallerel.Libraries.DAL.Config.C4DiagramSets c4DiagramSets,
            Gallerel.Libraries.DAL.Config.C4DiagramLinks c4DiagramLinks)
            : this(connectionString, currentUser, c4Diagrams, c4DiagramSets, c4DiagramLinks,
                   new Gallerel.Libraries.DAL.Config.C4NodeEnrichments(connectionString, currentUser),
                   new Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal(connectionString, currentUser),
                   null, null, null, null)
        { }

        /// <summary>
        /// Backwards-compatible constructor with just the diagrams context. Creates default sets/links/enrichments contexts.
        /// </summary>
        public C4DiagramRepository(string connectionString, string currentUser, Gallerel.Libraries.DAL.Config.C4Diagrams c4Diagrams) : base(connectionString, currentUser)
        {
            // Only the diagrams context is injected; sets, links, enrichments, summaries and the
            // four lookup contexts are built here from the connection string, so view-mode and
            // link calls go through newly created contexts.
            c4DiagramsContext = c4Diagrams;
            c4DiagramSetsContext = new Gallerel.Libraries.DAL.Config.C4DiagramSets(connectionString, currentUser);
            c4DiagramLinksContext = new Gallerel.Libraries.DAL.Config.C4DiagramLinks(connectionString, currentUser);
            c4NodeEnrichmentsContext = new Gallerel.Libraries.DAL.Config.C4NodeEnrichments(connectionString, currentUser);
            c4OperationalSummaryContext = new Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal(connectionString, currentUser);
            c4DomainsContext = new Gallerel.Libraries.DAL.Config.Domains(connectionString, currentUser);
            c4SystemsContext = new Gallerel.Libraries.DAL.Config.Systems(connectionString, currentUser);
            articlesContext = new Gallerel.Libraries.DAL.Config.Articles(connectionString, currentUser);
            customMetaDatasContext = new Gallerel.Libraries.DAL.Config.CustomMetaDatas(connectionString, currentUser);
        }

        /// <summary>
        /// Backwards-compatible constructor with diagrams and links contexts.
        /// </summary>
        public C4DiagramRepository(string connectionString, string currentUser,
            Gallerel.Libraries.DAL.Config.C4Diagrams c4Diagrams,
            Gallerel.Libraries.DAL.Config.C4DiagramLinks c4DiagramLinks) : base(connectionString, currentUser)
        {
            // Same as the diagrams-only constructor except that the links context is injected,
            // which lets link and navigation reads use the supplied context while every other
            // context is created here.
            c4DiagramsContext = c4Diagrams;
            c4DiagramSetsContext = new Gallerel.Libraries.DAL.Config.C4DiagramSets(connectionString, currentUser);
            c4DiagramLinksContext = c4DiagramLinks;
            c4NodeEnrichmentsContext = new Gallerel.Libraries.DAL.Config.C4NodeEnrichments(connectionString, currentUser);
            c4OperationalSummaryContext = new Gallerel.Libraries.DAL.Config.C4OperationalSummaryDal(connectionString, currentUser);
            c4DomainsContext = new Gallerel.Libraries.DAL.Config.Domains(connectionString, currentUser);
            c4SystemsContext = new Gallerel.Libraries.DAL.Config.Systems(connectionString, currentUser);
            articlesContext = new Gallerel.Libraries.DAL.Config.Articles(connectionString, currentUser);
            customMetaDatasContext = new Gallerel.Libraries.DAL.Config.CustomMetaDatas(connectionString, currentUser);
        }

        // ──────────────────────────────────────────────
        // Diagram Operations
        // ──────────────────────────────────────────────

        /// <summary>The diagrams of a set (null: all) of one diagram type (null: any).</summary>
        public async Task<List<C4DiagramModel>> GetAllAsync(int? c4DiagramSetId, int? diagramType)
            => (await GetAllAsync(c4DiagramSetId: c4DiagramSetId)).Where(d => diagramType is null || (int)d.DiagramType == diagramType).ToList();

        /// <summary>Navigation links as a caller without restrictions sees them.</summary>
        public Task<List<C4DiagramLinkModel>> ResolveNavigationAsync(int c4DiagramId)
            => ResolveNavigationAsync(c4DiagramId, C4NavigationAccess.Unrestricted);

        /// <summary>
        /// Gets all C4 diagrams.
        /// </summary>
        public async Task<List<C4DiagramModel>> GetAllAsync(int? ownerId = null, bool? isShared = null, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Name", int? diagramState = null, int? level = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null, string generationSource = null)
        {
            // All filters and paging values go to the DAL unchanged, so the meaning of the -1
            // defaults for numberOfItems and page and of the Name ordering is decided there.
            return await c4DiagramsContext.SelectAllAsync(ownerId, isShared, numberOfItems, page, filter, orderBy, diagramState, level, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, generationSource);
        }

        /// <summary>
        /// Counts all C4 diagrams matching optional list filters.
        /// </summary>
        public async Task<int> CountAllAsync(string filter = "", int? diagramState = null, int? level = null, bool? isShared = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null, string generationSource = null)
        {
            // Takes the list filters without paging, ordering or owner, so a caller can pair a
            // paged GetAllAsync result with a total count over the same filters.
            return await c4DiagramsContext.CountAllAsync(filter, diagramState, level, isShared, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, generationSource);
        }

        /// <summary>
        /// Gets all C4 diagrams within a readable set of diagram-set identifiers. Empty input returns an empty list.
        /// </summary>
        public async Task<List<C4DiagramModel>> GetAllInSetsAsync(IReadOnlyCollection<int> readableSetIds, bool? isShared = null, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Name", int? diagramState = null, int? level = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null, string generationSource = null)
        {
            // The owner filter is always passed as null here; the readable set ids are the
            // restriction applied instead, alongside the usual list filters.
            return await c4DiagramsContext.SelectAllInSetsAsync(readableSetIds, ownerId: null, isShared, numberOfItems, page, filter, orderBy, diagramState, level, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, generationSource);
        }

        /// <summary>
        /// Counts all C4 diagrams within a readable set of diagram-set identifiers. Empty input returns <c>0</c>.
        /// </summary>
        public async Task<int> CountAllInSetsAsync(IReadOnlyCollection<int> readableSetIds, string filter = "", int? diagramState = null, int? level = null, bool? isShared = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null, string generationSource = null)
        {
            // Mirrors GetAllInSetsAsync without paging or ordering, giving a total that matches
            // the set-restricted list.
            return await c4DiagramsContext.CountAllInSetsAsync(readableSetIds, filter, diagramState, level, isShared, tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId, generationSource);
        }

        /// <summary>
        /// Indicates whether a diagram name is available within the optional target set.
        /// </summary>
        public virtual async Task<bool> IsNameAvailableAsync(string name, int? excludeId = null, int? c4DiagramSetId = null)
        {
            // The three arguments go unchanged to the DAL, which decides what counts as a clash;
            // the method is virtual, so a subclass can replace the check.
            return await c4DiagramsContext.IsNameAvailableAsync(name, excludeId, c4DiagramSetId);
        }

        /// <summary>
        /// Gets a single C4 diagram by ID.
        /// </summary>
        public async Task<C4DiagramModel> GetByIdAsync(int c4DiagramId)
        {
            // Returns the DAL result as is; other methods here treat a null result as a missing
            // diagram. No tags, links or enrichment are added on this path.
            return await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
        }

        /// <summary>
        /// Copies a diagram under a new name with its boundaries, nodes, connectors and links (ids
        /// remapped to the copies) in one transaction; a null state keeps the source's state.
        /// </summary>
        public async Task<C4DiagramModel> CloneAsync(string name, int c4DiagramId, C4DiagramState? cloneC4DiagramState, Guid correlationId)
        {
            var source = await GetByIdAsync(c4DiagramId) ?? throw new ArgumentException($"C4 diagram {c4DiagramId} does not exist.", nameof(c4DiagramId));
            var boundaries = new C4DiagramBoundaries(_connectionString, _currentUser);
            var nodes = new C4DiagramNodes(_connectionString, _currentUser);
            int cloneId;
            using (var tx = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
            {
                var links = source.Links;
                var copy = source;
                copy.Name = name;
                copy.DiagramState = cloneC4DiagramState ?? source.DiagramState;
                copy.ClonedFromC4DiagramId = c4DiagramId;
                // The copy is not the generated diagram, so it does not take over its generation key.
                copy.GenerationKey = null;
                copy.IsGenerated = false;
                cloneId = (await c4DiagramsContext.InsertAsync(copy, correlationId)).C4DiagramId;

                // The source was read for this call only, so its children are re-pointed and inserted as they are.
                var boundaryIdMap = new Dictionary<int, int>();
                foreach (var boundary in source.Boundaries)
                {
                    var oldId = boundary.C4DiagramBoundaryId;
                    boundary.C4DiagramId = cloneId;
                    if (boundary.ParentC4DiagramBoundaryId is int parent && boundaryIdMap.TryGetValue(parent, out var newParent))
                        boundary.ParentC4DiagramBoundaryId = newParent;
                    boundaryIdMap[oldId] = await boundaries.InsertAsync(boundary, correlationId);
                }

                var nodeIdMap = new Dictionary<int, int>();
                foreach (var node in source.Nodes)
                {
                    var oldId = node.C4DiagramNodeId;
                    node.C4DiagramId = cloneId;
                    if (node.C4DiagramBoundaryId is int boundaryId && boundaryIdMap.TryGetValue(boundaryId, out var newBoundary))
                        node.C4DiagramBoundaryId = newBoundary;
                    nodeIdMap[oldId] = await nodes.InsertAsync(node, correlationId);
                }

                foreach (var connector in source.Connectors)
                {
                    connector.C4DiagramId = cloneId;
                    connector.SourceC4DiagramNodeId = nodeIdMap.GetValueOrDefault(connector.SourceC4DiagramNodeId, connector.SourceC4DiagramNodeId);
                    connector.TargetC4DiagramNodeId = nodeIdMap.GetValueOrDefault(connector.TargetC4DiagramNodeId, connector.TargetC4DiagramNodeId);
                    await InsertConnectorAsync(connector, correlationId);
                }

                foreach (var link in C4ManualLinks.CopyForClone(links, c4DiagramId, cloneId, nodeIdMap, boundaryIdMap))
                    await CreateLinkAsync(link, correlationId);

                tx.Complete();
            }

            return await GetByIdAsync(cloneId);
        }

        /// <summary>
        /// Resolves the diagram with the generation key inside the set.
        /// Returns <c>null</c> when no diagram in the set has that key.
        /// </summary>
        public virtual async Task<C4DiagramModel> GetByGenerationKeyAsync(int setId, string generationKey)
        {
            // Virtual, so a subclass can supply its own lookup; both the set id and the key go to
            // the DAL unchanged.
            return await c4DiagramsContext.SelectByGenerationKeyAsync(setId, generationKey);
        }

        /// <summary>
        /// Inserts a new C4 diagram.
        /// </summary>
        public async Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId)
        {
            // Attachment files in the diagram's custom metadata are compressed before saving; the
            // call returns nothing, so it acts on the passed list and the DAL receives the
            // compressed form.
            CustomValuesExtension.CompressUploadedAttachmentFiles(diagram.CustomMetaDatas);
            return await c4DiagramsContext.InsertAsync(diagram, correlationId);
        }

        /// <summary>
        /// Updates an existing C4 diagram.
        /// </summary>
        public async Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId)
        {
            // Same compression as InsertAsync, so attachments uploaded during an edit are stored
            // the same way as on creation.
            CustomValuesExtension.CompressUploadedAttachmentFiles(diagram.CustomMetaDatas);
            return await c4DiagramsContext.UpdateAsync(diagram, correlationId);
        }

        /// <summary>
        /// Deletes a C4 diagram.
        /// </summary>
        public async Task DeleteAsync(int c4DiagramId, Guid correlationId)
        {
            // Diagram deletion is the only write in this class wrapped in DeadlockRetryPolicy and
            // an explicit transaction; each attempt runs the delete inside a fresh scope from
            // CreateReadCommittedAsyncFlow.
            await DeadlockRetryPolicy.Instance.ExecuteAsync(async () =>
            {
                using (var scope = TransactionScopeFactory.CreateReadCommittedAsyncFlow())
                {
                    await c4DiagramsContext.DeleteAsync(c4DiagramId, correlationId);
                    // Complete is reached only if the delete returned without throwing; if it
                    // throws, the scope is disposed uncompleted, its work rolls back, and the
                    // retry policy decides whether to run the whole block again.
                    scope.Complete();
                }
            });
        }

        /// <summary>
        /// Promotes a new/draft diagram to active.
        /// </summary>
        public async Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId)
        {
            return await c4DiagramsContext.PromoteAsync(c4DiagramId, correlationId);
        }

        /// <summary>
        /// Gets the end-user-focused view-only model for a single diagram, including config-backed derived summaries for nodes,
        /// boundaries, and grouped links.
        /// </summary>
        public async Task<C4DiagramViewModeModel> GetViewModeAsync(int c4DiagramId, bool useContracts = false, List<int> allowedResourceIds = null, C4NavigationAccess navigationAccess = null)
        {
            // The diagram is loaded first, and null is returned when it is missing, before any
            // other store is queried.
            C4DiagramModel diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
            if (diagram == null) return null;

            // A null access means no navigation restriction; the same resolved value gates both
            // link resolution and the CanViewRepositoryItem flags built later.
            var access = navigationAccess ?? C4NavigationAccess.Unrestricted;

            List<Tag> diagramTags = await c4DiagramsContext.GetTagsByC4DiagramIdAsync(c4DiagramId);
            // Tags are loaded separately and stored on the diagram because BuildViewModeModel
            // reads diagram.Tags.Count and the tag list for its enrichment summary, which would
            // fail on a null list.
            diagram.Tags = diagramTags ?? new List<Tag>();

            // Must run before BuildViewModeModel: the scope system's icon fields are copied onto
            // the scope boundary of this loaded diagram object, and the boundary projection later
            // reads them from there.
            var scopeSystem = LoadScopeSystem(diagram);
            ProjectScopeSystemBoundaryIcon(diagram, scopeSystem);

            C4DiagramSetModel diagramSet = null;
            // A set id of 0 or below means no set; diagramSet then stays null and the view model's
            // set metadata carries only the raw id.
            if (diagram.C4DiagramSetId > 0)
            {
                diagramSet = await c4DiagramSetsContext.SelectByIdAsync(diagram.C4DiagramSetId);
            }

            (List<C4DiagramLinkModel> links, Dictionary<int, C4DiagramModel> targetDiagramCache)
                = await ResolveNavigationCoreAsync(diagram, access);

            // Resolve target set metadata for grouped links
            var targetSetCache = new Dictionary<int, C4DiagramSetModel>();
            // Collects the distinct set ids of all navigation targets so each set is fetched once;
            // the diagram's own set is reused when it matches, and sets that fail to load are left
            // out, so grouped links to them show no set name.
            var neededSetIds = targetDiagramCache.Values.Select(d => d.C4DiagramSetId).Where(sid => sid > 0).Distinct().ToList();
            foreach (var setId in neededSetIds)
            {
                if (!targetSetCache.ContainsKey(setId))
                {
                    if (diagramSet != null && diagramSet.C4DiagramSetId == setId)
                        targetSetCache[setId] = diagramSet;
                    else
                    {
                        var resolved = await c4DiagramSetsContext.SelectByIdAsync(setId);
                        if (resolved != null) targetSetCache[setId] = resolved;
                    }
                }
            }

            // Collect repository entity IDs from nodes for enrichment and operational summary
            var systemIds = diagram.Nodes.Where(n => n.RepositoryEntityType == C4NodeEntityType.System && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();
            // Ids are split by entity type and deduplicated, so an entity placed twice on the
            // diagram is enriched and summarised once; both nodes later read the same entry by
            // key.
            var serviceIds = diagram.Nodes.Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();
            var contractIds = diagram.Nodes.Where(n => n.RepositoryEntityType == C4NodeEntityType.TransportContract && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();

            // Load enrichments from DAL
            var nodeEnrichments = await c4NodeEnrichmentsContext.LoadAsync(systemIds, serviceIds, contractIds);

            // Load per-node C4 article links
            var nodeIds = diagram.Nodes.Select(n => n.C4DiagramNodeId).ToList();
            // Stored article links are loaded per diagram node id, so two nodes bound to the same
            // entity can carry different stored links, while the inferred links loaded next are
            // keyed by entity and shared.
            var nodeArticleLinks = await c4NodeEnrichmentsContext.LoadArticleLinksAsync(nodeIds);

            // Load inferred documentation links for the nodes' repository entities
            var inferredArticleLinks = await c4NodeEnrichmentsContext.LoadInferredArticleLinksAsync(NodeEntityBindings(diagram));

            // Load BizTalk-specific inferred documentation links
            var bizTalkInferredArticleLinks = LoadBizTalkInferredArticleLinks(diagram);

            // Load per-entity descriptions
            Dictionary<(C4NodeEntityType, int), string> entityDescriptionLookup = null;
            // The description query is skipped when no node has a system, service or contract
            // binding; the null lookup then makes every node's EntityDescription null.
            if (systemIds.Count > 0 || serviceIds.Count > 0 || contractIds.Count > 0)
            {
                entityDescriptionLookup = await c4NodeEnrichmentsContext.LoadEntityDescriptionsAsync(systemIds, serviceIds, contractIds);
            }

            // Collect domain IDs from boundaries for operational summary
            var domainIds = diagram.Boundaries.Where(b => b.DomainId.HasValue)
                .Select(b => b.DomainId!.Value).Distinct().ToList();

            // Load operational summaries from DAL
            var operationalSummaries = await c4OperationalSummaryContext.LoadAsync(systemIds, serviceIds, domainIds, useContracts, contractIds, allowedResourceIds);

            // Load domain names for boundaries
            Dictionary<int, string> domainNameLookup = null;
            Dictionary<int, string> domainDescriptionLookup = null;
            // Domain names and descriptions come only from boundaries with a DomainId; both
            // lookups keep rows with a DomainId, and ToDictionary throws if two returned rows
            // share one.
            if (domainIds.Count > 0)
            {
                var domains = c4DomainsContext.SelectLightByDomainIds(domainIds, false);
                domainNameLookup = domains.Where(d => d.DomainId.HasValue).ToDictionary(d => d.DomainId!.Value, d => d.Name);
                domainDescriptionLookup = domains.Where(d => d.DomainId.HasValue).ToDictionary(d => d.DomainId!.Value, d => d.Description);
            }

            // Dynamic steps are resolved through the matcher loader property, so whoever set that
            // property controls which transport matcher is built here; the results are later keyed
            // by connector id.
            var dynamicSteps = await C4DynamicStepResolver.ResolveAsync(diagram, TransportContractMatcherLoader);

            // Every lookup is passed even when empty or null; BuildViewModeModel treats a null
            // lookup as having no data for any node or boundary.
            return BuildViewModeModel(diagram, links, diagramSet, targetDiagramCache, targetSetCache, nodeEnrichments, operationalSummaries, nodeArticleLinks, domainNameLookup, domainDescriptionLookup, entityDescriptionLookup, inferredArticleLinks, bizTalkInferredArticleLinks, access, dynamicSteps);
        }

        /// <summary>
        /// Loads a configured C4 transport matcher. Tests can replace this without changing diagram
        /// read behavior; production uses the existing transport contract data.
        /// </summary>
        public Func<IEnumerable<Gallerel.Libraries.Model.Config.Types.C4EntityReference>, Task<C4TransportContractMatcher>> TransportContractMatcherLoader
        {
            get
            {
                // The ??= caches the lambda, not a matcher: each call of the loader builds a new
                // TransportContractManager with the base manager's connection string and user and
                // asks it for a matcher for the given ends.
                return _transportContractMatcherLoader ??= ends =>
                    new TransportContractManager(_connectionString, _currentUser).GetC4MatcherAsync(ends);
            }
            // Setting null restores the default behaviour, since the getter rebuilds the default
            // lambda whenever the field is null.
            set => _transportContractMatcherLoader = value;
        }

        /// <summary>
        /// Resolves the navigation links shown for a diagram, each gated by <see cref="C4NavigationAccess"/>.
        /// Returns <c>null</c> when the diagram does not exist.
        /// </summary>
        public async Task<List<C4DiagramLinkModel>> ResolveNavigationAsync(int c4DiagramId, C4NavigationAccess access)
        {
            // Runs the same navigation resolution as GetViewModeAsync but discards the target
            // cache that the view path keeps for grouped links and drill-through.
            var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
            if (diagram == null) return null;
            var (links, _) = await ResolveNavigationCoreAsync(diagram, access);
            return links;
        }

        private async Task<(List<C4DiagramLinkModel> links, Dictionary<int, C4DiagramModel> targetDiagramCache)> ResolveNavigationCoreAsync(C4DiagramModel diagram, C4NavigationAccess access)
        {
            // targets maps diagram id to diagram for every candidate destination: the other
            // diagrams in the same set plus any diagram a stored link points at. The source
            // diagram itself is excluded from the set pass.
            var targets = new Dictionary<int, C4DiagramModel>();

            var diagramsInSet = new List<C4DiagramModel>();
            var facts = new C4SetNavigationFacts();
            if (diagram.C4DiagramSetId > 0)
            {
                // Set members and set-wide navigation facts are fetched only when the diagram
                // belongs to a set; otherwise the resolver receives an empty list and default
                // facts.
                diagramsInSet = await c4DiagramsContext.SelectAllAsync(c4DiagramSetId: diagram.C4DiagramSetId);
                facts = await c4DiagramsContext.SelectNavigationFactsBySetAsync(diagram.C4DiagramSetId);
                foreach (var d in diagramsInSet.Where(d => d.C4DiagramId != diagram.C4DiagramId))
                    targets[d.C4DiagramId] = d;
            }

            // Stored links may point to diagrams outside the set; resolve any target diagram not already known.
            var storedLinks = await c4DiagramLinksContext.SelectBySourceDiagramIdAsync(diagram.C4DiagramId);
            // Targets outside the set are fetched one by one; a target that does not load stays
            // absent from the map, which later lets ClassifyLinkStatic mark that link Stale with
            // TargetDeleted.
            foreach (var targetId in storedLinks.Select(l => l.TargetC4DiagramId).Distinct())
            {
                if (!targets.ContainsKey(targetId))
                {
                    var t = await c4DiagramsContext.SelectByIdAsync(targetId);
                    if (t != null) targets[targetId] = t;
                }
            }

            // C4NavigationResolver decides which links appear and applies the access rules; the
            // targets map is returned too, so callers can read target names, sets and nodes
            // without another query.
            var links = C4NavigationResolver.Resolve(new C4NavigationInput { Source = diagram, SetDiagrams = diagramsInSet, Facts = facts, StoredLinks = storedLinks, StoredLinkTargets = targets, Access = access });
            return (links, targets);
        }

        private Dictionary<int, List<C4NodeArticleLinkModel>> LoadBizTalkInferredArticleLinks(C4DiagramModel diagram)
        {
            // Diagrams without BizTalk nodes get an empty map before any metadata or article query
            // runs.
            if (!BizTalkArticleNodeInference.HasBizTalkNodes(diagram))
            {
                return new Dictionary<int, List<C4NodeArticleLinkModel>>();
            }
            try
            {
                // The environment is derived from the diagram and its custom metadata; with no
                // environment there is nothing to match, so an empty map is returned.
                var metaData = customMetaDatasContext.SelectByC4DiagramId(diagram.C4DiagramId) ?? new List<CustomMetaData>();
                var environment = BizTalkArticleNodeInference.EnvironmentOf(diagram, metaData);
                if (string.IsNullOrEmpty(environment))
                {
                    return new Dictionary<int, List<C4NodeArticleLinkModel>>();
                }
                // Articles are selected by a BizTalk generation-key prefix built from the
                // environment, and the inference maps the matching ones to node ids.
                var articles = articlesContext.SelectByGenerationKeyPrefix("BizTalk", BizTalkGenerationKeys.EnvironmentPrefix(environment))
                    ?? new List<Article>();
                return BizTalkArticleNodeInference.Infer(diagram, environment, articles);
            }
            catch (Exception)
            {
                // Any exception while inferring yields an empty map, so the view model still
                // builds with stored and entity-inferred article links only.
                return new Dictionary<int, List<C4NodeArticleLinkModel>>();
            }
        }

        /// <summary>
        /// The diagram's distinct concrete repository entity bindings.
        /// </summary>
        public static List<(C4NodeEntityType EntityType, int EntityId)> NodeEntityBindings(C4DiagramModel diagram) => diagram.Nodes
            .Where(n => n.RepositoryEntityType != C4NodeEntityType.Unknown && n.RepositoryEntityId.HasValue)
            .Select(n => (n.RepositoryEntityType, n.RepositoryEntityId!.Value))
            .Distinct()
            .ToList();

        /// <summary>
        /// Combines stored and inferred article links for one node into one list with a single
        /// entry per article. Inferred links are copied with id 0, this node's id and origin
        /// Inferred, and get a default reason naming the node's entity type when their own is
        /// blank. Null inputs count as empty. The result is ordered by origin, then by title
        /// ignoring case.
        /// </summary>
        public static List<C4NodeArticleLinkModel> MergeNodeArticleLinks(C4DiagramNodeModel node, IEnumerable<C4NodeArticleLinkModel> stored, IEnumerable<C4NodeArticleLinkModel> inferred)
        {
            var merged = new List<C4NodeArticleLinkModel>(stored ?? Array.Empty<C4NodeArticleLinkModel>());
            foreach (var link in inferred ?? Array.Empty<C4NodeArticleLinkModel>())
            {
                merged.Add(new C4NodeArticleLinkModel
                {
                    C4DiagramNodeArticleId = 0,
                    C4DiagramNodeId = node.C4DiagramNodeId,
                    ArticleId = link.ArticleId,
                    ArticleTitle = link.ArticleTitle,
                    ContentType = link.ContentType,
                    LinkOrigin = C4LinkOriginType.Inferred,
                    InferredReason = string.IsNullOrWhiteSpace(link.InferredReason)
                        ? $"documents the same {C4NodeEntityTypeLabel(node.RepositoryEntityType)}"
                        : link.InferredReason
                });
            }

            // Example: a stored and an inferred link for article 42 form one group; the one whose
            // LinkOrigin has the smaller numeric value is kept, and if both share an origin the
            // inferred copy with id 0 beats a stored link with a positive id.
            return merged
                .GroupBy(link => link.ArticleId)
                .Select(group => group.OrderBy(link => (int)link.LinkOrigin).ThenBy(link => link.C4DiagramNodeArticleId).First())
                .OrderBy(link => (int)link.LinkOrigin)
                .ThenBy(link => link.ArticleTitle, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Supplies the noun in the default inferred reason; Unknown gives "documents the same
        /// entity", and other types use C4ModelRules.EntityTypeName.
        /// </summary>
        private static string C4NodeEntityTypeLabel(C4NodeEntityType entityType)
        {
            if (entityType == C4NodeEntityType.Unknown) return "entity";
            return C4ModelRules.EntityTypeName(entityType);
        }

        /// <summary>
        /// Projects already-loaded data into the view model. Being static, it cannot reach the DAL
        /// contexts and works only from its arguments and static helpers. Any optional lookup may
        /// be null, which leaves the matching fields empty or null. Enrichments, summaries,
        /// descriptions and inferred links are keyed by entity type and id, stored and BizTalk
        /// article links by node id, domain values by domain id, and dynamic steps by connector id.
        /// </summary>
        public static C4DiagramViewModeModel BuildViewModeModel(
            C4DiagramModel diagram,
            List<C4DiagramLinkModel> links,
            C4DiagramSetModel diagramSet,
            Dictionary<int, C4DiagramModel> targetDiagramCache,
            Dictionary<int, C4DiagramSetModel> targetSetCache,
            Dictionary<(C4NodeEntityType EntityType, int EntityId), C4ViewModeNodeEnrichmentModel> nodeEnrichments = null,
            C4OperationalSummaryResult operationalSummaries = null,
            Dictionary<int, List<C4NodeArticleLinkModel>> nodeArticleLinks = null,
            Dictionary<int, string> domainNameLookup = null,
            Dictionary<int, string> domainDescriptionLookup = null,
            Dictionary<(C4NodeEntityType EntityType, int EntityId), string> entityDescriptionLookup = null,
            Dictionary<(C4NodeEntityType EntityType, int EntityId), List<C4NodeArticleLinkModel>> inferredArticleLinks = null,
            Dictionary<int, List<C4NodeArticleLinkModel>> bizTalkInferredArticleLinks = null,
            C4NavigationAccess access = null,
            IReadOnlyList<C4DynamicStepResolution> dynamicSteps = null)
        {
            var navigationAccess = access ?? C4NavigationAccess.Unrestricted;
            // ToDictionary allows at most one step per connector id and throws on a duplicate; a
            // null list gives an empty lookup and an issue count of zero.
            var dynamicStepLookup = (dynamicSteps ?? Array.Empty<C4DynamicStepResolution>()).ToDictionary(step => step.C4DiagramConnectorId);
            var groupedLinks = BuildGroupedLinks(diagram, links, targetDiagramCache, targetSetCache);

            var viewModel = new C4DiagramViewModeModel
            {
                C4DiagramId = diagram.C4DiagramId,
                Name = diagram.Name,
                Description = diagram.Description,
                DiagramType = diagram.DiagramType,
                DiagramState = diagram.DiagramState,
                IsShared = diagram.IsShared,
                WebSite = diagram.WebSite,
                Created = diagram.Created,
                Changed = diagram.Changed,
                ScopeEntityType = diagram.ScopeEntityType,
                ScopeEntityId = diagram.ScopeEntityId,
                ScopeEntityName = diagram.ScopeEntityName,
                SubjectEntityType = diagram.SubjectEntityType,
                SubjectEntityId = diagram.SubjectEntityId,
                SubjectEntityName = diagram.SubjectEntityName,
                SetMetadata = diagramSet == null
                    ? new C4ViewModeSetMetadataModel { C4DiagramSetId = diagram.C4DiagramSetId }
                    : new C4ViewModeSetMetadataModel
                    {
                        C4DiagramSetId = diagramSet.C4DiagramSetId,
                        Name = diagramSet.Name,
                        Description = diagramSet.Description,
                    },
                Nodes = diagram.Nodes.Select(n =>
                {
                    // Stored links for this node, or an empty list when none were loaded for its
                    // id.
                    var nodeLinks = nodeArticleLinks != null && nodeArticleLinks.TryGetValue(n.C4DiagramNodeId, out var links)
                        ? links
                        : new List<C4NodeArticleLinkModel>();

                    // Entity-inferred links apply only to nodes bound to a concrete entity;
                    // BizTalk links, keyed by node id, are appended to them, so both kinds pass
                    // through the merge together.
                    var inferredLinks = inferredArticleLinks != null && n.RepositoryEntityType != C4NodeEntityType.Unknown && n.RepositoryEntityId.HasValue
                        && inferredArticleLinks.TryGetValue((n.RepositoryEntityType, n.RepositoryEntityId.Value), out var loadedInferredLinks)
                        ? loadedInferredLinks
                        : null;

                    if (bizTalkInferredArticleLinks != null && bizTalkInferredArticleLinks.TryGetValue(n.C4DiagramNodeId, out var btsLinks))
                    {
                        inferredLinks = (inferredLinks ?? new List<C4NodeArticleLinkModel>()).Concat(btsLinks).ToList();
                    }

                    var articleLinks = MergeNodeArticleLinks(n, nodeLinks, inferredLinks);

                    // Every node gets an enrichment object carrying its merged article links; the
                    // entity data below replaces it only when the lookup has an entry, and that
                    // replacement copies the same links.
                    var enrichment = new C4ViewModeNodeEnrichmentModel { ArticleLinks = articleLinks };

                    if (nodeEnrichments != null && n.RepositoryEntityType != C4NodeEntityType.Unknown && n.RepositoryEntityId.HasValue)
                    {
                        var key = (n.RepositoryEntityType, n.RepositoryEntityId.Value);
                        if (nodeEnrichments.TryGetValue(key, out var enrichmentData))
                        {
                            enrichment = new C4ViewModeNodeEnrichmentModel
                            {
                                TagCount = enrichmentData.TagCount,
                                CustomMetaDataCount = enrichmentData.CustomMetaDataCount,
                                ExternalUrl = enrichmentData.ExternalUrl,
                                HasRemoteActions = enrichmentData.HasRemoteActions,
                                ArticleTags = enrichmentData.ArticleTags,
                                ArticleLinks = articleLinks
                            };
                        }
                    }

                    C4OperationalSummaryBase operationalSummary = null;
                    // Operational summaries use the same entity key; nodes without a binding or
                    // without an entry keep a null summary.
                    if (operationalSummaries != null && n.RepositoryEntityType != C4NodeEntityType.Unknown && n.RepositoryEntityId.HasValue)
                    {
                        var key = (n.RepositoryEntityType, n.RepositoryEntityId.Value);
                        if (operationalSummaries.NodeSummaries.TryGetValue(key, out var summary))
                            operationalSummary = summary;
                    }

                    // For unbound nodes the key is default, but the guard below repeats the
                    // binding check before TryGetValue, so the default key is never looked up.
                    var descriptionKey = n.RepositoryEntityType != C4NodeEntityType.Unknown && n.RepositoryEntityId.HasValue
                        ? (n.RepositoryEntityType, n.RepositoryEntityId.Value)
                        : default;
                    string entityDescription = entityDescriptionLookup != null
                            && n.RepositoryEntityType != C4NodeEntityType.Unknown
                            && n.RepositoryEntityId.HasValue
                            && entityDescriptionLookup.TryGetValue(descriptionKey, out var desc)
                        ? desc
                        : null;

                    // CanViewRepositoryItem is computed per node from the resolved access rather
                    // than taken from the stored diagram.
                    return new C4ViewModeNodeModel
                    {
                        C4DiagramNodeId = n.C4DiagramNodeId,
                        C4DiagramBoundaryId = n.C4DiagramBoundaryId,
                        Alias = n.Alias,
                        DisplayName = n.DisplayName,
                        C4ElementKind = n.C4ElementKind,
                        RepositoryEntityType = n.RepositoryEntityType,
                        RepositoryEntityId = n.RepositoryEntityId,
                        Technology = n.Technology,
                        IsTechnologyOverridden = n.IsTechnologyOverridden,
                        Description = n.Description,
                        EntityDescription = entityDescription,
                        X = n.X,
                        Y = n.Y,
                        Width = n.Width,
                        Height = n.Height,
                        C4ComponentTypeId = n.C4ComponentTypeId,
                        IsComponentTypeOverridden = n.IsComponentTypeOverridden,
                        ComponentTypeName = n.ComponentTypeName,
                        ComponentTypeDescription = n.ComponentTypeDescription,
                        ComponentTypeCategory = n.ComponentTypeCategory,
                        ComponentTypeIconSource = n.ComponentTypeIconSource,
                        ComponentTypeIconReference = n.ComponentTypeIconReference,
                        EntityName = n.EntityName,
                        ResolvedTechnology = n.ResolvedTechnology,
                        C4ContainerType = n.C4ContainerType,
                        ResolvedComponentTypeName = n.ResolvedComponentTypeName,
                        LogicalNodeName = n.LogicalNodeName,
                        LogicalNodeDiagramId = n.LogicalNodeDiagramId,
                        LogicalC4DiagramNodeId = n.LogicalC4DiagramNodeId,
                        CanViewRepositoryItem = C4NavigationResolver.CanViewRepositoryItem(n, navigationAccess),
                        Enrichment = enrichment,
                        OperationalSummary = operationalSummary
                    };
                }).ToList(),
                Boundaries = diagram.Boundaries.Select(b =>
                {
                    C4OperationalSummaryBase boundarySummary = null;
                    // The boundary's stored entity type is a nullable int cast to the enum, with
                    // null mapped to Unknown.
                    C4NodeEntityType boundaryRepositoryEntityType = (C4NodeEntityType)(b.RepositoryEntityType ?? (int)C4NodeEntityType.Unknown);
                    int? boundaryRepositoryEntityId = b.RepositoryEntityId;
                    // Boundary summaries are keyed by domain id, so only boundaries with a
                    // DomainId can carry one.
                    if (operationalSummaries != null && b.DomainId.HasValue &&
                        operationalSummaries.BoundarySummaries.TryGetValue(b.DomainId.Value, out var domainSummary))
                        boundarySummary = domainSummary;

                    // The scope-system boundary is reported with type System and the diagram's
                    // ScopeEntityId, replacing whatever entity the boundary row stored.
                    if (IsScopeSystemBoundary(diagram, b))
                    {
                        boundaryRepositoryEntityType = C4NodeEntityType.System;
                        boundaryRepositoryEntityId = diagram.ScopeEntityId;
                    }

                    return new C4ViewModeBoundaryModel
                    {
                        C4DiagramBoundaryId = b.C4DiagramBoundaryId,
                        Alias = b.Alias,
                        DisplayName = b.DisplayName,
                        BoundaryType = (C4BoundaryType)b.BoundaryType,
                        ParentC4DiagramBoundaryId = b.ParentC4DiagramBoundaryId,
                        DomainId = b.DomainId,
                        DomainName = b.DomainId.HasValue && domainNameLookup != null && domainNameLookup.TryGetValue(b.DomainId.Value, out var dn) ? dn : null,
                        DomainDescription = b.DomainId.HasValue && domainDescriptionLookup != null && domainDescriptionLookup.TryGetValue(b.DomainId.Value, out var dd) ? dd : null,
                        RepositoryEntityType = boundaryRepositoryEntityType,
                        RepositoryEntityId = boundaryRepositoryEntityId,
                        Description = b.Description,
                        X = b.X,
                        Y = b.Y,
                        Width = b.Width,
                        Height = b.Height,
                        C4ComponentTypeId = b.C4ComponentTypeId,
                        IsComponentTypeOverridden = b.IsComponentTypeOverridden,
                        ComponentTypeIconSource = b.ComponentTypeIconSource,
                        ComponentTypeIconReference = b.ComponentTypeIconReference,
                        ResolvedComponentTypeName = b.ResolvedComponentTypeName,
                        IsSubjectBoundary = b.IsSubjectBoundary,
                        CanViewRepositoryItem = C4NavigationResolver.CanViewRepositoryItem(diagram, b, navigationAccess),
                        OperationalSummary = boundarySummary
                    };
                }).ToList(),
                Connectors = BuildConnectorViewModels(diagram, links, targetDiagramCache, dynamicStepLookup),
                DynamicStepIssueCount = dynamicStepLookup.Values.Sum(step => step.Issues.Count),
                GroupedLinks = groupedLinks,
                EnrichmentSummary = new C4ViewModeEnrichmentSummaryModel
                {
                    TagCount = diagram.Tags.Count,
                    CustomMetaDataCount = diagram.CustomMetaDatas?.Count ?? 0,
                    HasExternalLink = !string.IsNullOrWhiteSpace(diagram.WebSite),
                    ExternalUrl = string.IsNullOrWhiteSpace(diagram.WebSite) ? null : diagram.WebSite,
                    ArticleTags = diagram.Tags
                        .Where(t => t.TagId.HasValue)
                        .Select(t => new C4ViewModeArticleTagEntryModel
                        {
                            ArticleTagId = t.TagId!.Value,
                            Name = t.Name
                        }).ToList()
                },
                HasRemoteActions = false,
                HasDynamicDiagram = diagram.DiagramType == C4DiagramType.Dynamic
            };

            // At diagram level HasRemoteActions is always false, and HasDynamicDiagram depends
            // only on DiagramType being Dynamic.
            return viewModel;
        }

        /// <summary>
        /// Delegates to C4NavigationResolver, so the icon projection and the view-model boundary
        /// override use one rule to pick the scope boundary.
        /// </summary>
        private static bool IsScopeSystemBoundary(C4DiagramModel diagram, C4DiagramBoundaryModel boundary) =>
            C4NavigationResolver.IsScopeSystemBoundary(diagram, boundary);

        /// <summary>
        /// Fills the scope boundary's icon fields from the scope system only where the boundary has
        /// none, so values set on the boundary itself are kept. Only the first matching boundary
        /// changes, and a missing system or boundary leaves the diagram untouched. It mutates the
        /// loaded diagram in place.
        /// </summary>
        internal static void ProjectScopeSystemBoundaryIcon(C4DiagramModel diagram, Gallerel.Libraries.Model.Config.System scopeSystem)
        {
            if (scopeSystem == null) return;
            var boundary = diagram.Boundaries.FirstOrDefault(boundary => IsScopeSystemBoundary(diagram, boundary));
            if (boundary == null) return;
            if (!boundary.C4ComponentTypeId.HasValue && scopeSystem.ComponentTypeId.HasValue)
                boundary.C4ComponentTypeId = scopeSystem.ComponentTypeId;
            if (!boundary.ComponentTypeIconSource.HasValue && scopeSystem.ComponentTypeIconSource.HasValue)
                boundary.ComponentTypeIconSource = scopeSystem.ComponentTypeIconSource;
            if (string.IsNullOrWhiteSpace(boundary.ComponentTypeIconReference) && !string.IsNullOrWhiteSpace(scopeSystem.ComponentTypeIconReference))
                boundary.ComponentTypeIconReference = scopeSystem.ComponentTypeIconReference;
        }

        private Gallerel.Libraries.Model.Config.System LoadScopeSystem(C4DiagramModel diagram)
        {
            // Only a ScopeEntityType of 1 with an id leads to a systems lookup; any other scope
            // returns null, which makes the icon projection do nothing.
            if (diagram.ScopeEntityType != 1 || !diagram.ScopeEntityId.HasValue)
                return null;
            return c4SystemsContext.SelectById(diagram.ScopeEntityId.Value);
        }

        /// <summary>
        /// Loads operational summaries for the diagram's systems, services, domains, and
        /// transport contracts.
        /// </summary>
        public async Task<C4OperationalSummaryResult> GetOperationalSummariesAsync(int c4DiagramId, bool useContracts = false, List<int> allowedResourceIds = null)
        {
            // Collects the same system, service, domain and contract ids as GetViewModeAsync, so
            // summaries fetched here match those in the view model; a missing diagram returns
            // null.
            var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
            if (diagram == null) return null;

            var systemIds = diagram.Nodes.Where(n => n.RepositoryEntityType == C4NodeEntityType.System && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();
            var serviceIds = diagram.Nodes.Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();
            var domainIds = diagram.Boundaries.Where(b => b.DomainId.HasValue)
                .Select(b => b.DomainId!.Value).Distinct().ToList();
            // Contract ids are always collected and passed; whether they are used is left to the
            // useContracts flag handed to the DAL.
            var contractIds = diagram.Nodes
                .Where(n => n.RepositoryEntityType == C4NodeEntityType.TransportContract && n.RepositoryEntityId.HasValue)
                .Select(n => n.RepositoryEntityId!.Value).Distinct().ToList();

            return await c4OperationalSummaryContext.LoadAsync(systemIds, serviceIds, domainIds, useContracts, contractIds, allowedResourceIds);
        }

        /// <summary>
        /// Loads model-level enrichment and operational metadata for runtime entities
        /// already selected by a search or preview surface.
        /// </summary>
        public async Task<List<C4RuntimeEntityDetailsModel>> GetRuntimeEntityDetailsAsync(
            IEnumerable<int> systemIds,
            IEnumerable<int> serviceIds,
            IEnumerable<int> contractIds,
            bool useContracts = false,
            List<int> allowedResourceIds = null)
        {
            // Ids are filtered to positive values and deduplicated first, e.g. systems [3, 3, 0,
            // -1, 5] become [3, 5]. With useContracts false, contract ids are dropped entirely.
            var normalizedSystemIds = DistinctPositiveIds(systemIds);
            var normalizedServiceIds = DistinctPositiveIds(serviceIds);
            var normalizedContractIds = useContracts ? DistinctPositiveIds(contractIds) : new List<int>();

            // With nothing to look up, an empty list is returned without touching the DAL.
            if (normalizedSystemIds.Count == 0 && normalizedServiceIds.Count == 0 && normalizedContractIds.Count == 0)
                return new List<C4RuntimeEntityDetailsModel>();

            var enrichments = await c4NodeEnrichmentsContext.LoadAsync(normalizedSystemIds, normalizedServiceIds, normalizedContractIds);
            var descriptions = await c4NodeEnrichmentsContext.LoadEntityDescriptionsAsync(normalizedSystemIds, normalizedServiceIds, normalizedContractIds);
            // Standalone entities have no boundaries, so an empty domain list is passed.
            var summaries = await c4OperationalSummaryContext.LoadAsync(
                normalizedSystemIds,
                normalizedServiceIds,
                new List<int>(),
                useContracts,
                normalizedContractIds,
                allowedResourceIds);

            // Capacity is the total id count; results come out grouped by type, systems then
            // services then contracts, each in the first-seen order of its normalized ids.
            var result = new List<C4RuntimeEntityDetailsModel>(normalizedSystemIds.Count + normalizedServiceIds.Count + normalizedContractIds.Count);
            result.AddRange(BuildRuntimeEntityDetails(normalizedSystemIds, C4NodeEntityType.System, enrichments, descriptions, summaries));
            result.AddRange(BuildRuntimeEntityDetails(normalizedServiceIds, C4NodeEntityType.Service, enrichments, descriptions, summaries));
            if (useContracts)
                result.AddRange(BuildRuntimeEntityDetails(normalizedContractIds, C4NodeEntityType.TransportContract, enrichments, descriptions, summaries));

            return result;
        }

        /// <summary>
        /// Loads node-level C4 article links for a diagram, keyed by node id.
        /// </summary>
        public async Task<Dictionary<int, List<C4NodeArticleLinkModel>>> GetNodeArticleLinksAsync(int c4DiagramId)
        {
            // A missing diagram returns null, so the caller can tell it apart from whatever the
            // DAL returns for an existing diagram.
            var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
            if (diagram == null) return null;

            var nodeIds = diagram.Nodes.Select(n => n.C4DiagramNodeId).ToList();
            return await c4NodeEnrichmentsContext.LoadArticleLinksAsync(nodeIds);
        }

        /// <summary>
        /// A null sequence gives an empty list; zero and negative ids are dropped.
        /// </summary>
        private static List<int> DistinctPositiveIds(IEnumerable<int> entityIds)
            => entityIds?.Where(id => id > 0).Distinct().ToList() ?? new List<int>();

        /// <summary>
        /// Yields one entry per id even when no enrichment, description or summary was found,
        /// leaving those values null. As an iterator, it runs its lookups only when AddRange
        /// enumerates it.
        /// </summary>
        private static IEnumerable<C4RuntimeEntityDetailsModel> BuildRuntimeEntityDetails(
            IEnumerable<int> entityIds,
            C4NodeEntityType entityType,
            Dictionary<(C4NodeEntityType EntityType, int EntityId), C4ViewModeNodeEnrichmentModel> enrichments,
            Dictionary<(C4NodeEntityType EntityType, int EntityId), string> descriptions,
            C4OperationalSummaryResult summaries)
        {
            foreach (var entityId in entityIds)
            {
                var key = (entityType, entityId);
                enrichments.TryGetValue(key, out var enrichment);
                descriptions.TryGetValue(key, out var description);
                summaries.NodeSummaries.TryGetValue(key, out var summary);

                yield return new C4RuntimeEntityDetailsModel
                {
                    RepositoryEntityType = entityType,
                    RepositoryEntityId = entityId,
                    EntityDescription = description,
                    Enrichment = enrichment,
                    OperationalSummary = summary
                };
            }
        }

        /// <summary>
        /// Static diagrams merge connectors between the same node pair, in either direction, into
        /// one view connector; dynamic diagrams keep each connector and attach its resolved step.
        /// Links are grouped by source node once here so per-connector drill-through lookups are
        /// dictionary hits. Building nodeLookup requires unique node ids.
        /// </summary>
        internal static List<C4ViewModeConnectorModel> BuildConnectorViewModels(
            C4DiagramModel diagram,
            List<C4DiagramLinkModel> links,
            Dictionary<int, C4DiagramModel> targetDiagramCache,
            IReadOnlyDictionary<int, C4DynamicStepResolution> dynamicSteps = null)
        {
            var nodeLookup = diagram.Nodes.ToDictionary(n => n.C4DiagramNodeId);
            var linksBySourceNode = links
                .Where(l => l.SourceC4DiagramNodeId.HasValue)
                .GroupBy(l => l.SourceC4DiagramNodeId!.Value)
                .ToDictionary(g => g.Key, g => g.ToList());

            if (ShouldAggregateStaticDiagramConnectors(diagram.DiagramType))
                return BuildAggregatedConnectorViewModels(diagram.Connectors, nodeLookup, linksBySourceNode, targetDiagramCache);

            return diagram.Connectors.Select(c =>
            {
                return WithDynamicStep(BuildConnectorViewModel(c, nodeLookup, linksBySourceNode, targetDiagramCache), dynamicSteps);
            }).ToList();
        }

        private static C4ViewModeConnectorModel WithDynamicStep(
            C4ViewModeConnectorModel connector,
            IReadOnlyDictionary<int, C4DynamicStepResolution> dynamicSteps)
        {
            // Only connectors whose id has a resolved step get one; others keep the DynamicStep
            // value the model starts with.
            if (dynamicSteps != null && dynamicSteps.TryGetValue(connector.C4DiagramConnectorId, out var step))
                connector.DynamicStep = step;
            return connector;
        }

        /// <summary>
        /// Every type other than Dynamic counts as static here, so dynamic steps are attached only
        /// on the non-aggregated path.
        /// </summary>
        private static bool ShouldAggregateStaticDiagramConnectors(C4DiagramType diagramType)
            => diagramType != C4DiagramType.Dynamic;

        private static List<C4ViewModeConnectorModel> BuildAggregatedConnectorViewModels(
            List<C4DiagramConnectorModel> connectors,
            Dictionary<int, C4DiagramNodeModel> nodeLookup,
            Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
            Dictionary<int, C4DiagramModel> targetDiagramCache)
        {
            // Each connector is paired with its original index so each group keeps diagram order;
            // GroupBy also yields groups in order of each pair's first appearance.
            // Single-connector groups are built as plain connectors and larger groups as one
            // aggregate.
            return connectors
                .Select((connector, index) => new { connector, index })
                .GroupBy(item => NormalizeConnectorPair(item.connector.SourceC4DiagramNodeId, item.connector.TargetC4DiagramNodeId))
                .Select(group =>
                {
                    var orderedConnectors = group.OrderBy(item => item.index).Select(item => item.connector).ToList();
                    if (orderedConnectors.Count == 1)
                        return BuildConnectorViewModel(orderedConnectors[0], nodeLookup, linksBySourceNode, targetDiagramCache);

                    return BuildAggregatedConnectorViewModel(orderedConnectors, nodeLookup, linksBySourceNode, targetDiagramCache);
                })
                .ToList();
        }

        private static (int First, int Second) NormalizeConnectorPair(int sourceNodeId, int targetNodeId)
        {
            // Orders the two node ids so A→B and B→A share a key, e.g. (9, 4) and (4, 9) both
            // become (4, 9).
            return sourceNodeId <= targetNodeId ? (sourceNodeId, targetNodeId) : (targetNodeId, sourceNodeId);
        }

        private static C4ViewModeConnectorModel BuildConnectorViewModel(
            C4DiagramConnectorModel connector,
            Dictionary<int, C4DiagramNodeModel> nodeLookup,
            Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
            Dictionary<int, C4DiagramModel> targetDiagramCache)
        {
            // Drill-through is computed from this connector's own endpoints.
            var drillThroughItems = BuildConnectorDrillThrough(
                connector.SourceC4DiagramNodeId,
                connector.TargetC4DiagramNodeId,
                nodeLookup,
                linksBySourceNode,
                targetDiagramCache);

            // A single connector still gets a one-item RelationshipMembers list, giving plain and
            // aggregated connectors the same member shape.
            return new C4ViewModeConnectorModel
            {
                C4DiagramConnectorId = connector.C4DiagramConnectorId,
                SourceC4DiagramNodeId = connector.SourceC4DiagramNodeId,
                TargetC4DiagramNodeId = connector.TargetC4DiagramNodeId,
                Label = connector.Label,
                Protocol = connector.Protocol,
                Direction = connector.Direction,
                RelOrder = connector.RelOrder,
                IsBidirectional = connector.IsBidirectional,
                IsDashed = connector.IsDashed,
                DrillThroughTargets = drillThroughItems,
                DrillThroughCount = drillThroughItems.Count,
                RelationshipMembers = new List<C4ViewModeConnectorRelationMemberModel> { BuildConnectorRelationshipMember(connector) }
            };
        }

        private static C4ViewModeConnectorModel BuildAggregatedConnectorViewModel(
            List<C4DiagramConnectorModel> connectors,
            Dictionary<int, C4DiagramNodeModel> nodeLookup,
            Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
            Dictionary<int, C4DiagramModel> targetDiagramCache)
        {
            // The aggregate takes its id, endpoints, direction and drill-through from the first
            // connector in diagram order; protocol and RelOrder are cleared.
            var first = connectors[0];
            // Marked bidirectional when any member runs the other way from the first or is itself
            // bidirectional; e.g. A→B plus B→A gives true even if neither flag is set. It is
            // dashed only when every member is dashed.
            var isBidirectional = connectors.Any(c => c.SourceC4DiagramNodeId != first.SourceC4DiagramNodeId || c.TargetC4DiagramNodeId != first.TargetC4DiagramNodeId)
                || connectors.Any(c => c.IsBidirectional);
            var drillThroughItems = BuildConnectorDrillThrough(
                first.SourceC4DiagramNodeId,
                first.TargetC4DiagramNodeId,
                nodeLookup,
                linksBySourceNode,
                targetDiagramCache);

            return new C4ViewModeConnectorModel
            {
                C4DiagramConnectorId = first.C4DiagramConnectorId,
                SourceC4DiagramNodeId = first.SourceC4DiagramNodeId,
                TargetC4DiagramNodeId = first.TargetC4DiagramNodeId,
                Label = BuildAggregatedConnectorLabel(connectors.Count),
                Protocol = null,
                Direction = first.Direction,
                RelOrder = null,
                IsBidirectional = isBidirectional,
                IsDashed = connectors.All(c => c.IsDashed),
                DrillThroughTargets = drillThroughItems,
                DrillThroughCount = drillThroughItems.Count,
                RelationshipMembers = connectors.Select(BuildConnectorRelationshipMember).ToList()
            };
        }

        private static C4ViewModeConnectorRelationMemberModel BuildConnectorRelationshipMember(C4DiagramConnectorModel connector)
        {
            return new C4ViewModeConnectorRelationMemberModel
            {
                C4DiagramConnectorId = connector.C4DiagramConnectorId,
                SourceC4DiagramNodeId = connector.SourceC4DiagramNodeId,
                TargetC4DiagramNodeId = connector.TargetC4DiagramNodeId,
                Label = connector.Label,
                Protocol = connector.Protocol,
                Direction = connector.Direction,
                RelOrder = connector.RelOrder,
                IsBidirectional = connector.IsBidirectional,
                IsDashed = connector.IsDashed,
                MessageTypeId = connector.MessageTypeId,
                MessageTypeName = connector.MessageTypeName,
            };
        }

        private static string BuildAggregatedConnectorLabel(int relationshipCount)
        {
            // E.g. 1 gives "1 flow" and 3 gives "3 flows"; callers here always pass two or more,
            // as single connectors skip aggregation.
            return relationshipCount == 1 ? "1 flow" : $"{relationshipCount} flows";
        }

        /// <summary>
        /// Builds connector drill-through targets from diagram link associations.
        /// </summary>
        /// <remarks>
        /// A diagram-link match identifies a diagram where connector endpoints are adjacent,
        /// but the other endpoint's entity must still exist in that representative diagram.
        /// </remarks>
        public static List<C4ConnectorDrillThroughItemModel> BuildConnectorDrillThrough(
            int sourceNodeId,
            int targetNodeId,
            Dictionary<int, C4DiagramNodeModel> nodeLookup,
            Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
            Dictionary<int, C4DiagramModel> targetDiagramCache)
        {
            // A node id missing from nodeLookup is treated as having no entity binding; with
            // neither endpoint bound there is nothing to match and the list is empty.
            nodeLookup.TryGetValue(sourceNodeId, out var sourceNode);
            nodeLookup.TryGetValue(targetNodeId, out var targetNode);
            var hasSourceRepositoryEntity = sourceNode != null && sourceNode.RepositoryEntityType != C4NodeEntityType.Unknown && sourceNode.RepositoryEntityId.HasValue;
            var hasTargetRepositoryEntity = targetNode != null && targetNode.RepositoryEntityType != C4NodeEntityType.Unknown && targetNode.RepositoryEntityId.HasValue;

            if (!hasSourceRepositoryEntity && !hasTargetRepositoryEntity)
                return new List<C4ConnectorDrillThroughItemModel>();

            // Keyed by target diagram id, so a diagram reached from both sides appears once, with
            // the explanation from whichever side added it first; the source side runs first.
            var drillThroughItems = new Dictionary<int, C4ConnectorDrillThroughItemModel>();

            void AddMatches(int repoNodeId, C4NodeEntityType targetEntityType, int targetEntityId, string sideLabel, C4DiagramNodeModel sideNode, string entityLabel)
            {
                // Only links whose source is this node are considered, and each target must be
                // cached and contain the other endpoint's entity. Example: source node 10 links to
                // diagram 40; if diagram 40 has a node bound to the target's entity, 40 is added
                // with a Source explanation.
                if (!linksBySourceNode.TryGetValue(repoNodeId, out var matchingLinks)) return;
                foreach (var link in matchingLinks)
                {
                    if (!targetDiagramCache.TryGetValue(link.TargetC4DiagramId, out var linkedDiagram)) continue;
                    if (!DiagramContainsEntity(linkedDiagram, targetEntityType, targetEntityId)) continue;
                    if (drillThroughItems.ContainsKey(link.TargetC4DiagramId)) continue;
                    drillThroughItems[link.TargetC4DiagramId] = new C4ConnectorDrillThroughItemModel
                    {
                        TargetDiagramId = link.TargetC4DiagramId,
                        TargetDiagramName = linkedDiagram.Name,
                        TargetDiagramSetId = linkedDiagram.C4DiagramSetId,
                        LinkType = link.LinkType,
                        MatchExplanation = $"{sideLabel} ‘{(sideNode?.DisplayName ?? sideNode?.EntityName ?? "node")}’ links to diagram containing {entityLabel} entity"
                    };
                }
            }

            // Links from the source node to diagrams containing the target entity
            if (hasTargetRepositoryEntity)
                AddMatches(sourceNodeId, targetNode!.RepositoryEntityType, targetNode.RepositoryEntityId!.Value, "Source", sourceNode, "target");

            // Links from the target node to diagrams containing the source entity
            if (hasSourceRepositoryEntity)
                AddMatches(targetNodeId, sourceNode!.RepositoryEntityType, sourceNode.RepositoryEntityId!.Value, "Target", targetNode, "source");

            return drillThroughItems.Values.ToList();
        }

        /// <summary>
        /// Checks whether a diagram contains a specific entity as a node.
        /// </summary>
        private static bool DiagramContainsEntity(C4DiagramModel diagram, C4NodeEntityType entityType, int entityId)
        {
            // Matches on entity type and id only, so a node with the same display name but another
            // binding does not count; a null RepositoryEntityId never equals entityId.
            return diagram.Nodes.Any(n => n.RepositoryEntityType == entityType && n.RepositoryEntityId == entityId);
        }

        /// <summary>
        /// Groups diagram links by their link type (Parent/Children/Sibling/Alternate).
        /// </summary>
        private static C4ViewModeGroupedLinksModel BuildGroupedLinks(
            C4DiagramModel sourceDiagram,
            List<C4DiagramLinkModel> links,
            Dictionary<int, C4DiagramModel> targetDiagramCache,
            Dictionary<int, C4DiagramSetModel> targetSetCache)
        {
            var parent = new List<C4ViewModeGroupedLinkEntryModel>();
            var children = new List<C4ViewModeGroupedLinkEntryModel>();
            var sibling = new List<C4ViewModeGroupedLinkEntryModel>();
            var alternate = new List<C4ViewModeGroupedLinkEntryModel>();

            foreach (var link in links)
            {
                // A link whose target is not in the cache gets a null target and set; its name and
                // set id then come only from the link row, and its status becomes Stale.
                targetDiagramCache.TryGetValue(link.TargetC4DiagramId, out var targetDiagram);
                C4DiagramSetModel targetSet = null;
                if (targetDiagram != null)
                    targetSetCache.TryGetValue(targetDiagram.C4DiagramSetId, out targetSet);

                var (status, reason) = ClassifyLinkStatic(link, sourceDiagram, targetDiagram);

                var linkOrigin = ResolveLinkOrigin(link);

                var linkSourceType = ClassifyLinkSourceType(link);

                var entry = new C4ViewModeGroupedLinkEntryModel
                {
                    C4DiagramLinkId = link.C4DiagramLinkId,
                    SourceC4DiagramNodeId = link.SourceC4DiagramNodeId,
                    SourceNodeName = link.SourceNodeName,
                    SourceC4DiagramBoundaryId = link.SourceC4DiagramBoundaryId,
                    SourceBoundaryName = link.SourceBoundaryName,
                    TargetC4DiagramId = link.TargetC4DiagramId,
                    TargetDiagramName = link.TargetDiagramName ?? targetDiagram?.Name,
                    TargetDiagramSetId = link.TargetDiagramSetId ?? targetDiagram?.C4DiagramSetId,
                    TargetDiagramSetName = targetSet?.Name,
                    TargetDiagramType = targetDiagram?.DiagramType,
                    TargetDiagramState = targetDiagram?.DiagramState,
                    TargetScopeEntityName = targetDiagram?.ScopeEntityName,
                    IsAutoCreated = link.IsAutoCreated,
                    LinkOrigin = linkOrigin,
                    LinkOriginLabel = GetLinkOriginLabel(linkOrigin),
                    MatchExplanation = BuildMatchExplanation(link, targetDiagram, linkOrigin),
                    Status = status,
                    StatusReason = reason,
                    LinkSourceType = linkSourceType,
                    LinkSourceLabel = GetLinkSourceLabel(linkSourceType),
                    PillKind = link.PillKind
                };
                // Links of any other LinkType are dropped from the grouped view, since the switch
                // has no default branch.
                switch (link.LinkType)
                {
                    case C4DiagramLinkType.Parent:
                        parent.Add(entry);
                        break;
                    case C4DiagramLinkType.Children:
                        children.Add(entry);
                        break;
                    case C4DiagramLinkType.Sibling:
                        sibling.Add(entry);
                        break;
                    case C4DiagramLinkType.Alternate:
                        alternate.Add(entry);
                        break;
                }
            }

            // Each group is deduplicated separately, keeping the first entry per key in link
            // order.
            return new C4ViewModeGroupedLinksModel
            {
                Parent = DeduplicateGroupedEntries(parent),
                Children = DeduplicateGroupedEntries(children),
                Sibling = DeduplicateGroupedEntries(sibling),
                Alternate = DeduplicateGroupedEntries(alternate)
            };
        }

        private static C4LinkSourceType ClassifyLinkSourceType(C4DiagramLinkModel link)
        {
            // A link counts as shape-bound only when it is tied to a node or boundary and is a
            // Parent or Children link; e.g. a Sibling link from a node is still repository-bound.
            var hasShapeBinding = link.SourceC4DiagramNodeId.HasValue || link.SourceC4DiagramBoundaryId.HasValue;
            var isHierarchyLink = link.LinkType is C4DiagramLinkType.Parent or C4DiagramLinkType.Children;
            return hasShapeBinding && isHierarchyLink ? C4LinkSourceType.Shape : C4LinkSourceType.Repository;
        }

        private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
        {
            return sourceType == C4LinkSourceType.Shape ? "shape-bound" : "repository-bound";
        }

        private static C4LinkOriginType ResolveLinkOrigin(C4DiagramLinkModel link)
        {
            // Manual covers every link that is not auto-created, whatever its pill kind.
            if (!link.IsAutoCreated)
                return C4LinkOriginType.Manual;
            // Auto-created links with a navigation pill kind were suggested by the resolver
            return link.PillKind == C4NavigationPillKind.Explicit 
                ? C4LinkOriginType.AutoCreated 
                : C4LinkOriginType.Inferred;
        }

        private static string GetLinkOriginLabel(C4LinkOriginType origin)
        {
            // AutoCreated and any other origin fall through to "auto".
            return origin switch
            {
                C4LinkOriginType.Manual => "manual",
                C4LinkOriginType.Inferred => "inferred",
                _ => "auto"
            };
        }

        private static List<C4ViewModeGroupedLinkEntryModel> DeduplicateGroupedEntries(List<C4ViewModeGroupedLinkEntryModel> entries)
        {
            // Keeps the first entry for each combination of target set, target diagram, source
            // node, source boundary and source type. Nulls render as empty segments, e.g. set 3,
            // diagram 40, node 7 and no boundary give "3:40:7::" followed by the source type
            // number, so a second identical link is dropped.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var deduped = new List<C4ViewModeGroupedLinkEntryModel>(entries.Count);

            foreach (var entry in entries)
            {
                var key = $"{entry.TargetDiagramSetId}:{entry.TargetC4DiagramId}:{entry.SourceC4DiagramNodeId}:{entry.SourceC4DiagramBoundaryId}:{(int)entry.LinkSourceType}";
                if (!seen.Add(key))
                    continue;

                deduped.Add(entry);
            }

            return deduped;
        }

        private static string BuildMatchExplanation(C4DiagramLinkModel link, C4DiagramModel targetDiagram, C4LinkOriginType linkOrigin)
        {
            // Inferred links with a non-Explicit pill kind name that kind in the prefix, e.g. a
            // Parent link with pill kind ZoomOut reads "Inferred (Zoom out): navigates up to ...
            // level"; Explicit inferred links just say "Inferred".
            string prefix = linkOrigin switch
            {
                C4LinkOriginType.Manual => "Manual",
                C4LinkOriginType.Inferred when link.PillKind != C4NavigationPillKind.Explicit => $"Inferred ({PillKindLabel(link.PillKind)})",
                C4LinkOriginType.Inferred => "Inferred",
                _ => "Auto-created"
            };
            // targetDiagram?.DiagramType is null when the target is not cached, and "unknown" is
            // the fallback passed alongside it.
            var targetName = C4DiagramHelper.GetDisplayName(targetDiagram?.DiagramType, "unknown");
            // Unrecognized link types get the generic "linked to" wording; BuildGroupedLinks then
            // drops those entries anyway.
            return link.LinkType switch
            {
                C4DiagramLinkType.Children => $"{prefix}: drills into {targetName} level",
                C4DiagramLinkType.Parent => $"{prefix}: navigates up to {targetName} level",
                C4DiagramLinkType.Sibling => $"{prefix}: related {targetName} view",
                C4DiagramLinkType.Alternate => $"{prefix}: alternate {targetName} view",
                _ => $"{prefix}: linked to {targetName}"
            };
        }

        /// <summary>
        /// Only ZoomOut gets a spaced label; other kinds use their enum names.
        /// </summary>
        private static string PillKindLabel(C4NavigationPillKind kind) =>
            kind == C4NavigationPillKind.ZoomOut ? "Zoom out" : kind.ToString();

        private static (C4LinkStatus Status, C4LinkStatusReason Reason) ClassifyLinkStatic(
            C4DiagramLinkModel link, C4DiagramModel sourceDiagram, C4DiagramModel targetDiagram)
        {
            // Checks run in a fixed order and the first failure wins: missing target, archived
            // target, missing source node, missing source boundary, then scope mismatch, which
            // counts as ambiguous rather than stale. E.g. a deleted target whose source node is
            // also gone reports only TargetDeleted.
            if (targetDiagram == null)
                return (C4LinkStatus.Stale, C4LinkStatusReason.TargetDeleted);

            if (targetDiagram.DiagramState == C4DiagramState.Archived)
                return (C4LinkStatus.Stale, C4LinkStatusReason.TargetArchived);

            // The node and boundary checks apply only when the link names one; an unbound link
            // passes both.
            if (link.SourceC4DiagramNodeId.HasValue &&
                !sourceDiagram.Nodes.Any(n => n.C4DiagramNodeId == link.SourceC4DiagramNodeId.Value))
                return (C4LinkStatus.Stale, C4LinkStatusReason.SourceContainerMissing);

            if (link.SourceC4DiagramBoundaryId.HasValue &&
                !sourceDiagram.Boundaries.Any(b => b.C4DiagramBoundaryId == link.SourceC4DiagramBoundaryId.Value))
                return (C4LinkStatus.Stale, C4LinkStatusReason.SourceBoundaryMissing);

            if (C4LinkCandidateService.HasScopeMismatch(link, sourceDiagram, targetDiagram))
                return (C4LinkStatus.AmbiguousCandidate, C4LinkStatusReason.ScopeMismatch);

            return (C4LinkStatus.Active, C4LinkStatusReason.None);
        }

        // ──────────────────────────────────────────────
        // Set Operations
        // ──────────────────────────────────────────────

        /// <summary>
        /// Gets a C4 diagram set by ID.
        /// </summary>
        public async Task<C4DiagramSetModel> GetSetAsync(int setId)
        {
            return await c4DiagramSetsContext.SelectByIdAsync(setId);
        }

        /// <summary>
        /// Creates a new C4 diagram set.
        /// </summary>
        public async Task<C4DiagramSetModel> CreateSetAsync(C4DiagramSetModel set, Guid correlationId)
        {
            // Set writes go straight to the DAL, without the retry and transaction wrapper used
            // for diagram deletion.
            return await c4DiagramSetsContext.InsertAsync(set, correlationId);
        }

        /// <summary>
        /// Updates an existing C4 diagram set.
        /// </summary>
        public async Task<C4DiagramSetModel> UpdateSetAsync(C4DiagramSetModel set, Guid correlationId)
        {
            return await c4DiagramSetsContext.UpdateAsync(set, correlationId);
        }

        /// <summary>
        /// Deletes a C4 diagram set.
        /// </summary>
        public async Task DeleteSetAsync(int setId, Guid correlationId)
        {
            await c4DiagramSetsContext.DeleteAsync(setId, correlationId);
        }

        // ──────────────────────────────────────────────
        // Link Operations
        // ──────────────────────────────────────────────

        /// <summary>
        /// Gets all links from a diagram.
        /// </summary>
        public async Task<List<C4DiagramLinkModel>> GetLinksForDiagramAsync(int diagramId)
        {
            // Returns only stored links with this diagram as source, unlike
            // ResolveNavigationAsync, whose result comes from C4NavigationResolver with access
            // rules applied.
            return await c4DiagramLinksContext.SelectBySourceDiagramIdAsync(diagramId);
        }

        /// <summary>
        /// Creates a new link.
        /// </summary>
        public async Task<int> CreateLinkAsync(C4DiagramLinkModel link, Guid correlationId)
        {
            return await c4DiagramLinksContext.InsertAsync(link, correlationId);
        }

        /// <summary>
        /// Deletes a link.
        /// </summary>
        public async Task DeleteLinkAsync(int linkId, Guid correlationId)
        {
            await c4DiagramLinksContext.DeleteAsync(linkId, correlationId);
        }

        // ──────────────────────────────────────────────
        // Usage
        // ──────────────────────────────────────────────

        /// <summary>
        /// Gets C4 diagram usage for a service (by following nodes to their diagrams).
        /// </summary>
        public async Task<List<C4DiagramUsageModel>> GetServiceC4UsageAsync(int serviceId)
        {
            // Each usage lookup is a single DAL query; the service, system and endpoint variants
            // differ only in which query runs.
            return await c4DiagramsContext.SelectServiceUsageByServiceIdAsync(serviceId);
        }

        /// <summary>
        /// Gets C4 diagram usage for a system/actor.
        /// </summary>
        public async Task<List<C4DiagramUsageModel>> GetSystemC4UsageAsync(int systemId)
        {
            return await c4DiagramsContext.SelectActorUsageBySystemIdAsync(systemId);
        }

        /// <summary>
        /// Gets C4 diagram usage for an endpoint (via parent service chain).
        /// </summary>
        public async Task<List<C4DiagramUsageModel>> GetEndPointC4UsageAsync(int endPointId)
        {
            return await c4DiagramsContext.SelectEndPointUsageByEndPointIdAsync(endPointId);
        }

        // ──────────────────────────────────────────────
        // Connector Operations
        // ──────────────────────────────────────────────

        /// <summary>
        /// Inserts a new connector into a diagram.
        /// </summary>
        public async Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            // Connector writes go through the diagrams context, not a separate connector context.
            return await c4DiagramsContext.InsertConnectorAsync(connector, correlationId);
        }

        /// <summary>
        /// Updates a connector in a diagram.
        /// </summary>
        public async Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId)
        {
            return await c4DiagramsContext.UpdateConnectorAsync(connector, correlationId);
        }

        /// <summary>
        /// Deletes a connector from a diagram.
        /// </summary>
        public async Task DeleteConnectorAsync(int connectorId, Guid correlationId)
        {
            await c4DiagramsContext.DeleteConnectorAsync(connectorId, correlationId);
        }

        // ──────────────────────────────────────────────
        // Tag Operations for C4Diagram
        // ──────────────────────────────────────────────

        /// <summary>
        /// Gets all tags associated with a C4Diagram.
        /// </summary>
        public async Task<List<Tag>> GetTagsByC4DiagramIdAsync(int c4DiagramId)
        {
            // Also used by HasTagAsync, so AddTagAsync and RemoveTagAsync read the diagram's full
            // tag list before writing.
            return await c4DiagramsContext.GetTagsByC4DiagramIdAsync(c4DiagramId);
        }

        /// <summary>
        /// Inserts a tag association with a C4Diagram.
        /// </summary>
        public async Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            await c4DiagramsContext.InsertTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
        }

        /// <summary>
        /// Deletes a tag association with a C4Diagram.
        /// </summary>
        public async Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            await c4DiagramsContext.DeleteTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
        }

        /// <summary>
        /// Replaces the complete C4 diagram tag association set in one transaction.
        /// </summary>
        public async Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId)
        {
            await c4DiagramsContext.ReplaceTagsInC4DiagramAsync(c4DiagramId, tagIds, correlationId);
        }

        /// <summary>
        /// Adds a tag to a C4Diagram if not already present.
        /// </summary>
        public async Task<bool> AddTagAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            // Returns false without writing when the tag is already attached, so repeated adds
            // create no duplicate association; the check and the insert are separate calls.
            if (await HasTagAsync(tagId, c4DiagramId))
                return false;

            await InsertTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
            return true;
        }

        /// <summary>
        /// Removes a tag from a C4Diagram if present.
        /// </summary>
        public async Task<bool> RemoveTagAsync(int tagId, int c4DiagramId, Guid correlationId)
        {
            // Mirror of AddTagAsync: false means the tag was not attached and nothing was deleted.
            if (!await HasTagAsync(tagId, c4DiagramId))
                return false;

            await DeleteTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
            return true;
        }

        /// <summary>
        /// Determines whether a tag is associated with a C4Diagram.
        /// </summary>
        private async Task<bool> HasTagAsync(int tagId, int c4DiagramId)
        {
            List<Tag> existingTags = await GetTagsByC4DiagramIdAsync(c4DiagramId);
            // Compares the nullable TagId with the requested id, so tags without an id never
            // match.
            return existingTags.Any(tag => tag.TagId == tagId);
        }

        // ──────────────────────────────────────────────
        // Dynamic log view
        // ──────────────────────────────────────────────

        /// <summary>
        /// Returns a dynamic log view model with no trace rows, used when no log events were found.
        /// </summary>
        public static C4DiagramViewModeModel BuildEmptyDynamicLogViewModel()
        {
            // Sets only the name, the dynamic type and flag, and empty trace rows, summary and
            // issues; no diagram id, nodes, connectors or boundaries are assigned here.
            return new C4DiagramViewModeModel
            {
                Name = "No log events found",
                DiagramType = C4DiagramType.Dynamic,
                HasDynamicDiagram = true,
                TraceRows = new List<DynamicLogViewTraceRow>(),
                TraceSummary = new DynamicLogViewTraceSummary(),
                TraceIssues = new List<DynamicLogViewParticipantIssue>()
            };
        }

        /// <summary>
        /// Projects a <see cref="DynamicLogViewTraceResult"/> onto the nodes, connectors, boundaries,
        /// trace rows, summary, and issue collections of a <see cref="C4DiagramViewModeModel"/>.
        /// Pure mapper — same input → same output.
        /// </summary>
        /// <param name="traceResult">BLL trace result.</param>
        /// <param name="diagramMode">"Systems" groups participants into system boundaries; other values produce a flat participant diagram.</param>
        public static C4DiagramViewModeModel BuildDynamicLogViewPayload(
            DynamicLogViewTraceResult traceResult,
            string diagramMode = "Participants")
        {
            // Node and boundary ids are counters starting at 1, so 0 can mean not found in
            // ResolveNodeId and the connector loop. participantNodeMap maps a participant key to
            // its node id, comparing keys case-sensitively.
            var nodes     = new List<C4ViewModeNodeModel>();
            var connectors = new List<C4ViewModeConnectorModel>();
            var boundaries = new List<C4ViewModeBoundaryModel>();
            var participantNodeMap = new Dictionary<string, int>(StringComparer.Ordinal);
            var nextNodeId = 1;
            // Any casing of "Systems" switches to grouped mode; every other value, including the
            // default, gives a flat diagram with no boundaries.
            var isSystems = string.Equals(diagramMode, "Systems", StringComparison.OrdinalIgnoreCase);
            var systemBoundaryMap = new Dictionary<int, int>();
            var systemCandidates = new Dictionary<int, DynamicLogViewCandidate>();
            var unknownSystemBoundaryId = 0;
            var nextBoundaryId = 1;

            if (isSystems)
            {
                // Systems mode first gathers system candidates across all rows; TryAdd keeps the
                // first candidate seen for each id.
                foreach (var r in traceResult.TraceRows)
                {
                    foreach (var candidate in r.SystemCandidates)
                        systemCandidates.TryAdd(candidate.Id, candidate);
                }

                // Each system gets a boundary numbered from 1 in the dictionary's enumeration
                // order, with the candidate's own icon or the fa-server fallback.
                foreach (var (systemId, system) in systemCandidates)
                {
                    var (iconSource, iconReference) = ResolveIconOrFallback(system, "fa-server");
                    var boundaryId = nextBoundaryId++;
                    systemBoundaryMap[systemId] = boundaryId;
                    boundaries.Add(new C4ViewModeBoundaryModel
                    {
                        C4DiagramBoundaryId = boundaryId,
                        Alias = $"sys_{systemId}",
                        DisplayName = system.Name,
                        BoundaryType = C4BoundaryType.System,
                        RepositoryEntityType = C4NodeEntityType.System,
                        RepositoryEntityId = systemId,
                        ComponentTypeIconSource = iconSource,
                        ComponentTypeIconReference = iconReference
                    });
                }

                // The Unknown System boundary takes the next id after the systems, e.g. 3 when two
                // systems exist, and is always added here; unused boundaries are pruned once nodes
                // are placed.
                unknownSystemBoundaryId = nextBoundaryId++;
                boundaries.Add(new C4ViewModeBoundaryModel
                {
                    C4DiagramBoundaryId = unknownSystemBoundaryId,
                    Alias = "unknown_system",
                    DisplayName = "Unknown System",
                    BoundaryType = C4BoundaryType.System,
                    ComponentTypeIconSource = 1,
                    ComponentTypeIconReference = "fa-circle-question"
                });
            }

            // ── Nodes ────────────────────────────────────────────────────────
            foreach (var row in traceResult.TraceRows)
            {
                // One node per distinct participant key, numbered in order of first appearance.
                // Example: rows keyed svc:4, ctr:9, svc:4 give nodes 1 and 2 only.
                var participantKey = GetParticipantKey(row);
                if (participantNodeMap.ContainsKey(participantKey))
                    continue;

                var nodeId = nextNodeId++;
                participantNodeMap[participantKey] = nodeId;
                var (alias, displayName, entityType, entityId, iconSource, iconReference) = ResolveParticipantNodeDetails(row, nodeId);

                // Unbound participants have no entity id, so RepositoryEntityId becomes 0; a
                // boundary id is set only in Systems mode.
                nodes.Add(new C4ViewModeNodeModel
                {
                    C4DiagramNodeId = nodeId,
                    Alias = alias,
                    ParticipantKey = participantKey,
                    DisplayName = displayName,
                    C4ElementKind = C4ElementKind.Node,
                    RepositoryEntityType = entityType,
                    RepositoryEntityId = entityId ?? 0,
                    ComponentTypeIconSource = iconSource,
                    ComponentTypeIconReference = iconReference,
                    C4DiagramBoundaryId = isSystems ? ResolveSystemBoundaryId(row, systemBoundaryMap, unknownSystemBoundaryId) : (int?)null
                });
            }

            if (isSystems)
            {
                // Removes boundaries no node was placed in, including the Unknown System boundary
                // when every row resolved to a known system.
                var usedBoundaryIds = new HashSet<int>(nodes
                    .Where(n => n.C4DiagramBoundaryId.HasValue)
                    .Select(n => n.C4DiagramBoundaryId!.Value));

                boundaries.RemoveAll(b => !usedBoundaryIds.Contains(b.C4DiagramBoundaryId));
            }

            // ── Connectors ────────────────────────────────────────────────────
            var connectorId = 1;
            var relOrder    = 1;
            // Connectors join each row to the next, so trace order becomes step order; a pair is
            // skipped when either node is missing or both rows map to one node. Example: node
            // sequence 1, 1, 2, 1 gives connector 1 from 1 to 2 with RelOrder 1, then connector 2
            // from 2 to 1 with RelOrder 2. Fewer than two rows give none.
            for (var i = 0; i < traceResult.TraceRows.Count - 1; i++)
            {
                var sourceId = ResolveNodeId(traceResult.TraceRows[i],     participantNodeMap);
                var targetId = ResolveNodeId(traceResult.TraceRows[i + 1], participantNodeMap);
                if (sourceId == 0 || targetId == 0 || sourceId == targetId)
                    continue;

                connectors.Add(new C4ViewModeConnectorModel
                {
                    C4DiagramConnectorId    = connectorId++,
                    SourceC4DiagramNodeId   = sourceId,
                    TargetC4DiagramNodeId   = targetId,
                    RelOrder                = relOrder++
                });
            }

            // ── Populate model fields ──────────────────────────────────────────
            return new C4DiagramViewModeModel
            {
                Name             = "Dynamic Log View",
                DiagramType      = C4DiagramType.Dynamic,
                HasDynamicDiagram = true,
                Nodes            = nodes,
                Connectors       = connectors,
                Boundaries       = boundaries,
                TraceRows        = traceResult.TraceRows,
                TraceSummary     = traceResult.Summary,
                TraceIssues      = traceResult.Issues
            };
        }

        // ── Shape classifiers ─────────────────────────────────────────────────

        /// <summary>
        /// Resolves the System: boundary (container) for a trace row.
        /// <para>
        /// Routes a trace row to the Unknown System boundary when participant resolution could
        /// not determine a serving system
        /// (<see cref="ParticipantResolutionKind.UnknownParticipant"/> or
        /// <see cref="ParticipantResolutionKind.AmbiguousParticipant"/>), or when the row does
        /// not have exactly one mapped entry in
        /// <see cref="DynamicLogViewTraceRow.SystemCandidates"/>.
        /// </para>
        /// </summary>
        /// <param name="row">BLL trace row.</param>
        /// <param name="systemBoundaryMap">System candidate id → diagram boundary id.</param>
        /// <param name="unknownSystemBoundaryId">Boundary used for unknown/ambiguous resolution-state rows.</param>
        /// <remarks>
        /// Exposed for unit tests so the routing rule can be exercised directly without
        /// invoking the full projection.
        /// </remarks>
        public static int ResolveSystemBoundaryId(
            DynamicLogViewTraceRow row,
            Dictionary<int, int> systemBoundaryMap,
            int unknownSystemBoundaryId)
        {
            // Resolution-state rows are not assignable to a specific system in Systems
            // mode; route them to the Unknown System boundary.
            var isResolutionState =
                row.ResolvedParticipantKind == ParticipantResolutionKind.UnknownParticipant
                || row.ResolvedParticipantKind == ParticipantResolutionKind.AmbiguousParticipant;

            // Example: an AmbiguousParticipant row goes to the Unknown System boundary even when
            // it lists exactly one system candidate.
            if (isResolutionState)
                return unknownSystemBoundaryId;

            // Derive the boundary from the single serving system when one is present;
            // otherwise fall back to the Unknown System boundary.
            if (row.SystemCandidates.Count == 1)
                return systemBoundaryMap.TryGetValue(row.SystemCandidates[0].Id, out var resolvedId)
                    ? resolvedId
                    : unknownSystemBoundaryId;

            // Example: a row with two system candidates, or none, lands here; a single candidate
            // whose id is missing from the map also falls back to the unknown boundary above.
            return unknownSystemBoundaryId;
        }

        private static string GetParticipantKey(DynamicLogViewTraceRow row)
        {
            // Keys are prefixed by kind so ids cannot collide across kinds, e.g. service 4 is
            // "svc:4" and contract 4 is "ctr:4". Service and Contract rows read their first
            // candidate, so they need at least one; unresolved rows share a node whenever their
            // GroupingKey matches.
            return row.ResolvedParticipantKind switch
            {
                ParticipantResolutionKind.Service => $"svc:{row.ServiceCandidates[0].Id}",
                ParticipantResolutionKind.Contract => $"ctr:{row.ContractCandidates[0].Id}",
                ParticipantResolutionKind.AmbiguousParticipant => $"ambiguous:{row.GroupingKey}",
                ParticipantResolutionKind.UnknownParticipant => $"unknown:{row.GroupingKey}",
                _ => $"unbound:{row.GroupingKey}"
            };
        }

        private static int ResolveNodeId(
            DynamicLogViewTraceRow row,
            Dictionary<string, int> participantNodeMap)
        {
            // Uses the same key function as the node pass, which registered every row, so the 0
            // fallback only guards the lookup.
            var participantKey = GetParticipantKey(row);
            return participantNodeMap.TryGetValue(participantKey, out var nodeId)
                ? nodeId
                : 0;
        }

        private static (int? IconSource, string IconReference) ResolveIconOrFallback(DynamicLogViewCandidate candidate, string fallbackIconReference)
        {
            // The candidate's own icon is used only when its source is positive and its reference
            // is non-blank; otherwise source 1 with the fallback reference is returned, including
            // for a null candidate.
            var candidateIconSource = candidate?.ComponentTypeIconSource;
            if (candidateIconSource.HasValue
                && candidateIconSource.Value > 0
                && !string.IsNullOrWhiteSpace(candidate.ComponentTypeIconReference))
            {
                return (candidate.ComponentTypeIconSource, candidate.ComponentTypeIconReference);
            }

            return (1, fallbackIconReference);
        }

        /// <summary>
        /// Resolves participant alias, display name, repository entity, and icon details for a trace row.
        /// </summary>
        private static (string alias, string displayName, C4NodeEntityType entityType, int? entityId, int? iconSource, string iconReference) ResolveParticipantNodeDetails(
            DynamicLogViewTraceRow row,
            int currentNodeId)
        {
            // Service and contract rows become bound nodes from their first candidate, preferring
            // the resolved name; ambiguous, unknown and other rows become unbound nodes whose
            // alias embeds the node id, so aliases stay distinct even when display names repeat.
            return row.ResolvedParticipantKind switch
            {
                ParticipantResolutionKind.Service => BuildParticipantNodeDetails(
                    $"svc_{row.ServiceCandidates[0].Id}",
                    row.ResolvedParticipantName ?? row.ServiceCandidates[0].Name,
                    C4NodeEntityType.Service,
                    row.ServiceCandidates[0]),

                ParticipantResolutionKind.Contract => BuildParticipantNodeDetails(
                    $"ctr_{row.ContractCandidates[0].Id}",
                    row.ResolvedParticipantName ?? row.ContractCandidates[0].Name,
                    C4NodeEntityType.TransportContract,
                    row.ContractCandidates[0]),

                ParticipantResolutionKind.AmbiguousParticipant => BuildSyntheticParticipantNodeDetails(
                    $"ambiguous_{currentNodeId}",
                    row.ResolvedParticipantName ?? $"Ambiguous ({row.TransportContractName})",
                    "fa-triangle-exclamation"),

                ParticipantResolutionKind.UnknownParticipant => BuildSyntheticParticipantNodeDetails(
                    $"unknown_{currentNodeId}",
                    row.ResolvedParticipantName ?? row.GroupingKey,
                    "fa-triangle-exclamation"),

                _ => BuildSyntheticParticipantNodeDetails(
                    $"unbound_{currentNodeId}",
                    row.GroupingKey,
                    "fa-circle-question")
            };
        }

        /// <summary>
        /// Creates node details for a service or contract candidate, using candidate icon metadata first.
        /// </summary>
        private static (string alias, string displayName, C4NodeEntityType entityType, int? entityId, int? iconSource, string iconReference) BuildParticipantNodeDetails(
            string alias,
            string displayName,
            C4NodeEntityType entityType,
            DynamicLogViewCandidate candidate)
        {
            // The fallback icon depends on the entity type; an unexpected type gets
            // fa-circle-question.
            var fallbackReference = entityType switch
            {
                C4NodeEntityType.Service => "fa-gear",
                C4NodeEntityType.TransportContract => "fa-handshake",
                _ => "fa-circle-question"
            };

            var (iconSource, iconReference) = ResolveIconOrFallback(candidate, fallbackReference);

            // The candidate's id becomes the node's repository entity id.
            return (alias, displayName, entityType, candidate.Id, iconSource, iconReference);
        }

        /// <summary>
        /// Creates node details for rows that do not have a concrete repository candidate.
        /// </summary>
        private static (string alias, string displayName, C4NodeEntityType entityType, int? entityId, int? iconSource, string iconReference) BuildSyntheticParticipantNodeDetails(
            string alias,
            string displayName,
            string fallbackIconReference)
        {
            // Unbound nodes carry type Unknown and no entity id, and always use the given fallback
            // icon with source 1.
            return (alias, displayName, C4NodeEntityType.Unknown, null, 1, fallbackIconReference);
        }

        // ──────────────────────────────────────────────────────────────
        // Flow Search wire → BLL config converter
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Recursively converts Flow Search wire filter groups to BLL config filter groups,
        /// preserving nested filter groups and the inner filter set of each group.
        /// </summary>
        public static List<FilterGroup> ConvertFlowSearchFilterGroups(
            List<FlowSearchFilterGroup> filterGroups)
        {
            // Null input returns null rather than an empty list, which the recursion relies on for
            // groups without nested groups.
            if (filterGroups == null) return null;

            var result = new List<FilterGroup>();
            foreach (var filterGroup in filterGroups)
            {
                // Order becomes DisplayOrder and the wire operator enum is stored as its integer
                // value; nested groups go through this same method, to any depth.
                result.Add(new FilterGroup
                {
                    DisplayOrder    = filterGroup.Order,
                    LogicalOperatorId = (int)filterGroup.Operator,
                    Filters         = ConvertFlowSearchFilters(filterGroup.Filters),
                    FilterGroups    = ConvertFlowSearchFilterGroups(filterGroup.FilterGroups)
                });
            }

            return result;
        }

        /// <summary>
        /// Converts a Flow Search wire filter list to BLL config filters. The wire <c>type</c>
        /// discriminator drives which id field (<c>EventDetailId</c> / <c>SearchFieldId</c> /
        /// <c>EventCommentId</c>) the converter populates.
        /// </summary>
        private static List<Filter> ConvertFlowSearchFilters(
            List<FlowSearchFilter> filters)
        {
            // Null in gives null out, matching the group converter, so a group without filters
            // keeps a null Filters list.
            if (filters == null) return null;

            var result = new List<Filter>();
            foreach (var filter in filters)
            {
                var configFilter = new Filter
                {
                    FilterType            = filter.Type,
                    DisplayOrder          = filter.Order,
                    LogicalOperatorId     = (int)filter.Operator,
                    MathematicalOperatorId = filter.MathematicalOperatorId,
                    PostGroupOperatorId   = filter.PostGroupOperatorId,
                    Value                 = filter.Value,
                };

                // Only one of the three id fields is set, chosen by type; a filter of any other
                // type keeps all three unset while its other fields are still copied.
                switch (filter.Type)
                {
                    case FilterType.EventDetail:
                        configFilter.EventDetailId = filter.Id;
                        break;
                    case FilterType.SearchField:
                        configFilter.SearchFieldId = filter.Id;
                        break;
                    case FilterType.EventComment:
                        configFilter.EventCommentId = filter.Id;
                        break;
                }

                result.Add(configFilter);
            }

            return result;
        }
    }
}
