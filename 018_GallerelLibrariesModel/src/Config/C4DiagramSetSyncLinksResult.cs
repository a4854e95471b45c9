/*
 * Totals for a set-wide link sync: diagrams synced, plus links created, removed or skipped as
 * duplicates, and warnings in a list that starts empty.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramSetSyncLinksResult
{
    public int DiagramsSynced { get; set; }
    public int LinksCreated { get; set; }
    public int LinksRemoved { get; set; }
    public int DuplicatesSkipped { get; set; }
    public List<string> Warnings { get; set; } = new();
}
