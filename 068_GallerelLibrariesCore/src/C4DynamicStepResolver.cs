/*
 * Turns each connector of a Dynamic C4 diagram into a step resolution that says which of its ends
 * carry the connector's Message Type, and which issues block it. ResolveAsync collects the
 * Service- or Contract-bound ends with MatchableEnds and hands them to the caller's loader to get
 * a matcher. Resolve then orders the connectors and passes each one to ResolveStep, which
 * classifies both ends through ResolveEnd. ResolveStep then collects issues and lets Summarize
 * build a one-line summary. The matcher is the only input shared across steps, and no state
 * survives between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolves Dynamic diagram steps through the Transport Contracts. It is pure and clock-free.
/// A step end (a diagram node) resolves to what carries its Message Type under that binding.
/// A step that names a Message Type but resolves at nothing is the defect.
/// </summary>
public static class C4DynamicStepResolver
{
    /// <summary>
    /// Loads the matcher for the diagram's matchable ends, then resolves its steps. A diagram that is
    /// not Dynamic or has no connectors resolves to none. When no end is matchable, or no connector
    /// names a Message Type, no matcher is loaded and the empty matcher is used.
    /// </summary>
    public static async Task<IReadOnlyList<C4DynamicStepResolution>> ResolveAsync(C4DiagramModel diagram, Func<IEnumerable<C4EntityReference>, Task<C4TransportContractMatcher>> matcherLoader)
    {
        // The loader is checked before the diagram, so a null loader throws even for a diagram
        // that would resolve to nothing.
        ArgumentNullException.ThrowIfNull(matcherLoader);

        // A null diagram returns empty here, while Resolve throws on one.
        if (diagram is null || diagram.DiagramType != C4DiagramType.Dynamic || diagram.Connectors.Count == 0)
        {
            return Array.Empty<C4DynamicStepResolution>();
        }

        var ends = MatchableEnds(diagram);
        // The loader is skipped when there is nothing to look up. If every connector lacks a
        // MessageTypeId, ResolveEnd stops at Uncertain before consulting the matcher anyway.
        var matcher = ends.Count == 0 || diagram.Connectors.All(c => !c.MessageTypeId.HasValue)
            ? C4TransportContractMatcher.Empty
            : await matcherLoader(ends);

        return Resolve(diagram, matcher);
    }

    /// <summary>
    /// The distinct end entities of the diagram a contract binding could be keyed by, in first-use
    /// order (Miro K6a — "the ends to load").
    /// </summary>
    public static IReadOnlyList<C4EntityReference> MatchableEnds(C4DiagramModel diagram)
    {
        var ends = new List<C4EntityReference>();
        // A null Nodes list gives an empty result. Distinct keeps each first occurrence, so the
        // order follows the nodes.
        ends.AddRange((diagram?.Nodes ?? new List<C4DiagramNodeModel>()).Select(ResolvableEnd).Where(end => end is not null).Select(end => end!).Distinct());

        return ends.AsReadOnly();
    }

    public static IReadOnlyList<C4DynamicStepResolution> Resolve(C4DiagramModel diagram, C4TransportContractMatcher matcher)
    {
        ArgumentNullException.ThrowIfNull(diagram);
        // A null matcher acts as Empty, so every bound end whose step has a Message Type comes out
        // Unbound.
        matcher ??= C4TransportContractMatcher.Empty;

        if (diagram.DiagramType != C4DiagramType.Dynamic)
        {
            return Array.Empty<C4DynamicStepResolution>();
        }

        // Nodes are grouped by id so that a duplicate id keeps its first node instead of making
        // ToDictionary throw.
        var nodes = diagram.Nodes.GroupBy(n => n.C4DiagramNodeId).ToDictionary(g => g.Key, g => g.First());

        // Connectors whose source or target node is not in the diagram are dropped. A null
        // RelOrder sorts last, and ties fall back to connector id, so RelOrders 2, null, 1 come
        // out as 1, 2, null.
        return diagram.Connectors
            .Where(c => nodes.ContainsKey(c.SourceC4DiagramNodeId) && nodes.ContainsKey(c.TargetC4DiagramNodeId))
            .OrderBy(c => c.RelOrder ?? int.MaxValue).ThenBy(c => c.C4DiagramConnectorId)
            .Select(c => ResolveStep(c, nodes[c.SourceC4DiagramNodeId], nodes[c.TargetC4DiagramNodeId], matcher))
            .ToList().AsReadOnly();
    }

    private static C4DynamicStepResolution ResolveStep(C4DiagramConnectorModel connector, C4DiagramNodeModel sourceNode, C4DiagramNodeModel targetNode, C4TransportContractMatcher matcher)
    {
        var messageTypeId = connector.MessageTypeId;
        // A blank name falls back to a label such as "Message Type 42". Without an id, the name is
        // null even if one was stored.
        var messageTypeName = messageTypeId.HasValue
            ? (string.IsNullOrWhiteSpace(connector.MessageTypeName) ? "Message Type " + messageTypeId : connector.MessageTypeName)
            : null;

        var source = ResolveEnd(sourceNode, messageTypeId, matcher);
        // A self-loop reuses the same end object, which lets the ReferenceEquals check below skip
        // a duplicate participant issue.
        var target = sourceNode.C4DiagramNodeId == targetNode.C4DiagramNodeId
            ? source
            : ResolveEnd(targetNode, messageTypeId, matcher);

        var issues = new List<C4DynamicStepIssue>();
        AddParticipantIssue(issues, source);
        if (!ReferenceEquals(target, source))
        {
            AddParticipantIssue(issues, target);
        }

        // Only Unbound and Resolved ends could carry the Message Type, so External, System,
        // Infrastructure, Unclassified and Uncertain ends are left out of the contract check.
        var matchableEnds = new[] { source, target }.Where(end => end.Kind is C4DynamicStepEndKind.Unbound or C4DynamicStepEndKind.Resolved).Distinct().ToList();
        // The missing-type issue needs every matchable end to be Unbound. If the source is Unbound
        // and the target Resolved, no issue is raised. If the source is Unbound and the target
        // External, the issue names only the source.
        if (messageTypeId.HasValue && matchableEnds.Count > 0 && matchableEnds.All(end => end.Kind == C4DynamicStepEndKind.Unbound))
        {
            issues.Add(new C4DynamicStepIssue
            {
                IssueKind = C4DynamicStepIssueKind.MessageTypeMissingFromContract,
                Reason = $"The Message Type '{messageTypeName}' is in no Transport Contract of {string.Join(" or ", matchableEnds.Select(end => "'" + end.Name + "'"))}."
            });
        }

        return new C4DynamicStepResolution
        {
            C4DiagramConnectorId = connector.C4DiagramConnectorId,
            StepOrder = connector.RelOrder,
            MessageTypeId = messageTypeId,
            MessageTypeName = messageTypeName,
            Source = source,
            Target = target,
            Summary = Summarize(source, target, messageTypeName, issues),
            Issues = issues,
        };
    }

    /// <summary>
    /// The checks run in a fixed order: the shape, then the binding, then the Message Type, and the
    /// matcher last. So a System-shaped node is never looked up, whatever it is bound to.
    /// </summary>
    private static C4DynamicStepEnd ResolveEnd(C4DiagramNodeModel node, int? messageTypeId, C4TransportContractMatcher matcher)
    {
        var name = NodeName(node);
        var shapeKind = ShapeKind(node);
        if (shapeKind.HasValue)
        {
            return new C4DynamicStepEnd { C4DiagramNodeId = node.C4DiagramNodeId, Name = name, Kind = shapeKind.Value };
        }

        var end = ResolvableEnd(node);
        if (end is null)
        {
            return new C4DynamicStepEnd { C4DiagramNodeId = node.C4DiagramNodeId, Name = name, Kind = C4DynamicStepEndKind.Unclassified };
        }

        if (!messageTypeId.HasValue)
        {
            return new C4DynamicStepEnd { C4DiagramNodeId = node.C4DiagramNodeId, Name = name, Kind = C4DynamicStepEndKind.Uncertain };
        }

        var contracts = matcher.ContractsCarrying(end, messageTypeId!.Value);
        if (contracts.Count == 0)
        {
            return new C4DynamicStepEnd { C4DiagramNodeId = node.C4DiagramNodeId, Name = name, Kind = C4DynamicStepEndKind.Unbound };
        }

        // Contracts without a ContractId are ignored for classification, and repeats of one id
        // keep their first entry.
        var distinctContracts = contracts.Where(c => c.ContractId.HasValue).GroupBy(c => c.ContractId!.Value).Select(g => g.First()).ToList();
        // A Service end counts as one service. A Contract end counts the distinct ServiceIds among
        // the contracts that carry the type.
        var serviceCount = end.EntityType == C4NodeEntityType.Service ? 1 : contracts.Where(c => c.ServiceId.HasValue).Select(c => c.ServiceId).Distinct().Count();
        // When ClassifyParticipant returns Contract, the end reports the first distinct contract's
        // id and name in place of its own bound entity. TransportContracts still lists every
        // carrying contract.
        var contractBound = RuntimeTraceProjection.ClassifyParticipant(serviceCount, distinctContracts.Count) == ParticipantResolutionKind.Contract;
        return new C4DynamicStepEnd
        {
            C4DiagramNodeId = node.C4DiagramNodeId,
            Name = name,
            Kind = C4DynamicStepEndKind.Resolved,
            ResolvedEntityType = contractBound ? C4NodeEntityType.Contract : end.EntityType,
            ResolvedEntityId = contractBound ? distinctContracts[0].ContractId : end.EntityId,
            ResolvedEntityName = contractBound ? distinctContracts[0].ContractName : EntityName(node),
            TransportContracts = contracts.Select(c => c.TransportContractName).ToList(),
        };
    }

    /// <summary>
    /// The shape decides for Systems and Deployment Nodes: a System has no Contracts, a Deployment
    /// Node is platform (L193). Anything else must name a Service or a Contract to resolve.
    /// </summary>
    private static C4DynamicStepEndKind? ShapeKind(C4DiagramNodeModel node) => node.C4ElementKind switch
    {
        C4ElementKind.Person or C4ElementKind.DiagramExternalSystem => C4DynamicStepEndKind.External,
        C4ElementKind.DiagramSoftwareSystem or C4ElementKind.DiagramContainer or C4ElementKind.DiagramComponent => C4DynamicStepEndKind.System,
        C4ElementKind.DiagramDeploymentNode or C4ElementKind.DiagramInfrastructureNode or C4ElementKind.DiagramContainerInstance => C4DynamicStepEndKind.Infrastructure,
        _ => null,
    };

    /// <summary>The end's bound Service or Contract, or null when it is bound to neither (Miro K17a).</summary>
    private static C4EntityReference? ResolvableEnd(C4DiagramNodeModel node)
        => ShapeKind(node) is null
           && node.RepositoryEntityId is var id && id is > 0
           && node.RepositoryEntityType is C4NodeEntityType.Service or C4NodeEntityType.Contract
                ? new C4EntityReference(node.RepositoryEntityType, id.Value)
                : null;

    /// <summary>
    /// Only System and Unclassified ends add an issue here. Ends of the other kinds add none.
    /// </summary>
    private static void AddParticipantIssue(List<C4DynamicStepIssue> issues, C4DynamicStepEnd end)
    {
        if (end.Kind == C4DynamicStepEndKind.System)
        {
            issues.Add(new C4DynamicStepIssue
            {
                IssueKind = C4DynamicStepIssueKind.CannotResolveToTransport,
                C4DiagramNodeId = end.C4DiagramNodeId,
                Reason = $"'{end.Name}' is an internal System: a Dynamic step resolves at its Services or Contracts. Draw the Service, or draw '{end.Name}' as an external System.",
            });
        }
        else if (end.Kind == C4DynamicStepEndKind.Unclassified)
        {
            issues.Add(new C4DynamicStepIssue
            {
                IssueKind = C4DynamicStepIssueKind.UnclassifiedParticipant,
                C4DiagramNodeId = end.C4DiagramNodeId,
                Reason = $"'{end.Name}' is not bound to a Service or Contract, so the step can't be resolved through Transport Contracts.",
            });
        }
    }

    /// <summary>
    /// The checks go in order of precedence: any issue count wins, then the resolved ends, then the
    /// two fallbacks. For example, two issues give "2 issues" whatever the ends are.
    /// </summary>
    private static string Summarize(C4DynamicStepEnd source, C4DynamicStepEnd target, string? messageTypeName, List<C4DynamicStepIssue> issues)
    {
        if (issues.Count > 0)
        {
            return issues.Count == 1 ? "1 issue" : $"{issues.Count} issues";
        }

        var resolved = new[] { source, target }.Where(end => end.Kind == C4DynamicStepEndKind.Resolved).Distinct().ToList();
        if (resolved.Count > 0)
        {
            // The Contract is shown beside the node name only when the two names differ by ordinal
            // comparison.
            return messageTypeName + ": resolves at " + string.Join(" and ", resolved.Select(end => end.ResolvedEntityType == C4NodeEntityType.Contract && !string.Equals(end.ResolvedEntityName, end.Name, StringComparison.Ordinal) ? $"'{end.Name}' (Contract '{end.ResolvedEntityName}')" : "'" + end.Name + "'"));
        }

        // This covers a step that has a Message Type but no issues and no resolved end, such as
        // one between two External ends. It also covers a step with no Message Type and no bound
        // end. A step with no Message Type and a bound, Uncertain end falls through to the last
        // message.
        if (messageTypeName is not null || !new[] { source, target }.Any(end => end.Kind == C4DynamicStepEndKind.Uncertain))
        {
            return "Starts or ends the scenario";
        }

        return "No Message Type: nothing to resolve";
    }

    /// <summary>
    /// The display name comes first here for labels, while EntityName below puts the entity name
    /// first. Both fall back to a label such as "Node 7".
    /// </summary>
    private static string NodeName(C4DiagramNodeModel node) => FirstNonBlank(node.DisplayName, node.EntityName, node.Alias) ?? $"Node {node.C4DiagramNodeId}";

    private static string EntityName(C4DiagramNodeModel node) => FirstNonBlank(node.EntityName, node.DisplayName, node.Alias) ?? $"Node {node.C4DiagramNodeId}";

    /// <summary>
    /// Null, empty and whitespace-only values are skipped. The result is null when all of them are
    /// blank.
    /// </summary>
    private static string? FirstNonBlank(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}
