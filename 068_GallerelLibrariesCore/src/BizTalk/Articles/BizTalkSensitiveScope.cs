/*
 * Decides which fix-at-source findings an article shows. AddFacts, AddPrinted and AddNotShown put
 * kind-and-name keys into two case-insensitive sets, and Findings then filters and sorts the
 * model's findings against those sets. Findings sees only keys added before it is called, so all
 * facts must be recorded first. An artifact recorded in both sets counts as printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// The printed-and-not-printed context one handler renders under: which artifacts its building block prints
/// (Printed), and which artifacts the block does not show but names instead (NotShown) — the cases that need the
/// Needs-fixing-at-source check.
/// </summary>
public sealed class BizTalkSensitiveScope
{
    public const string ReceiveLocationKind = "Receive location";
    public const string SendPortGroupKind = "Send port group";
    public const string ApplicationKind = "Application";

    // Ordinal: the ArtifactKind vocabulary this set joins on is the code's own fixed strings,
    // never culture-dependent text.
    private readonly HashSet<string> _printed = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both sets ignore case, so "Rx1" and "RX1" under the same kind are one artifact, while the
    /// sort in Findings compares with exact case.
    /// </summary>
    private readonly HashSet<string> _notShown = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Records the building block's own artifact as printed; for a receive port, its receive locations are recorded as
    /// not shown.
    /// </summary>
    public void AddFacts(BizTalkEnvironmentModel model, BizTalkBuildingBlockKind kind, string artifactName)
    {
        AddPrinted(BizTalkBuildingBlockRenderer.KindLabel(kind), artifactName);
        // A null model still records the block's own artifact, because only the receive-location
        // lookup needs the model.
        if (kind != BizTalkBuildingBlockKind.ReceivePort || model == null)
            return;
        // Takes the first receive port whose name matches ignoring case; with no match, nothing
        // more is recorded.
        var port = model.ReceivePorts.FirstOrDefault(p => string.Equals(p.Name, artifactName, StringComparison.OrdinalIgnoreCase));
        foreach (var location in port?.Locations ?? new List<BizTalkReceiveLocationModel>())
            AddNotShown(BizTalkSensitiveScope.ReceiveLocationKind, location.Name);
    }

    /// <summary>
    /// Records one artifact as printed by its building block (empty names are ignored).
    /// </summary>
    public void AddPrinted(string artifactKind, string artifactName)
    {
        // Null names are skipped as well, so a finding with no name can never match a recorded
        // key.
        if (!string.IsNullOrEmpty(artifactName))
            _printed.Add(Key(artifactKind, artifactName));
    }

    /// <summary>
    /// Records one artifact the building block does not show but names instead (empty names are ignored).
    /// </summary>
    public void AddNotShown(string artifactKind, string artifactName)
    {
        if (!string.IsNullOrEmpty(artifactName))
            _notShown.Add(Key(artifactKind, artifactName));
    }

    /// <summary>
    /// Joins the model's fix-at-source findings against the artifacts recorded here: a finding on a printed artifact is kept
    /// without NotShown, a finding on a not-shown artifact is kept with NotShown set, and any other finding is dropped.
    /// Sorted by (ArtifactKind, ArtifactName, Location, Detail) with an ordinal (culture-invariant) comparison, so the
    /// stored JSON is byte-identical wherever the build runs.
    /// </summary>
    public List<BizTalkSensitiveFindingAtSource> Findings(BizTalkEnvironmentModel model)
    {
        var findings = new List<BizTalkSensitiveFindingAtSource>();
        // Only findings flagged FixAtSource take part, and a null model or missing sensitive data
        // gives an empty result.
        var ordered = (model?.SensitiveData?.Findings ?? new List<SensitiveDataFinding>())
            .Where(f => f.FixAtSource)
            .OrderBy(f => f.ArtifactKind, StringComparer.Ordinal)
            .ThenBy(f => f.ArtifactName, StringComparer.Ordinal)
            .ThenBy(f => f.Location, StringComparer.Ordinal)
            .ThenBy(f => f.Detail, StringComparer.Ordinal);
        foreach (var finding in ordered)
        {
            var key = Key(finding.ArtifactKind, finding.ArtifactName);
            // Printed wins: a key in both sets gives NotShown null, a key only in _notShown gives
            // true, and a key in neither is skipped. Example: a finding on receive location L1
            // recorded both ways comes out with NotShown null.
            var printed = _printed.Contains(key);
            if (!printed && !_notShown.Contains(key))
                continue;

            findings.Add(new BizTalkSensitiveFindingAtSource
            {
                ArtifactKind = finding.ArtifactKind,
                ArtifactName = finding.ArtifactName,
                Location = finding.Location,
                Detail = finding.Detail,
                NotShown = printed ? null : true,
            });
        }
        return findings;
    }

    // U+0001 cannot occur in a BizTalk artifact name, so the separator removes the only ambiguity naive concatenation would have.
    private static string Key(string artifactKind, string artifactName)
        => (artifactKind ?? string.Empty) + "\u0001" + artifactName;
}
