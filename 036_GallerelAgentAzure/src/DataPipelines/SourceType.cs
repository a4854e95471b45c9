/*
 * Lists the kinds of monitored or logged Azure sources. None has an explicit value, so members are
 * numbered from 0 upward in declared order, starting with MonitoringStorageAccount at 0.
 */
namespace Gallerel.Agent.Azure.DataPipelines;

public enum SourceType
{
    MonitoringStorageAccount,
    MonitoringStorageBlob,
    MonitoringStorageQueue,
    MonitoringStorageFile,
    MonitoringWebJobTriggered,
    MonitoringWebJobContinuous,
    MonitoringFunction,
    MonitoringWebApp,
    MonitoringDataFactoryPipeline,
    MonitoringDataFactoryPipelineRun,
    MonitoringApiManagement,
    MonitoringEventHub,
    MonitoringEventGrid,
    MonitoringKeyVault,
    MonitoringAppRegistration,
    MonitoringCertificate,
    MonitoringApplicationInsights,
    MonitoringContainerApp,
    MonitoringCosmosDB,
    AIDiagnostics,
    MonitoringSubscription,
    LoggingAzureActivity,
    MonitoringSqlManagedInstance,
    MonitoringFunctionApp,
    /// <summary>
    /// This is the last member, with value 24. Inserting a member anywhere except after it shifts
    /// the values of all later members.
    /// </summary>
    MonitoringFunctionMetrics,
}
