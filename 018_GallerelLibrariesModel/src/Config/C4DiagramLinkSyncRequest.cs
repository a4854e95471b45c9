/*
 * Options for one link sync run, with AddOnly starting true and DryRun false.
 */
using System;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramLinkSyncRequest
{
    public bool AddOnly { get; set; } = true;
    public bool DryRun { get; set; }
}
