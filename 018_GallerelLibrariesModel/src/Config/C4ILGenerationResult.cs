/*
 * Outcome of a generation run: a success flag with an optional error message, counts of diagrams
 * created, updated and kept, and a summary for each generated diagram.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ILGenerationResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int DiagramsCreated { get; set; }
    public int DiagramsUpdated { get; set; }
    public int DiagramsKept { get; set; }
    public List<C4ILGeneratedDiagramSummary> GeneratedDiagrams { get; set; } = new();
}
