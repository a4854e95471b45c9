/*
 * Builds the sequence model from one of two sources. FromDiagram reads a Dynamic diagram's
 * connectors and orders them by their step number. FromBpmPlan reads a plan's steps and expands
 * each step into one line per message type. Both share ParticipantsInStepOrder for the
 * left-to-right order, and Technology and Trimmed for text. Participant ids carry an "n" or "s"
 * prefix, so the FromId and ToId of each step match a participant's id. When nothing can be drawn,
 * C4Sequence.None carries the reason instead of any lines.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Turns a C4 model into the sequence wireframe's lines. Two entry points, two kinds of ordering:
/// a Dynamic diagram's numbered connectors and a BPM's steps.
/// </summary>
public static class C4SequenceBuilder
{
    /// <summary>Every numbered connector, lowest number first; one connector is one line.</summary>
    /// <remarks>
    /// A connector dangling at a node which no longer exists is dropped rather than mis-wired:
    /// the wireframe cannot name what it cannot find. Connectors without a step number are left
    /// out and counted in a note.
    /// </remarks>
    public static C4Sequence FromDiagram(C4DiagramModel diagram)
    {
        ArgumentNullException.ThrowIfNull(diagram);

        // Other diagram types return the unavailable result early, with no participants or steps.
        if (diagram.DiagramType != C4DiagramType.Dynamic)
        {
            return C4Sequence.None("Only a Dynamic diagram has steps: open a Dynamic diagram, or a BPM");
        }

        // ToDictionary throws if two nodes share an id; the dictionary lets connectors be checked
        // and resolved by node id.
        var nodes = (diagram.Nodes ?? []).ToDictionary(n => n.C4DiagramNodeId);
        // Maps each boundary id to its display name, which becomes a participant's box.
        var boundaries = (diagram.Boundaries ?? []).ToDictionary(b => b.C4DiagramBoundaryId, b => b.DisplayName);

        // Connectors with a missing endpoint are dropped here. They are also left out of the
        // unnumbered count in the note, which counts only connectors in this list.
        var reachable = (diagram.Connectors ?? [])
            .Where(c => nodes.ContainsKey(c.SourceC4DiagramNodeId) && nodes.ContainsKey(c.TargetC4DiagramNodeId))
            .ToList();

        // Equal step numbers are ordered by connector id, so the order is deterministic: two
        // connectors both numbered 2, with ids 7 and 4, come out as 4 then 7.
        var numbered = reachable
            .Where(c => c.RelOrder.HasValue)
            .OrderBy(c => c.RelOrder)
            .ThenBy(c => c.C4DiagramConnectorId)
            .ToList();

        // Also reached when every reachable connector lacks a number, or when there are no
        // connectors at all.
        if (numbered.Count == 0)
        {
            return C4Sequence.None("No numbered steps: number the Dynamic's Flows in its Steps panel");
        }

        // Feeds source then target of each numbered connector, in step order, so a participant's
        // place follows its first appearance in a step.
        var participants = ParticipantsInStepOrder(
            numbered.SelectMany(c => new[] { c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId }),
            nodeId =>
            {
                // The indexer cannot miss, because every connector in the list passed the endpoint
                // check above.
                var node = nodes[nodeId];
                // A node is boxed only when its boundary id names a boundary that still exists;
                // otherwise Box is null.
                var box = node.C4DiagramBoundaryId is { } boundaryId && boundaries.TryGetValue(boundaryId, out var name)
                    ? name
                    : null;
                return new C4SequenceParticipant(NodeParticipantId(nodeId), NodeName(node), box, IsPerson(node.C4ElementKind));
            });

        // The connector's own RelOrder is kept as the number, not renumbered, so gaps or repeats
        // such as 1, 3, 3 show as entered.
        var steps = numbered
            .Select(c => new C4SequenceStep(
                Number: c.RelOrder!.Value,
                FromId: NodeParticipantId(c.SourceC4DiagramNodeId),
                ToId: NodeParticipantId(c.TargetC4DiagramNodeId),
                Label: Trimmed(c.Label),
                Technology: Technology(c.Protocol, c.MessageTypeName),
                IsBidirectional: c.IsBidirectional))
            .ToList();

        // For example, 5 reachable connectors with 3 numbered give the note "2 Flows without a
        // step number are left out".
        var unnumbered = reachable.Count - numbered.Count;
        List<string> notes = unnumbered == 0
            ? []
            : [unnumbered == 1 ? $"1 Flow without a step number is left out" : $"{unnumbered} Flows without a step number are left out"];

        return new C4Sequence(participants, steps, notes, null);
    }

    /// <summary>
    /// A BPM's steps as wires, in the plan's order.
    /// </summary>
    /// <remarks>
    /// Participants are the BPM's Services. Each step gets one line per Message Type that
    /// <paramref name="flowMessageTypes"/> returns for its pair of Services, or a single line
    /// without technology when it returns none. The label is verbatim.
    /// </remarks>
    public static C4Sequence FromBpmPlan(
        C4BpmDynamicPlan plan,
        IReadOnlyDictionary<int, Service> servicesById,
        Func<int, int, IReadOnlyList<int>> flowMessageTypes,
        IReadOnlyDictionary<int, string> messageTypeNames)
    {
        // Only the plan is checked. Every service id named by a step must be a key of
        // servicesById, or the lookup below throws.
        ArgumentNullException.ThrowIfNull(plan);

        if (plan.Steps.Count == 0)
        {
            return C4Sequence.None("No steps: no BPM arrow and no Service relation connects two of the BPM's Services");
        }

        // Participants appear in the order of their first step, and each one is boxed by the name
        // of its System when that System is present.
        var participants = ParticipantsInStepOrder(
            plan.Steps.SelectMany(s => new[] { s.SourceServiceId, s.TargetServiceId }),
            serviceId =>
            {
                var service = servicesById[serviceId];
                return new C4SequenceParticipant(ServiceParticipantId(serviceId), service.Name ?? $"Service {serviceId}", service.System?.Name, false);
            });

        var steps = new List<C4SequenceStep>();
        foreach (var step in plan.Steps)
        {
            // One wire per Message Type; none stands for a generic Flow.
            var types = flowMessageTypes(step.SourceServiceId, step.TargetServiceId);
            // No message types give a single line whose technology is null. An id missing from
            // messageTypeNames is shown as "Message Type {id}".
            var technologies = types.Count == 0
                ? [Technology(null, null)]
                : types.Select(id => Technology(null, messageTypeNames.TryGetValue(id, out var name) ? name : $"Message Type {id}"));

            foreach (var t in technologies)
            {
                steps.Add(new C4SequenceStep(
                    Number: steps.Count + 1,
                    FromId: ServiceParticipantId(step.SourceServiceId),
                    ToId: ServiceParticipantId(step.TargetServiceId),
                    Label: Trimmed(step.Label),
                    Technology: t,
                    IsBidirectional: false));
            }
        }

        return new C4Sequence(participants, steps, FlattenedNotes(plan), null);
    }

    /// <summary>
    /// A note when the plan's steps branch or step back, which showing them in one order flattens.
    /// </summary>
    private static List<string> FlattenedNotes(C4BpmDynamicPlan plan)
    {
        // Maps each service id to its index in the plan's participant list; ToDictionary throws on
        // a repeated id.
        var position = plan.ParticipantServiceIds.Select((id, index) => (id, index)).ToDictionary(x => x.id, x => x.index);

        // Counts sources that lead to more than one distinct target: A→B, A→C, A→B is one branch.
        var fans = plan.Steps.GroupBy(s => s.SourceServiceId).Count(g => g.Select(s => s.TargetServiceId).Distinct().Count() > 1);
        // A step goes back when its target sits left of its source; steps with a service missing
        // from the participant list are not counted.
        var backwards = plan.Steps.Count(s => position.TryGetValue(s.SourceServiceId, out var from) && position.TryGetValue(s.TargetServiceId, out var to) && to < from);
        if (fans == 0 && backwards == 0)
        {
            return [];
        }

        List<string> parts = [];
        if (fans > 0)
        {
            parts.Add(fans == 1 ? "1 branch" : $"{fans} branches");
        }
        if (backwards > 0)
        {
            parts.Add(backwards == 1 ? "1 step back" : $"{backwards} steps back");
        }

        // For example, 1 branch and 2 steps back give "The BPM has 1 branch and 2 steps back: …".
        return ["The BPM has " + string.Join(" and ", parts) + ": its steps are shown in one order (phase, lane, then position)"];
    }

    /// <summary>
    /// Left-to-right order for the participants, in order of first appearance, except that a
    /// boxed participant stands with the first participant of its box.
    /// </summary>
    private static List<C4SequenceParticipant> ParticipantsInStepOrder(IEnumerable<int> idsInStepOrder, Func<int, C4SequenceParticipant> participantOf)
    {
        // participantOf is called once per distinct id.
        var participants = idsInStepOrder.Distinct().Select(participantOf).ToList();

        // Box names are compared ordinally, so names that differ only in case make separate boxes.
        var firstOfBox = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < participants.Count; i++)
        {
            if (participants[i].Box is { } box)
            {
                firstOfBox.TryAdd(box, i);
            }
        }

        // A boxed participant sorts by the index of its box's first member, and an unboxed one by
        // its own index. The index then breaks ties, so [A in X, B, C in X] gives keys 0, 1, 0 and
        // the order A, C, B.
        return participants
            .Select((participant, index) => (participant, index))
            .OrderBy(x => x.participant.Box is { } box ? firstOfBox[box] : x.index)
            .ThenBy(x => x.index)
            .Select(x => x.participant)
            .ToList(); // OrderBy's result must be materialized
    }

    /// <summary>
    /// With a protocol present, the result is the composed protocol and message type text.
    /// Otherwise it is the message type name alone. When both are blank, the result is null.
    /// </summary>
    private static string? Technology(string? protocol, string? messageTypeName)
    {
        return !string.IsNullOrWhiteSpace(protocol)
            ? Trimmed(C4FlowTechnologyText.Compose(protocol, messageTypeName))
            : Trimmed(messageTypeName);
    }

    /// <summary>
    /// Takes the first non-blank of display name, entity name and alias, falling back to "Node
    /// {id}".
    /// </summary>
    private static string NodeName(C4DiagramNodeModel node) =>
        Trimmed(node.DisplayName) ?? Trimmed(node.EntityName) ?? Trimmed(node.Alias) ?? $"Node {node.C4DiagramNodeId}";

    // The UML kinds which are people.
    private static bool IsPerson(C4ElementKind kind) =>
        kind is C4ElementKind.Person or C4ElementKind.PersonExternal;

    /// <summary>
    /// Blank text becomes null, so the fallback chains above skip it.
    /// </summary>
    private static string? Trimmed(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// The "n" and "s" prefixes keep a node id and a service id with the same number from becoming
    /// the same participant id.
    /// </summary>
    internal static string NodeParticipantId(int nodeId) => $"n{nodeId}";

    internal static string ServiceParticipantId(int serviceId) => $"s{serviceId}";
}
