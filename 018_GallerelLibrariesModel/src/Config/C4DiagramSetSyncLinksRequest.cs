/*
 * Options for syncing links across a diagram set. AddOnly starts true, and DiagramIds starts as an
 * empty list.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramSetSyncLinksRequest
{
    public bool AddOnly { get; set; } = true;
    public bool IncludeManualLinks { get; set; }
    public List<int> DiagramIds { get; set; } = new();
}
