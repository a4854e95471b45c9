/*
 * Turns discovered topology nodes into stored C4 diagram rows and picks the label and description
 * for each. A node's technology comes from an explicit value, then a transport property, then its
 * address, then a fallback by node type; its description comes from its own text or a joined list
 * of properties, and is then masked. Node inserts first bind to a service, then to a system, then
 * to an override, and reuse an existing node of the same diagram through instance dictionaries
 * that are keyed by diagram id. Boundaries and nodes are written under the shared generation
 * correlation id. Provenance is added last: the custom metadata definition is ensured, one payload
 * is attached, and the diagram is updated.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

using Dapper;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Persists BizTalk topology C4 snapshot diagrams.
/// Normal diagrams use subject-scoped snapshot boundaries and force concrete valid SECTION placement before writing.
/// Integration diagrams persist stable-only nodes and rewrite subject relation edges to their configured INSIDE endpoints.
/// Valid placed sections use RenderMode 0, whereas technically invalid placed sections are persisted as RenderMode 1.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Picks the first usable source. For a SendPort with no Technology and TransportType
    /// "FILEDROP", the result is "FILE". An Orchestration with no technology and no address yields
    /// "BizTalk orchestration".
    /// </summary>
    private static string? BuildNodeTechnology(BizTalkTopologyNodeDto node)
    {
        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            return NormalizeTechnologyLabel(node.Technology);
        }

        var explicitTransportTechnology = Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
            node.Properties?.GetValueOrDefault("TransportType"),
            node.Properties?.GetValueOrDefault("PrimaryTransportType"));

        // Transport properties count only for these three node types. A ReceivePort that carries a
        // TransportType skips this step and goes on to address inference, then to "Ingress".
        if (!string.IsNullOrWhiteSpace(explicitTransportTechnology) &&
            (string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            return NormalizeTechnologyLabel(explicitTransportTechnology);
        }

        var inferredTransportTechnology = InferTransportTechnologyFromNodeAddress(node);
        if (!string.IsNullOrWhiteSpace(inferredTransportTechnology))
        {
            return inferredTransportTechnology;
        }

        // Used only when nothing explicit or inferable was found. Unknown node types, including
        // Application, get null. The ExternalEndpoint arm returns the raw property and does not
        // pass it through NormalizeTechnologyLabel.
        return node.NodeType switch
        {
            "BizTalkServer" => "Systems Integration Platform",
            "ReceivePort" or "ReceiveLocation" => "Ingress",
            "SendPortGroup" or "MessageBox" => "Messaging",
            "Orchestration" => "BizTalk orchestration",
            "Map" => "BizTalk map",
            "Schema" => "BizTalk schema",
            "MessageType" => "BizTalk message type",
            PipelineBoundaryTypeLabel => "BizTalk pipeline",
            "ExternalEndpoint" => node.Properties?.GetValueOrDefault("TransportType"),
            _ => null
        };
    }

    /// <summary>
    /// Null or whitespace input comes back unchanged, so "  " stays "  ". Any other value is
    /// trimmed, and FILEDROP in any casing maps to FILE, so " filedrop " becomes "FILE".
    /// </summary>
    private static string? NormalizeTechnologyLabel(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return technology;
        }

        var trimmedTechnology = technology.Trim();

        return trimmedTechnology.Equals("FILEDROP", StringComparison.OrdinalIgnoreCase)
            ? "FILE"
            : trimmedTechnology;
    }

    /// <summary>
    /// PrimaryAddress is checked before Address. Scheme prefixes match case-insensitively, and SQL
    /// is also detected by connection-string fragments anywhere in the text. For example, "Data
    /// Source=s;Initial Catalog=Orders" gives "MSSQL". Because the SQL check runs before the file
    /// check, a UNC path that contains "Database=" is labelled MSSQL, not FILE.
    /// </summary>
    private static string? InferTransportTechnologyFromNodeAddress(BizTalkTopologyNodeDto node)
    {
        var rawAddress = Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
            node.Properties?.GetValueOrDefault("PrimaryAddress"),
            node.Properties?.GetValueOrDefault("Address"));

        if (string.IsNullOrWhiteSpace(rawAddress))
        {
            return null;
        }

        var trimmedAddress = rawAddress.Trim();

        if (trimmedAddress.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase))
        {
            return "SFTP";
        }

        if (trimmedAddress.StartsWith("ftps://", StringComparison.OrdinalIgnoreCase))
        {
            return "FTPS";
        }

        if (trimmedAddress.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
        {
            return "FTP";
        }

        if (trimmedAddress.StartsWith("mssql://", StringComparison.OrdinalIgnoreCase) ||
            trimmedAddress.StartsWith("sql://", StringComparison.OrdinalIgnoreCase) ||
            trimmedAddress.Contains("Initial Catalog=", StringComparison.OrdinalIgnoreCase) ||
            trimmedAddress.Contains("Database=", StringComparison.OrdinalIgnoreCase))
        {
            return "MSSQL";
        }

        if (trimmedAddress.StartsWith("\\", StringComparison.OrdinalIgnoreCase) ||
            trimmedAddress.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
            trimmedAddress.Contains("%SourceFileName%", StringComparison.OrdinalIgnoreCase))
        {
            return "FILE";
        }

        return null;
    }

    /// <summary>Returns a compact technical description for generated C4 nodes.</summary>
    public static string? BuildNodeDescription(BizTalkTopologyNodeDto node)
    {
        // Masking runs on every description, including an explicit node.Description. The count or
        // detail from the out parameter is thrown away.
        return Gallerel.Libraries.Core.BizTalk.Articles.SensitiveValueScanner.Default.MaskFreeText(
            BuildUnmaskedNodeDescription(node), out _);
    }

    /// <summary>Builds the node description without snapshot-time masking.</summary>
    private static string? BuildUnmaskedNodeDescription(BizTalkTopologyNodeDto node)
    {
        // An explicit description is returned whole, and no properties are appended to it.
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            return node.Description;
        }

        if (node.Properties == null || node.Properties.Count == 0)
        {
            return null;
        }

        // The append order sets the order of the output. For example, a ReceivePort with
        // ReceiveLocationCount "2", IsTwoWay "true" and Status "Enabled" gives the receive-port
        // label, then "2 location(s) | Two-way | Status Enabled".
        var parts = new List<string>();

        AppendNodeTypeDescriptor(parts, node);
        AppendNodeProperty(parts, node.Properties, "ReceiveLocationCount", suffix: " location(s)");
        AppendNodeBoolean(parts, node.Properties, "IsTwoWay", "Two-way");
        AppendNodeProperty(parts, node.Properties, "SendPortCount", suffix: " member(s)");
        AppendNodeProperty(parts, node.Properties, "Status", prefix: "Status ");
        AppendNodeProperty(parts, node.Properties, "TransportType", prefix: "Transport ");
        AppendNodeProperty(parts, node.Properties, "PrimaryAddress", prefix: "Address ");
        // When PrimaryAddress and Address hold the same value, both add "Address X". The Distinct
        // below keeps only the first.
        AppendNodeProperty(parts, node.Properties, "Address", prefix: "Address ");
        AppendNodeProperty(parts, node.Properties, "SchemaType");
        AppendNodeProperty(parts, node.Properties, "PipelineType");
        AppendNodeProperty(parts, node.Properties, "ReceivePipeline", prefix: "Pipeline ");
        AppendNodeProperty(parts, node.Properties, "Host", prefix: "Host ");
        AppendNodeProperty(parts, node.Properties, "SubscriptionSummary", prefix: "Subscribes: ");

        // When ApplicationName is blank, only "Referenced" is added.
        if (IsTrue(node.Properties, "IsReferencedArtifact"))
        {
            var applicationName = node.Properties.GetValueOrDefault("ApplicationName");
            parts.Add(string.IsNullOrWhiteSpace(applicationName) ? "Referenced" : $"Referenced artifact from {applicationName}");
        }

        // Distinct compares case-insensitively and keeps the first spelling. If no property gave a
        // part, the result is null, not an empty string.
        return parts.Count == 0
            ? null
            : string.Join(" | ", parts.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Node types outside this switch add no descriptor. Map and MessageType have technology labels
    /// but no descriptor here.
    /// </summary>
    private static void AppendNodeTypeDescriptor(ICollection<string> parts, BizTalkTopologyNodeDto node)
    {
        var descriptor = node.NodeType switch
        {
            "ReceivePort" => ReceivePortBoundaryTypeLabel,
            "ReceiveLocation" => "Receive Location",
            "SendPortGroup" => "Send Port Group",
            "SendPort" => "Send Port",
            "Orchestration" => "Orchestration",
            "Schema" => "Schema",
            PipelineBoundaryTypeLabel => PipelineBoundaryTypeLabel,
            "MessageBox" => "Message Box",
            "ExternalEndpoint" => "External endpoint",
            _ => null
        };

        if (!string.IsNullOrWhiteSpace(descriptor))
        {
            parts.Add(descriptor);
        }
    }

    /// <summary>
    /// A missing or whitespace value adds nothing. Otherwise the value is wrapped as-is in the
    /// optional prefix and suffix, with no trimming.
    /// </summary>
    private static void AppendNodeProperty(
        ICollection<string> parts,
        IReadOnlyDictionary<string, string> properties,
        string key,
        string? suffix = null,
        string? prefix = null)
    {
        if (!properties.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        parts.Add($"{prefix}{value}{suffix}");
    }

    private static void AppendNodeBoolean(
        ICollection<string> parts,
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
    /// bool.TryParse accepts "true" in any casing, so "True" counts. Values such as "1" or "yes" do
    /// not parse and count as false, and so does a null dictionary.
    /// </summary>
    private static bool IsTrue(IReadOnlyDictionary<string, string>? properties, string key)
    {
        return properties is not null &&
               properties.TryGetValue(key, out var value) &&
               bool.TryParse(value, out var parsed) &&
               parsed;
    }

    /// <summary>Creates a PlantUML-safe alias from a topology node identifier.</summary>
    public static string SanitizeAlias(string id) =>
        new(id.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

    private async Task<int> CreateBoundaryAsync(
        int diagramId,
        string alias,
        string displayName,
        C4BoundaryType boundaryType,
        int boundaryOrder,
        string generationKey,
        int? parentBoundaryId = null,
        string? description = null,
        bool isSubjectBoundary = false)
    {
        // Only a subject boundary takes a repository binding, and only if one was registered for
        // this diagram earlier. Otherwise both entity columns stay null.
        var repositoryEntityBinding = isSubjectBoundary
            ? _subjectBoundaryBindingByDiagramId.GetValueOrDefault(diagramId)
            : null;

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
            RepositoryEntityType = repositoryEntityBinding is null ? null : (int)repositoryEntityBinding.EntityType,
            RepositoryEntityId = repositoryEntityBinding?.EntityId,
            GenerationKey = generationKey,
            GenerationSource = GenerationSourceBizTalk
        };

        var boundaryId = await _boundaryRepository.InsertAsync(boundary, _generationCorrelationId);
        if (isSubjectBoundary)
        {
            // Records the inserted id of the subject boundary per diagram. A second subject
            // boundary in the same diagram overwrites the first.
            _subjectBoundaryIdByDiagramId[diagramId] = boundaryId;
        }

        return boundaryId;
    }

    /// <summary>Inserts a C4DiagramNode for a topology element and returns its primary key.</summary>
    private async Task<int> InsertNodeAsync(
        int diagramId,
        int setId,
        BizTalkTopologyNodeDto topologyNode,
        int? boundaryId,
        C4ElementKind elementKind,
        int order,
        bool generateGallerelRepositoryArtifacts,
        string? technologyOverride = null,
        double? x = null,
        double? y = null,
        (C4NodeEntityType EntityType, int EntityId)? bindingOverride = null)
    {
        // Service binding is tried first. If this service already has a node in the diagram, that
        // node's id is returned without an insert, so two topology nodes bound to the same service
        // share one diagram node.
        var boundServiceId = await ResolveOrCreateBizTalkServiceIdAsync(topologyNode, technologyOverride, generateGallerelRepositoryArtifacts);
        if (boundServiceId.HasValue && _diagramNodeIdByServiceBinding.TryGetValue((diagramId, boundServiceId.Value), out var existingServiceNodeId))
        {
            return existingServiceNodeId;
        }

        // Receives the service id, so system resolution is skipped whenever a service was bound.
        var boundSystemId = await ResolveDiagramNodeSystemBindingIdAsync(topologyNode, generateGallerelRepositoryArtifacts, boundServiceId);
        // Precedence is service, then system, then the caller's override, then Unresolved. The
        // override applies only when neither a service nor a system resolved.
        var repositoryEntityType = boundServiceId.HasValue
            ? C4NodeEntityType.Service
            : boundSystemId.HasValue
                ? C4NodeEntityType.System
                : bindingOverride?.EntityType ?? C4NodeEntityType.Unresolved;
        var repositoryEntityId = boundServiceId ?? boundSystemId ?? bindingOverride?.EntityId;

        // Reuses a node already bound to the same entity in this diagram. Unresolved nodes are
        // never reused and always get a fresh row.
        if (repositoryEntityType != C4NodeEntityType.Unresolved &&
            repositoryEntityId.HasValue &&
            _diagramNodeIdByEntityBinding.TryGetValue((diagramId, repositoryEntityType, repositoryEntityId.Value), out var existingEntityNodeId))
        {
            _logger.LogDebug(
                "Reused existing node {NodeId} for DiagramId {DiagramId} bound to {EntityType} {EntityId} (TopologyNodeId={TopologyNodeId}, Label={Label}).",
                existingEntityNodeId,
                diagramId,
                repositoryEntityType,
                repositoryEntityId.Value,
                topologyNode.Id,
                topologyNode.Label);

            return existingEntityNodeId;
        }

        var generationKey = BuildNodeGenerationKey(topologyNode);
        // If the preferred key is already taken in this diagram, the key falls back to one derived
        // from the topology id. The result of the second Add is not checked.
        if (!_nodeGenerationKeysInDiagram.Add((diagramId, generationKey)))
        {
            generationKey = BuildNodeGenerationKeyFromTopologyId(topologyNode);
            _nodeGenerationKeysInDiagram.Add((diagramId, generationKey));
        }

        // Records the key by topology id so other code can find this node's key later. An early
        // return above skips this step.
        _nodeGenerationKeyByDiagramTopologyId[(diagramId, topologyNode.Id)] = generationKey;

        var node = new C4DiagramNodeModel
        {
            C4DiagramId = diagramId,
            C4DiagramBoundaryId = boundaryId,
            Alias = SanitizeAlias(topologyNode.Id),
            DisplayName = topologyNode.Label,
            C4ElementKind = elementKind,
            RepositoryEntityType = repositoryEntityType,
            RepositoryEntityId = repositoryEntityId,
            Technology = technologyOverride ?? BuildNodeTechnology(topologyNode),
            Description = BuildNodeDescription(topologyNode),
            X = x,
            Y = y,
            GenerationKey = generationKey,
            GenerationSource = GenerationSourceBizTalk,
            LifecycleState = (int)LifecycleState.Active,
            NodeOrder = order
        };

        int nodeId;
        try
        {
            nodeId = await _nodeRepository.InsertAsync(node, _generationCorrelationId);
        }
        catch (SqlException ex) when (ex.Number == 2601 || ex.Number == 2627)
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

        // The caches are filled only after a successful insert, so later calls for the same entity
        // or service in this diagram reuse this node.
        if (repositoryEntityType != C4NodeEntityType.Unresolved && repositoryEntityId.HasValue)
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
        // Returns null when repository artifacts are off or a service is already bound, so a node
        // never carries both bindings.
        if (!generateGallerelRepositoryArtifacts || boundServiceId.HasValue)
        {
            return null;
        }

        if (string.Equals(topologyNode.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase))
        {
            var partySystemId = await ResolveExternalPartySystemIdAsync(topologyNode);
            if (partySystemId.HasValue)
            {
                // Party services are ensured only when a party system was actually found or
                // created.
                await EnsureExternalPartyServicesAsync(topologyNode);
            }

            return partySystemId;
        }

        if (!ShouldBindSystemEntityForNodeType(topologyNode.NodeType))
        {
            return null;
        }

        // The component type comes from the node's computed technology, not from any override the
        // caller passed.
        var componentTypeId = await ResolveComponentTypeIdAsync(BuildNodeTechnology(topologyNode));
        return await ResolveOrCreateSystemIdForTopologyNodeAsync(topologyNode, componentTypeId);
    }

    private async Task<int?> ResolveExternalPartySystemIdAsync(BizTalkTopologyNodeDto topologyNode)
    {
        // The grounding mode decides the lookup. Existing uses a configured system id, Create uses
        // a name, and any other or missing mode returns null.
        var groundingMode = topologyNode.Properties?.GetValueOrDefault(ExternalPartyGroundingModePropertyKey);
        if (string.Equals(groundingMode, ExternalPartyGroundingModeExisting, StringComparison.OrdinalIgnoreCase))
        {
            var rawSystemId = topologyNode.Properties?.GetValueOrDefault(ExternalPartyGroundingSystemIdPropertyKey);
            // Only a positive invariant-culture integer is accepted, so "0", "-5" or "abc" return
            // null. A missing system manager or an unknown id also yields null.
            if (int.TryParse(rawSystemId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var systemId) && systemId > 0)
            {
                return _systemManager?.GetById(systemId)?.SystemId;
            }

            return null;
        }

        if (string.Equals(groundingMode, ExternalPartyGroundingModeCreate, StringComparison.OrdinalIgnoreCase))
        {
            // Prefers the configured system name and falls back to the node label. The chosen name
            // is trimmed before lookup or creation.
            var systemName = Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
                topologyNode.Properties?.GetValueOrDefault(ExternalPartyGroundingSystemNamePropertyKey),
                topologyNode.Label);

            if (string.IsNullOrWhiteSpace(systemName))
            {
                return null;
            }

            var componentTypeId = await ResolveComponentTypeIdAsync(BuildNodeTechnology(topologyNode));
            return ResolveOrCreateSystemIdByName(systemName.Trim(), true, componentTypeId);
        }

        return null;
    }

    private static bool ShouldBindSystemEntityForNodeType(string nodeType)
        => nodeType is "BizTalkServer" or "Application" or "ReferencedApplication" or "ExternalSystem";

    /// <summary>Creates the source=biztalk tag if it doesn't exist. Returns its TagId.</summary>
    public virtual Task<int> EnsureSourceBizTalkTagAsync(string domainUser, Guid correlationId)
    {
        // Looks the tag up by name and creates it only when it is absent or has no id. The work
        // runs synchronously and is wrapped in a completed task.
        var tag = _tagManager.GetByName(SourceBizTalkTagName);
        if (tag?.TagId != null)
            return Task.FromResult(tag.TagId.Value);

        tag = new Tag { Name = SourceBizTalkTagName, IsActive = true, IsDeleted = false };
        tag = _tagManager.Save(tag, correlationId);
        _logger.LogInformation("Created '{TagName}' article tag with id {TagId}", SourceBizTalkTagName, tag.TagId);
        return Task.FromResult(tag.TagId!.Value);
    }

    public virtual Task<int> EnsureSnapshotProvenanceCustomMetaDataAsync(Guid correlationId)
    {
        // Follows the same get-or-create by name as the tag: a text field for articles that no
        // article type requires.
        var customMetaData = _customMetaDataManager.GetByName(SnapshotProvenanceCustomMetaDataName);
        if (customMetaData?.CustomMetaDataId.HasValue == true)
        {
            return Task.FromResult(customMetaData.CustomMetaDataId.Value);
        }

        customMetaData = new CustomMetaData
        {
            Name = SnapshotProvenanceCustomMetaDataName,
            Description = "Machine-readable provenance payload for BizTalk-generated C4 snapshots.",
            RepositoryTypes = CustomMetaDataRepositoryTypes.Articles,
            RepositoryTypesRequired = CustomMetaDataRepositoryTypes.None,
            DataType = CustomMetaDataType.Text,
            IsActive = true,
            IsDeleted = false,
            CustomValues = new List<CustomValue>()
        };

        customMetaData = _customMetaDataManager.Save(customMetaData, correlationId);
        return Task.FromResult(customMetaData.CustomMetaDataId!.Value);
    }

    /// <summary>
    /// Attaches normalized provenance metadata to the generated diagram so support and documentation traffic can be explained
    /// independently from today's BizTalk tag or environment identifier.
    /// </summary>
    private async Task PersistSnapshotProvenanceAsync(
        C4DiagramModel diagram,
        C4DiagramType diagramType,
        string diagramSubjectName,
        string diagramSubjectKey,
        BizTalkTopologyGraphDto topology,
        BizTalkSnapshotProvenance provenance,
        Guid correlationId)
    {
        // Ensuring the definition uses the passed correlation id, while the diagram update below
        // uses the generation correlation id.
        var customMetaDataId = await EnsureSnapshotProvenanceCustomMetaDataAsync(correlationId);

        // Replaces the diagram's whole CustomMetaDatas list with this single provenance entry
        // before the update.
        diagram.CustomMetaDatas = new List<CustomMetaData>
        {
            new()
            {
                CustomMetaDataId = customMetaDataId,
                Name = SnapshotProvenanceCustomMetaDataName,
                DataType = CustomMetaDataType.Text,
                RepositoryTypes = CustomMetaDataRepositoryTypes.Articles,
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

        await _diagramService.UpdateAsync(diagram, _generationCorrelationId);
    }

    /// <summary>
    /// Summarizes the source topology in a stable metadata contract so support and smoke tests can reason about generated
    /// snapshots without depending on today's tag name or operator-local environment identifiers.
    /// </summary>
    private static BizTalkSnapshotProvenance BuildSnapshotProvenance(IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
    {
        // Names are de-duplicated case-insensitively, keeping the first spelling, then sorted. For
        // example, ["Orders","orders","Billing"] becomes ["Billing","Orders"].
        var applicationNames = topologyGraphs
            .Select(topology => topology.ApplicationName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(applicationName => applicationName, StringComparer.OrdinalIgnoreCase)
            .ToList();
        string? environmentIdentifier = null;
        foreach (var topology in topologyGraphs)
        {
            // The first graph with a non-blank environment identifier wins, trimmed, and later
            // graphs are ignored. If no graph has one, it stays null.
            if (topology.Properties?.TryGetValue(ProvenanceEnvironmentIdentifierPropertyKey, out var candidateEnvironmentIdentifier) == true &&
                !string.IsNullOrWhiteSpace(candidateEnvironmentIdentifier))
            {
                environmentIdentifier = candidateEnvironmentIdentifier.Trim();
                break;
            }
        }

        // The timestamp is taken when this runs. Runtime evidence is true if any single graph has
        // it.
        return new BizTalkSnapshotProvenance(
            Source: GenerationSourceBizTalk,
            EnvironmentIdentifier: environmentIdentifier,
            SelectedApplications: applicationNames,
            GeneratedAtUtc: DateTimeOffset.UtcNow,
            RuntimeEvidenceContributed: topologyGraphs.Any(HasRuntimeEvidence));
    }
}
