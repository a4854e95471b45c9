/*
 * One coverage cell for a diagram set. It holds per-state diagram counts, an optional default
 * diagram, and the diagram references behind those counts.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramSetScopeCoverageCell
{
    public bool IsRequired { get; set; }
    /// <summary>
    /// Starts true, while IsRequired starts false, so a new cell counts as applicable but not
    /// required until set.
    /// </summary>
    public bool IsApplicable { get; set; } = true;
    public int DiagramCount { get; set; }
    public int ActiveCount { get; set; }
    public int DraftCount { get; set; }
    public int ArchivedCount { get; set; }
    public int? DefaultDiagramId { get; set; }
    public string? DefaultDiagramName { get; set; }
    public List<C4DiagramSetScopeCoverageDiagramRef> Diagrams { get; set; } = new();
}
