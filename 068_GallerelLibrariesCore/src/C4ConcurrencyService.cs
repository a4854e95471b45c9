using System.Security.Cryptography;
using System.Text;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Computes a deterministic ETag over a versioned C4 diagram's full graph
/// (header fields + boundaries + nodes + connectors + runtime steps, all in canonical order)
/// and detects concurrent modifications: on mutation the caller supplies the ETag it last read,
/// and the write is rejected when it no longer matches — instead of silently overwriting changes
/// made in between.
///
/// The optimistic options surfaced on conflict are <see cref="C4ConcurrencyAction.Reload"/>,
/// <see cref="C4ConcurrencyAction.ApplyAsPatch"/> and
/// <see cref="C4ConcurrencyAction.CreateBranchFromCurrent"/> — a conflict is rejected, not auto-merged.
/// </summary>
public sealed class C4ConcurrencyService : IC4ConcurrencyService
{
    private static readonly IReadOnlyList<C4ConcurrencyAction> ConflictActions =
    [
        C4ConcurrencyAction.Reload,
        C4ConcurrencyAction.ApplyAsPatch,
        C4ConcurrencyAction.CreateBranchFromCurrent,
    ];

    /// <inheritdoc />
    public string ComputeETag(C4DiagramModel diagram)
    {
        // A null diagram throws here, so CheckWrite with a null current throws rather than
        // reporting a conflict.
        ArgumentNullException.ThrowIfNull(diagram);

        // Records start with a kind letter and end in a newline. Null collections hash like empty
        // ones, and sorting by id makes the tag independent of load order.
        var sb = new StringBuilder();

        // Header — fields that mutations touch.
        sb.Append("D|").Append(diagram.C4DiagramId).Append('|')
          .Append(diagram.Changed.ToUniversalTime().Ticks).Append('|')
          .Append((int)diagram.DiagramState).Append('|')
          .Append((int)diagram.DiagramMode).Append('\n');

        // Boundaries — sorted by id for determinism.
        foreach (var boundary in (diagram.Boundaries ?? []).OrderBy(b => b.C4DiagramBoundaryId))
        {
            // A null parent and parent id 0 produce the same text, as do the other nullable ids
            // below.
            sb.Append("B|").Append(boundary.C4DiagramBoundaryId).Append('|')
              .Append(boundary.Alias).Append('|')
              .Append(boundary.ParentC4DiagramBoundaryId.GetValueOrDefault()).Append('\n');
        }

        // Nodes.
        foreach (var node in (diagram.Nodes ?? []).OrderBy(n => n.C4DiagramNodeId))
        {
            sb.Append("N|").Append(node.C4DiagramNodeId).Append('|')
              .Append(node.Alias).Append('|')
              .Append(node.DisplayName ?? string.Empty).Append('|')
              .Append((int)node.C4ElementKind).Append('|')
              .Append(node.C4DiagramBoundaryId.GetValueOrDefault()).Append('|')
              .Append((int)node.RepositoryEntityType).Append('|')
              .Append(node.RepositoryEntityId.GetValueOrDefault()).Append('\n');
        }

        // Connectors.
        foreach (var connector in (diagram.Connectors ?? []).OrderBy(c => c.C4DiagramConnectorId))
        {
            sb.Append("C|").Append(connector.C4DiagramConnectorId).Append('|')
              .Append(connector.SourceC4DiagramNodeId).Append('|')
              .Append(connector.TargetC4DiagramNodeId).Append('|')
              .Append(connector.Label ?? string.Empty).Append('|')
              .Append(connector.Direction).Append('|')
              .Append(connector.RelOrder.GetValueOrDefault()).Append('\n');
        }

        // Runtime steps — order is significant.
        foreach (var step in (diagram.RuntimeSteps ?? []).OrderBy(s => s.StepOrder).ThenBy(s => s.C4RuntimeStepId))
        {
            // Steps with equal StepOrder are ordered by id so the tag stays deterministic.
            // Reordering steps changes the tag.
            sb.Append("R|").Append(step.C4RuntimeStepId).Append('|')
              .Append(step.StepOrder).Append('|')
              .Append(step.SourceC4DiagramNodeId).Append('|')
              .Append(step.TargetC4DiagramNodeId).Append('\n');
        }

        // Output is 64 uppercase hex characters; the ordinal compare in CheckWrite rejects a
        // lowercase copy.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        return Convert.ToHexString(hash);
    }

    /// <inheritdoc />
    public C4ConcurrencyConflict CheckWrite(C4DiagramModel current, string? clientETag)
    {
        var serverETag = ComputeETag(current);

        // A missing or blank tag is rejected, never treated as a write without a check.
        if (string.IsNullOrWhiteSpace(clientETag))
        {
            return new C4ConcurrencyConflict
            {
                IsConflict = true,
                ClientETag = clientETag,
                CurrentETag = serverETag,
                Reason = "A version ETag is required for mutation. Reload the current version before writing.",
                SuggestedActions = ConflictActions,
            };
        }

        if (!string.Equals(clientETag, serverETag, StringComparison.Ordinal))
        {
            return new C4ConcurrencyConflict
            {
                IsConflict = true,
                ClientETag = clientETag,
                CurrentETag = serverETag,
                Reason = "The version was modified since it was read. The write was rejected to avoid overwriting newer changes.",
                SuggestedActions = ConflictActions,
            };
        }

        // SuggestedActions stays empty and Reason null when the write may proceed.
        return new C4ConcurrencyConflict
        {
            IsConflict = false,
            ClientETag = clientETag,
            CurrentETag = serverETag,
        };
    }
}
