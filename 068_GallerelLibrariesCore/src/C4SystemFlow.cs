using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// One system↔system bundle in the C4S system context view, carrying the message type ids
/// of the flow.
/// </summary>
public sealed record C4SystemFlow(
    int SenderSystemId,
    string SenderSystemName,
    int ReceiverSystemId,
    string ReceiverSystemName,
    IReadOnlyList<int> MessageTypeIds)
{
    /// <summary>
    /// Distinct MT count, or 1 for the no-MT case (so every flow renders at
    /// least one relation line).
    /// </summary>
    public int FlowCount => Math.Max(1, MessageTypeIds.Count);
}
