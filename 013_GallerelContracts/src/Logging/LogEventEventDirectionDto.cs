namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// The direction of the logged event.
    /// </summary>
    [Flags]
    public enum LogEventEventDirectionDto
    {
        /// <summary>
        /// [Flags]: composite members are sums of the bits. For example, IncomingRequest =
        /// Incoming(1) | Request(4) = 5, and ExternalOutgoingResponse = 16 | 2 | 8 = 26.
        /// </summary>
        Default = 0,
        Incoming = 1,
        Outgoing = 2,
        Request = 4,
        Response = 8,
        IncomingRequest = 5,
        OutgoingRequest = 6,
        IncomingResponse = 9,
        OutgoingResponse = 10,
        External = 16,
        ExternalIncoming = 17,
        ExternalIncomingRequest = 21,
        ExternalIncomingResponse = 25,
        ExternalOutgoing = 18,
        ExternalOutgoingRequest = 22,
        ExternalOutgoingResponse = 26,
        Internal = 32,
        InternalIncoming = 33,
        InternalOutgoing = 34,
        Process = 64,
        ProcessIncoming = 65,
        ProcessOutgoing = 66,
        // The phases of a run's trigger and actions that 048's logging service sends: single bits
        // above Process (64), so they combine with none of the direction flags above.
        Received = 128,
        BeginProcess = 256,
        Completed = 512,
        Started = 1024
    }
}
