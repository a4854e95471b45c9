/*
 * Explicit values fix each direction's number; the binding writers output the names instead.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi;

public enum LogEventEndPointDirection
{
    None = -2,
    Unknown = -1,
    Receive = 0,
    Send = 1,
    TwoWayReceive = 10,
    TwoWaySend = 11,
    // the IBM Integration Bus node terminals: out, in, catch (091)
    Reply,
    Request,
    Exception,
}
