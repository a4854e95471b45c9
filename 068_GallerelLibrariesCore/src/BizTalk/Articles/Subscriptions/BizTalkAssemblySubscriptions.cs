using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

/// <summary>
/// Everything the designer recorded for the orchestrations of one assembly. The assembly
/// cabinet is read once and the result remembered, keyed by the assembly's version — so every
/// orchestration of the assembly shares the one cabinet read and one parse.
/// </summary>
public sealed class BizTalkAssemblySubscriptions
{
    /// <summary>
    /// Keyed by the orchestration's fully qualified name, compared ordinally.
    /// </summary>
    public Dictionary<string, BizTalkOrchestrationSubscriptions> ByOrchestration { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Set when the assembly could not be read at all — no assembly is stored, or the stored
    /// assembly could not be read.
    /// </summary>
    public string? NotReadReason { get; set; }
}
