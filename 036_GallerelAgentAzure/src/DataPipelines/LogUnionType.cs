/*
 * Declares the two configuration union types that the Azure agent's data pipelines are set up
 * with, both derived from the same library base keyed by SourceType. LogUnionType adds nothing to
 * that base. MonitorUnionType carries a resource refresh interval plus one nested union-type
 * property per monitored Azure resource kind, each taken from that kind's own Monitoring.Models
 * namespace. The nested properties are plain auto-properties with no defaults, so any kind not
 * supplied stays null and consumers have to allow for that.
 */
using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;
using System;


namespace Gallerel.Agent.Azure.DataPipelines
{
	/// <summary>
	/// Adds no members of its own; all its data and behaviour come from UnionTypeBase over
	/// SourceType, which it shares with MonitorUnionType below.
	/// </summary>
	public class LogUnionType: Gallerel.Libraries.Agent.Abstractions.UnionTypeBase<SourceType>
	{}

	/// <summary>
	/// Holds seventeen resource-specific union-type properties alongside ResourceUpdateInterval,
	/// and none of them is initialised here, so each is null until something sets it.
	/// ResourceUpdateInterval is a value type, so it is TimeSpan.Zero when unset.
	/// </summary>
	public class MonitorUnionType: Gallerel.Libraries.Agent.Abstractions.UnionTypeBase<SourceType>
	{
	/// <summary>
	/// The interval at which Azure resource inventory is refreshed.
	/// Used for slow-changing resource metadata like AI resource resolution.
	/// </summary>
	public TimeSpan ResourceUpdateInterval { get; set; }
	
	public Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsUnionType AIDiagnosticsType {get;set;}
	/// <summary>
	/// SqlManagedInstance is referenced only by its full name, because no using directive above
	/// names its namespace, unlike the other kinds.
	/// </summary>
	public Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Models.SqlManagedInstanceMonitoringUnionType SqlManagedInstanceMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models.StorageMonitoringUnionType StorageMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models.AppServicesMonitoringUnionType AppServicesMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models.FunctionsMonitoringUnionType FunctionsMonitoringType {get;set;}
	/// <summary>
	/// Functions has two entries, this one for function metrics and the one above for functions
	/// themselves, each with its own union type from the same namespace.
	/// </summary>
	public Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models.FunctionMetricsMonitoringUnionType FunctionMetricsMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models.DataFactoryMonitoringUnionType DataFactoryMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models.ApiManagementMonitoringUnionType ApiManagementMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Models.EventHubMonitoringUnionType EventHubMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Models.EventGridMonitoringUnionType EventGridMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models.KeyVaultMonitoringUnionType KeyVaultMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Models.AppRegistrationMonitoringUnionType AppRegistrationMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models.CertificateMonitoringUnionType CertificateMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models.ContainerAppMonitoringUnionType ContainerAppMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Models.SubscriptionMonitoringUnionType SubscriptionMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Models.ApplicationInsightsMonitoringUnionType ApplicationInsightsMonitoringType {get;set;}
	public Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Models.CosmosDBMonitoringUnionType CosmosDBMonitoringType {get;set;}}
}
