using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services
{
    /// <summary>
    /// Unified service providing consistent msmqViewModel mappings for all MSMQ UI operations.
    /// Replaces scattered inline mapping logic with centralized, testable, cacheable methods.
    /// </summary>
    public interface IMsmqViewModelService
    {
        // ========== Queue List View ==========

        Task<(MsmqListMessagesViewModel ListMessagesViewModel, string Error)> GetMsmqQueueListMessagesViewModelAsync(
            string resourceName,
            string applicationName,
            string categoryName,
            int page = 1,
            int pageSize = 25,
            string tab = "messagequeue",
            CancellationToken ct = default);

        // ========== Queue Edit View ==========

        (object ViewModel, string Error)
            GetMsmqQueueEditViewModel(
                    string resourceName,
                    string applicationName,
                    string categoryName);

        /// <summary>
        /// Async because details need queue data from the server; returns the view name to render
        /// together with the model.
        /// </summary>
        Task<(object ViewModel, string Error)>
            GetMsmqQueueDetailsViewModelAsync(
                    string resourceName,
                    string applicationName,
                    string categoryName,
                    CancellationToken ct = default);

        // ========== Settings & Persistence ==========

        /// <summary>
        /// Generic dispatcher: Saves settings based on the context derived from resourceName.
        /// Routes to the appropriate context-specific save method.
        /// </summary>
        void SaveSettingsModelWithSpecificQueue(
            MsmqSaveSpecificRequest request,
            MsmqComputer computer,
            string resourceName,
            DataPipelines.Msmq.Client.Models.MsmqType queueType);

        /// <summary>
        /// Computer-level context: Apply evaluation rules to the entire computer.
        /// Affects all queues unless they have specific overrides.
        /// </summary>
        void SaveComputerDefaults(
            MsmqSaveSpecificRequest request,
            MsmqComputer computer);
    }
}
