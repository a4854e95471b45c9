/*
 * Turns BizTalk topology nodes into persisted C4 diagram rows. Static helpers work out each node's
 * technology label and description text from its NodeType and its string Properties dictionary,
 * pick related nodes along outgoing edges, and choose drill-through candidate diagrams by
 * generation key and owning application. The async helpers insert boundaries and nodes through
 * repositories under the shared _generationCorrelationId. They record inserted ids in per-diagram
 * dictionaries, so a later call in the same diagram for the same BizTalk service or repository
 * entity returns the existing node instead of inserting another. The tag and custom-metadata
 * helpers look up by name and create a record only when none with an id is found.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns the nodes at the far end of the source node's outgoing edges, keeping only those
    /// whose NodeType is one of expectedNodeTypes, compared case-insensitively. Edges are not
    /// de-duplicated, so two edges to the same target give two entries.
    /// </summary>
    private static List<BizTalkTopologyNodeDto> GetRelatedNodes(
        BizTalkTopologyNodeDto sourceNode,
        IReadOnlyDictionary<string, List<BizTalkTopologyEdgeDto>> edgesBySourceId,
        IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById,
        params string[] expectedNodeTypes)
    {
        // A node with no outgoing edges gets an empty list before any type set is built.
        if (!edgesBySourceId.TryGetValue(sourceNode.Id, out var edges))
        {
            return [];
        }

        // An empty expectedNodeTypes array gives an empty set, so every result is filtered out.
        var expectedTypes = expectedNodeTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Edges whose TargetId is not in nodeById are dropped. Sorting by label and then by id
        // gives a stable order even when labels tie. Cast only removes the nullable element type
        // left by GetValueOrDefault.
        return edges
            .Select(edge => nodeById.GetValueOrDefault(edge.TargetId))
            .Where(node => node != null)
            .Where(node => expectedTypes.Contains(node!.NodeType))
            .OrderBy(node => node!.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node!.Id, StringComparer.OrdinalIgnoreCase)
            .Cast<BizTalkTopologyNodeDto>()
            .ToList();
    }

    /// <summary>
    /// Application, ReferencedApplication and ExternalSystem nodes get no cross-level link. This is
    /// an exact, case-sensitive pattern match, unlike the case-insensitive comparisons used
    /// elsewhere in this file.
    /// </summary>
    private static bool ShouldCreateCrossLevelLink(BizTalkTopologyNodeDto node) =>
        node.NodeType is not ("Application" or "ReferencedApplication" or "ExternalSystem");

    /// <summary>
    /// Delegates, so component drill-through links follow whatever rule the cross-level check uses.
    /// </summary>
    private static bool ShouldCreateComponentDrillThroughLink(BizTalkTopologyNodeDto node) =>
        ShouldCreateCrossLevelLink(node);

    /// <summary>
    /// Lists the same three types inline rather than delegating, so editing the cross-level rule
    /// does not change this one.
    /// </summary>
    private static bool ShouldCreateDynamicComponentDrillThroughLink(BizTalkTopologyNodeDto node) =>
        node.NodeType is not ("Application" or "ReferencedApplication" or "ExternalSystem");

    /// <summary>
    /// First keeps the component diagrams whose node generation keys contain generationKey,
    /// ignoring case. Then it narrows them to the owning application when one is known. Example:
    /// the node has ApplicationName "Orders" and two diagrams match, with SubjectKey "Orders" and
    /// "Billing"; only "Orders" is returned.
    /// </summary>
    private static List<PersistedBizTalkDiagram> ResolveComponentDrillThroughCandidates(
        IReadOnlyList<PersistedBizTalkDiagram> componentDiagrams,
        BizTalkTopologyNodeDto topologyNode,
        string generationKey)
    {
        var ownerSubjectKey = ResolveOwningSubjectKey(topologyNode);

        var matchingBySubject = componentDiagrams
            .Where(diagram => diagram.NodeGenerationKeysByTopologyId.Values.Any(candidate =>
                candidate.Equals(generationKey, StringComparison.OrdinalIgnoreCase)))
            .ToList();

        // When an owner is known but no matching diagram has that SubjectKey, the result is empty;
        // it does not fall back to the unfiltered matches.
        if (!string.IsNullOrWhiteSpace(ownerSubjectKey))
        {
            return matchingBySubject
                .Where(diagram => diagram.SubjectKey.Equals(ownerSubjectKey, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        // With no owner, for example a Schema node without ApplicationName, every diagram that
        // matches the key is returned.
        return matchingBySubject.ToList();
    }

    /// <summary>
    /// A non-blank ApplicationName property wins and is trimmed. Otherwise only Application nodes
    /// fall back to their own Label, which is not trimmed. Every other node type yields null.
    /// </summary>
    private static string ResolveOwningSubjectKey(BizTalkTopologyNodeDto topologyNode)
    {
        if (topologyNode.Properties?.TryGetValue("ApplicationName", out var applicationName) == true &&
            !string.IsNullOrWhiteSpace(applicationName))
        {
            return applicationName.Trim();
        }

        // NodeType is compared case-insensitively here.
        if (!topologyNode.NodeType.Equals("Application", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return topologyNode.Label;
    }

    /// <summary>
    /// Precedence is: the node's own Technology, then an explicit transport for endpoint-like
    /// nodes, then inference from the address, then a fixed label per node type.
    /// </summary>
    private static string BuildNodeTechnology(BizTalkTopologyNodeDto node)
    {
        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            return NormalizeTechnologyLabel(node.Technology);
        }

        // TransportType is offered before PrimaryTransportType.
        var explicitTransportType = BizTalkTopologyLabelHelper.FirstNonBlank(
            node.Properties?.GetValueOrDefault("TransportType"),
            node.Properties?.GetValueOrDefault("PrimaryTransportType"));

        // An explicit transport counts only for ExternalEndpoint, ReceiveLocation and SendPort
        // nodes. Other types with a TransportType fall through to address inference.
        if (!string.IsNullOrWhiteSpace(explicitTransportType) &&
            (string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            return NormalizeTechnologyLabel(explicitTransportType);
        }

        var inferredTransportTechnology = InferTransportTechnologyFromNodeAddress(node);
        if (!string.IsNullOrWhiteSpace(inferredTransportTechnology))
        {
            return inferredTransportTechnology;
        }

        // The nameof patterns match enum member names exactly and case-sensitively. SendPort has
        // no arm, so it ends as null unless an earlier step found a value. The ExternalEndpoint
        // arm returns the raw TransportType, without trimming or FILEDROP mapping.
        return node.NodeType switch
        {
            nameof(BizTalkTopologyNodeTypes.BizTalkServer) => "Systems Integration Platform",
            nameof(BizTalkTopologyNodeTypes.SendPortGroup) => "Messaging",
            nameof(BizTalkTopologyNodeTypes.MessageBox) => "Messaging",
            nameof(BizTalkTopologyNodeTypes.ReceivePort) => "Ingress",
            nameof(BizTalkTopologyNodeTypes.ReceiveLocation) => "Ingress",
            nameof(BizTalkTopologyNodeTypes.Orchestration) => "BizTalk orchestration",
            nameof(BizTalkTopologyNodeTypes.Map) => "BizTalk map",
            nameof(BizTalkTopologyNodeTypes.Schema) => "BizTalk schema",
            nameof(BizTalkTopologyNodeTypes.MessageType) => "BizTalk message type",
            nameof(BizTalkTopologyNodeTypes.Pipeline) => "BizTalk pipeline",
            nameof(BizTalkTopologyNodeTypes.ExternalEndpoint) => node.Properties?.GetValueOrDefault("TransportType"),
            _ => null
        };
    }

    /// <summary>
    /// Trims the label and maps FILEDROP to FILE, ignoring case. For example, " filedrop " gives
    /// "FILE" and " SFTP " gives "SFTP". Null or whitespace input is returned unchanged.
    /// </summary>
    private static string NormalizeTechnologyLabel(string technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return technology;
        }

        var normalized = technology.Trim();

        return normalized.Equals("FILEDROP", StringComparison.OrdinalIgnoreCase)
            ? "FILE"
            : normalized;
    }

    /// <summary>
    /// PrimaryAddress is preferred over Address.
    /// </summary>
    private static string InferTransportTechnologyFromNodeAddress(BizTalkTopologyNodeDto node)
    {
        var address = BizTalkTopologyLabelHelper.FirstNonBlank(
            node.Properties?.GetValueOrDefault("PrimaryAddress"),
            node.Properties?.GetValueOrDefault("Address"));

        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        var normalized = address.Trim();

        if (normalized.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase)) return "SFTP";
        if (normalized.StartsWith("ftps://", StringComparison.OrdinalIgnoreCase)) return "FTPS";
        if (normalized.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase)) return "FTP";

        // These connection-string markers can appear anywhere in the address, so
        // "Server=x;Database=Orders" gives "MSSQL". This check runs before the FILE check, so an
        // address matching both is classed as MSSQL.
        if (normalized.StartsWith("mssql://", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("sql://", StringComparison.OrdinalIgnoreCase) ||
            normalized.Contains("Initial Catalog=", StringComparison.OrdinalIgnoreCase) ||
            normalized.Contains("Database=", StringComparison.OrdinalIgnoreCase))
        {
            return "MSSQL";
        }

        // The C# literal "\\" is a single backslash, so any path starting with one, including UNC
        // paths, counts as FILE. So does any address containing the %SourceFileName% macro.
        if (normalized.StartsWith("\\", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
            normalized.Contains("%SourceFileName%", StringComparison.OrdinalIgnoreCase))
        {
            return "FILE";
        }

        // Null lets BuildNodeTechnology fall back to its per-type default.
        return null;
    }

    /// <summary>
    /// A non-blank Description is returned as is. Otherwise the method builds " | "-joined
    /// fragments from a fixed list of properties in a fixed order. Example: a ReceivePort with
    /// ReceiveLocationCount "2" and IsTwoWay "True" gives "Receive Port | 2 location(s) | Two-way".
    /// </summary>
    private static string BuildNodeDescription(BizTalkTopologyNodeDto node)
    {
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            return node.Description;
        }

        // A node with no properties gets null, not even its type descriptor.
        if (node.Properties == null || node.Properties.Count == 0)
        {
            return null;
        }

        var parts = new List<string>();

        AppendNodeTypeDescriptor(parts, node);
        AppendNodeProperty(parts, node.Properties, "ReceiveLocationCount", suffix: " location(s)");
        AppendNodeBoolean(parts, node.Properties, "IsTwoWay", "Two-way");
        AppendNodeProperty(parts, node.Properties, "SendPortCount", suffix: " member(s)");
        AppendNodeProperty(parts, node.Properties, "Status", prefix: "Status ");
        AppendNodeProperty(parts, node.Properties, "TransportType", prefix: "Transport ");
        AppendNodeProperty(parts, node.Properties, "PrimaryAddress", prefix: "Address ");
        // When PrimaryAddress and Address hold the same value, both add the same "Address ..."
        // fragment; the case-insensitive Distinct in the final join keeps just one.
        AppendNodeProperty(parts, node.Properties, "Address", prefix: "Address ");
        AppendNodeProperty(parts, node.Properties, "SchemaType");
        AppendNodeProperty(parts, node.Properties, "PipelineType");
        AppendNodeProperty(parts, node.Properties, "ReceivePipeline", prefix: "Pipeline ");
        AppendNodeProperty(parts, node.Properties, "Host", prefix: "Host ");
        AppendNodeProperty(parts, node.Properties, "SubscriptionSummary", prefix: "Subscribes: ");

        // Referenced artifacts name their source application when ApplicationName is non-blank.
        if (IsTrue(node.Properties, "IsReferencedArtifact"))
        {
            var applicationName = node.Properties.GetValueOrDefault("ApplicationName");
            parts.Add(string.IsNullOrWhiteSpace(applicationName)
                ? "Referenced"
                : $"Referenced artifact from {applicationName}");
        }

        // Returns null rather than an empty string when no fragment was produced.
        return parts.Count == 0 ? null : string.Join(" | ", parts.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only the listed node types add a descriptor; names are matched exactly and case-sensitively.
    /// </summary>
    private static void AppendNodeTypeDescriptor(List<string> parts, BizTalkTopologyNodeDto node)
    {
        var descriptor = node.NodeType switch
        {
            nameof(BizTalkTopologyNodeTypes.ReceivePort) => "Receive Port",
            nameof(BizTalkTopologyNodeTypes.ReceiveLocation) => "Receive Location",
            nameof(BizTalkTopologyNodeTypes.SendPortGroup) => "Send Port Group",
            nameof(BizTalkTopologyNodeTypes.SendPort) => "Send Port",
            nameof(BizTalkTopologyNodeTypes.Orchestration) => "Orchestration",
            nameof(BizTalkTopologyNodeTypes.Schema) => "Schema",
            nameof(BizTalkTopologyNodeTypes.Pipeline) => "Pipeline",
            nameof(BizTalkTopologyNodeTypes.MessageBox) => "Message Box",
            nameof(BizTalkTopologyNodeTypes.ExternalEndpoint) => "External endpoint",
            _ => null
        };

        if (!string.IsNullOrWhiteSpace(descriptor))
        {
            parts.Add(descriptor);
        }
    }

    /// <summary>
    /// Skips keys that are missing or have blank values; values are used untrimmed. A null prefix
    /// or suffix interpolates as nothing. The caller has already checked that properties is not
    /// null.
    /// </summary>
    private static void AppendNodeProperty(
        List<string> parts,
        IReadOnlyDictionary<string, string> properties,
        string key,
        string suffix = null,
        string prefix = null)
    {
        if (!properties.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        parts.Add($"{prefix}{value}{suffix}");
    }

    private static void AppendNodeBoolean(
        List<string> parts,
        IReadOnlyDictionary<string, string> properties,
        string key,
        string label)
    {
        if (IsTrue(properties, key))
        {
            parts.Add(label);
        }
    }

    /// <summary>
    /// bool.TryParse accepts "true" in any letter case with surrounding whitespace. Values such as
    /// "1" or "yes", or an absent key, count as false.
    /// </summary>
    private static bool IsTrue(IReadOnlyDictionary<string, string> properties, string key)
    {
        if (properties == null || !properties.TryGetValue(key, out var value))
        {
            return false;
        }

        return bool.TryParse(value, out var parsedValue) && parsedValue;
    }

    /// <summary>
    /// Example: "RP:Orders.In" becomes "RP_Orders_In". Different ids can map to the same alias,
    /// such as "a.b" and "a-b". Unicode letters are kept because char.IsLetterOrDigit accepts them.
    /// A null id makes Select throw ArgumentNullException.
    /// </summary>
    public static string SanitizeAlias(string id)
    {
        // Replace any character that wouldn't be valid in a C# or C4 alias.
        return new string(id.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
    }

    // -------------------------------------------------------------------------
    // Boundary helpers
    // -------------------------------------------------------------------------

    private async Task<int> CreateBoundaryAsync(
        int diagramId,
        string alias,
        string displayName,
        C4BoundaryType boundaryType,
        int boundaryOrder,
        string generationKey,
        int? parentBoundaryId = null,
        string description = null,
        bool isSubjectBoundary = false)
    {
        // BoundaryType is stored as the enum's int value, and every boundary is stamped with the
        // BizTalk generation source.
        var boundary = new C4DiagramBoundaryModel
        {
            C4DiagramId = diagramId,
            Alias = alias,
            DisplayName = displayName,
            BoundaryType = (int)boundaryType,
            ParentC4DiagramBoundaryId = parentBoundaryId,
            Description = description,
            BoundaryOrder = boundaryOrder,
            IsSubjectBoundary = isSubjectBoundary,
            GenerationKey = generationKey,
            GenerationSource = GenerationSourceBizTalk
        };

        // The shared _generationCorrelationId is used, not a per-call value.
        var boundaryId = await _boundaryRepository.InsertAsync(boundary, _generationCorrelationId);

        if (isSubjectBoundary)
        {
            // Only one subject boundary is kept per diagram; creating another for the same diagram
            // overwrites the stored id.
            _subjectBoundaryIdByDiagramId[diagramId] = boundaryId;
        }

        return boundaryId;
    }

    // -------------------------------------------------------------------------
    // Node helpers
    // -------------------------------------------------------------------------

    private async Task<int> InsertNodeAsync(
        int diagramId,
        int setId,
        BizTalkTopologyNodeDto topologyNode,
        int? boundaryId,
        C4ElementKind elementKind,
        int order,
        bool generateGallerelRepositoryArtifacts,
        string technologyOverride = null,
        double? x = null,
        double? y = null)
    {
        // Resolution order matters. The BizTalk service is resolved first. If this diagram already
        // has a node bound to that service, its id is returned and nothing is inserted, so this
        // call's boundary, order and coordinates are ignored.
        var boundServiceId = await ResolveOrCreateBizTalkServiceIdAsync(topologyNode, technologyOverride, generateGallerelRepositoryArtifacts);

        if (boundServiceId.HasValue &&
            _diagramNodeIdByServiceBinding.TryGetValue((diagramId, boundServiceId.Value), out var existingNodeIdByService))
        {
            return existingNodeIdByService;
        }

        // System binding is only attempted when no service was bound.
        var repositorySystemId = await ResolveDiagramNodeSystemBindingIdAsync(
            topologyNode,
            generateGallerelRepositoryArtifacts,
            boundServiceId);

        // A message type is only resolved for MessageType nodes that bound to neither a service
        // nor a system.
        var resolvedMessageTypeId = boundServiceId.HasValue || repositorySystemId.HasValue
            ? null
            : string.Equals(topologyNode.NodeType, nameof(BizTalkTopologyNodeTypes.MessageType), StringComparison.OrdinalIgnoreCase)
                ? ResolveOrCreateMessageTypeId(topologyNode, generateGallerelRepositoryArtifacts)
                : null;

        // Precedence is service, then system, then message type, matching the ?? chain on the next
        // line, so the entity id always belongs to the chosen type.
        var repositoryEntityType = boundServiceId.HasValue
            ? C4NodeEntityType.BizTalkService
            : repositorySystemId.HasValue
                ? C4NodeEntityType.System
                : resolvedMessageTypeId.HasValue
                    ? C4NodeEntityType.MessageType
                    : C4NodeEntityType.None;

        var repositoryEntityId = boundServiceId ?? repositorySystemId ?? resolvedMessageTypeId;
        // The key includes the entity type, so a System and a MessageType that share a numeric id
        // do not collide within one diagram.
        if (repositoryEntityType != C4NodeEntityType.None &&
            repositoryEntityId.HasValue &&
            _diagramNodeIdByEntityBinding.TryGetValue(
                (diagramId, repositoryEntityType, repositoryEntityId.Value),
                out var existingNodeIdByEntity))
        {
            _logger.LogDebug(
                "Reused existing node {NodeId} for DiagramId {DiagramId} bound to {EntityType} {EntityId} (TopologyNodeId={TopologyNodeId}, Label={Label}).",
                existingNodeIdByEntity,
                diagramId,
                repositoryEntityType,
                repositoryEntityId.Value,
                topologyNode.Id,
                topologyNode.Label);

            return existingNodeIdByEntity;
        }

        // The alias comes from the sanitized topology id, and technologyOverride wins over the
        // derived technology.
        var node = new C4DiagramNodeModel
        {
            C4DiagramId              = diagramId,
            C4DiagramBoundaryId      = boundaryId,
            Alias                    = SanitizeAlias(topologyNode.Id),
            DisplayName              = topologyNode.Label,
            C4ElementKind            = elementKind,
            RepositoryEntityType     = repositoryEntityType,
            RepositoryEntityId       = repositoryEntityId,
            Technology               = technologyOverride ?? BuildNodeTechnology(topologyNode),
            Description              = BuildNodeDescription(topologyNode),
            X                        = x,
            Y                        = y,
            GenerationKey            = BuildNodeGenerationKey(topologyNode.Id),
            GenerationSource         = GenerationSourceBizTalk,
            LifecycleState           = 2,
            NodeOrder                = order
        };

        int nodeId;
        try
        {
            // Error numbers 2601 and 2627 are SQL Server's duplicate-key errors for unique indexes
            // and unique constraints. The full binding context is logged and the exception is
            // rethrown with its stack intact.
            nodeId = await _nodeRepository.InsertAsync(node, _generationCorrelationId);
        }
        catch (SqlException ex) when (ex.Number is 2601 or 2627)
        {
            _logger.LogError(
                ex,
                "Duplicate C4DiagramNode binding insert failed. DiagramId={DiagramId}, BoundaryId={BoundaryId}, EntityType={EntityType}, EntityId={EntityId}, TopologyNodeId={TopologyNodeId}, NodeType={NodeType}, Label={Label}, Technology={Technology}, SetId={SetId}.",
                diagramId,
                boundaryId,
                repositoryEntityType,
                repositoryEntityId,
                topologyNode.Id,
                topologyNode.NodeType,
                topologyNode.Label,
                node.Technology,
                setId);

            throw;
        }

        // The reuse dictionaries are filled only after a successful insert. A service-bound node
        // is recorded under both the entity key and the service key.
        if (repositoryEntityType != C4NodeEntityType.None && repositoryEntityId.HasValue)
        {
            _diagramNodeIdByEntityBinding[(diagramId, repositoryEntityType, repositoryEntityId.Value)] = nodeId;
        }

        if (boundServiceId.HasValue)
        {
            _diagramNodeIdByServiceBinding[(diagramId, boundServiceId.Value)] = nodeId;
        }

        return nodeId;
    }

    private async Task<int?> ResolveDiagramNodeSystemBindingIdAsync(
        BizTalkTopologyNodeDto topologyNode,
        bool generateGallerelRepositoryArtifacts,
        int? boundServiceId)
    {
        // Only bind to a System entity when:
        // - we are generating Gallerel repository artifacts
        // - no BizTalk service binding was resolved first
        // - this topology node type is expected to map to a System entity
        if (!generateGallerelRepositoryArtifacts ||
            boundServiceId.HasValue ||
            !ShouldBindSystemEntityForNodeType(topologyNode.NodeType))
        {
            return null;
        }

        // The component type comes from BuildNodeTechnology on the topology node, so
        // technologyOverride plays no part here.
        var componentTypeId = await ResolveComponentTypeIdAsync(BuildNodeTechnology(topologyNode));

        return await ResolveOrCreateSystemIdForTopologyNodeAsync(topologyNode, componentTypeId);
    }

    /// <summary>
    /// Exactly six node types bind to System entities; for example, SendPort and ReceiveLocation do
    /// not.
    /// </summary>
    private static bool ShouldBindSystemEntityForNodeType(string nodeType) =>
        nodeType switch
        {
            nameof(BizTalkTopologyNodeTypes.BizTalkServer) => true,
            nameof(BizTalkTopologyNodeTypes.Application) => true,
            nameof(BizTalkTopologyNodeTypes.ReferencedApplication) => true,
            nameof(BizTalkTopologyNodeTypes.ExternalSystem) => true,
            nameof(BizTalkTopologyNodeTypes.ExternalEndpoint) => true,
            nameof(BizTalkTopologyNodeTypes.ReceivePort) => true,
            _ => false
        };

    // -------------------------------------------------------------------------
    // Source BizTalk tag & provenance metadata
    // -------------------------------------------------------------------------

    public virtual Task<int> EnsureSourceBizTalkTagAsync(string domainUser, Guid correlationId)
    {
        // Finds the tag by name. A tag found without an ArticleTagId is treated as absent and a
        // new one is saved.
        var existingTag = _articleTagManager.GetByName(SourceBizTalkTagName);
        if (existingTag?.ArticleTagId != null)
        {
            return Task.FromResult(existingTag.ArticleTagId!.Value);
        }

        var tagModel = new ArticleTag
        {
            Name = SourceBizTalkTagName,
            IsActive = true,
            IsDeleted = false
        };

        // The work is synchronous; Task.FromResult only gives the result the interface's task
        // shape.
        ArticleTag savedTag = _articleTagManager.Save(tagModel, correlationId);

        _logger.LogInformation("Created '{TagName}' article tag with id {TagId}",
            SourceBizTalkTagName, savedTag.ArticleTagId);

        // If Save returns a tag without an id, reading .Value throws InvalidOperationException.
        return Task.FromResult(savedTag.ArticleTagId!.Value);
    }

    public virtual Task<int> EnsureSnapshotProvenanceCustomMetaDataAsync(Guid correlationId)
    {
        // Follows the same find-by-name-or-create pattern as the tag, but does not log when it
        // creates a record.
        var existingCustomMetaData = _customMetaDataManager.GetByName(SnapshotProvenanceCustomMetaDataName);
        if (existingCustomMetaData?.CustomMetaDataId != null)
        {
            return Task.FromResult(existingCustomMetaData.CustomMetaDataId!.Value);
        }

        // The definition is scoped to C4 diagrams, stores JSON, and starts with no values.
        var customMetaDataModel = new CustomMetaData
        {
            Name = SnapshotProvenanceCustomMetaDataName,
            Description = "Machine-readable provenance payload for BizTalk-generated C4 snapshots.",
            RepositoryTypes = CustomMetaDataRepositoryTypes.C4Diagrams,
            RepositoryTypesRequired = CustomMetaDataRepositoryTypes.None,
            DataType = CustomMetaDataType.Json,
            IsActive = true,
            IsDeleted = false,
            CustomValues = []
        };

        var savedCustomMetaData = _customMetaDataManager.Save(customMetaDataModel, correlationId);

        var valueKey = savedCustomMetaData.CustomMetaDataId!.Value;

        return Task.FromResult(valueKey);
    }

    private async Task PersistSnapshotProvenanceAsync(
        C4DiagramModel diagram,
        C4DiagramType diagramType,
        string diagramSubjectName,
        string diagramSubjectKey,
        BizTalkTopologyGraphDto topology,
        BizTalkSnapshotProvenance provenance,
        Guid correlationId)
    {
        // Makes sure the metadata definition exists before its id is attached to the diagram.
        var customMetaDataId = await EnsureSnapshotProvenanceCustomMetaDataAsync(correlationId);

        // Replaces the diagram model's CustomMetaDatas with a single entry that carries the
        // provenance JSON as its one value.
        diagram.CustomMetaDatas = new List<CustomMetaData>
        {
            new()
            {
                CustomMetaDataId = customMetaDataId,
                Name = SnapshotProvenanceCustomMetaDataName,
                DataType = CustomMetaDataType.Json,
                RepositoryTypes = CustomMetaDataRepositoryTypes.C4Diagrams,
                RepositoryTypesRequired = CustomMetaDataRepositoryTypes.None,
                IsActive = true,
                IsDeleted = false,
                CustomValues = new List<CustomValue>
                {
                    new()
                    {
                        Value = BuildSnapshotProvenancePayload(diagramType, diagramSubjectName, diagramSubjectKey, topology, provenance),
                        IsActive = true,
                        IsDeleted = false
                    }
                }
            }
        };

        // The definition is created under the caller's correlationId, while the diagram update
        // uses the shared _generationCorrelationId.
        await _diagramService.UpdateAsync(diagram, _generationCorrelationId);
    }
}
