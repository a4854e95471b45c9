/*
 * Produces C4 generation results, either from a general request or from business process flows,
 * and exposes the System Flow lookups behind the latter, keyed by system, by message type, or by a
 * set of integrations. Both generation methods accept a cancellation token, while the flow and
 * sequence lookups do not.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IC4ILGeneratorService
{
    /// <summary>
    /// GenerateAsync and GenerateFromBpmAsync share the C4ILGenerationResult type, so one caller
    /// path can handle the result of either.
    /// </summary>
    Task<C4ILGenerationResult> GenerateAsync(C4ILGenerationRequest request, CancellationToken ct = default);

    /// <summary>
    /// BPM-driven generation (Phase 6): System Flow + event/reply correlation per integration + cross-system
    /// inference returns component-grain <see cref="C4ResourceInteraction"/>. Unresolvable messages are
    /// excluded (counted). <c>null</c> flow scope = tenant-wide.
    /// </summary>
    Task<C4ILGenerationResult> GenerateFromBpmAsync(C4BpmDynamicGenerationRequest request, CancellationToken ct = default);
    /// <summary>All System Flows where the system is a sender or receiver.</summary>
    Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsForSystemAsync(int systemId);

    /// <summary>All System Flows carrying the message type (author or via correlation chain).</summary>
    Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsForMessageTypeAsync(int messageTypeId);

    /// <summary>
    /// All System Flows for the given integrations / optional system / optional message type, with correlation chains resolved
    /// (tenant-wide; AccessControl is enforced in the IL query layer, ADR 080).
    /// </summary>
    Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsAsync(IEnumerable<int> integrationIds, int? systemId = null, int? messageTypeId = null);

    /// <summary>Ordered integrations of one BPM as a lightweight sequence (caller enforces IL access).</summary>
    Task<C4Sequence> GetBpmSequenceAsync(int bpmId);
}
