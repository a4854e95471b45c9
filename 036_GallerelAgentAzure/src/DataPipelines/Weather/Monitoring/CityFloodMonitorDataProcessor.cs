/*
 * Keeps an in-memory Resources list of flood-monitoring entries, one per city name. ProcessAsync
 * looks at each message's MonitoringCityFloodType payload and picks one of three paths. An
 * initial-collection marker only sets InitialProsessingComplete, and a Delete flag removes the
 * matching entry. Any other payload is mapped by GetResource and merged in by AddOrUpdate. The
 * flood category id comes from the shared CategoryTypeService. Exceptions are logged and
 * swallowed, so a bad message does not stop later ones.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring
{
    public class CityFloodMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        private readonly CategoryTypeService _categoryTypes;
        private readonly ILogger<CityFloodMonitorDataProcessor> _logger;

        /// <summary>
        /// Set to true by the marker message and never set back to false in this class.
        /// </summary>
        public bool InitialProsessingComplete { get; private set; } = false;
        public SourceType HandledType { get; } = SourceType.MonitoringFlood;
        /// <summary>
        /// ProcessAsync changes this list in place, so readers that hold a reference see additions,
        /// updates and removals.
        /// </summary>
        public List<Resource> Resources { get; } = [];

        public CityFloodMonitorDataProcessor(CategoryTypeService categoryTypes, ILogger<CityFloodMonitorDataProcessor> logger)
        {
            _categoryTypes = categoryTypes;
            _logger = logger;
        }

        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                // Checked first so the marker is never turned into a resource; the collector
                // builds it with an empty Name and FloodStatus.
                if (message.MonitoringCityFloodType is { InitialCollectionComplete: true })
                {
                    // This is a placeholder to indicate that the initial collection for this endpoint just has completed.
                    _logger.LogDebug("Initial collection complete for CityWeather");

                    // DO NOT PROCESS FURTHER...
                    InitialProsessingComplete = true;
                }
                else if (message.MonitoringCityFloodType is { Delete: true })
                {
                    HandleResourceDeletion(message);
                }
                else if (message.MonitoringCityFloodType is not null)
                {
                    // A payload whose FloodStatus is null still produces an Offline resource
                    // rather than being skipped.
                    var resource = GetResource(message);
                    AddOrUpdate(resource);
                }
                else
                {
                    _logger.LogWarning("Received message with null MonitoringCityFloodType");
                }
            }
            catch (Exception ex)
            {
                // The null-conditional chain lets a null message, which makes the checks above
                // throw, still be logged under the name "unknown".
                var cityName = message?.MonitoringCityFloodType?.Name ?? "unknown";

                // Log the error with context and skip this resource
                _logger.LogError(ex,
                    "Error processing city '{CityName}' - skipping this resource and continuing.",
                    cityName);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles deletion of city flood monitoring resources from the resource list.
        /// </summary>
        private void HandleResourceDeletion(MonitorUnionType message)
        {
            var cityData = message.MonitoringCityFloodType;

            if (cityData is null)
            {
                _logger.LogWarning("Received deletion message with no city weather data");
                return;
            }

            // GetResource always sets Application and CategoryId to these same values, so in
            // practice Name decides the match.
            var existingResource = Resources.FirstOrDefault(r =>
                r.Name == cityData.Name &&
                r.Application == "City Weather" &&
                r.CategoryId == _categoryTypes.Flood.CategoryId);

            if (existingResource is not null)
            {
                _ = Resources.Remove(existingResource);
                _logger.LogInformation("Weather: Removed city '{CityName}' (resource no longer exists)",
                    cityData.Name);
            }
            else
            {
                // An unknown city is only logged, so repeated deletions for the same city do no
                // harm.
                _logger.LogDebug("Weather: Deletion requested for city '{CityName}', but resource was not found in the list",
                    cityData.Name);
            }
        }
        private Resource GetResource(MonitorUnionType message)
        {
            // These guards throw ArgumentNullException, which the catch in ProcessAsync logs.
            ArgumentNullException.ThrowIfNull(message);
            ArgumentNullException.ThrowIfNull(message.MonitoringCityFloodType);

            // Null comes from TemperatureService.GetFloodData when the name is not in its table;
            // ErrorCode 1 and Offline status make that city visible as misconfigured.
            if (message.MonitoringCityFloodType.FloodStatus == null)
            {
                return new Resource
                {
                    Name = message.MonitoringCityFloodType.Name,
                    CategoryId = _categoryTypes.Flood.CategoryId,

                    Description = "resource",
                    Application = "City Weather",
                    ApplicationDescription = "Monitors city weather conditions",
                    StatusCode = ResourceStatusCodeDto.Offline,
                    LogText = $"Invalid configuration: No FloodStatus for city {message.MonitoringCityFloodType.Name} was found.",
                    ErrorCode = 1
                };
            }

            // The status comes from an exact string match. NoFloodRiskStatus gives Normal,
            // FloodWarningStatus gives Error, and any other text, including an empty string, gives
            // Warning. Example: "Flood Warning" becomes Error with LogText "Flood Warning".
            var resource = new Resource
            {
                Name = message.MonitoringCityFloodType.Name,
                Description = string.Empty,
                CategoryId = _categoryTypes.Flood.CategoryId,
                Application = "City Weather",
                ApplicationDescription = "Monitors city weather conditions",
                StatusCode = message.MonitoringCityFloodType.FloodStatus == TemperatureService.NoFloodRiskStatus
                    ? ResourceStatusCodeDto.Normal
                    : message.MonitoringCityFloodType.FloodStatus == TemperatureService.FloodWarningStatus
                        ? ResourceStatusCodeDto.Error
                        : ResourceStatusCodeDto.Warning,
                LogText = string.IsNullOrEmpty(message.MonitoringCityFloodType.FloodStatus) ? "Unknown flood status" : message.MonitoringCityFloodType.FloodStatus,
                ErrorCode = 0
            };

            return resource;
        }

        /// <summary>
        /// Adds a new resource to the collection or updates an existing resource with the same key.
        /// </summary>
        private void AddOrUpdate(Resource resource)
        {
            // The key is Name alone, compared case-sensitively, so names that differ only in case
            // become separate entries.
            var existing = Resources.FirstOrDefault(r => r.Name == resource.Name);

            if (existing is not null)
            {
                // Update existing
                existing.Name = resource.Name;
                // Values are copied onto the existing object rather than replacing it, which keeps
                // its identity and position in Resources.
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
