/*
 * Error page model; the request id is shown only when it is not empty.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models;

public class ErrorViewModel
{
    public string RequestId { get; set; }

    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
