using System.Text.Json;

using Gallerel.Libraries.RabbitMQ.Utils.Model;

namespace Gallerel.Libraries.RabbitMQ.Utils.Managers;

/// <summary>
/// Reads queues through a broker's management API. A failed call returns null and reports the
/// exception in errorResponse.
/// </summary>
public class RabbitMQManager
{
    private readonly RabbitMQConnectionManager _connectionManager;

    public RabbitMQManager(ref RabbitMQConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;
    }

    /// <summary>
    /// GET /api/queues/{vhost}/{name}; an unknown queue answers 404.
    /// </summary>
    public Queue GetQueue(string virtualHost, string name, out ErrorResponse errorResponse) =>
        Get<Queue>($"queues/{Uri.EscapeDataString(virtualHost)}/{Uri.EscapeDataString(name)}", out errorResponse);

    public List<Queue> GetQueues(out ErrorResponse errorResponse) => Get<List<Queue>>("queues", out errorResponse);

    private T Get<T>(string path, out ErrorResponse errorResponse)
    {
        errorResponse = null;
        try
        {
            using var response = _connectionManager.HttpClient.GetAsync(path).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<T>(response.Content.ReadAsStream());
        }
        catch (Exception ex)
        {
            errorResponse = new ErrorResponse { Exception = ex };
            return default;
        }
    }
}
