/*
 * Turns a BPM layout into an ordered list of service ids and a list of directed, labelled steps
 * between them. Services placed in lanes get a position from phase offset, lane, Y, X and service
 * id. Edges from connectors and from the services' outbound relations are then filtered, sorted by
 * those positions and reduced to one step per service pair.
 */
using System.Linq;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Dynamic diagram flow planner. Derives the service order and steps from
    /// persisted process structure (BPM phases, lane services, connectors and known outbound
    /// service relations).
    /// </summary>
    public static class C4BpmDynamicPlanner
    {
        /// <summary>
        /// Builds the derived plan with tie-safe ordering: phase offset, lane,
        /// Y, X, then service id. Known node outbound
        /// relations without an explicit connector also contribute a dependency step.
        /// </summary>
        public static C4BpmDynamicPlan Build(Gallerel.Libraries.Model.Config.BPM bpm, System.Collections.Generic.IReadOnlyDictionary<int, Gallerel.Libraries.Model.Config.Service> servicesById)
        {
            // If several phases share an id, the first one's offset is kept.
            var phaseOffset = (bpm.Phases ?? new()).GroupBy(phase => phase.PhaseId).ToDictionary(group => group.Key, group => group.First().Offset);
            // Cells whose service is not in servicesById are dropped. Unknown phases sort last
            // through float.MaxValue, and a missing X or Y counts as 0. Distinct keeps a service's
            // first, lowest-ranked cell, and its index becomes the position. For example, a
            // service placed in phases with offsets 0 and 2 takes the position of its offset-0
            // cell.
            var positions = (from entry in (bpm.Lanes ?? new()).SelectMany(lane => (lane.Services ?? new()).Select(cell => new { lane, cell }))
                             where servicesById.ContainsKey(entry.cell.ServiceId)
                             orderby phaseOffset.TryGetValue(entry.cell.PhaseId, out float offset) ? offset : float.MaxValue, entry.lane.LaneId, entry.cell.Y ?? 0, entry.cell.X ?? 0, entry.cell.ServiceId
                             select entry.cell.ServiceId)
                            .Distinct()
                            .Select((serviceId, index) => new { serviceId, index })
                            .ToDictionary(entry => entry.serviceId, entry => entry.index);

            // Precedence 0 marks explicit connectors and 1 marks relation edges, so a connector
            // wins when both join the same pair.
            var raw = new System.Collections.Generic.List<(int from, int to, string label, int precedence)>();
            foreach (var connector in bpm.Connectors ?? new())
            {
                // Connectors missing either end are ignored. Blank labels become null so that the
                // default label is used later.
                if (connector.From_ServiceId is int fromServiceId && connector.To_ServiceId is int toServiceId)
                    raw.Add((fromServiceId, toServiceId, string.IsNullOrWhiteSpace(connector.Label) ? null : connector.Label.Trim(), 0));
            }
            // Relations are read only for positioned services, so the servicesById lookup always
            // finds a service.
            foreach (int added in positions.Keys)
            {
                foreach (var relation in servicesById[added].ServiceRelationsOutbound ?? [])
                {
                    if (relation.ServiceId is int toServiceId)
                        raw.Add((added, toServiceId, null, 1));
                }
            }

            var seen = new System.Collections.Generic.HashSet<(int, int)>();
            // Self-loops and edges touching unpositioned services are dropped. Sorting by source
            // position, then target position, then precedence puts a pair's connector first, and
            // seen.Add keeps only that first edge. For example, a connector 3→5 labelled "Pay"
            // plus a relation 3→5 yield a single step labelled "Pay".
            var steps = raw
                .Where(step => step.from != step.to && positions.ContainsKey(step.from) && positions.ContainsKey(step.to))
                .OrderBy(step => positions[step.from])
                .ThenBy(step => positions[step.to])
                .ThenBy(step => step.precedence)
                .Where(step => seen.Add((step.from, step.to)))
                .Select(step => new C4BpmDynamicStep(step.from, step.to, step.label ?? $"Sends to {servicesById[step.to].Name}"))
                .ToList();

            var order = new System.Collections.Generic.List<int>();
            // The order lists every positioned service once, by its position index.
            order.AddRange(positions.OrderBy(entry => entry.Value).Select(entry => entry.Key));
            return new C4BpmDynamicPlan(order, steps);
        }
    }
}
