/*
 * Forwards C4 diagram, diagram set, link, connector and tag operations to DAL objects, and builds
 * a read-only view payload for one stored diagram or for a log trace. GetViewModeAsync loads a
 * diagram with its tags, persisted links, its set and the other non-archived diagrams of that set.
 * It infers more links in memory from shared repository entities and scope, and merges them with
 * the persisted links by priority. It then batch-loads node enrichments, article links,
 * operational summaries and domain and entity descriptions, and hands everything to the static
 * BuildViewModeModel. That builder and the connector, drill-through, grouping and link-status
 * helpers work only on the data they are given, so they run without a database. Separate static
 * code builds a synthetic dynamic diagram from a log trace result and converts FlowSearch filter
 * trees into DAL filter groups.
 */
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils.Extensions;
using C4DiagramModel = Gallerel.Libraries.Model.Config.C4DiagramModel;
using C4DiagramSetModel = Gallerel.Libraries.Model.Config.C4DiagramSetModel;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Manager class for C4 Diagram business operations.
/// </summary>
public class C4DiagramRepository : BaseManager, IC4DiagramService
{
   /// <summary>
   /// Marks links built in memory by BuildRuntimeInferredLinks. IsRuntimeInferredLink looks for
   /// this key together with a non-positive link id, and that test decides both the merge priority
   /// in MergeViewModeLinks and the origin shown by ResolveLinkOrigin, so changing the key or the
   /// id of inferred links changes both.
   /// </summary>
   private const string RuntimeInferredGenerationKey = "runtime-inferred";
   /// <summary>
   /// Each DAL object is assigned once by a constructor and then used by every method; nothing
   /// replaces them later, so all calls on one instance go through the same objects.
   /// </summary>
   private readonly C4Diagrams c4DiagramsContext;
   private readonly C4DiagramSets c4DiagramSetsContext;
   private readonly C4DiagramLinks c4DiagramLinksContext;
   private readonly C4NodeEnrichments c4NodeEnrichmentsContext;
   private readonly C4OperationalSummaryDal c4OperationalSummaryContext;
   private readonly Domains c4DomainsContext;
   private readonly Systems c4SystemsContext;

   /// <summary>
   ///     Default constructor.
   ///     Needed by the Web API.
   /// </summary>
   /// <param name="connectionString">
   ///     Name of the SQL database.
   /// </param>
   /// <param name="currentUser">
   ///     Name of the current user.
   /// </param>
   public C4DiagramRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
   {
      // Every DAL object gets the same connection string and current user, so all queries of this
      // instance use one database and one user identity.
      c4DiagramsContext = new C4Diagrams(connectionString, currentUser);
      c4DiagramSetsContext = new C4DiagramSets(connectionString, currentUser);
      c4DiagramLinksContext = new C4DiagramLinks(connectionString, currentUser);
      c4NodeEnrichmentsContext = new C4NodeEnrichments(connectionString, currentUser);
      c4OperationalSummaryContext = new C4OperationalSummaryDal(connectionString, currentUser);
      c4DomainsContext = new Domains(connectionString, currentUser);
      c4SystemsContext = new Systems(connectionString, currentUser);
   }

   /// <summary>
   ///     Optional DAL injection constructor for deterministic unit testing.
   /// </summary>
   /// <param name="connectionString">
   ///     Name of the SQL database.
   /// </param>
   /// <param name="currentUser">
   ///     Name of the current user.
   /// </param>
   /// <param name="c4Diagrams">
   ///     An injected DAL instance for C4 Diagrams.
   /// </param>
   /// <param name="c4DiagramSets">
   ///     An injected DAL instance for C4 Diagram Sets.
   /// </param>
   /// <param name="c4DiagramLinks">
   ///     An injected DAL instance for C4 Diagram Links.
   /// </param>
   public C4DiagramRepository(
      string connectionString,
      string currentUser,
      C4Diagrams c4Diagrams,
      C4DiagramSets c4DiagramSets,
      C4DiagramLinks c4DiagramLinks,
      C4NodeEnrichments c4NodeEnrichments,
      C4OperationalSummaryDal c4OperationalSummary,
      Domains domains = null,
      Systems systems = null) : base(connectionString, currentUser)
   {
      // Injected DAL objects are stored exactly as passed. Only the domain and system DALs fall
      // back to new instances when they are omitted; the other five are used as given.
      c4DiagramsContext = c4Diagrams;
      c4DiagramSetsContext = c4DiagramSets;
      c4DiagramLinksContext = c4DiagramLinks;
      c4NodeEnrichmentsContext = c4NodeEnrichments;
      c4OperationalSummaryContext = c4OperationalSummary;
      c4DomainsContext = domains ?? new Domains(connectionString, currentUser);
      c4SystemsContext = systems ?? new Systems(connectionString, currentUser);
   }

   /// <summary>
   /// Overload that injects only the diagram, set and link DALs. It chains to the full constructor
   /// with new enrichment and operational-summary DALs, and the domain and system DALs come from
   /// that constructor's fallback.
   /// </summary>
   public C4DiagramRepository(
      string connectionString,
      string currentUser,
      C4Diagrams c4Diagrams,
      C4DiagramSets c4DiagramSets,
      C4DiagramLinks c4DiagramLinks) : this(
      connectionString,
      currentUser,
      c4Diagrams,
      c4DiagramSets,
      c4DiagramLinks,
      new C4NodeEnrichments(connectionString, currentUser),
      new C4OperationalSummaryDal(connectionString, currentUser))
   {
   }

   /// <summary>
   /// Overload that injects only the diagram DAL; every other DAL is built from the connection
   /// string and user, as in the default constructor.
   /// </summary>
   public C4DiagramRepository(
      string connectionString,
      string currentUser,
      C4Diagrams c4Diagrams) : base(connectionString, currentUser)
   {
      c4DiagramsContext = c4Diagrams;
      c4DiagramSetsContext = new C4DiagramSets(connectionString, currentUser);
      c4DiagramLinksContext = new C4DiagramLinks(connectionString, currentUser);
      c4NodeEnrichmentsContext = new C4NodeEnrichments(connectionString, currentUser);
      c4OperationalSummaryContext = new C4OperationalSummaryDal(connectionString, currentUser);
      c4DomainsContext = new Domains(connectionString, currentUser);
      c4SystemsContext = new Systems(connectionString, currentUser);
   }

   /// <summary>
   /// Overload that injects the diagram and link DALs and builds the set, enrichment,
   /// operational-summary, domain and system DALs itself.
   /// </summary>
   public C4DiagramRepository(
      string connectionString,
      string currentUser,
      C4Diagrams c4Diagrams,
      C4DiagramLinks c4DiagramLinks) : base(connectionString, currentUser)
   {
      c4DiagramsContext = c4Diagrams;
      c4DiagramSetsContext = new C4DiagramSets(connectionString, currentUser);
      c4DiagramLinksContext = c4DiagramLinks;
      c4NodeEnrichmentsContext = new C4NodeEnrichments(connectionString, currentUser);
      c4OperationalSummaryContext = new C4OperationalSummaryDal(connectionString, currentUser);
      c4DomainsContext = new Domains(connectionString, currentUser);
      c4SystemsContext = new Systems(connectionString, currentUser);
   }


   #region C4 Diagram CRUD (delegated to DAL)

   /// <summary>
   ///     Select all C4 Diagrams matching the given filter criteria.
   /// </summary>
   public Task<List<C4DiagramModel>> GetAllAsync(int? ownerId = null,
      bool? isShared = null,
      int numberOfItems = -1,
      int page = -1,
      string filter = "",
      string orderBy = "Name",
      int? diagramState = null,
      int? level = null,
      List<int> tagIds = null,
      List<KeyValuePair<int, int>> scopeEntities = null,
      List<CustomMetaDataFilter> customMetaDataFilters = null,
      string diagramSetName = null,
      int? c4DiagramSetId = null)
   {
      // All filter arguments go to the DAL unchanged and in the same order. Paging and item count
      // default to -1, and the DAL decides how it reads that value.
      return c4DiagramsContext.SelectAllAsync(ownerId, isShared, numberOfItems, page, filter,
         orderBy, diagramState, level, tagIds, scopeEntities,
         customMetaDataFilters, diagramSetName, c4DiagramSetId);
   }

   /// <summary>
   ///     Count all C4 Diagrams matching the given filter criteria.
   /// </summary>
   public Task<int> CountAllAsync(string filter = "",
      int? diagramState = null,
      int? level = null,
      bool? isShared = null,
      List<int> tagIds = null,
      List<KeyValuePair<int, int>> scopeEntities = null,
      List<CustomMetaDataFilter> customMetaDataFilters = null,
      string diagramSetName = null,
      int? c4DiagramSetId = null)
   {
      // The parameter order differs from GetAllAsync: filter comes first, and there is no owner,
      // paging or ordering argument. Callers moving arguments between the two methods should pass
      // them by name.
      return c4DiagramsContext.CountAllAsync(filter, diagramState, level, isShared,
         tagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId);
   }

   /// <summary>
   ///     Role-filtered version of GetAllAsync, matching any of the supplied role IDs.
   /// </summary>
   public Task<List<C4DiagramModel>> GetAllByRolesAsync(
      List<int> roleIds,
      bool? isShared = null,
      int numberOfItems = -1,
      int page = -1,
      string filter = "",
      string orderBy = "Name",
      int? diagramState = null,
      int? level = null,
      List<int> tagIds = null,
      List<KeyValuePair<int, int>> scopeEntities = null,
      List<CustomMetaDataFilter> customMetaDataFilters = null,
      string diagramSetName = null,
      int? c4DiagramSetId = null)
   {
      // Passes null for the DAL parameter that follows the role list. The remaining arguments keep
      // the order used by GetAllAsync.
      return c4DiagramsContext.SelectAllByRolesAsync(roleIds, null, isShared, numberOfItems, page, filter,
         orderBy, diagramState, level, tagIds, scopeEntities,
         customMetaDataFilters, diagramSetName, c4DiagramSetId);
   }

   /// <summary>
   ///     Role-filtered version of CountAllAsync, matching any of the supplied role IDs.
   /// </summary>
   public Task<int> CountAllByRolesAsync(
      List<int> roleIds,
      string filter = "",
      int? diagramState = null,
      int? level = null,
      bool? isShared = null,
      List<int> tagIds = null,
      List<KeyValuePair<int, int>> scopeEntities = null,
      List<CustomMetaDataFilter> customMetaDataFilters = null,
      string diagramSetName = null,
      int? c4DiagramSetId = null)
   {
      return c4DiagramsContext.CountAllByRolesAsync(roleIds, filter, diagramState,
         level, isShared, tagIds, scopeEntities,
         customMetaDataFilters, diagramSetName, c4DiagramSetId);
   }

   /// <summary>
   ///     Checks if a C4 Diagram name is available (not taken) by delegating to the DAL layer.
   /// </summary>
   public virtual Task<bool> IsNameAvailableAsync(string name, int? excludeId = null, int? c4DiagramSetId = null)
   {
      // The name, the excluded id and the set id go to the DAL unchanged; how the last two narrow
      // the check is decided there.
      return c4DiagramsContext.IsNameAvailableAsync(name, excludeId, c4DiagramSetId);
   }

   /// <summary>
   /// Returns whatever the DAL returns for the id. GetViewModeAsync and the other read methods
   /// below treat a null diagram as not found.
   /// </summary>
   public Task<C4DiagramModel> GetByIdAsync(int c4DiagramId)
   {
      return c4DiagramsContext.SelectByIdAsync(c4DiagramId);
   }

   /// <summary>
   ///     Retrieves a C4 diagram by its generation key within a specific diagram set.
   /// </summary>
   public virtual Task<C4DiagramModel> GetByGenerationKeyAsync(int setId, string generationKey)
   {
      return c4DiagramsContext.SelectByGenerationKeyAsync(setId, generationKey);
   }

   public Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId)
   {
      // The attachment compression runs on the diagram's custom metadata before the DAL insert, so
      // the DAL receives the metadata in whatever form that extension leaves it.
      diagram.CustomMetaDatas.CompressUploadedAttachmentFiles();
      return c4DiagramsContext.InsertAsync(diagram, correlationId);
   }

   public Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId)
   {
      // Same compression step as InsertAsync, so inserted and updated diagrams reach the DAL in
      // the same attachment form.
      diagram.CustomMetaDatas.CompressUploadedAttachmentFiles();
      return c4DiagramsContext.UpdateAsync(diagram, correlationId);
   }

   /// <summary>
   ///     Delete a C4 Diagram by Id.
   /// </summary>
   public Task DeleteAsync(int c4DiagramId, Guid correlationId)
   {
      // Deletion and its audit correlation are handled by the diagram DAL.
      return c4DiagramsContext.DeleteAsync(c4DiagramId, correlationId);
   }

   /// <summary>
   ///     Promotes a Work C4 Diagram to Production via the DAL layer.
   /// </summary>
   /// <param name="c4DiagramId">The C4 Diagram ID to promote.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The promoted C4 Diagram.</returns>
   public Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId)
   {
      // Promotion goes to the DAL; the returned model is the DAL's result.
      return c4DiagramsContext.PromoteAsync(c4DiagramId, correlationId);
   }

   /// <summary>
   /// Returns null when the diagram does not exist. Otherwise the steps run in order: tags,
   /// scope-system icon, persisted links, own set, the set's other diagrams, inferred links and
   /// merge, any link targets not yet loaded, their sets, then batched enrichment and summary loads
   /// keyed by the entity ids on the diagram's nodes and boundaries. Each query covers a whole
   /// batch, so the number of DAL calls does not grow with the number of nodes; it grows only with
   /// the number of link targets outside the set.
   /// </summary>
   public async Task<C4DiagramViewModeModel> GetViewModeAsync(
      int c4DiagramId,
      bool useContracts = false,
      List<int> allowedResourceIds = null)
   {
      var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
      if (diagram is null)
      {
         return null;
      }

      var tags = await c4DiagramsContext.GetTagsByC4DiagramIdAsync(c4DiagramId);
      // A null tag result becomes an empty list, because BuildViewModeModel reads
      // ArticleTags.Count and filters the list without a null check.
      diagram.ArticleTags = tags ?? [];

      // Project the scope entity's icon onto the diagram's covering System boundary
      // so single-system diagrams (gen:boundary:l2:{ns}:{scopeId}) render with the
      // Active Systems / Systems-block icon rather than the boundary's legacy default.
      var scopeSystem = LoadScopeSystem(diagram);
      // The icon must be copied onto the boundary before BuildViewModeModel reads the boundary's
      // icon fields. For a diagram not scoped to a System, LoadScopeSystem returns null and this
      // call changes nothing.
      ProjectScopeSystemBoundaryIcon(diagram, scopeSystem);

      // Links stored with this diagram as their source; they take part in the merge below next to
      // the inferred ones.
      var persistedLinks = await c4DiagramLinksContext.SelectBySourceDiagramIdAsync(c4DiagramId);

      // Load the diagram set metadata
      C4DiagramSetModel diagramSet = null;
      // A set id of zero or less means the diagram has no set, so no set is loaded and the view
      // model later carries SetMetadata with only that id.
      if (diagram.C4DiagramSetId > 0)
      {
         diagramSet = await c4DiagramSetsContext.SelectByIdAsync(diagram.C4DiagramSetId);
      }

      // Pre-load target diagram metadata and sets to avoid per-link repository queries.
      // Include ALL non-archived diagrams in the set (not only those with links),
      // enabling runtime link inference.
      var targetDiagramCache = new Dictionary<int, C4DiagramModel>();
      var targetDiagrams = new List<C4DiagramModel>();

      if (diagram.C4DiagramSetId > 0)
      {
         // Loads every diagram of the same set with default filters, then drops the diagram being
         // viewed and archived ones. For example, with set members 4, 5 and 6, where 6 is
         // archived, viewing diagram 4 gives targets [5]. These become both the cache and the only
         // candidates for runtime inference.
         targetDiagrams = (await c4DiagramsContext.SelectAllAsync(c4DiagramSetId: diagram.C4DiagramSetId))
            .Where(d => d.C4DiagramId != diagram.C4DiagramId && d.DiagramState != C4DiagramState.Archived)
            .ToList();

         foreach (var target in targetDiagrams)
         {
            // Cache entries are keyed by diagram id; each target appears once because a diagram id
            // is unique within the selected list.
            targetDiagramCache[target.C4DiagramId] = target;
         }
      }

      // Inference sees only the set members loaded above, so a diagram in another set can reach
      // the view only through a persisted link.
      var runtimeInferredLinks = BuildRuntimeInferredLinks(diagram, targetDiagrams);
      // The merge runs before the remaining target ids are collected, so the extra lookups below
      // cover only links that survived the merge.
      var links = MergeViewModeLinks(persistedLinks, runtimeInferredLinks);

      // Persisted links may point outside the set or at archived diagrams, which the set query
      // filtered out. Those targets are loaded one by one here. A target the DAL cannot find stays
      // out of the cache, and ClassifyLinkStatic then marks its link Broken with MissingTarget; an
      // archived one that is found is marked TargetArchived.
      var distinctTargetIds = links.Select(l => l.TargetC4DiagramId).Distinct().ToList();
      foreach (var targetId in distinctTargetIds)
      {
         if (!targetDiagramCache.ContainsKey(targetId))
         {
            var targetDiagram = await c4DiagramsContext.SelectByIdAsync(targetId);
            if (targetDiagram is not null)
            {
               targetDiagramCache[targetId] = targetDiagram;
            }
         }
      }

      // Pre-load diagram sets for all target diagrams (including scope-bound targets).
      var targetSetCache = new Dictionary<int, C4DiagramSetModel>();
      // The set ids of all cached targets, skipping those with no set. The set of the diagram
      // being viewed is reused rather than queried again, and sets the DAL cannot find are left
      // out, so BuildGroupedLinks shows no set name for them.
      var targetSetIds = targetDiagramCache.Values
         .Select(d => d.C4DiagramSetId)
         .Where(sid => sid > 0)
         .Distinct()
         .ToList();
      foreach (var targetId in targetSetIds)
      {
         if (!targetSetCache.ContainsKey(targetId))
         {
            if (diagramSet is not null && diagramSet.C4DiagramSetId == targetId)
            {
               targetSetCache[targetId] = diagramSet;
            }
            else
            {
               var targetSet = await c4DiagramSetsContext.SelectByIdAsync(targetId);
               if (targetSet is not null)
               {
                  targetSetCache[targetId] = targetSet;
               }
            }
         }
      }

      // The per-type id lists are made distinct, so an entity placed on several nodes is loaded
      // once. Nodes without an entity id are skipped, and these three lists only cover System,
      // Service and Contract bindings.
      var systemIds = diagram.Nodes
         .Where(n => n.RepositoryEntityType == C4NodeEntityType.System && n.RepositoryEntityId.HasValue)
         .Select(n => n.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      var serviceIds = diagram.Nodes
         .Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue)
         .Select(n => n.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      var contractIds = diagram.Nodes
         .Where(n => n.RepositoryEntityType == C4NodeEntityType.Contract && n.RepositoryEntityId.HasValue)
         .Select(n => n.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      // Enrichments come back keyed by (entity type, entity id), the same key BuildViewModeModel
      // builds from each bound node.
      var nodeEnrichments = await c4NodeEnrichmentsContext.LoadAsync(systemIds, serviceIds, contractIds);
      var nodeIds = diagram.Nodes.Select(n => n.C4DiagramNodeId).ToList();
      // Stored article links are requested for every node id, bound or not, and come back keyed by
      // node id.
      var nodeArticleLinks = await c4NodeEnrichmentsContext.LoadArticleLinksAsync(nodeIds);
      // Inferred article links are requested for all bound entity pairs, which includes entity
      // types beyond the three id lists above.
      var inferredArticleLinks = await c4NodeEnrichmentsContext.LoadInferredArticleLinksAsync(NodeEntityBindings(diagram));

      // Domain ids come only from boundaries; nodes never contribute a domain id.
      var domainIds = diagram.Boundaries
         .Where(b => b.DomainId.HasValue)
         .Select(b => b.DomainId.Value)
         .Distinct()
         .ToList();

      // Node and domain summaries are loaded in one call. The contract flag and the
      // allowed-resource list are forwarded unchanged, so any access filtering they imply happens
      // in the DAL.
      var operationalSummaries = await c4OperationalSummaryContext.LoadAsync(
         systemIds,
         serviceIds,
         domainIds,
         useContracts,
         contractIds,
         allowedResourceIds);

      Dictionary<int, string> domainNameLookup = null;
      Dictionary<int, string> domainDescriptionLookup = null;
      // Both domain lookups stay null when no boundary has a domain, and BuildViewModeModel reads
      // a null lookup as "no name or description". ToDictionary needs each returned DomainId to be
      // unique, and it throws if one repeats.
      if (domainIds.Count > 0)
      {
         var domainLights = c4DomainsContext.SelectLightByDomainIds(domainIds, false);
         domainNameLookup = domainLights
            .Where(d => d.DomainId.HasValue)
            .ToDictionary(d => d.DomainId.Value, d => d.Name);
         domainDescriptionLookup = domainLights
            .Where(d => d.DomainId.HasValue)
            .ToDictionary(d => d.DomainId.Value, d => d.Description);
      }

      Dictionary<(C4NodeEntityType EntityType, int EntityId), string> entityDescriptionLookup = null;
      // Entity descriptions are fetched only when at least one node is bound to a System, Service
      // or Contract; otherwise the lookup stays null.
      if (systemIds.Count > 0 || serviceIds.Count > 0 || contractIds.Count > 0)
      {
         entityDescriptionLookup = await c4NodeEnrichmentsContext.LoadEntityDescriptionsAsync(systemIds, serviceIds, contractIds);
      }

      // All loading is finished here; the static builder only projects the gathered data and makes
      // no further queries.
      return BuildViewModeModel(diagram, links, diagramSet, targetDiagramCache, targetSetCache,
         nodeEnrichments, operationalSummaries, nodeArticleLinks, domainNameLookup, domainDescriptionLookup, entityDescriptionLookup, inferredArticleLinks);
   }

   /// <summary>
   /// Returns the distinct (type, id) pairs of all bound nodes. Unlike the per-type lists in
   /// GetViewModeAsync, this keeps every type other than Unbound, so for example Message Type
   /// bindings are included. Nodes with a type but no id are skipped.
   /// </summary>
   public static List<(C4NodeEntityType EntityType, int EntityId)> NodeEntityBindings(C4DiagramModel diagram)
   {
      return diagram.Nodes
         .Where(n => n.RepositoryEntityType != C4NodeEntityType.Unbound && n.RepositoryEntityId.HasValue)
         .Select(n => (n.RepositoryEntityType, n.RepositoryEntityId.Value))
         .Distinct()
         .ToList();
   }

   /// <summary>
   /// Stored links are kept as they are, while each inferred article is rewritten as a link of this
   /// node with id 0 and origin Inferred. Links are grouped by ArticleId, and the one whose
   /// LinkOrigin has the lowest numeric value survives, with ties going to the lower
   /// C4DiagramNodeArticleId. The result is ordered by origin value and then by title, ignoring
   /// case. When both a stored and an inferred link name article 7, only one entry for 7 remains.
   /// </summary>
   public static List<C4NodeArticleLinkModel> MergeNodeArticleLinks(
      C4DiagramNodeModel node,
      IEnumerable<C4NodeArticleLinkModel> stored,
      IEnumerable<C4NodeArticleLinkModel> inferred)
   {
      // A null stored or inferred list counts as empty, so either source may be missing.
      var merged = new List<C4NodeArticleLinkModel>(stored ?? []);
      foreach (var article in inferred ?? Array.Empty<C4NodeArticleLinkModel>())
      {
         merged.Add(new C4NodeArticleLinkModel
         {
            C4DiagramNodeArticleId = 0,
            C4DiagramNodeId = node.C4DiagramNodeId,
            ArticleId = article.ArticleId,
            ArticleTitle = article.ArticleTitle,
            ContentType = article.ContentType,
            LinkOrigin = C4LinkOriginType.Inferred,
            InferredReason = string.IsNullOrWhiteSpace(article.InferredReason)
               ? $"documents the same {C4NodeEntityTypeLabel(node.RepositoryEntityType)}"
               : article.InferredReason,
         });
      }

      return merged
         .GroupBy(link => link.ArticleId)
         .Select(group => group.OrderBy(link => (int)link.LinkOrigin).ThenBy(link => link.C4DiagramNodeArticleId).First())
         .OrderBy(link => (int)link.LinkOrigin)
         .ThenBy(link => link.ArticleTitle, StringComparer.OrdinalIgnoreCase)
         .ToList();
   }

   /// <summary>
   /// Turns an entity type into readable text for the inferred-article reason: Message Type gets a
   /// space, Unbound becomes the generic word "entity", and any other type uses its enum name.
   /// </summary>
   private static string C4NodeEntityTypeLabel(C4NodeEntityType entityType)
   {
      return entityType switch
      {
         C4NodeEntityType.MessageType => "Message Type",
         C4NodeEntityType.Unbound => "entity",
         _ => entityType.ToString(),
      };
   }

   /// <summary>
   /// Builds auto-created links from the viewed diagram to other diagrams of its set using three
   /// rules. A bound node links to every target that has a node bound to the same entity, and to
   /// every target scoped to that entity. If the source diagram has a scope, targets holding a node
   /// of the scope entity get a DrillUpTo link from the scope boundary, and targets sharing the
   /// scope get a MightKnow link from the diagram itself. AddInferredLink keeps the first link for
   /// each (node, boundary, target) key.
   /// </summary>
   private static List<C4DiagramLinkModel> BuildRuntimeInferredLinks(
      C4DiagramModel sourceDiagram,
      List<C4DiagramModel> targetDiagrams)
   {
      // With no other diagrams in the set there is nothing to link to, so the scope and entity
      // maps are not built.
      if (targetDiagrams.Count == 0)
      {
         return [];
      }

      (C4NodeEntityType EntityType, int EntityId)? resolvedScopeKey = sourceDiagram.ScopeEntityType.HasValue
         && sourceDiagram.ScopeEntityId.HasValue
         && sourceDiagram.ScopeEntityType.Value > 0
         ? ((C4NodeEntityType)sourceDiagram.ScopeEntityType.Value, sourceDiagram.ScopeEntityId.Value)
         : null;

      // The scope key above is set only when the source diagram has both a scope type above zero
      // and a scope id. Only bound nodes can match another diagram, so unbound nodes and nodes
      // without an entity id are filtered out here.
      var sourceNodes = sourceDiagram.Nodes
         .Where(n => n.RepositoryEntityType != C4NodeEntityType.Unbound && n.RepositoryEntityId.HasValue)
         .ToList();

      // Maps each (entity type, entity id) to the distinct ids of the target diagrams holding a
      // node bound to it. For example, if diagrams 5 and 9 both contain System 42, then (System,
      // 42) maps to [5, 9], even when 5 holds it on two nodes.
      var diagramsByEntityKey = targetDiagrams
         .SelectMany(d => d.Nodes.Select(node => new { Diagram = d, Node = node }))
         .Where(x => x.Node.RepositoryEntityType != C4NodeEntityType.Unbound && x.Node.RepositoryEntityId.HasValue)
         .GroupBy(x => (x.Node.RepositoryEntityType, x.Node.RepositoryEntityId.Value))
         .ToDictionary(
            g => g.Key,
            g => g.Select(x => x.Diagram.C4DiagramId).Distinct().ToList());

      // Maps each scope key to the target diagrams scoped to it, using the same positive-type rule
      // as the source scope. Targets without a full scope are left out.
      var diagramsByScope = new Dictionary<(C4NodeEntityType EntityType, int EntityId), List<int>>();
      foreach (var target in targetDiagrams)
      {
         if (target.ScopeEntityType.HasValue && target.ScopeEntityId.HasValue && target.ScopeEntityType.Value > 0)
         {
            var scopeKey = ((C4NodeEntityType)target.ScopeEntityType.Value, target.ScopeEntityId.Value);
            if (!diagramsByScope.TryGetValue(scopeKey, out var diagrams))
            {
               diagrams = [];
               diagramsByScope[scopeKey] = diagrams;
            }

            diagrams.Add(target.C4DiagramId);
         }
      }

      // Keying by source node, source boundary and target allows one inferred link per anchor and
      // target. That is the key MergeViewModeLinks uses to match persisted links.
      var inferredByKey = new Dictionary<(int? SourceNodeId, int? SourceBoundaryId, int TargetDiagramId), C4DiagramLinkModel>();

      foreach (var node in sourceNodes)
      {
         // The null-forgiving operator is backed by the filter above, which kept only nodes that
         // have an entity id.
         var key = (node.RepositoryEntityType, node.RepositoryEntityId!.Value);

         // A shared entity produces a link from this node with no suggested type, so
         // AddInferredLink asks C4LinkCandidateService to choose the type.
         if (diagramsByEntityKey.TryGetValue(key, out var mappedDiagramIds))
         {
            foreach (var targetDiagramId in mappedDiagramIds)
            {
               AddInferredLink(inferredByKey, sourceDiagram, targetDiagrams,
                  sourceNodeId: node.C4DiagramNodeId,
                  sourceBoundaryId: null,
                  targetDiagramId: targetDiagramId);
            }
         }

         // A target scoped to this node's entity gets a link from the node too. If the same target
         // was already added by the shared-entity rule, the key is equal and the second call is
         // skipped.
         if (diagramsByScope.TryGetValue(key, out var scopedDiagramIds))
         {
            foreach (var targetDiagramId in scopedDiagramIds)
            {
               AddInferredLink(inferredByKey, sourceDiagram, targetDiagrams,
                  sourceNodeId: node.C4DiagramNodeId,
                  sourceBoundaryId: null,
                  targetDiagramId: targetDiagramId);
            }
         }
      }

      // The scope-level rules create diagram- or boundary-anchored links, which is why
      // sourceNodeId is null in both of them.
      if (resolvedScopeKey.HasValue)
      {
         var resolvedScopeKeyValue = resolvedScopeKey.Value;
         // The scope boundary is the first boundary bound to the scope entity. If there is none,
         // the id stays null and the DrillUpTo link below is anchored to the diagram itself.
         var scopeBoundary = sourceDiagram.Boundaries.FirstOrDefault(b =>
            b.RepositoryEntityType == (int)resolvedScopeKeyValue.EntityType &&
               b.RepositoryEntityId == resolvedScopeKeyValue.EntityId);

         var scopeBoundaryId = scopeBoundary?.C4DiagramBoundaryId;

         // Targets holding a node of the source's scope entity are treated as the parent view. For
         // example, a diagram scoped to System 42 links up to a diagram that shows System 42 as a
         // node.
         if (diagramsByEntityKey.TryGetValue(resolvedScopeKeyValue, out var explicitScopeMappedDiagramIds))
         {
            foreach (var targetDiagramId in explicitScopeMappedDiagramIds)
            {
               AddInferredLink(inferredByKey, sourceDiagram, targetDiagrams,
                  sourceNodeId: null,
                  sourceBoundaryId: scopeBoundaryId,
                  targetDiagramId: targetDiagramId,
                  suggestedType: C4DiagramLinkType.DrillUpTo);
            }
         }

         // Targets with the same scope as the source become MightKnow links. If no scope boundary
         // exists, a DrillUpTo link to the same target already has the key (null, null, target),
         // so the DrillUpTo link is kept and the MightKnow one is skipped.
         foreach (var target in targetDiagrams)
         {
            if (target.ScopeEntityType == (int)resolvedScopeKeyValue.EntityType
               && target.ScopeEntityId == resolvedScopeKeyValue.EntityId)
            {
               AddInferredLink(inferredByKey, sourceDiagram, targetDiagrams,
                  sourceNodeId: null,
                  sourceBoundaryId: null,
                  targetDiagramId: target.C4DiagramId,
                  suggestedType: C4DiagramLinkType.MightKnow);
            }
         }
      }

      // Only one link per key is returned, so a node linked to a target by both node rules still
      // produces a single link.
      return inferredByKey.Values.ToList();
   }

   /// <summary>
   /// Adds at most one link per key, and the first caller for a key decides its type. The type is
   /// the suggested one if given; otherwise C4LinkCandidateService.SuggestLinkType decides when the
   /// target is in the list, and DrillDownTo is used when it is not. Each link gets id 0,
   /// IsAutoCreated true and the runtime generation key, which are the fields IsRuntimeInferredLink
   /// checks.
   /// </summary>
   private static void AddInferredLink(
      Dictionary<(int? SourceNodeId, int? SourceBoundaryId, int TargetDiagramId), C4DiagramLinkModel> inferredByKey,
      C4DiagramModel sourceDiagram,
      List<C4DiagramModel> targetDiagrams,
      int? sourceNodeId,
      int? sourceBoundaryId,
      int targetDiagramId,
      C4DiagramLinkType? suggestedType = null)
   {
      // A link from a diagram to itself is never created. The target list already leaves out the
      // source, but the scope and entity maps are passed only target ids, so this check stays
      // local.
      if (targetDiagramId == sourceDiagram.C4DiagramId)
      {
         return;
      }

      var key = (sourceNodeId, sourceBoundaryId, targetDiagramId);
      // An existing key keeps its link, so the order of the rule loops in
      // BuildRuntimeInferredLinks decides which type a shared key ends up with.
      if (inferredByKey.ContainsKey(key))
      {
         return;
      }

      var target = targetDiagrams.FirstOrDefault(d => d.C4DiagramId == targetDiagramId);
      var linkType = suggestedType ?? (target is null
         ? C4DiagramLinkType.DrillDownTo
         : C4LinkCandidateService.SuggestLinkType(sourceDiagram, target));

      inferredByKey[key] = new C4DiagramLinkModel
      {
         C4DiagramLinkId = 0,
         SourceC4DiagramId = sourceDiagram.C4DiagramId,
         SourceC4DiagramNodeId = sourceNodeId,
         SourceC4DiagramBoundaryId = sourceBoundaryId,
         TargetC4DiagramId = targetDiagramId,
         LinkType = linkType,
         IsAutoCreated = true,
         GenerationKey = RuntimeInferredGenerationKey,
      };
   }

   /// <summary>
   /// Persisted and inferred links are ranked (manual 0, runtime-inferred 1, other auto-created 2)
   /// and sorted by rank. OrderBy keeps input order for equal ranks, and persisted links come
   /// first. The first link per (node, boundary, target) key wins. For example, a persisted auto
   /// link and an inferred link for node 3 to diagram 9 leave only the inferred one, while a manual
   /// link for that key beats both.
   /// </summary>
   private static List<C4DiagramLinkModel> MergeViewModeLinks(List<C4DiagramLinkModel> persistedLinks, List<C4DiagramLinkModel> inferredLinks)
   {
      var mergedLinks = persistedLinks.Concat(inferredLinks)
         .Select(link => new
         {
            Link = link,
            Key = (link.SourceC4DiagramNodeId, link.SourceC4DiagramBoundaryId, link.TargetC4DiagramId),
            Rank = ResolveLinkPriority(link),
         })
         .OrderBy(item => item.Rank)
         .ToList();

      var linksByKey = new Dictionary<(int?, int?, int), C4DiagramLinkModel>();
      foreach (var item in mergedLinks)
      {
         if (!linksByKey.ContainsKey(item.Key))
         {
            linksByKey[item.Key] = item.Link;
         }
      }

      return linksByKey.Values.ToList();
   }

   /// <summary>
   /// A lower number means a higher priority in MergeViewModeLinks: manual links first, then links
   /// inferred at view time, then links auto-created and stored earlier.
   /// </summary>
   private static int ResolveLinkPriority(C4DiagramLinkModel link)
   {
      if (!link.IsAutoCreated)
      {
         return 0;
      }

      if (IsRuntimeInferredLink(link))
      {
         return 1;
      }

      return 2;
   }

   /// <summary>
   /// Both conditions are needed: a stored row with a positive id counts as a plain auto link even
   /// if it carries the same generation key, so only links built in memory count as inferred.
   /// </summary>
   private static bool IsRuntimeInferredLink(C4DiagramLinkModel link)
   {
      return link.C4DiagramLinkId <= 0 &&
         string.Equals(link.GenerationKey, RuntimeInferredGenerationKey, StringComparison.Ordinal);
   }

   /// <summary>
   /// Projects a loaded diagram and its lookups into the view model without any I/O. Each optional
   /// lookup may be null, which just leaves the related field empty: no enrichment counts,
   /// summaries, domain names or entity descriptions. Links are used twice, for the grouped
   /// navigation lists and for connector drill-through.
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
      Dictionary<(C4NodeEntityType EntityType, int EntityId), List<C4NodeArticleLinkModel>> inferredArticleLinks = null)
   {
      // Grouped links come from the same merged list as the connector drill-through, so both see
      // the same links.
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
         SetMetadata = diagramSet is null
            ? new C4ViewModeSetMetadataModel { C4DiagramSetId = diagram.C4DiagramSetId }
            : new C4ViewModeSetMetadataModel
            {
               C4DiagramSetId = diagramSet.C4DiagramSetId,
               Name = diagramSet.Name,
               Description = diagramSet.Description,
            },
         Nodes = diagram.Nodes.Select(n =>
         {
            // Merge static document links with inferred (related-entity) links
            var storedLinks = nodeArticleLinks != null && nodeArticleLinks.TryGetValue(n.C4DiagramNodeId, out var links2)
               ? links2
               : [];
            // Inferred article links are looked up by entity, so only bound nodes with an entity
            // id get them; stored links above are looked up by node id and may exist for unbound
            // nodes too.
            var inferredLinks = inferredArticleLinks != null
               && n.RepositoryEntityType != C4NodeEntityType.Unbound
               && n.RepositoryEntityId.HasValue
               && inferredArticleLinks.TryGetValue((n.RepositoryEntityType, n.RepositoryEntityId.Value), out var inf)
               ? inf
               : [];
            // The merge happens before the enrichment is chosen, so both enrichment variants below
            // carry the same merged article links.
            var mergedArticleLinks = MergeNodeArticleLinks(n, storedLinks, inferredLinks);

            // The default enrichment has only article links. It is replaced by a full copy when an
            // enrichment exists for the node's entity, and that copy still uses the merged links
            // rather than any links on the loaded enrichment.
            var enrichment = new C4ViewModeNodeEnrichmentModel
            {
               ArticleLinks = mergedArticleLinks,
            };

            if (nodeEnrichments != null
               && n.RepositoryEntityType != C4NodeEntityType.Unbound
               && n.RepositoryEntityId.HasValue
               && nodeEnrichments.TryGetValue((n.RepositoryEntityType, n.RepositoryEntityId.Value), out var nodeEnrichment))
            {
               enrichment = new C4ViewModeNodeEnrichmentModel
               {
                  TagCount = nodeEnrichment.TagCount,
                  CustomMetaDataCount = nodeEnrichment.CustomMetaDataCount,
                  ExternalUrl = nodeEnrichment.ExternalUrl,
                  HasRemoteActions = nodeEnrichment.HasRemoteActions,
                  ArticleTags = nodeEnrichment.ArticleTags,
                  ArticleLinks = mergedArticleLinks,
               };
            }

            // The summary stays null for unbound nodes or when no summary exists for the entity,
            // so the node's operational summary field is empty.
            C4OperationalSummaryBase operationalSummary = null;
            if (operationalSummaries != null
               && n.RepositoryEntityType != C4NodeEntityType.Unbound
               && n.RepositoryEntityId.HasValue
               && operationalSummaries.NodeSummaries.TryGetValue((n.RepositoryEntityType, n.RepositoryEntityId.Value), out var nodeSummary))
            {
               operationalSummary = nodeSummary;
            }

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
               EntityDescription = (n.RepositoryEntityType != C4NodeEntityType.Unbound
                  && n.RepositoryEntityId.HasValue
                  && entityDescriptionLookup != null
                  && entityDescriptionLookup.TryGetValue((n.RepositoryEntityType, n.RepositoryEntityId.Value), out var desc))
                  ? desc
                  : null,
               LogicalNodeName = n.LogicalNodeName,
               LogicalNodeDiagramId = n.LogicalNodeDiagramId,
               LogicalC4DiagramNodeId = n.LogicalC4DiagramNodeId,
               Enrichment = enrichment,
               OperationalSummary = operationalSummary,
            };
         }).ToList(),
         Boundaries = diagram.Boundaries.Select(b =>
         {
            // Boundary summaries are keyed by domain id, so only domain boundaries can carry one.
            C4OperationalSummaryBase operationalSummary = null;
            if (operationalSummaries != null
               && b.DomainId.HasValue
               && operationalSummaries.BoundarySummaries.TryGetValue(b.DomainId.Value, out var domainSummary))
            {
               operationalSummary = domainSummary;
            }

            // By default a boundary shows its stored entity binding, and a boundary with no stored
            // type is shown as Unbound.
            var effectiveEntityType = b.RepositoryEntityType ?? (int)C4NodeEntityType.Unbound;
            var effectiveEntityId = b.RepositoryEntityId;

            // When summaries were supplied, the synthetic boundary of a system-scoped diagram is
            // shown as bound to that System. For example, a diagram scoped to System 42 whose
            // boundary has alias "sys_42" shows RepositoryEntityType System with id 42, even if
            // the stored boundary row is unbound.
            if (operationalSummaries != null
               && IsScopeSystemBoundary(diagram, b))
            {
               effectiveEntityType = (int)C4NodeEntityType.System;
               effectiveEntityId = diagram.ScopeEntityId;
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
               RepositoryEntityType = (C4NodeEntityType)effectiveEntityType,
               RepositoryEntityId = effectiveEntityId,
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
               OperationalSummary = operationalSummary,
            };
         }).ToList(),
         Connectors = BuildConnectorViewModels(diagram, links, targetDiagramCache),
         GroupedLinks = groupedLinks,
         EnrichmentSummary = new C4ViewModeEnrichmentSummaryModel
         {
            TagCount = diagram.ArticleTags.Count,
            CustomMetaDataCount = diagram.CustomMetaDatas?.Count ?? 0,
            HasExternalLink = !string.IsNullOrWhiteSpace(diagram.WebSite),
            ExternalUrl = string.IsNullOrWhiteSpace(diagram.WebSite) ? null : diagram.WebSite,
            ArticleTags = diagram.ArticleTags
               .Where(t => t.ArticleTagId.HasValue)
               .Select(t => new C4ViewModeArticleTagEntryModel
               {
                  ArticleTagId = t.ArticleTagId.Value,
                  Name = t.Name,
               })
               .ToList(),
         },
         HasRemoteActions = false,
         HasDynamicDiagram = diagram.DiagramType == C4DiagramType.DynamicL2,
      };

      // The view model is returned as built; nothing is stored.
      return viewModel;
   }

   /// <summary>
   /// Picks out the boundary that stands for the diagram's scope System. The diagram must be scoped
   /// to a System, and the boundary must be a top-level System boundary with no domain. It then
   /// matches any of three things: the alias "sys_{scopeId}", the scope entity's name (trimmed,
   /// ignoring case), or the generation key built from the set id and the scope id.
   /// </summary>
   private static bool IsScopeSystemBoundary(
      C4DiagramModel diagram,
      C4DiagramBoundaryModel boundary)
   {
      if (diagram.ScopeEntityType != (int)C4ScopeEntityType.System
         || diagram.ScopeEntityId is null)
      {
         return false;
      }

      if (boundary.BoundaryType != (int)C4BoundaryType.System
         || boundary.DomainId is not null
         || boundary.ParentC4DiagramBoundaryId is not null)
      {
         return false;
      }

      // The synthetic alias is the cheapest test, so it is checked first. For scope id 42 the
      // boundary alias "SYS_42" also matches, since case is ignored.
      var syntheticAlias = $"sys_{diagram.ScopeEntityId.Value}";
      if (string.Equals(boundary.Alias, syntheticAlias, StringComparison.OrdinalIgnoreCase))
      {
         return true;
      }

      // A blank or missing scope name skips the name test, so an unnamed boundary is not matched
      // against an empty scope name.
      var scopeSystemName = diagram.ScopeEntityName?.Trim();
      if (!string.IsNullOrWhiteSpace(scopeSystemName)
         && string.Equals(boundary.DisplayName?.Trim(), scopeSystemName, StringComparison.OrdinalIgnoreCase))
      {
         return true;
      }

      // The key is built from the diagram's set id and scope id, so a boundary generated for the
      // same system in another set does not match.
      var systemDiagramKey = $"gen:boundary:l2:{diagram.C4DiagramSetId}:{diagram.ScopeEntityId.Value}";
      return string.Equals(boundary.GenerationKey, systemDiagramKey, StringComparison.OrdinalIgnoreCase);
   }

   /// <summary>
   ///     Mutates the in-memory C4 View payload so single-system diagrams (where the covering System
   ///     <see cref="C4DiagramBoundaryModel"/> is a synthetic <c>"sys_{scopeId}"</c> row with no
   ///     <see cref="C4DiagramBoundaryModel.DomainId"/>) render with the same icon users see for that
   ///     system under Active Systems and the Systems block — i.e. the scope entity's
   ///     <see cref="Gallerel.Libraries.Model.Config.System.ComponentTypeIconSource"/> /
   ///     <see cref="Gallerel.Libraries.Model.Config.System.ComponentTypeIconReference"/>.
   ///     When the boundary already carries its own icon, leaves it untouched.
   /// </summary>
   internal static void ProjectScopeSystemBoundaryIcon(C4DiagramModel diagram, Gallerel.Libraries.Model.Config.System scopeSystem)
   {
      if (scopeSystem is null)
      {
         return;
      }

      // Only the first matching boundary receives the icon; any other matching boundaries keep
      // their own values.
      var boundary = diagram.Boundaries.FirstOrDefault(boundary => IsScopeSystemBoundary(diagram, boundary));
      if (boundary is null)
      {
         return;
      }

      // Each of the three fields is filled on its own and only when the boundary lacks it. A
      // boundary with its own component type but no icon reference therefore gets only the
      // reference from the system.
      if (!boundary.C4ComponentTypeId.HasValue && scopeSystem.ComponentTypeId.HasValue)
      {
         boundary.C4ComponentTypeId = scopeSystem.ComponentTypeId;
      }

      if (!boundary.ComponentTypeIconSource.HasValue && scopeSystem.ComponentTypeIconSource.HasValue)
      {
         boundary.ComponentTypeIconSource = scopeSystem.ComponentTypeIconSource;
      }

      if (string.IsNullOrWhiteSpace(boundary.ComponentTypeIconReference)
         && !string.IsNullOrWhiteSpace(scopeSystem.ComponentTypeIconReference))
      {
         boundary.ComponentTypeIconReference = scopeSystem.ComponentTypeIconReference;
      }
   }

   /// <summary>
   /// Returns the System named by the diagram's scope, or null when the diagram is not scoped to a
   /// System or has no scope id. The DAL call is synchronous even though its caller is async.
   /// </summary>
   private Gallerel.Libraries.Model.Config.System LoadScopeSystem(C4DiagramModel diagram)
   {
      if (diagram.ScopeEntityType != (int)C4ScopeEntityType.System || diagram.ScopeEntityId is null)
      {
         return null;
      }

      return c4SystemsContext.SelectById(diagram.ScopeEntityId.Value);
   }

   /// <summary>
   /// Runs the same id extraction and summary load as GetViewModeAsync without building the rest of
   /// the view, and returns null when the diagram does not exist. The contract flag and
   /// allowed-resource list are forwarded in the same way.
   /// </summary>
   public async Task<C4OperationalSummaryResult> GetOperationalSummariesAsync(
      int c4DiagramId,
      bool useContracts = false,
      List<int> allowedResourceIds = null)
   {
      var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
      if (diagram is null)
      {
         return null;
      }

      var systemIds = diagram.Nodes
         .Where(n => n.RepositoryEntityType == C4NodeEntityType.System && n.RepositoryEntityId.HasValue)
         .Select(n => n.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      var serviceIds = diagram.Nodes
         .Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue)
         .Select(n => n.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      var domainIds = diagram.Boundaries
         .Where(b => b.DomainId.HasValue)
         .Select(b => b.DomainId.Value)
         .Distinct()
         .ToList();

      var contractIds = diagram.Nodes
         .Where(node => node.RepositoryEntityType == C4NodeEntityType.Contract && node.RepositoryEntityId.HasValue)
         .Select(node => node.RepositoryEntityId.Value)
         .Distinct()
         .ToList();

      return await c4OperationalSummaryContext.LoadAsync(
         systemIds,
         serviceIds,
         domainIds,
         useContracts,
         contractIds,
         allowedResourceIds);
   }

   /// <summary>
   /// Builds details for loose entity ids that need not belong to a diagram. Ids are made positive
   /// and distinct, and contract ids are dropped unless useContracts is set. If nothing is left, it
   /// returns an empty list without any DAL call. Results are listed as systems, then services,
   /// then contracts, each in the input order after filtering. For example, systemIds [3, 0, 3, -1,
   /// 5] become [3, 5].
   /// </summary>
   public async Task<List<C4RuntimeEntityDetailsModel>> GetRuntimeEntityDetailsAsync(
      IEnumerable<int> systemIds,
      IEnumerable<int> serviceIds,
      IEnumerable<int> contractIds,
      bool useContracts = false,
      List<int> allowedResourceIds = null)
   {
      var normalizedSystemIds = DistinctPositiveIds(systemIds);
      var normalizedServiceIds = DistinctPositiveIds(serviceIds);
      var normalizedContractIds = useContracts ? DistinctPositiveIds(contractIds) : [];

      if (normalizedSystemIds.Count == 0 && normalizedServiceIds.Count == 0 && normalizedContractIds.Count == 0)
      {
         return [];
      }

      var enrichments = await c4NodeEnrichmentsContext.LoadAsync(normalizedSystemIds, normalizedServiceIds, normalizedContractIds);
      var descriptions = await c4NodeEnrichmentsContext.LoadEntityDescriptionsAsync(normalizedSystemIds, normalizedServiceIds, normalizedContractIds);
      // No domain ids are passed, because loose entity details have no boundaries; only node
      // summaries are read from the result.
      var summaries = await c4OperationalSummaryContext.LoadAsync(
         normalizedSystemIds,
         normalizedServiceIds,
         [],
         useContracts,
         normalizedContractIds,
         allowedResourceIds);

      // The capacity equals the number of details that can be produced, one per normalized id.
      var details = new List<C4RuntimeEntityDetailsModel>(
         normalizedSystemIds.Count + normalizedServiceIds.Count + normalizedContractIds.Count);

      details.AddRange(BuildRuntimeEntityDetails(
         normalizedSystemIds,
         C4NodeEntityType.System,
         enrichments,
         descriptions,
         summaries));

      details.AddRange(BuildRuntimeEntityDetails(
         normalizedServiceIds,
         C4NodeEntityType.Service,
         enrichments,
         descriptions,
         summaries));

      // The contract list is already empty when contracts are off, but the flag is checked again
      // so no contract pass runs.
      if (useContracts)
      {
         details.AddRange(BuildRuntimeEntityDetails(
            normalizedContractIds,
            C4NodeEntityType.Contract,
            enrichments,
            descriptions,
            summaries));
      }

      return details;
   }

   /// <summary>
   /// Returns the stored article links of the diagram's nodes keyed by node id, or null when the
   /// diagram does not exist. Inferred links are not added here.
   /// </summary>
   public async Task<Dictionary<int, List<C4NodeArticleLinkModel>>> GetNodeArticleLinksAsync(int c4DiagramId)
   {
      var diagram = await c4DiagramsContext.SelectByIdAsync(c4DiagramId);
      if (diagram is null)
      {
         return null;
      }

      var nodeIds = diagram.Nodes.Select(n => n.C4DiagramNodeId).ToList();
      var articleLinks = await c4NodeEnrichmentsContext.LoadArticleLinksAsync(nodeIds);
      return articleLinks;
   }

   /// <summary>
   /// A null input becomes an empty list. Zero and negative ids are dropped, and first appearances
   /// keep their order.
   /// </summary>
   private static List<int> DistinctPositiveIds(IEnumerable<int> entityIds)
   {
      return entityIds?.Where(id => id > 0).Distinct().ToList() ?? [];
   }

   /// <summary>
   /// Yields one detail per id even when no data exists for it; missing enrichment, description or
   /// summary fields stay null. The three lookups must be non-null. Because this is an iterator,
   /// the lookups are read when the caller enumerates, which AddRange does at once.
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
         // TryGetValue leaves the out value at its default on a miss, so a missing entry turns
         // into a null property rather than skipping the id.
         enrichments.TryGetValue(key, out var enrichment);
         descriptions.TryGetValue(key, out var entityDescription);
         summaries.NodeSummaries.TryGetValue(key, out var operationalSummary);

         yield return new C4RuntimeEntityDetailsModel
         {
            RepositoryEntityType = entityType,
            RepositoryEntityId = entityId,
            EntityDescription = entityDescription,
            Enrichment = enrichment,
            OperationalSummary = operationalSummary,
         };
      }
   }

   /// <summary>
   /// Builds the connector view for a diagram. Static L1 to L3 diagrams merge connectors between
   /// the same pair of nodes; other types keep one view per connector. Only node-anchored links are
   /// indexed for drill-through, so boundary and diagram-level links add nothing. The node lookup
   /// needs unique node ids, because ToDictionary throws on a repeated id.
   /// </summary>
   internal static List<C4ViewModeConnectorModel> BuildConnectorViewModels(
      C4DiagramModel diagram,
      List<C4DiagramLinkModel> links,
      Dictionary<int, C4DiagramModel> targetDiagramCache)
   {
      var nodeLookup = diagram.Nodes.ToDictionary(n => n.C4DiagramNodeId);
      var linksBySourceNode = links
         .Where(l => l.SourceC4DiagramNodeId.HasValue)
         .GroupBy(l => l.SourceC4DiagramNodeId!.Value)
         .ToDictionary(g => g.Key, g => g.ToList());

      // Dynamic diagrams are not merged, so each step keeps its own connector and RelOrder.
      if (ShouldAggregateStaticDiagramConnectors(diagram.DiagramType))
      {
         return BuildAggregatedConnectorViewModels(diagram.Connectors, nodeLookup, linksBySourceNode, targetDiagramCache);
      }

      return diagram.Connectors
         .Select(c => BuildConnectorViewModel(c, nodeLookup, linksBySourceNode, targetDiagramCache))
         .ToList();
   }

   private static bool ShouldAggregateStaticDiagramConnectors(C4DiagramType diagramType)
   {
      return diagramType is C4DiagramType.StaticL1 or C4DiagramType.StaticL2 or C4DiagramType.StaticL3;
   }

   private static List<C4ViewModeConnectorModel> BuildAggregatedConnectorViewModels(
      List<C4DiagramConnectorModel> connectors,
      Dictionary<int, C4DiagramNodeModel> nodeLookup,
      Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
      Dictionary<int, C4DiagramModel> targetDiagramCache)
   {
      // The original position is kept so that each group's connectors keep their input order after
      // grouping.
      var indexedConnectors = connectors
         .Select((connector, index) => new { connector, index })
         .ToList();

      // Groups by the unordered node pair, so A→B and B→A fall together. For connectors 1 (3→5), 2
      // (5→3) and 3 (3→7), the groups are (3,5) with [1, 2] and (3,7) with [3]. GroupBy returns
      // groups in order of the first connector of each pair.
      return indexedConnectors
         .GroupBy(item => NormalizeConnectorPair(item.connector.SourceC4DiagramNodeId, item.connector.TargetC4DiagramNodeId))
         .Select(group =>
         {
            var grouped = group
               .OrderBy(item => item.index)
               .Select(item => item.connector)
               .ToList();

            // A single connector keeps its own label, protocol and order; only groups of two or
            // more are merged.
            return grouped.Count == 1
               ? BuildConnectorViewModel(grouped[0], nodeLookup, linksBySourceNode, targetDiagramCache)
               : BuildAggregatedConnectorViewModel(grouped, nodeLookup, linksBySourceNode, targetDiagramCache);
         })
         .ToList();
   }

   /// <summary>
   /// Puts the smaller id first so both directions of a pair produce the same key; for example
   /// (5,3) becomes (3,5).
   /// </summary>
   private static (int SourceNodeId, int TargetNodeId) NormalizeConnectorPair(int sourceNodeId, int targetNodeId)
   {
      return sourceNodeId <= targetNodeId
         ? (sourceNodeId, targetNodeId)
         : (targetNodeId, sourceNodeId);
   }

   /// <summary>
   /// Copies one connector as it is, adds drill-through targets between its two nodes, and lists
   /// the connector itself as the only relationship member.
   /// </summary>
   private static C4ViewModeConnectorModel BuildConnectorViewModel(
      C4DiagramConnectorModel connector,
      Dictionary<int, C4DiagramNodeModel> nodeLookup,
      Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
      Dictionary<int, C4DiagramModel> targetDiagramCache)
   {
      var drillThrough = BuildConnectorDrillThrough(
         connector.SourceC4DiagramNodeId,
         connector.TargetC4DiagramNodeId,
         nodeLookup,
         linksBySourceNode,
         targetDiagramCache);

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
         DrillThroughTargets = drillThrough,
         DrillThroughCount = drillThrough.Count,
         RelationshipMembers = [BuildConnectorRelationshipMember(connector)],
      };
   }

   private static C4ViewModeConnectorModel BuildAggregatedConnectorViewModel(
      List<C4DiagramConnectorModel> connectors,
      Dictionary<int, C4DiagramNodeModel> nodeLookup,
      Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
      Dictionary<int, C4DiagramModel> targetDiagramCache)
   {
      // The merged view takes the first connector's id, endpoints and direction. It counts as
      // bidirectional if any member runs the other way or is flagged, and as dashed only if every
      // member is. Protocol and RelOrder are cleared because members may differ. For the group [1
      // (3→5), 2 (5→3)], the result is 3→5, bidirectional, labelled "2 flows", with both
      // connectors as members.
      var first = connectors[0];
      var isBidirectional = connectors.Any(c =>
            c.SourceC4DiagramNodeId != first.SourceC4DiagramNodeId ||
            c.TargetC4DiagramNodeId != first.TargetC4DiagramNodeId) ||
         connectors.Any(c => c.IsBidirectional);
      var drillThrough = BuildConnectorDrillThrough(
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
         DrillThroughTargets = drillThrough,
         DrillThroughCount = drillThrough.Count,
         RelationshipMembers = connectors.Select(BuildConnectorRelationshipMember).ToList(),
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

   /// <summary>
   /// Chooses the singular or plural form of the flow count.
   /// </summary>
   private static string BuildAggregatedConnectorLabel(int relationshipCount)
   {
      return relationshipCount == 1 ? "1 flow" : $"{relationshipCount} flows";
   }

   /// <summary>
   /// Finds diagrams the user can drill into from a connector. A link from the source node counts
   /// when its target diagram contains the target node's entity, and a link from the target node
   /// counts when its target diagram contains the source node's entity. For example, if node 3
   /// links to diagram 9 and diagram 9 holds the Service bound to node 5, connector 3→5 offers
   /// diagram 9. Each target diagram appears once, and the first direction wins.
   /// </summary>
   public static List<C4ConnectorDrillThroughItemModel> BuildConnectorDrillThrough(
      int sourceNodeId,
      int targetNodeId,
      Dictionary<int, C4DiagramNodeModel> nodeLookup,
      Dictionary<int, List<C4DiagramLinkModel>> linksBySourceNode,
      Dictionary<int, C4DiagramModel> targetDiagramCache)
   {
      // Node ids missing from the lookup leave the node null, and a null node is treated like an
      // unbound one.
      nodeLookup.TryGetValue(sourceNodeId, out var sourceNode);
      nodeLookup.TryGetValue(targetNodeId, out var targetNode);

      var hasSourceEntity = sourceNode is not null
         && sourceNode.RepositoryEntityType != C4NodeEntityType.Unbound
         && sourceNode.RepositoryEntityId.HasValue;
      var hasTargetEntity = targetNode is not null
         && targetNode.RepositoryEntityType != C4NodeEntityType.Unbound
         && targetNode.RepositoryEntityId.HasValue;

      // If neither end is bound to an entity, no diagram can contain it, so the result is an empty
      // list.
      if (!hasSourceEntity && !hasTargetEntity)
      {
         return [];
      }

      var itemsByDiagram = new Dictionary<int, C4ConnectorDrillThroughItemModel>();

      // Direction 1: source node has a link to a diagram containing the target entity
      if (hasTargetEntity && linksBySourceNode.TryGetValue(sourceNodeId, out var sourceLinks))
      {
         foreach (var link in sourceLinks)
         {
            // Only links whose target diagram is in the cache are considered. A link to a diagram
            // that could not be loaded adds nothing, even though BuildGroupedLinks still lists it
            // as broken.
            if (targetDiagramCache.TryGetValue(link.TargetC4DiagramId, out var targetDiagram)
               && DiagramContainsEntity(targetDiagram, targetNode.RepositoryEntityType, targetNode.RepositoryEntityId.Value)
               && !itemsByDiagram.ContainsKey(link.TargetC4DiagramId))
            {
               itemsByDiagram[link.TargetC4DiagramId] = new C4ConnectorDrillThroughItemModel
               {
                  TargetDiagramId = link.TargetC4DiagramId,
                  TargetDiagramName = targetDiagram.Name,
                  TargetDiagramSetId = targetDiagram.C4DiagramSetId,
                  LinkType = link.LinkType,
                  MatchExplanation = $"Source ‘{sourceNode?.DisplayName ?? sourceNode?.EntityName ?? "node"}’ links to diagram containing target entity",
               };
            }
         }
      }

      // Direction 2: target node has a link to a diagram containing the source entity
      if (hasSourceEntity && linksBySourceNode.TryGetValue(targetNodeId, out var targetLinks))
      {
         foreach (var link in targetLinks)
         {
            // Mirrors the first direction with the roles swapped. A diagram already offered from
            // the source side keeps its first entry and explanation.
            if (targetDiagramCache.TryGetValue(link.TargetC4DiagramId, out var targetDiagram)
               && DiagramContainsEntity(targetDiagram, sourceNode.RepositoryEntityType, sourceNode.RepositoryEntityId.Value)
               && !itemsByDiagram.ContainsKey(link.TargetC4DiagramId))
            {
               itemsByDiagram[link.TargetC4DiagramId] = new C4ConnectorDrillThroughItemModel
               {
                  TargetDiagramId = link.TargetC4DiagramId,
                  TargetDiagramName = targetDiagram.Name,
                  TargetDiagramSetId = targetDiagram.C4DiagramSetId,
                  LinkType = link.LinkType,
                  MatchExplanation = $"Target ‘{targetNode?.DisplayName ?? targetNode?.EntityName ?? "node"}’ links to diagram containing source entity",
               };
            }
         }
      }

      return itemsByDiagram.Values.ToList();
   }

   /// <summary>
   /// Compares a nullable id with a plain id, so a node with no entity id never matches.
   /// </summary>
   private static bool DiagramContainsEntity(C4DiagramModel diagram, C4NodeEntityType entityType, int entityId)
   {
      return diagram.Nodes.Any(n =>
         n.RepositoryEntityType == entityType
         && n.RepositoryEntityId == entityId);
   }

   /// <summary>
   /// Sorts each link into parent, children, sibling or alternate by link type, with its status,
   /// origin and source kind. A link type outside these four goes into no group. Each group is then
   /// deduplicated, so the same target reached through links of the same kind appears once.
   /// </summary>
   private static C4ViewModeGroupedLinksModel BuildGroupedLinks(
      C4DiagramModel sourceDiagram,
      List<C4DiagramLinkModel> links,
      Dictionary<int, C4DiagramModel> targetDiagramCache,
      Dictionary<int, C4DiagramSetModel> targetSetCache)
   {
      var parentLinks = new List<C4ViewModeGroupedLinkEntryModel>();
      var childLinks = new List<C4ViewModeGroupedLinkEntryModel>();
      var siblingLinks = new List<C4ViewModeGroupedLinkEntryModel>();
      var alternateLinks = new List<C4ViewModeGroupedLinkEntryModel>();

      foreach (var link in links)
      {
         targetDiagramCache.TryGetValue(link.TargetC4DiagramId, out var targetDiagram);

         C4DiagramSetModel linkedSet = null;
         // The set name is only available when the target diagram itself was loaded, because the
         // set is looked up by the target's set id.
         if (targetDiagram is not null && targetSetCache.TryGetValue(targetDiagram.C4DiagramSetId, out var cachedSet))
         {
            linkedSet = cachedSet;
         }

         // Status depends on the loaded target and on whether the source anchors still exist in
         // the diagram, so it can differ from what was true when the link was stored.
         var (status, statusReason) = ClassifyLinkStatic(link, sourceDiagram, targetDiagram);
         var linkSourceType = ClassifyLinkSourceType(link);
         var linkOrigin = ResolveLinkOrigin(link);

         // The link's own target name and set id are preferred; the loaded target diagram fills
         // them when they are null. Inferred links carry no names, so they always depend on the
         // cache.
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
            TargetDiagramSetName = linkedSet?.Name,
            TargetDiagramType = targetDiagram?.DiagramType,
            TargetDiagramState = targetDiagram?.DiagramState,
            TargetScopeEntityName = targetDiagram?.ScopeEntityName,
            IsAutoCreated = link.IsAutoCreated,
            LinkOrigin = linkOrigin,
            LinkOriginLabel = GetLinkOriginLabel(linkOrigin),
            MatchExplanation = BuildMatchExplanation(link, targetDiagram, linkOrigin),
            Status = status,
            StatusReason = statusReason,
            LinkSourceType = linkSourceType,
            LinkSourceLabel = GetLinkSourceLabel(linkSourceType),
         };

         switch (link.LinkType)
         {
            case C4DiagramLinkType.DrillUpTo:
               parentLinks.Add(entry);
               break;
            case C4DiagramLinkType.DrillDownTo:
               childLinks.Add(entry);
               break;
            case C4DiagramLinkType.MightKnow:
               siblingLinks.Add(entry);
               break;
            case C4DiagramLinkType.MightHave:
               alternateLinks.Add(entry);
               break;
         }
      }

      // Deduplication runs per group after all links are sorted, so the first entry of each group
      // in merged-link order is the one kept.
      return new C4ViewModeGroupedLinksModel
      {
         Parent = DeduplicateGroupedEntries(parentLinks),
         Children = DeduplicateGroupedEntries(childLinks),
         Sibling = DeduplicateGroupedEntries(siblingLinks),
         Alternate = DeduplicateGroupedEntries(alternateLinks),
      };
   }

   /// <summary>
   ///     Determines whether a link originates from a node (entity-on-shape) or a boundary.
   /// </summary>
   private static C4LinkSourceType ClassifyLinkSourceType(C4DiagramLinkModel link)
   {
      // Only drill-down and drill-up links anchored to a node or boundary count as shape-bound.
      // Anchored links of other types and links with no anchor are repository-bound.
      if (link.SourceC4DiagramNodeId.HasValue || link.SourceC4DiagramBoundaryId.HasValue)
      {
         // Structural-nesting links (drill-down/up) are inherently node/boundary-bound
         return link.LinkType is C4DiagramLinkType.DrillDownTo or C4DiagramLinkType.DrillUpTo
            ? C4LinkSourceType.NodeBound
            : C4LinkSourceType.RepositoryBound;
      }

      return C4LinkSourceType.RepositoryBound;
   }

   /// <summary>
   /// The label is fixed text for the two source kinds; anything not shape-bound reads
   /// "repository-bound".
   /// </summary>
   private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
   {
      return sourceType == C4LinkSourceType.NodeBound ? "shape-bound" : "repository-bound";
   }

   /// <summary>
   /// Uses the same test as the merge ranking, so a link shown as inferred is one that also ranked
   /// as inferred during the merge.
   /// </summary>
   private static C4LinkOriginType ResolveLinkOrigin(C4DiagramLinkModel link)
   {
      if (!link.IsAutoCreated)
      {
         return C4LinkOriginType.Manual;
      }

      return IsRuntimeInferredLink(link) ? C4LinkOriginType.Inferred : C4LinkOriginType.Auto;
   }

   /// <summary>
   /// Every origin other than manual and inferred is labelled "auto".
   /// </summary>
   private static string GetLinkOriginLabel(C4LinkOriginType origin)
   {
      return origin switch
      {
         C4LinkOriginType.Manual => "manual",
         C4LinkOriginType.Inferred => "inferred",
         _ => "auto",
      };
   }

   /// <summary>
   /// Keeps the first entry for each combination of target set, target diagram, source node, source
   /// boundary and source kind. Null parts become empty text in the key, so two entries that differ
   /// only by one being null and the other missing still match. Input order is kept. Link type is
   /// not in the key because each group holds a single type.
   /// </summary>
   private static List<C4ViewModeGroupedLinkEntryModel> DeduplicateGroupedEntries(List<C4ViewModeGroupedLinkEntryModel> entries)
   {
      var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      var result = new List<C4ViewModeGroupedLinkEntryModel>(entries.Count);

      foreach (var entry in entries)
      {
         var key = $"{entry.TargetDiagramSetId}:{entry.TargetC4DiagramId}:{entry.SourceC4DiagramNodeId}:{entry.SourceC4DiagramBoundaryId}:{(int)entry.LinkSourceType}";
         if (!seenKeys.Add(key))
         {
            continue;
         }

         result.Add(entry);
      }

      return result;
   }

   /// <summary>
   /// Combines an origin prefix with a phrase for the link type and the target's diagram-type name.
   /// The text "unknown" is passed as the fallback for when no target was loaded. For example, an
   /// inferred DrillDownTo link reads "Inferred: drills into … level" with the helper's name for
   /// the target type.
   /// </summary>
   private static string BuildMatchExplanation(
      C4DiagramLinkModel link,
      C4DiagramModel targetDiagram,
      C4LinkOriginType linkOrigin)
   {
      var prefix = linkOrigin switch
      {
         C4LinkOriginType.Manual => "Manual",
         C4LinkOriginType.Inferred => "Inferred",
         _ => "Auto-created",
      };

      var targetLabel = C4DiagramHelper.GetDisplayName(targetDiagram?.DiagramType, "unknown");
      return link.LinkType switch
      {
         C4DiagramLinkType.DrillDownTo => $"{prefix}: drills into {targetLabel} level",
         C4DiagramLinkType.DrillUpTo => $"{prefix}: navigates up to {targetLabel} level",
         C4DiagramLinkType.MightKnow => $"{prefix}: related {targetLabel} view",
         C4DiagramLinkType.MightHave => $"{prefix}: alternate {targetLabel} view",
         _ => $"{prefix}: linked to {targetLabel}",
      };
   }

   /// <summary>
   /// Checks run in a fixed order and the first failure is returned: missing target, archived
   /// target, missing source node, missing source boundary, then scope mismatch. A link failing
   /// several checks reports only the first one, so a missing target hides any scope problem.
   /// </summary>
   private static (C4LinkStatus Status, C4LinkStatusReason Reason) ClassifyLinkStatic(
      C4DiagramLinkModel link,
      C4DiagramModel sourceDiagram,
      C4DiagramModel targetDiagram)
   {
      if (targetDiagram is null)
      {
         return (C4LinkStatus.Broken, C4LinkStatusReason.MissingTarget);
      }

      if (targetDiagram.DiagramState == C4DiagramState.Archived)
      {
         return (C4LinkStatus.Broken, C4LinkStatusReason.TargetArchived);
      }

      if (link.SourceC4DiagramNodeId.HasValue)
      {
         var sourceExists = sourceDiagram.Nodes.Any(n => n.C4DiagramNodeId == link.SourceC4DiagramNodeId.Value);
         if (!sourceExists)
         {
            return (C4LinkStatus.Broken, C4LinkStatusReason.MissingSource);
         }
      }

      if (link.SourceC4DiagramBoundaryId.HasValue)
      {
         var boundaryExists = sourceDiagram.Boundaries.Any(b => b.C4DiagramBoundaryId == link.SourceC4DiagramBoundaryId.Value);
         if (!boundaryExists)
         {
            return (C4LinkStatus.Broken, C4LinkStatusReason.MissingSourceBoundary);
         }
      }

      // Scope mismatch is only tested once the link is structurally intact. It yields Outdated
      // rather than Broken, and C4LinkCandidateService decides what counts as a mismatch.
      if (C4LinkCandidateService.HasScopeMismatch(link, sourceDiagram, targetDiagram))
      {
         return (C4LinkStatus.Outdated, C4LinkStatusReason.ScopeMismatch);
      }

      return (C4LinkStatus.Valid, C4LinkStatusReason.None);
   }

   #endregion

   #region C4 Diagram Set CRUD (delegated to DAL)

   /// <summary>
   ///     Select a C4 Diagram Set by its unique identifier.
   /// </summary>
   /// <param name="setId">The identifier of the C4 Diagram Set.</param>
   /// <returns>The selected C4DiagramSetModel; otherwise null.</returns>
   public Task<C4DiagramSetModel> GetSetAsync(int setId)
   {
      // Returns whatever the set DAL returns for the id; GetViewModeAsync and its caches treat
      // null as not found.
      return c4DiagramSetsContext.SelectByIdAsync(setId);
   }

   /// <summary>
   ///     Select all C4 Diagram Sets.
   /// </summary>
   /// <returns>The selected list of C4DiagramSetModel.</returns>
   public Task<List<C4DiagramSetModel>> GetAllSetsAsync()
   {
      // Returns every set the DAL selects, with no filtering here.
      return c4DiagramSetsContext.SelectAllAsync();
   }

   /// <summary>
   ///     Insert a new C4 Diagram Set into the catalog.
   /// </summary>
   /// <param name="set">The C4DiagramSetModel instance holding the information.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The inserted C4DiagramSetModel with updated values.</returns>
   public Task<C4DiagramSetModel> CreateSetAsync(C4DiagramSetModel set, Guid correlationId)
   {
      // Insert and audit correlation are handled by the set DAL; the returned model is its result.
      return c4DiagramSetsContext.InsertAsync(set, correlationId);
   }

   /// <summary>
   ///     Update a C4 Diagram Set in the catalog.
   /// </summary>
   /// <param name="set">The C4DiagramSetModel instance holding the information.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The updated C4DiagramSetModel with updated values.</returns>
   public Task<C4DiagramSetModel> UpdateSetAsync(C4DiagramSetModel set, Guid correlationId)
   {
      // Update goes to the set DAL unchanged.
      return c4DiagramSetsContext.UpdateAsync(set, correlationId);
   }

   /// <summary>
   ///     Delete a C4 Diagram Set from the catalog.
   /// </summary>
   /// <param name="setId">The identifier of the set to delete.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   public Task DeleteSetAsync(int setId, Guid correlationId)
   {
      // Set deletion goes to the DAL; any effect on the set's diagrams is decided there.
      return c4DiagramSetsContext.DeleteAsync(setId, correlationId);
   }

   #endregion

   #region C4 Diagram Link CRUD (delegated to DAL)

   /// <summary>
   ///     Select all Links originating from a C4 Diagram.
   /// </summary>
   /// <param name="diagramId">The C4 Diagram identifier.</param>
   /// <returns>The selected list of C4DiagramLinkModel.</returns>
   public Task<List<C4DiagramLinkModel>> GetLinksForDiagramAsync(int diagramId)
   {
      // Returns the persisted links only; runtime-inferred links exist only inside
      // GetViewModeAsync.
      return c4DiagramLinksContext.SelectBySourceDiagramIdAsync(diagramId);
   }

   /// <summary>
   ///     Insert a new C4 Diagram Link.
   /// </summary>
   /// <param name="link">The C4DiagramLinkModel instance holding the information.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The inserted link ID.</returns>
   public Task<int> CreateLinkAsync(C4DiagramLinkModel link, Guid correlationId)
   {
      // Persists a link and returns the new id. A stored link has a positive id, so
      // IsRuntimeInferredLink never treats it as runtime-inferred.
      return c4DiagramLinksContext.InsertAsync(link, correlationId);
   }

   /// <summary>
   ///     Delete a C4 Diagram Link by its unique identifier.
   /// </summary>
   /// <param name="linkId">The identifier of the link to delete.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   public Task DeleteLinkAsync(int linkId, Guid correlationId)
   {
      // Removes a stored link by id through the link DAL.
      return c4DiagramLinksContext.DeleteAsync(linkId, correlationId);
   }

   #endregion

   #region Cross-entity association methods (delegated to DAL)

   /// <summary>
   ///     Get C4 Service diagram usage for a given service ID.
   /// </summary>
   /// <param name="serviceId">The service ID to look up.</param>
   /// <returns>List of diagram usages.</returns>
   public Task<List<C4DiagramUsageModel>> GetServiceC4UsageAsync(int serviceId)
   {
      // Forwards the service id to the DAL's service-usage query.
      return c4DiagramsContext.SelectServiceUsageByServiceIdAsync(serviceId);
   }

   /// <summary>
   ///     Get C4 System diagram usage for a given system ID.
   /// </summary>
   /// <param name="systemId">The system ID to look up.</param>
   /// <returns>List of diagram usages.</returns>
   public Task<List<C4DiagramUsageModel>> GetSystemC4UsageAsync(int systemId)
   {
      // Forwards the system id to the DAL's actor-usage query, which is the query this system
      // lookup uses.
      return c4DiagramsContext.SelectActorUsageBySystemIdAsync(systemId);
   }

   public Task<(List<MapObject> Objects, List<MapRelation> Relations)> GetC4DiagramMapRelationsAsync()
   {
      // Returns map objects and relations exactly as the DAL builds them.
      return c4DiagramsContext.SelectMapRelationsAsync();
   }

   #endregion

   #region C4 Diagram Connector CRUD (delegated to DAL)

   /// <summary>
   ///     Insert a new C4 Diagram Connector.
   /// </summary>
   /// <param name="connector">The C4DiagramConnectorModel instance holding the information.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The updated C4DiagramConnectorModel with the generated Id.</returns>
   public Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector,
      Guid correlationId)
   {
      // Connector inserts go through the diagram DAL rather than a separate connector DAL.
      return c4DiagramsContext.InsertConnectorAsync(connector, correlationId);
   }

   /// <summary>
   ///     Update a C4 Diagram Connector in the catalog.
   /// </summary>
   /// <param name="connector">The C4DiagramConnectorModel instance holding the information.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   /// <returns>The updated C4DiagramConnectorModel.</returns>
   public Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector,
      Guid correlationId)
   {
      // Updates a connector through the diagram DAL.
      return c4DiagramsContext.UpdateConnectorAsync(connector, correlationId);
   }

   /// <summary>
   ///     Delete a C4 Diagram Connector from the catalog.
   /// </summary>
   /// <param name="connectorId">The identifier of the connector to delete.</param>
   /// <param name="correlationId">Correlation identifier for audit trail.</param>
   public Task DeleteConnectorAsync(int connectorId, Guid correlationId)
   {
      // Deletes a single connector by id through the diagram DAL.
      return c4DiagramsContext.DeleteConnectorAsync(connectorId, correlationId);
   }

   public virtual Task DeleteConnectorsByDiagramIdAsync(int c4DiagramId, Guid correlationId)
   {
      // Virtual so that callers and tests can replace the bulk removal of a diagram's connectors.
      return c4DiagramsContext.DeleteConnectorsByDiagramIdAsync(c4DiagramId, correlationId);
   }

   #endregion

   #region Diagram enrichment (delegated to DAL)

   /// <summary>
   ///     Get Article Tags associated with a C4 Diagram.
   /// </summary>
   public Task<List<ArticleTag>> GetTagsByC4DiagramIdAsync(int c4DiagramId)
   {
      // The same tag query is used by GetViewModeAsync to fill the diagram's tags.
      return c4DiagramsContext.GetTagsByC4DiagramIdAsync(c4DiagramId);
   }

   /// <summary>
   ///     Insert an Article Tag in a C4 Diagram.
   /// </summary>
   public Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
   {
      // Adds one tag to a diagram through the diagram DAL.
      return c4DiagramsContext.InsertTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
   }

   /// <summary>
   ///     Delete an Article Tag in a C4 Diagram.
   /// </summary>
   public Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId)
   {
      // Removes one tag from a diagram through the diagram DAL.
      return c4DiagramsContext.DeleteTagInC4DiagramAsync(tagId, c4DiagramId, correlationId);
   }

   /// <summary>
   ///     Replace all Article Tags on a C4 Diagram.
   /// </summary>
   public Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId)
   {
      // Replaces the tag set in one DAL call instead of separate inserts and deletes.
      return c4DiagramsContext.ReplaceTagsInC4DiagramAsync(c4DiagramId, tagIds, correlationId);
   }

   #endregion

   #region Dynamic Log View Mode

   /// <summary>
   /// Builds an empty-state view model when no log events match the filter.
   /// </summary>
   public static C4DiagramViewModeModel BuildEmptyDynamicLogViewModel()
   {
      // The empty state keeps the dynamic-diagram flags and gives empty trace collections plus a
      // default summary, so a client can tell "no events" apart from a missing result.
      return new C4DiagramViewModeModel
      {
         Name = "No log events found",
         DiagramType = C4DiagramType.DynamicL2,
         HasDynamicDiagram = true,
         TraceRows = [],
         TraceSummary = new DynamicLogViewTraceSummary(),
         TraceIssues = [],
      };
   }

   /// <summary>
   /// Transforms a trace result into a C4 diagram view model payload.
   /// </summary>
   /// <param name="traceResult">The trace result.</param>
   /// <param name="diagramMode">
   /// Grouping mode — "Participants" (default) leaves nodes outside boundaries;
   /// "Systems" places every service/contract inside a System Boundary.
   /// </param>
   public static C4DiagramViewModeModel BuildDynamicLogViewPayload(DynamicLogViewTraceResult traceResult, string diagramMode = "Participants")
   {
      // Builds a diagram purely from trace rows, with ids counted from 1 that exist only in this
      // payload. Each distinct participant becomes one node, and consecutive rows become numbered
      // connectors. In Systems mode, nodes are placed in one boundary per system candidate or in
      // an Unknown System boundary, and unused boundaries are removed.
      var nodes = new List<C4ViewModeNodeModel>();
      var connectors = new List<C4ViewModeConnectorModel>();
      var boundaries = new List<C4ViewModeBoundaryModel>();
      var participantKeyToNodeId = new Dictionary<string, int>(StringComparer.Ordinal);
      var nextNodeId = 1;
      // The mode text is compared ignoring case, and any value other than "Systems" gives the
      // Participants layout.
      var systemMode = string.Equals(diagramMode, "Systems", StringComparison.OrdinalIgnoreCase);

      // Pre-build system boundaries in "Systems" mode
      var systemBoundaryMap = new Dictionary<int, int>();   // systemId → boundaryId
      // The Unknown System boundary id stays 0 outside Systems mode; it is only read when nodes
      // are placed into boundaries.
      var unknownSystemBoundaryId = 0;
      var nextBoundaryId = 1;

      if (systemMode)
      {
         // Collect all unique system candidates across all trace rows
         var systemCandidateMap = new Dictionary<int, DynamicLogViewCandidate>();
         // TryAdd keeps the first candidate seen for each system id, so later rows cannot change
         // that system's name or icon.
         foreach (var row in traceResult.TraceRows)
         {
            foreach (var c in row.SystemCandidates)
            {
               systemCandidateMap.TryAdd(c.Id, c);
            }
         }

         foreach (var (systemId, candidate) in systemCandidateMap)
         {
            // Systems without their own usable icon get the Font Awesome "fa-server" icon.
            var (iconSource, iconReference) = ResolveIconOrFallback(candidate, "fa-server");
            // Each system takes the next boundary id, and that id is stored in the map that
            // ResolveSystemBoundaryId reads.
            var boundaryId = nextBoundaryId++;
            systemBoundaryMap[systemId] = boundaryId;
            boundaries.Add(new C4ViewModeBoundaryModel
            {
               C4DiagramBoundaryId = boundaryId,
               Alias = $"sys_{systemId}",
               DisplayName = candidate.Name,
               BoundaryType = C4BoundaryType.System,
               RepositoryEntityType = C4NodeEntityType.System,
               RepositoryEntityId = systemId,
               ComponentTypeIconSource = iconSource,
               ComponentTypeIconReference = iconReference,
            });
         }

         // Create the "Unknown System" boundary for unresolvable participants
         unknownSystemBoundaryId = nextBoundaryId++;
         // The Unknown System boundary is added after all system boundaries, so its id is one more
         // than the last system boundary id.
         boundaries.Add(new C4ViewModeBoundaryModel
         {
            C4DiagramBoundaryId = unknownSystemBoundaryId,
            Alias = "unknown_system",
            DisplayName = "Unknown System",
            BoundaryType = C4BoundaryType.System,
            ComponentTypeIconSource = (int)ComponentTypeIconSource.FontAwesome,
            ComponentTypeIconReference = "fa-question-circle",
         });
      }

      // Build unique participant nodes from trace rows
      foreach (var row in traceResult.TraceRows)
      {
         // Rows with the same participant key share one node, and the first such row decides that
         // node's alias, name and icon.
         var participantKey = GetParticipantKey(row);

         if (!participantKeyToNodeId.ContainsKey(participantKey))
         {
            var nodeId = nextNodeId++;
            participantKeyToNodeId[participantKey] = nodeId;

            var (alias, displayName, entityType, entityId, iconSource, iconReference) =
               ResolveParticipantNodeDetails(row, nodeId);

            // Synthetic participants have no entity id and are stored with id 0, so only the
            // Unbound type tells them apart from real entities.
            nodes.Add(new C4ViewModeNodeModel
            {
               C4DiagramNodeId = nodeId,
               Alias = alias,
               ParticipantKey = participantKey,
               DisplayName = displayName,
               C4ElementKind = C4ElementKind.System,
               RepositoryEntityType = entityType,
               RepositoryEntityId = entityId ?? 0,
               ComponentTypeIconSource = iconSource,
               ComponentTypeIconReference = iconReference,
               // Place in a System boundary only in "Systems" mode
               C4DiagramBoundaryId = systemMode
                  ? ResolveSystemBoundaryId(row, systemBoundaryMap, unknownSystemBoundaryId)
                  : null,
            });
         }
      }

      // In "Systems" mode, only include boundaries that have at least one node
      if (systemMode)
      {
         // Boundaries without any node are removed after all nodes are placed. Ids are not
         // renumbered, so with systems 1 and 2 and only system 2 used, the remaining boundaries
         // keep ids 2 and 3.
         var usedBoundaryIds = new HashSet<int>(nodes.Where(n => n.C4DiagramBoundaryId.HasValue).Select(n => n.C4DiagramBoundaryId.Value));
         boundaries.RemoveAll(b => !usedBoundaryIds.Contains(b.C4DiagramBoundaryId));
      }

      // Build sequential connectors from consecutive trace rows
      var connectorId = 1;
      // Connectors follow row order. For rows A, A, B, A, the result is A→B with RelOrder 1 and
      // B→A with RelOrder 2, because a row that stays on the same node adds no connector and does
      // not use up an order number. With zero or one row, the loop does not run.
      var relOrder = 1;
      for (var i = 0; i < traceResult.TraceRows.Count - 1; i++)
      {
         var srcNodeId = ResolveNodeId(traceResult.TraceRows[i], participantKeyToNodeId);
         var tgtNodeId = ResolveNodeId(traceResult.TraceRows[i + 1], participantKeyToNodeId);

         // ResolveNodeId returns 0 for a key with no node. A pair with such an id, or with the
         // same node on both ends, adds no connector.
         if (srcNodeId > 0 && tgtNodeId > 0 && srcNodeId != tgtNodeId)
         {
            connectors.Add(new C4ViewModeConnectorModel
            {
               C4DiagramConnectorId = connectorId++,
               SourceC4DiagramNodeId = srcNodeId,
               TargetC4DiagramNodeId = tgtNodeId,
               RelOrder = relOrder++,
            });
         }
      }

      return new C4DiagramViewModeModel
      {
         Name = "Dynamic Log View",
         DiagramType = C4DiagramType.DynamicL2,
         HasDynamicDiagram = true,
         Nodes = nodes,
         Connectors = connectors,
         Boundaries = boundaries,
         TraceRows = traceResult.TraceRows,
         TraceSummary = traceResult.Summary,
         TraceIssues = traceResult.Issues,
      };
   }

   /// <summary>
   /// Resolves the System boundary ID that owns this trace row's participants.
   /// Rows whose participants span multiple systems fall back to the Unknown System boundary.
   /// </summary>
   public static int ResolveSystemBoundaryId(
      DynamicLogViewTraceRow row,
      Dictionary<int, int> systemBoundaryMap,
      int unknownSystemBoundaryId)
   {
      switch (row.ResolvedParticipantKind)
      {
         case ParticipantResolutionKind.Ambiguous:
         case ParticipantResolutionKind.Unknown:
            // Ambiguous/unknown participants have no reliable system owner
            return unknownSystemBoundaryId;

         default:
         {
            // Single system candidate → use its boundary
            if (row.SystemCandidates.Count == 1)
            {
               // A single system candidate missing from the map also falls back to the Unknown
               // System boundary.
               return systemBoundaryMap.TryGetValue(row.SystemCandidates[0].Id, out var bId)
                  ? bId
                  : unknownSystemBoundaryId;
            }

            // Multiple systems (fan-out) or unbound → Unknown System
            return unknownSystemBoundaryId;
         }
      }
   }

   /// <summary>
   /// Service and contract rows are keyed by their first candidate id, so rows that resolve to the
   /// same service share a node even when their grouping keys differ; for example, service 12 gives
   /// "svc:12". All other rows are keyed by grouping key. A Service row needs at least one service
   /// candidate and a Contract row at least one contract candidate.
   /// </summary>
   private static string GetParticipantKey(DynamicLogViewTraceRow row)
   {
      return row.ResolvedParticipantKind switch
      {
         ParticipantResolutionKind.Service => $"svc:{row.ServiceCandidates[0].Id}",
         ParticipantResolutionKind.Contract => $"ctr:{row.ContractCandidates[0].Id}",
         ParticipantResolutionKind.Ambiguous => "ambiguous:" + row.GroupingKey,
         ParticipantResolutionKind.Unknown => "unknown:" + row.GroupingKey,
         _ => "unbound:" + row.GroupingKey,
      };
   }

   /// <summary>
   /// Uses the same key as node creation, so every row registered earlier resolves to its node; 0
   /// means no node exists for the key.
   /// </summary>
   private static int ResolveNodeId(
      DynamicLogViewTraceRow row,
      Dictionary<string, int> participantNodeMap)
   {
      var key = GetParticipantKey(row);
      return participantNodeMap.TryGetValue(key, out var nodeId) ? nodeId : 0;
   }

   /// <summary>
   /// A candidate's own icon is used only when its icon source is above zero and its reference is
   /// not blank; otherwise the Font Awesome fallback is used. A null candidate makes the lifted
   /// comparison false, so it also gets the fallback.
   /// </summary>
   private static (int? IconSource, string IconReference) ResolveIconOrFallback(
      DynamicLogViewCandidate candidate,
      string fallbackIconReference)
   {
      if (candidate?.ComponentTypeIconSource > 0
         && !string.IsNullOrWhiteSpace(candidate.ComponentTypeIconReference))
      {
         return (candidate.ComponentTypeIconSource, candidate.ComponentTypeIconReference);
      }

      return ((int)ComponentTypeIconSource.FontAwesome, fallbackIconReference);
   }

   /// <summary>
   /// Resolved service and contract rows use the first candidate and prefer the row's resolved
   /// name. Ambiguous, unknown and unbound rows become synthetic nodes whose alias includes the new
   /// node id, which keeps aliases unique even when grouping keys repeat across kinds.
   /// </summary>
   private static (
      string Alias,
      string DisplayName,
      C4NodeEntityType EntityType,
      int? EntityId,
      int? IconSource,
      string IconReference) ResolveParticipantNodeDetails(
      DynamicLogViewTraceRow row,
      int currentNodeId)
   {
      switch (row.ResolvedParticipantKind)
      {
         case ParticipantResolutionKind.Service:
         {
            var service = row.ServiceCandidates[0];
            return BuildParticipantNodeDetails(
               alias: $"svc_{service.Id}",
               displayName: row.ResolvedParticipantName ?? service.Name,
               entityType: C4NodeEntityType.Service,
               candidate: service);
         }

         case ParticipantResolutionKind.Contract:
         {
            var contract = row.ContractCandidates[0];
            return BuildParticipantNodeDetails(
               alias: $"ctr_{contract.Id}",
               displayName: row.ResolvedParticipantName ?? contract.Name,
               entityType: C4NodeEntityType.Contract,
               candidate: contract);
         }

         case ParticipantResolutionKind.Ambiguous:
            return BuildSyntheticParticipantNodeDetails(
               alias: $"ambiguous_{currentNodeId}",
               displayName: row.ResolvedParticipantName ?? $"Ambiguous ({row.TransportContractName})",
               fallbackIconReference: "fa-triangle-exclamation");

         case ParticipantResolutionKind.Unknown:
            return BuildSyntheticParticipantNodeDetails(
               alias: $"unknown_{currentNodeId}",
               displayName: row.ResolvedParticipantName ?? row.GroupingKey,
               fallbackIconReference: "fa-triangle-exclamation");

         default:
            return BuildSyntheticParticipantNodeDetails(
               alias: $"unbound_{currentNodeId}",
               displayName: row.GroupingKey,
               fallbackIconReference: "fa-question-circle");
      }
   }

   private static (
      string Alias,
      string DisplayName,
      C4NodeEntityType EntityType,
      int? EntityId,
      int? IconSource,
      string IconReference) BuildParticipantNodeDetails(
      string alias,
      string displayName,
      C4NodeEntityType entityType,
      DynamicLogViewCandidate candidate)
   {
      // The fallback icon depends on the entity type: a cog for services, a handshake for
      // contracts, a question mark otherwise.
      var fallbackIconReference = entityType switch
      {
         C4NodeEntityType.Service => "fa-cog",
         C4NodeEntityType.Contract => "fa-handshake",
         _ => "fa-question-circle",
      };
      var (iconSource, iconReference) = ResolveIconOrFallback(candidate, fallbackIconReference);

      // The candidate's id becomes the node's entity id, so a bound participant can be matched to
      // its repository entity.
      return (alias, displayName, entityType, candidate.Id, iconSource, iconReference);
   }

   private static (
      string Alias,
      string DisplayName,
      C4NodeEntityType EntityType,
      int? EntityId,
      int? IconSource,
      string IconReference) BuildSyntheticParticipantNodeDetails(
      string alias,
      string displayName,
      string fallbackIconReference)
   {
      // Synthetic participants are always Unbound with no entity id and use a Font Awesome icon
      // chosen by the caller.
      return (
         alias,
         displayName,
         C4NodeEntityType.Unbound,
         null,
         (int)ComponentTypeIconSource.FontAwesome,
         fallbackIconReference);
   }

   #endregion

   /// <summary>
   /// Converts a FlowSearch FlowSearchFilterGroup hierarchy to the Core/DAL FilterGroup model.
   /// Maps each filter's Id to the matching typed filter ID property of the Core/DAL Filter.
   /// </summary>
   public static List<FilterGroup> ConvertFlowSearchFilterGroups(List<FlowSearchFilterGroup> filterGroups)
   {
      // Converts the group tree recursively, keeping group order, operator and nested groups. A
      // null list gives null rather than an empty list, and a null Filters or FilterGroups list in
      // a group stays null in the output. Operators are copied as their integer values.
      if (filterGroups is null)
      {
         return null;
      }

      var result = new List<FilterGroup>();

      foreach (var group in filterGroups)
      {
         result.Add(new FilterGroup
         {
            DisplayOrder = group.Order,
            LogicalOperatorId = (int)group.Operator,
            Filters = ConvertFlowSearchFilters(group.Filters),
            FilterGroups = ConvertFlowSearchFilterGroups(group.FilterGroups),
         });
      }

      return result;
   }

   /// <summary>
   /// Converts a list of FlowSearch FlowSearchFilters to the Core/DAL Filter model.
   /// Maps the filter Id to the matching typed filter ID property of the Core/DAL Filter.
   /// </summary>
   private static List<Filter> ConvertFlowSearchFilters(List<FlowSearchFilter> filters)
   {
      // A null filter list gives null, the same as for groups, so callers must allow either null
      // or a list.
      if (filters is null)
      {
         return null;
      }

      var result = new List<Filter>();

      foreach (var filter in filters)
      {
         var dalFilter = new Filter
         {
            FilterType = filter.Type,
            DisplayOrder = filter.Order,
            LogicalOperatorId = (int)filter.Operator,
            MathematicalOperatorId = filter.MathematicalOperatorId,
            PostGroupOperatorId = filter.PostGroupOperatorId,
            Value = filter.Value,
         };

         // The FlowSearch id goes into the id property that matches the filter type: event detail,
         // general metadata search field, or comment. Any other filter type leaves all three id
         // properties unset but keeps its value and operators.
         switch (filter.Type)
         {
            case FilterType.EventDetail:
               dalFilter.EventDetailId = filter.Id;
               break;
            case FilterType.GeneralMetaData:
               dalFilter.SearchFieldId = filter.Id;
               break;
            case FilterType.Comment:
               dalFilter.EventCommentId = filter.Id;
               break;
         }

         result.Add(dalFilter);
      }

      return result;
   }
}
