namespace Gallerel.Libraries.RabbitMQ.Utils.Model;

/// <summary>
/// The failure of a management API call.
/// </summary>
public class ErrorResponse
{
    public Exception Exception { get; set; }
}
