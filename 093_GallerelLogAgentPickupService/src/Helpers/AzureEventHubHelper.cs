using System.Net;
using System.Threading.Tasks;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;
using Microsoft.Azure.EventHubs.Processor;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Keeps one event processor host reading the event hub of the configuration ($Default consumer group), with its
    /// leases and checkpoints in the container StorageContainerName of the storage account StorageAccountName; each
    /// partition's events go to an AzureEventHubProcessor.
    /// </summary>
    public class AzureEventHubHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(nameof(AzureEventHubHelper));

        private ExtendedServiceSettings _settings;
        private readonly AzureEventHubConfiguration _configuration;
        private readonly string _currentUser;
        private EventProcessorHost _host;

        public AzureEventHubHelper(ref ExtendedServiceSettings settings, AzureEventHubConfiguration configuration, string currentUser)
        {
            _settings = settings;
            _configuration = configuration;
            _currentUser = currentUser;
        }

        public async Task TryToStartConnectionAsync()
        {
            var storageConnectionString = $"DefaultEndpointsProtocol=https;AccountName={_configuration.StorageAccountName};AccountKey={(string)_configuration.StorageAccountKey};EndpointSuffix=core.windows.net";

            _host = new EventProcessorHost(_configuration.EventHubName, "$Default", _configuration.EventHubConnectionString, storageConnectionString, _configuration.StorageContainerName);

            if (!string.IsNullOrWhiteSpace(_configuration.WebProxy))
                _host.WebProxy = new WebProxy(_configuration.WebProxy);

            try
            {
                await _host.RegisterEventProcessorFactoryAsync(new AzureEventHubProcessorFactory(this, ref _settings, _configuration, _currentUser)).ConfigureAwait(false);
                _log.Info($"Reading the event hub '{_configuration.EventHubName}'");
            }
            catch (System.Exception ex)
            {
                // The work item does not wait for this start, so its failure is logged here.
                _log.Error($"Could not start reading the event hub '{_configuration.EventHubName}'", ex);
                throw;
            }
        }

        public async Task Stop()
        {
            var host = _host;
            _host = null;

            if (host != null)
                await host.UnregisterEventProcessorAsync().ConfigureAwait(false);
        }
    }
}
