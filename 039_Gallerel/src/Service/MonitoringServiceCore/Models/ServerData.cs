/*
 * Carries a server call's outcome: optional HTTP status, reason phrase, exception and result text.
 */
using System.Net;

namespace Gallerel.Service.MonitoringServiceCore.Models;

public class ServerData
{
    // Nullable
    public HttpStatusCode? HttpStatusCode { get; set; }

    // Nullable
    public string? ReasonPhrase { get; internal set; }

    // Nullable
    public Exception? Exception { get; set; }

    public string? Result { get; set; }
}
