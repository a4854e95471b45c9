namespace Gallerel.Libraries.Model.Log;

/// <summary>
/// Direction flags of a logged event. The bits below 2048 match LogEventEventDirection, which
/// log APIs cast to this type; the bits from 2048 up are system (BizTalk) bits, which the web
/// client masks off with 2047. The code gives no numbers for the system bits, so they follow
/// the order in which they are first used.
/// </summary>
[Flags]
public enum EventDirection
{
    None = 0,
    Unknown = None,
    IncomingInterface = 1 << 0,
    OutgoingInterface = 1 << 1,
    Request = 1 << 2,
    Response = 1 << 3,
    ExternalInterface = 1 << 4,
    InternalInterface = 1 << 5,
    Process = 1 << 6,
    IncomingRequest = IncomingInterface | Request,
    OutgoingRequest = OutgoingInterface | Request,
    IncomingResponse = IncomingInterface | Response,
    OutgoingResponse = OutgoingInterface | Response,
    ExternalIncomingInterface = ExternalInterface | IncomingInterface,
    ExternalOutgoingInterface = ExternalInterface | OutgoingInterface,
    ExternalRequestIncoming = ExternalInterface | IncomingInterface | Request,
    ExternalRequestOutgoing = ExternalInterface | OutgoingInterface | Request,
    ExternalResponseIncoming = ExternalInterface | IncomingInterface | Response,
    ExternalResponseOutgoing = ExternalInterface | OutgoingInterface | Response,
    InternalIncomingProcess = InternalInterface | IncomingInterface,
    InternalOutgoingProcess = InternalInterface | OutgoingInterface,
    IncomingProcess = Process | IncomingInterface,
    OutgoingProcess = Process | OutgoingInterface,
    ReceiveRaised = 1 << 11,
    SendRaised = 1 << 12,
    ReceiveInPassThruF = 1 << 13,
    SendInPassThruF = 1 << 14,
    SendOutPassThruM = 1 << 15,
    SendOutPassThru = 1 << 16,
    ReceiveOutPassThruF = 1 << 17,
    SendResponseInPassThru = 1 << 18,
    ReceiveInPassThruM = 1 << 19,
    ReceiveOutPassThruM = 1 << 20,
    ReceiveOutPassThru = 1 << 21,
    ReceiveInPassThru = 1 << 22,
    BizTalkOriginalRouting = 1 << 23,
    ReceivedRequest = 1 << 24,
    ReceivedResponse = 1 << 25,
    ReceivedOneWay = 1 << 26,
    SentRequest = 1 << 27,
    SentResponse = 1 << 28,
    SentOneWay = 1 << 29,
    SentOneWayFault = 1 << 30,
    ReceivedOneWayFault = 1 << 31,
    ReceivedSentRequest = ReceivedRequest | SentRequest,
    ReceivedResponseSentResponse = ReceivedResponse | SentResponse,
    ReceivedSentOneWayFault = ReceivedOneWay | SentOneWayFault,
    ReceivedOneWayFaultSentOneWayFault = ReceivedOneWayFault | SentOneWayFault
}
