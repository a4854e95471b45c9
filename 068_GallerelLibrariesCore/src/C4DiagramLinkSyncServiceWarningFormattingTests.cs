namespace Gallerel.Libraries.Core;

using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

public partial class C4DiagramLinkSyncService : IC4DiagramLinkSyncService
{
    /// <summary>
    /// Build the warning that summarizes how many target diagrams remain unlinked.
    /// </summary>
    private static string BuildUnlinkedTargetsWarning(List<string> missingTargetNames)
    {
        // The singular wording names the one diagram directly, without the preview truncation.
        if (missingTargetNames.Count == 1)
        {
            return $"Sync discovered 1 expected related diagram that remains unlinked: {missingTargetNames[0]}.";
        }

        return $"Sync discovered {missingTargetNames.Count} expected related diagrams that remain unlinked: {BuildDiagramNamePreview(missingTargetNames)}.";
    }

    /// <summary>
    /// Build actionable guidance for users to link missing diagrams immediately.
    /// </summary>
    private static string BuildLinkCompletionTip(List<string> missingTargetNames)
    {
        return $"Tip: Prefer running the built-in Sync again after updating the diagram so automatic discovery can complete; otherwise link {BuildDiagramNamePreview(missingTargetNames)} manually from Related Diagrams.";
    }

    /// <summary>
    /// Build list of diagram names for display, truncating if necessary.
    /// </summary>
    private static string BuildDiagramNamePreview(IReadOnlyList<string> diagramNames, int maxVisibleNames = 3)
    {
        // At most three names are shown, with the rest counted. For example, five names give "A,
        // B, C (+2 more)". An empty list yields an empty string.
        var visibleNames = diagramNames.Take(maxVisibleNames).ToList();
        var hiddenCount = diagramNames.Count - visibleNames.Count;

        if (hiddenCount <= 0)
        {
            return string.Join(", ", visibleNames);
        }

        return $"{string.Join(", ", visibleNames)} (+{hiddenCount} more)";
    }
}
