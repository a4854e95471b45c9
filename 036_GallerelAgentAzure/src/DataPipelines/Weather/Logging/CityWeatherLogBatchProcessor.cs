using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using System.Net.Http.Json;
using System.Text;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Logging;

/// <summary>
/// Batch processor for LogUnionType with SourceType.LoggingWeather
/// Processes batches of log events and sends them to the API in a single HTTP call
/// </summary>
public class CityWeatherLogBatchProcessor : IBatchProcessor<LogUnionType, SourceType>
{
    private readonly ILogger<CityWeatherLogBatchProcessor> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public CityWeatherLogBatchProcessor(
        ILogger<CityWeatherLogBatchProcessor> logger,
        IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// The source type this processor handles
    /// </summary>
    public SourceType HandledType => SourceType.LoggingWeather;

    /// <summary>
    /// Processes a batch of log events and sends them to the API in a single HTTP call
    /// </summary>
    public async Task ProcessBatchAsync(IList<LogUnionType> batch, CancellationToken cancellationToken)
    {
        try
        {
            // Convert batch of union types to LogEventDto array
            var logEvents = new List<LogEventDto>();
            string? apiUrl = null;

            foreach (var item in batch)
            {
                // Items without weather data are skipped, so they are never sent and never counted
                // in the batch size that gets logged.
                if (item.LoggingCityWeatherType == null) continue;

                var logEvent = new LogEventDto
                {
                    // Required fields
                    LogAgentValueId = item.LoggingCityWeatherType.LogAgentId,
                    EndPointName = "INT01: Receive Weather Forecast LogEvent", // The name of the endpoint (e.g. the Service Bus Topic name, FILE Folder, etc.)
                    EndPointUri = "Temperature Service", // The endpoint to where the message was sent by the integration solution, OR received from (if applicable) by the Integration solution.
                    EndPointDirection = LogEventEndPointDirectionDto.Receive,
                    EndPointTypeId = LogEventEndPointTypeDto.Unknown,
                    OriginalMessageTypeName = "WeatherForecastInMemory/1.0", // The message type name. Should follow the Name + "/" + schema Version format (e.g. "Order/3.2", "Invoice/2.9", "TimeReports/1.0")
                    LogDateTime = item.LoggingCityWeatherType.LogDateTime,

                    // Optional but recommended fields
                    Body = Encoding.UTF8.GetBytes($"{item.LoggingCityWeatherType.Name}: {item.LoggingCityWeatherType.Temperature}"),
                    LogText = $"{item.LoggingCityWeatherType.Name}: {item.LoggingCityWeatherType.Temperature}°C",
                    LogStatus = item.LoggingCityWeatherType.Temperature > item.LoggingCityWeatherType.TemperatureError ? 4 : (item.LoggingCityWeatherType.Temperature > item.LoggingCityWeatherType.TemperatureWarning ? 3 : 2)
                };

                logEvents.Add(logEvent);

                // Capture API URL from first item (should be same for all in batch)
                apiUrl ??= item.LoggingCityWeatherType.LogApiUrl;
            }

            // When nothing was converted or no URL is known, the batch is dropped without a call
            // and without a log entry.
            if (logEvents.Count > 0 && !string.IsNullOrEmpty(apiUrl))
            {
                // Send batch via HTTP POST
                var httpClient = _httpClientFactory.CreateClient();
                var batchUrl = apiUrl + "/api/LogEvent/batch";

                var response = await httpClient.PostAsJsonAsync(batchUrl, logEvents, cancellationToken);

                // A non-success status is logged and not thrown, so the caller cannot tell this
                // outcome apart from a successful send.
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogDebug("Batch of {Count} log events sent successfully to {Url}", logEvents.Count, batchUrl);
                }
                else
                {
                    _logger.LogError("Failed to send batch of {Count} log events to API. Status code: {StatusCode}, Reason: {ReasonPhrase}",
                        logEvents.Count, response.StatusCode, response.ReasonPhrase);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing batch of {Count} log events", batch.Count);
            // Rethrown after logging so that the caller sees failures such as a network error or a
            // cancellation.
            throw;
        }
    }
}
