/*
 * Counts and warnings from one link sync run. Warnings starts as an empty list, so callers can
 * append without a null check.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramLinkSyncResult
{
    public int LinksCreated { get; set; }
    public int LinksRemoved { get; set; }
    public int CandidatesEvaluated { get; set; }
    public int DuplicatesSkipped { get; set; }
    public List<string> Warnings { get; set; } = new();
}
