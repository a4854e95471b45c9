/*
 * Answers questions about a diagram view's picker selections from an in-memory list of
 * transport-contract content rows. Each public query first narrows the rows to those a picked
 * service, contract or system scopes through RowsOf, then projects them into sorted, distinct ids
 * or grouped records. ComponentFlows sits on top: it takes the sending side's message types from
 * FlowMessageTypes and, for each one, the subject's end points from FlowEndPoints, which in turn
 * builds on EndPointsCarrying. The matcher holds no mutable state, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// One degree of freedom of a C4 view: a view is assembled from four pickers (service
/// system, service, contract system, contract) and the matcher turns the current
/// selection into the view's drill-down model and context contract flows.
/// </summary>
/// <remarks>
/// Matching is pure in-memory work over a TransportContractDiagram bundle: drill-down
/// <i>cues</i> only narrow a picker's options and never re-query the database.
/// </remarks>
public sealed class C4TransportContractMatcher
{
    /// <summary>
    /// A private list filled once in the constructor, so every query can enumerate it repeatedly
    /// without re-running the caller's sequence.
    /// </summary>
    private readonly IReadOnlyList<TransportContractContentRow> _rows;

    /// <summary>
    /// Initializes a new matcher over a contract-diagram bundle.
    /// </summary>
    /// <param name="rows">The contract-scoped transport-contract rows.</param>
    public C4TransportContractMatcher(IEnumerable<TransportContractContentRow> rows)
    {
        List<TransportContractContentRow> materialized = [];
        // A null rows argument yields a matcher with no rows, and every query on it then returns
        // an empty list or false.
        materialized.AddRange(rows ?? []);

        _rows = materialized;
    }

    /// <summary>
    /// Gets an empty matcher, for contexts whose diagram bundle is not loaded yet.
    /// </summary>
    public static C4TransportContractMatcher Empty { get; } = new([]);

    /// <summary>
    /// Returns the content types of the contracts one picker selection pins down.
    /// </summary>
    /// <param name="end">The picked service system, service, contract system or contract.</param>
    /// <returns>Distinct message-type ids, ascending; empty when nothing is pinned.</returns>
    public IReadOnlyList<int> MessageTypesOf(C4EntityReference end)
    {
        List<int> ids = [];

        // Rows without a message type are skipped; for example, scoped message types 7, null, 3
        // and 7 give [3, 7].
        ids.AddRange(RowsOf(end)
            .Where(row => row.MessageTypeId.HasValue)
            .Select(row => row.MessageTypeId!.Value)
            .Distinct()
            .Order());

        return ids;
    }

    /// <summary>
    /// Returns the content types of the sender against an optional receiver; the receiver
    /// does not narrow the set, so every content type the sender pins down is kept.
    /// </summary>
    /// <param name="sender">The pinned upstream picker selection.</param>
    /// <param name="receiver">The downstream picker selection; null wildcards it.</param>
    /// <returns>Distinct message-type ids, ascending.</returns>
    public IReadOnlyList<int> FlowMessageTypes(C4EntityReference sender, C4EntityReference? receiver)
    {
        return MessageTypesOf(sender);
    }

    /// <summary>
    /// Returns the red-gem options of one picker selection — the end points of the rows it
    /// scopes, one per end point.
    /// </summary>
    /// <param name="end">The picked service, contract, service system or contract system.</param>
    public IReadOnlyList<C4ContractEndPoint> EndPointsOf(C4EntityReference end)
    {
        List<C4ContractEndPoint> endPoints = [];

        // Rows are grouped by end point id; the label is the first non-blank name in the group.
        // For end point 5 with names "" and "Inbox" it is "Inbox", and with only blank names it is
        // "End Point 5".
        endPoints.AddRange(RowsOf(end)
            .Where(row => row.EndPointId.HasValue)
            .GroupBy(row => row.EndPointId!.Value)
            .OrderBy(group => group.Key)
            .Select(group => new C4ContractEndPoint(
                group.Key,
                group.Select(row => row.EndPointName).FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ??
                $"End Point {group.Key}")));

        return endPoints;
    }

    /// <summary>
    /// Returns the red-gem options of one picker selection that actually carry a content
    /// type in the view's diagram bundle.
    /// </summary>
    /// <param name="end">The picked service, contract, service system or contract system.</param>
    /// <param name="messageTypeId">The context's content type.</param>
    /// <remarks>
    /// An end point qualifies when one of its rows belongs to a transport contract that
    /// carries the content type.
    /// </remarks>
    public IReadOnlyList<int> EndPointsCarrying(C4EntityReference end, int messageTypeId)
    {
        // Materialized because the scoped rows are enumerated twice below.
        List<TransportContractContentRow> rows = [.. RowsOf(end)];

        // First collects the transport contracts that carry the type. Any row of those contracts
        // with an end point then qualifies, even when that row's own message type differs. For
        // example, if contract 9 has rows (type 4, no end point) and (type 6, end point 12),
        // asking for type 4 returns [12].
        HashSet<int> contractIds = new(rows
            .Where(row => row.MessageTypeId == messageTypeId)
            .Select(row => row.TransportContractId));

        List<int> result = [];
        result.AddRange(rows
            .Where(row => row.EndPointId.HasValue && contractIds.Contains(row.TransportContractId))
            .Select(row => row.EndPointId!.Value)
            .Distinct()
            .Order());

        return result;
    }

    /// <summary>
    /// Returns whether one picker selection exposes an end point carrying a content type —
    /// the suppression check in no-receiver carriage flow.
    /// </summary>
    /// <param name="end">The picked service system, service, contract system or contract.</param>
    /// <param name="messageTypeId">The context's content type.</param>
    public bool Carries(C4EntityReference end, int messageTypeId)
    {
        // True when EndPointsCarrying finds an end point, so a contract carrying the type counts
        // only where one of its rows has an end point.
        return EndPointsCarrying(end, messageTypeId).Count > 0;
    }

    /// <summary>
    /// Returns the transport contracts one picker selection puts on a content type's path,
    /// with carried / exposed verb context for the label grammar.
    /// </summary>
    /// <param name="end">The picked service, contract, service system or contract system.</param>
    /// <param name="messageTypeId">The context's content type.</param>
    public IReadOnlyList<C4CarryingContract> ContractsCarrying(C4EntityReference end, int messageTypeId)
    {
        List<C4CarryingContract> contracts = [];
        // One record per transport contract carrying the type, ordered by contract id. The service
        // and contract fields come from the group's first row only.
        contracts.AddRange(RowsOf(end)
            .Where(row => row.MessageTypeId == messageTypeId)
            .GroupBy(row => row.TransportContractId)
            .OrderBy(group => group.Key)
            .Select(group =>
            {
                TransportContractContentRow first = group.First();

                return new C4CarryingContract(
                    group.Key,
                    string.IsNullOrWhiteSpace(first.TransportContractName)
                        ? $"Transport Contract {group.Key}"
                        : first.TransportContractName,
                    first.ServiceId,
                    first.ContractId,
                    first.ContractId is null
                        ? null
                        : string.IsNullOrWhiteSpace(first.ContractName) ? $"Contract {first.ContractId}" : first.ContractName);
            }));

        return contracts;
    }

    /// <summary>
    /// Returns the component red-gem options re-scoped to a flow.
    /// </summary>
    /// <param name="subject">The node the view sits on.</param>
    /// <param name="messageTypeId">The flow's content type.</param>
    /// <param name="subjectSends">Whether the subject is the flow's sending / caller side.</param>
    /// <remarks>
    /// A receiving subject offers its own receive end points. A sending subject offers the
    /// end points carrying the content type other than its receive end points, or all
    /// carrying end points when none remain.
    /// </remarks>
    public IReadOnlyList<int> FlowEndPoints(C4EntityReference subject, int messageTypeId, bool subjectSends)
    {
        // Receive end points are gathered over all scoped rows, whatever their message type.
        HashSet<int> receiveEndPointIds = new(RowsOf(subject)
            .Where(row => row.EndPointId.HasValue && IsReceive(row.EndPointDirection))
            .Select(row => row.EndPointId!.Value));

        if (!subjectSends)
        {
            // The subject receives: its own receive end points are the options.
            List<int> inbound = [];
            inbound.AddRange(receiveEndPointIds.Order());
            return inbound;
        }

        // Sending case. For example, if carrying is [3, 5, 8] and the receive ids are {5}, the
        // result is [3, 8]. If the receive ids were {3, 5, 8}, nothing would remain and [3, 5, 8]
        // would be returned unchanged.
        IReadOnlyList<int> carrying = EndPointsCarrying(subject, messageTypeId);

        List<int> scoped = carrying.Where(id => !receiveEndPointIds.Contains(id)).ToList();

        return scoped.Count > 0 ? scoped : carrying;
    }

    /// <summary>
    /// Returns the contract-scoped flow options of a context: one per content type the
    /// sending side's selection pins down and end point the subject offers for it.
    /// </summary>
    /// <param name="subject">The node the view sits on.</param>
    /// <param name="neighbour">The other side of the flow, when relationship facts wired one.</param>
    /// <param name="subjectSends">
    /// Whether the subject's selection is the flow's sender side: a sending subject's
    /// content types are used, otherwise the neighbour's.
    /// </param>
    public IReadOnlyList<C4ContractFlow> ComponentFlows(C4EntityReference subject, C4EntityReference? neighbour, bool subjectSends)
    {
        List<C4ContractFlow> flows = [];

        // Message types always come from the sender side, so when the subject receives, the
        // neighbour acts as sender. A null neighbour in that case scopes no rows and yields no
        // flows. Each type is paired with every end point FlowEndPoints offers for it. For
        // example, types [3, 7] with end points [10, 11] for 3 and [12] for 7 give (10,3), (11,3)
        // and (12,7).
        flows.AddRange((subjectSends ? FlowMessageTypes(subject, neighbour) : FlowMessageTypes(neighbour!, subject))
            .SelectMany(messageTypeId => FlowEndPoints(subject, messageTypeId, subjectSends)
                .Select(endPointId => new C4ContractFlow(endPointId, messageTypeId))));

        return flows;
    }

    /// <summary>
    /// Whether a content row's end point direction value is a receive one.
    /// </summary>
    /// <param name="direction">The <c>EndPointDirection</c> value of a content row.</param>
    public static bool IsReceive(int? direction)
    {
        // Only these four values count as receive; null and every other value return false.
        return direction is 0
            or 2
            or 4
            or 10;
    }

    /// <summary>
    /// Returns whether a node carries a content type's transport contracts — the node kinds
    /// that map onto a contract-scoped service, service system or contract. Other nodes
    /// carry none, so they keep the label-only fallback.
    /// </summary>
    /// <param name="end">The node whose underlying entity is tested; null returns false.</param>
    public static bool IsMatchableEnd(C4EntityReference? end)
    {
        // These are the same three kinds RowsOf scopes; a null end or any other kind would scope
        // no rows.
        return end?.EntityType is C4NodeEntityType.Service
            or C4NodeEntityType.ServiceSystem
            or C4NodeEntityType.Contract;
    }

    private IEnumerable<TransportContractContentRow> RowsOf(C4EntityReference? end)
    {
        // A service system id is compared against both the service-system and contract-system
        // columns, so a picked system scopes rows where it appears on either side. A null end or
        // any other entity type scopes nothing.
        return end?.EntityType switch
        {
            C4NodeEntityType.Service => _rows
                .Where(row => row.ServiceId == end.EntityId),
            C4NodeEntityType.Contract => _rows
                .Where(row => row.ContractId == end.EntityId),
            C4NodeEntityType.ServiceSystem => _rows
                .Where(row => row.ServiceSystemId == end.EntityId || row.ContractSystemId == end.EntityId),
            _ => [],
        };
    }
}
