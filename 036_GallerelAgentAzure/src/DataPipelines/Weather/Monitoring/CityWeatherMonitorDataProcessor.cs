/*
 * Keeps an in-memory Resources list of temperature-monitoring entries, one per city name.
 * ProcessAsync dispatches on the MonitoringCityWeatherType payload in three ways. An
 * initial-collection marker sets InitialProsessingComplete. A Delete flag removes the matching
 * entry through HandleResourceDeletion. Any other payload is classified by GetResource and merged
 * by AddOrUpdate. The status is set by comparing the temperature against the payload's own error
 * and warning thresholds. Exceptions are logged and swallowed, and the returned task is always
 * already completed.
 */
using Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring
{
    public class CityWeatherMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        private readonly ILogger<CityWeatherMonitorDataProcessor> _logger;
        private readonly CategoryTypeService _categoryTypes;

        /// <summary>
        /// Set to true by the marker message and never set back to false in this class.
        /// </summary>
        public bool InitialProsessingComplete { get; private set; } = false;
        public SourceType HandledType { get; } = SourceType.MonitoringWeather;
        /// <summary>
        /// ProcessAsync changes this list in place, so readers holding a reference see later
        /// changes.
        /// </summary>
        public List<Resource> Resources { get; } = [];

        public CityWeatherMonitorDataProcessor(CategoryTypeService categoryTypes, ILogger<CityWeatherMonitorDataProcessor> logger)
        {
            _categoryTypes = categoryTypes;
            _logger = logger;
        }

        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                // Tested before Delete and the plain payload so the marker, which has an empty
                // Name, never creates a resource.
                if (message.MonitoringCityWeatherType is { InitialCollectionComplete: true })
                {
                    // This is a placeholder to indicate that the initial collection for this endpoint just has completed.
                    _logger.LogDebug("Initial collection complete for CityWeather");

                    // DO NOT PROCESS FURTHER...
                    InitialProsessingComplete = true;
                }
                else if (message.MonitoringCityWeatherType is { Delete: true })
                {
                    HandleResourceDeletion(message);
                }
                else if (message.MonitoringCityWeatherType is not null)
                {
                    // GetResource reads the payload without its own null check; it relies on the
                    // null test just above.
                    var resource = GetResource(message);
                    AddOrUpdate(resource);
                }
                else
                {
                    _logger.LogWarning("Received message with null MonitoringCityWeatherType");
                }
            }
            catch (Exception ex)
            {
                // A null message makes the checks above throw; this chain still gives a name to
                // log, "unknown".
                var cityName = message?.MonitoringCityWeatherType?.Name ?? "unknown";

                // Log the error with context and skip this resource
                _logger.LogError(ex,
                    "Error processing city '{CityName}' - skipping this resource and continuing.",
                    cityName);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles deletion of city weather monitoring resources from the resource list.
        /// </summary>
        private void HandleResourceDeletion(MonitorUnionType message)
        {
            var cityData = message.MonitoringCityWeatherType;

            if (cityData is null)
            {
                _logger.LogWarning("Received deletion message with no city weather data");
                return;
            }

            // GetResource always sets Application and the City category id, so in practice Name
            // decides the match.
            var existingResource = Resources.FirstOrDefault(r =>
                r.Name == cityData.Name &&
                r.Application == "City Weather" &&
                r.CategoryId == _categoryTypes.City.CategoryId);

            if (existingResource is not null)
            {
                _ = Resources.Remove(existingResource);
                _logger.LogDebug("Weather: Removed city '{CityName}' (resource no longer exists)",
                    cityData.Name);
            }
            else
            {
                // A missing entry is logged as a warning and otherwise ignored, so repeated
                // deletions do no harm.
                _logger.LogWarning("Weather: Deletion requested for city '{CityName}', but resource was not found in the list",
                    cityData.Name);
            }
        }

        /// <summary>
        /// Converts a MonitorUnionType message containing city weather data into a Resource instance for monitoring.
        /// </summary>
        private Resource GetResource(MonitorUnionType message)
        {
            // Null comes from TemperatureService.GetTemperature for a name not in its table, or
            // from a deletion-style payload. Either way the result is Offline with ErrorCode 1.
            if (message.MonitoringCityWeatherType.Temperature == null)
            {
                return new Resource
                {
                    Name = message.MonitoringCityWeatherType.Name,
                    CategoryId = _categoryTypes.City.CategoryId,
                    Description = "resource",
                    Application = "City Weather",
                    ApplicationDescription = "Monitors city weather conditions",
                    StatusCode = ResourceStatusCodeDto.Offline,
                    LogText = $"Invalid configuration: No Temperature for city {message.MonitoringCityWeatherType.Name} was found.",
                    ErrorCode = 1
                };
            }

            // Starts as Normal with empty LogText; the threshold checks below may raise the
            // status.
            var resource = new Resource
            {
                Name = message.MonitoringCityWeatherType.Name,
                Description = string.Empty,
                CategoryId = _categoryTypes.City.CategoryId,
                Application = "City Weather",
                ApplicationDescription = "Monitors city weather conditions",
                StatusCode = ResourceStatusCodeDto.Normal, // Default to normal.
                LogText = string.Empty,
                ErrorCode = 0
            };

            // Comparisons are strict and Error is tested first. With error 30 and warning 25, a
            // reading of 31 gives Error, 30 gives Warning, and 25 stays Normal.
            if (message.MonitoringCityWeatherType.Temperature > message.MonitoringCityWeatherType.TemperatureError)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"Temperature exceeds error threshold: {message.MonitoringCityWeatherType.Temperature}°C";
            }
            else if (message.MonitoringCityWeatherType.Temperature > message.MonitoringCityWeatherType.TemperatureWarning)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"Temperature exceeds warning threshold: {message.MonitoringCityWeatherType.Temperature}°C";
            }

            return resource;
        }

        /// <summary>
        /// Adds a new resource to the collection or updates an existing resource with the same key.
        /// </summary>
        private void AddOrUpdate(Resource resource)
        {
            // The key is Name alone, compared case-sensitively; matching entries are updated
            // rather than duplicated.
            var existing = Resources.FirstOrDefault(r => r.Name == resource.Name);

            if (existing is not null)
            {
                // Update existing
                existing.Name = resource.Name;
                // Values are copied onto the existing object, which keeps its identity in
                // Resources.
                existing.Description = resource.Description;
                existing.CategoryId = resource.CategoryId;
                existing.Application = resource.Application;
                existing.ApplicationDescription = resource.ApplicationDescription;
                existing.StatusCode = resource.StatusCode;
                existing.LogText = resource.LogText;
                existing.ErrorCode = resource.ErrorCode;
            }
            else
            {
                // Add new
                Resources.Add(resource);
            }
        }
    }
}
