using log4net;
using Microsoft.Azure.EventHubs.Processor;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using System.Threading;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Factory for creating Azure Event Hub Processors
    /// </summary>
    public class AzureEventHubProcessorFactory : IEventProcessorFactory
    {
        /// <summary>
        /// The settings reference is handed to every processor this factory creates, so all
        /// partitions share one settings object.
        /// </summary>
        private ExtendedServiceSettings _settings;
        private AzureEventHubConfiguration _configuration;
        private AzureEventHubHelper _azureEventHubHelper;
        private string _currentUser;

        /// <summary>
        /// A running count of processors created by this factory. It is only changed through
        /// Interlocked, so the first processor gets 1.
        /// </summary>
        private int numCreated = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="azureEventHubHelper"></param>
        /// <param name="settings"></param>
        /// <param name="configuration"></param>
        /// <param name="currentUser"></param>
        public AzureEventHubProcessorFactory(AzureEventHubHelper azureEventHubHelper, ref ExtendedServiceSettings settings,
            AzureEventHubConfiguration configuration, string currentUser)
        {
            _settings = settings;
            _configuration = configuration;
            _azureEventHubHelper = azureEventHubHelper;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Creates a EventProcessor to be used by an EventProcessorHost.
        /// </summary>
        /// <param name="context">The context information for this partition.</param>
        /// <returns></returns>
        public IEventProcessor CreateEventProcessor(PartitionContext context)
        {
           
            // Interlocked.Increment keeps the number unique if the host creates processors for
            // several partitions at once. A plain ++ could hand two processors the same value.
            AzureEventHubProcessor eventProcessor = new AzureEventHubProcessor(context, _azureEventHubHelper, ref _settings, _configuration, _currentUser, Interlocked.Increment(ref this.numCreated));
            return eventProcessor;
        }
    }
}
