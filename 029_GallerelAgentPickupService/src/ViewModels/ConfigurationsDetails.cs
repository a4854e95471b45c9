/*
 * Builds the view data for a configuration details page from the agent's settings. The constructor
 * stores the identifying names, the category list and both settings models, then calls LoadConfig.
 * LoadConfig projects each configured log source list into its own view-model type. In that
 * projection, secrets such as connection strings, passwords and storage keys pass through
 * MaskString, and boolean flags become the strings "checked" or empty. The small Vm classes at the
 * end share their identity and display fields through LogSourceConfigVm.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Each list property starts empty, so a source type with no settings list appears as an empty list
/// rather than null.
/// </summary>
public class ConfigurationsDetails
{
    /// <summary>
    /// This is kept only for LoadConfig; since LoadConfig is public, calling it again rebuilds
    /// every list from these same models.
    /// </summary>
    private readonly AgentSettingsModel _settingsModel;
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;

    public List<AmqpVm> Amqps { get; set; } = [];

    public List<ServiceBusQueueVm> ServiceBusQueues { get; set; } = [];

    public List<BlobsVm> BlobStorage { get; set; } = [];

    public List<EventHubsVm> Eventhubs { get; set; } = [];

    public List<FilesVm> FilesSource { get; set; } = [];

    public List<ActiveMqVm> ActiveMqSource { get; set; } = [];

    public List<AnyPointMqVm> AnyPointMq { get; set; } = [];

    public List<SqlServerVm> SqlServer { get; set; } = [];

    public List<PostgreVm> Postgre { get; set; } = [];

    public List<AiDiagnosticsVm> AiDiagnostics { get; set; } = [];

    /// <summary>
    /// settingsModel and its Logging must be non-null because LoadConfig reads Logging without a
    /// check; aiDiagnosticsSettingsModel may be null.
    /// </summary>
    public ConfigurationsDetails(string resourceName, string categoryName, string applicationName, IEnumerable<CategoryDto> categories, AgentSettingsModel settingsModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        ResourceName = resourceName;
        CategoryName = categoryName;
        ApplicationName = applicationName;
        Categories = categories;
        _settingsModel = settingsModel;
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModel;
        // LoadConfig runs last so the lists are filled before the constructor returns.
        LoadConfig();
    }

    public string ResourceName { get; set; }

    public string CategoryName { get; set; }

    public string ApplicationName { get; set; }

    public IEnumerable<CategoryDto> Categories { get; set; }

    public int AmqpCount { get; set; }

    public int ServiceBusCount { get; set; }

    public int BlobCount { get; set; }

    public int EventHubCount { get; set; }

    public int FilesCount { get; set; }

    public int ActiveMqCount { get; set; }

    public int AnyPointMqCount { get; set; }

    public int SqlCount { get; set; }

    public int PostgreCount { get; set; }

    /// <summary>
    /// MaskString keeps the first three characters, replaces the rest with x and preserves the
    /// length: "Secret1" gives "Secxxxx". Null, empty and strings of up to three characters come
    /// back unchanged, so "abc" stays "abc".
    /// </summary>
    public string MaskString(string input)
    {
        if (string.IsNullOrEmpty(input) || input.Length <= 3)
        {
            return input;
        }
        return input[..3] + new string('x', input.Length - 3);
    }


    public void LoadConfig()
    {
        // Each source list is copied only when present; a null list keeps the empty default from
        // the property initializer.
        if (_settingsModel.Logging.Amqps != null)
        {
            // Enabled is compared with == true, so false and a missing value both render as empty.
            // Username is copied as is, while ConnectionString and Password are masked.
            Amqps = _settingsModel.Logging.Amqps.Select(a => new AmqpVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ConnectionString = MaskString(a.ConnectionString),
                Username = a.Username,
                Password = MaskString(a.Password),
                Queue = a.Queue,
                DeadLetterQueue = a.DeadLetterQueue,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        // Only the Service Bus connection string is masked; the queue name is shown as stored.
        if (_settingsModel.Logging.ServiceBusQueues != null)
        {
            ServiceBusQueues = _settingsModel.Logging.ServiceBusQueues.Select(a => new ServiceBusQueueVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ConnectionString = MaskString(a.ConnectionString),
                Queue = a.Queue,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        if (_settingsModel.Logging.BlobContainers != null)
        {
            // Enabled and RemoveEmptyBlobs are used directly as ternary conditions and map to
            // "checked" or empty. DisableCheckAccessRights keeps its original type instead of
            // becoming a checkbox string.
            BlobStorage = _settingsModel.Logging.BlobContainers.Select(a => new BlobsVm
            {
                Enabled = a.Enabled ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                BackoutContainerName = a.BackoutContainerName,
                BlobStorageConnectionString = MaskString(a.BlobStorageConnectionString),
                ContainerName = a.ContainerName,
                RemoveEmptyBlobs = a.RemoveEmptyBlobs ? "checked" : "",
                DisableCheckAccessRights = a.DisableCheckAccessRights,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        if (_settingsModel.Logging.EventHubs != null)
        {
            // Both the connection string and the storage account key are masked; the hub,
            // container, account and consumer group names are not.
            Eventhubs = _settingsModel.Logging.EventHubs.Select(a => new EventHubsVm
            {
                Enabled = a.Enabled ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                EventHubConnectionString = MaskString(a.EventHubConnectionString),
                StorageAccountKey = MaskString(a.StorageAccountKey),
                EventHubName = a.EventHubName,
                StorageContainerName = a.StorageContainerName,
                StorageAccountName = a.StorageAccountName,
                ConsumerGroup = a.ConsumerGroup,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        if (_settingsModel.Logging.Files != null)
        {
            // File sources hold no secret fields here, so nothing is masked; both folder flags
            // become checkbox strings.
            FilesSource = _settingsModel.Logging.Files.Select(a => new FilesVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                BackoutFolder = a.BackoutFolder,
                Folder = a.Folder,
                RemoveEmptyFiles = a.RemoveEmptyFiles ? "checked" : "",
                IncludeChildFolders = a.IncludeChildFolders ? "checked" : "",
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        if (_settingsModel.Logging.ActiveMQs != null)
        {
            // ActiveMQ uses the same projection as AMQP above, into ActiveMqVm, with the
            // connection string and password masked.
            ActiveMqSource = _settingsModel.Logging.ActiveMQs.Select(a => new ActiveMqVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ConnectionString = MaskString(a.ConnectionString),
                Username = a.Username,
                Password = MaskString(a.Password),
                Queue = a.Queue,
                DeadLetterQueue = a.DeadLetterQueue,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }


        if (_settingsModel.Logging.AnypointMQs != null)
        {
            // Anypoint MQ entries have no connection string, so the password is the only masked
            // field; ActiveConsumers and the id fields pass through.
            AnyPointMq = _settingsModel.Logging.AnypointMQs.Select(a => new AnyPointMqVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ActiveConsumers = a.ActiveConsumers,
                Username = a.Username,
                Password = MaskString(a.Password),
                Environment = a.Environment,
                EnvironmentId = a.EnvironmentId,
                OrganizationId = a.OrganizationId,
                RegionId = a.RegionId,
                Queue = a.Queue,
                DeadLetterQueue = a.DeadLetterQueue,
                UseConnectedApp = a.UseConnectedApp ? "checked" : "",
                IsEuPanel = a.IsEuPanel ? "checked" : "",
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        if (_settingsModel.Logging.SqlServers != null)
        {
            // SQL Server and PostgreSQL sources expose the same fields; MaxRowsLimit passes
            // through and the connection string is masked.
            SqlServer = _settingsModel.Logging.SqlServers.Select(a => new SqlServerVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ConnectionString = MaskString(a.ConnectionString),
                MaxRowsLimit = a.MaxRowsLimit,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }


        if (_settingsModel.Logging.PostgreSqlServers != null)
        {
            Postgre = _settingsModel.Logging.PostgreSqlServers.Select(a => new PostgreVm
            {
                Enabled = a.Enabled == true ? "checked" : "",
                DisplayName = a.DisplayName,
                Description = a.Description,
                ConnectionString = MaskString(a.ConnectionString),
                MaxRowsLimit = a.MaxRowsLimit,
                ConfigurationId = a.ConfigurationId
            }).ToList();
        }

        // When the model exists, AI diagnostics become a one-element list; missing text fields
        // become empty strings, and missing numbers fall back to 0.
        if (_aiDiagnosticsSettingsModel != null)
        {
            AiDiagnostics =
            [
                new()
                {
                    Enabled = _aiDiagnosticsSettingsModel?.Enabled == true ? "checked" : "",
                    Provider = _aiDiagnosticsSettingsModel?.Provider ?? string.Empty,
                    Endpoint = _aiDiagnosticsSettingsModel?.Endpoint ?? string.Empty,
                    DeploymentOrModel = _aiDiagnosticsSettingsModel?.DeploymentOrModel ?? string.Empty,
                    IntervalInSeconds = _aiDiagnosticsSettingsModel?.IntervalInSeconds ?? 0,
                    MaxTokens = _aiDiagnosticsSettingsModel?.MaxTokens ?? 0,
                    Temperature = _aiDiagnosticsSettingsModel?.Temperature ?? 0f,
                    ReadAllLogFiles = _aiDiagnosticsSettingsModel?.ReadAllLogFiles == true ? "checked" : "",
                    // Note: Not including the API key for security reasons.
                }
            ];
        }
    }
}

/// <summary>
/// These are the fields shared by every log source view model; ConfigurationId is copied from the
/// matching settings entry.
/// </summary>
public abstract class LogSourceConfigVm
{
    public System.Guid ConfigurationId { get; set; }

    /// <summary>
    /// Enabled holds "checked" or an empty string rather than a bool, as set by LoadConfig.
    /// </summary>
    public string? Enabled { get; set; }

    public string? DisplayName { get; set; }

    public string? Description { get; set; }
}

/// <summary>
/// When filled by LoadConfig, ConnectionString and Password hold masked text, never the stored
/// secret.
/// </summary>
public class AmqpVm : LogSourceConfigVm
{
    public string? ConnectionString { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    public string? Queue { get; set; }

    public string? DeadLetterQueue { get; set; }
}

/// <summary>
/// Service Bus queues carry only a masked connection string and the queue name on top of the shared
/// fields.
/// </summary>
public class ServiceBusQueueVm : LogSourceConfigVm
{
    public string? ConnectionString { get; set; }

    public string? Queue { get; set; }
}
