using Microsoft.Extensions.Options;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring
{
    /// <summary>
    /// Data processor for AI-based diagnostics monitoring.
    /// </summary>
    /// <param name="categoryTypes">CategoryTypeService for resolving category IDs and names.</param>
    /// <param name="settingsMonitor">Monitor for the AI diagnostics settings.</param>
    public class AiDiagnosticsMonitorDataProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor) : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        readonly CategoryTypeService _categoryTypes = categoryTypes;
        /// <summary>
        /// Read through CurrentValue on every message, so a change to Enabled takes effect from the
        /// next message.
        /// </summary>
        private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor = settingsMonitor;

        /// <summary>
        /// Gets the source type that this processor handles. This is used to determine which processor should be invoked for a given data type.
        /// </summary>
        public SourceType HandledType => SourceType.AIDiagnostics;

        /// <summary>
        /// Indicates whether the initial processing has been completed. This is set to true after processing the first batch of monitoring data.
        /// </summary>
        public bool InitialProsessingComplete => true;

        /// <summary>
        /// Collection of resources to be monitored in ServiceControl.
        /// </summary>
        public ResourceCollection Resources { get; } = [];

        /// <summary>
        /// Processes the incoming monitoring <paramref name="message"/> and updates the internal resource collection.
        /// </summary>
        /// <param name="message">Monitoring union containing AI diagnostics data to process.</param>
        /// <param name="token">Cancellation token for aborting processing.</param>
        /// <returns>Task representing the asynchronous processing operation.</returns>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            // If AI Diagnostics is disabled in settings, do not process data.
            if (!_settingsMonitor.CurrentValue.Enabled)
            {
                // Remove any existing resource.
                Resources.RemoveAll(r => r.Name == "AI-Sentry");

                // When disabled, the message is not read at all.
                return Task.CompletedTask;
            }

            // The message must carry AIDiagnosticsType. Any status other than Critical, Error or Warning,
            // including Unavailable, gets the success text while keeping its own StatusCode.
            Resource resource = this.GetResource(message);

            // if there are already a resource, replace it with the new one.
            Resources.AddOrReplace(resource, r => r.Name == resource.Name);

            // Matching on Name alone keeps at most one AI-Sentry resource.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Method to map the IPC message to a Resource.
        /// </summary>
        /// <param name="message">Is the IPC message containing the AI diagnostics result</param>
        /// <returns>The resource representing the AI diagnostics status.</returns>
        private Resource GetResource(MonitorUnionType message) => new()
        {
            Name = "AI-Sentry",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType!.StatusCode,
            LogText = message.AIDiagnosticsType!.StatusCode switch
            {
                ResourceStatusCodeDto.Critical or ResourceStatusCodeDto.Error => "AI detected errors in the system logs. Click Details to view analysis and recommended actions.",
                ResourceStatusCodeDto.Warning => "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.",
                _ => "AI analysis completed successfully. No critical issues detected."
            }
        };
    }
}
