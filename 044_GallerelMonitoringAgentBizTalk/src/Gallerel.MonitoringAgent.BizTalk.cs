/*
 * Carries out the start, stop, enable and disable operations against the BizTalk catalog and
 * builds the monthly suspended-instances report. Execute normalizes the application name, opens a
 * catalog and hands off to ExecuteOperation, which picks a per-category handler by category name.
 * Each handler finds the artifact, changes it, saves the catalog and audits the change. Every
 * handler writes into one shared ExecutedActionMessage that is already inside the response, so
 * Execute only returns the collection. After a handler succeeds, Execute invalidates the source
 * cache, waits briefly and refreshes the changed category. The report path runs
 * GetSuspendedInstancesByMonthViewModel, then ProcessMonthlyData, then CreateMonthDateViewModel
 * once per month that has data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using Application = Microsoft.BizTalk.ExplorerOM.Application;
using ReceivePort = Microsoft.BizTalk.ExplorerOM.ReceivePort;
namespace Gallerel.MonitoringAgent.BizTalk
{
	public partial class ServiceApi : ServiceApiBase,
		IBizTalkContract,
		Libraries.Contracts.ServiceContracts.IMonitorAgentService_Metrics_DynamicValues,
		Libraries.Contracts.ServiceContracts.IBaseContract,
		Libraries.Contracts.ServiceContracts.IMonitorAgentService,
		Libraries.Contracts.ServiceContracts.MonitorAgent.IMetrics,
		Libraries.Contracts.ServiceContracts.MonitorAgent.IDynamicValues
	{
		private const string ORCHESTRATION_NOT_FOUND_CODE = "404";
		private const string ORCHESTRATION_NOT_FOUND_TITLE = "Orchestration not found";
		private const string TimeRangePast15Min = "past 15 min";
		private const string TimeRangePastHour = "past hour";
		private const string TimeRangePastDay = "past day";
		private const string TimeRangePastWeek = "past week";
		private const string TimeRangeLastMonth = "last month";
		private const string TimeRangeThisMonth = "this month";
		/// <summary>
		/// These use upper-case YYYY and DD tokens, unlike the .NET-style yyyy-MM-dd that the month
		/// titles below use.
		/// </summary>
		private const string TooltipFormatFullDateTime = "YYYY-MM-DD HH:mm:ss";
		private const string TooltipFormatDateOnly = "YYYY-MM-DD";

		private readonly string _configurationCacheKey;
		private readonly string _sourceCacheKey;
		/// <summary>
		/// Audit calls reach this manager through null-conditional calls, while the orchestration
		/// lookup and the monthly report dereference it directly.
		/// </summary>
		private SourceManager _sourceManager;
		private MetricsManager _metricsManager;
		/// <summary>
		/// Supplies the catalog connection string, the audit switch, the monitor database switch,
		/// its connection string and the SQL command timeout used throughout.
		/// </summary>
		private ExtendedServiceSettings _settings;

		/// <summary>
		/// Builds the ok-response for any Execute* operation: wraps the supplied
		/// <see cref="T:Gallerel.Libraries.Service.Models.ExecutedActionMessage"/> in a collection
		/// using the "Execute" template, or the "Exception" template when the status is not ok.
		/// </summary>
		private ApiCollection Response_FromStatus(Libraries.Service.Models.ExecutedActionMessage status)
		{
			// A status that is not ok gets the Exception template, but the result is still wrapped
			// by Response_Ok, so failure is signalled inside the payload.
			var collection = new Collection
			{
				Items = new List<Item> { new Item { Data = status } },
				Template = GetTemplate(status.StatusOk ? "Execute" : "Exception")
			};

			return Response_Ok(collection);
		}

		/// <summary>
		/// Validates the supplied args and that the BizTalk catalog can be opened with the current
		/// connection settings. Returns an error response when validation fails, otherwise null.
		/// </summary>
		private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
		{
			// The resource name is checked first, so input missing both values reports only the
			// missing resource name.
			if (string.IsNullOrWhiteSpace(resourceName))
			{
				return Response_FromMessage("Missing resource name");
			}

			if (string.IsNullOrWhiteSpace(categoryName))
			{
				return Response_FromMessage("Missing category name");
			}

			try
			{
				// The catalog is opened only to prove that the connection string and permissions
				// work, and it is disposed when the try block ends.
				using var catalog = new BtsCatalogExplorer
				{
					ConnectionString = _settings.ConnectionString
				};

				var apps = catalog.Applications;

				// Only these four categories are checked against an application, so Application,
				// Receive Port and Host Instance requests skip the existence check here.
				var applicationOptional = Strings.Compare(categoryName, "Send Port") || Strings.Compare(categoryName, "Send Port Group") ||
									 Strings.Compare(categoryName, "Receive Location") || Strings.Compare(categoryName, "Orchestration");

				// Names containing the group-level placeholders skip the lookup. For example, "***
				// Missing Application Name ***" passes, while an unknown "AppX" for a Send Port
				// returns the not-found message.
				if (!string.IsNullOrWhiteSpace(applicationName) && applicationOptional && applicationName.IndexOf("Missing Application Name", StringComparison.OrdinalIgnoreCase) == -1 && applicationName.IndexOf("BizTalk Group", StringComparison.OrdinalIgnoreCase) == -1 && apps[applicationName] == null)
				{
					return Response_FromMessage($"BizTalk application not found: '{applicationName}'");
				}
			}
			catch (Exception ex)
			{
				// Any failure while opening or reading the catalog becomes one generic client
				// message, and the exception details go only to the log.
				LogError("Failed to validate BizTalk connection", ex);
				return Response_FromMessage("There is a problem connecting to the BizTalk management database. Please verify the connection string and permissions.");
			}

			// Null tells the caller that validation passed and the operation may go ahead.
			return null;
		}

		/// <summary>
		/// The supplied correlationId appears only in the catch below, which ties the client
		/// message to the log entry for a failure thrown here.
		/// </summary>
		private ApiCollection Execute(string resourceName, string categoryName, string applicationName, PortStatus desiredPortStatus, OrchestrationStatus desiredOrchestrationStatus, bool enable, Guid correlationId, string userIdentity, string data = null)
		{
			var response = new Collection
			{
				Items = new List<Item>()
			};

			// The status starts as ok and is added to the response before any work, so handlers
			// change this same object in place and the response reflects it.
			var status = new Libraries.Service.Models.ExecutedActionMessage { StatusOk = true };
			response.Items.Add(new Item { Data = status });

			try
			{
				// Send Port, Send Port Group, and Receive Location can be an independent object in a BizTalk Application or the BizTalk Group (use '*** Missing Application Name ***' as the application name).

				if (!string.IsNullOrEmpty(applicationName) && applicationName.IndexOf("Missing Application Name", StringComparison.OrdinalIgnoreCase) > -1)
				{
					// The placeholder becomes empty, so the receive location and receive port
					// handlers skip the named application and search every application.
					applicationName = string.Empty;
				}

				// The using block closes the catalog before the cache refresh and the delay, so
				// the sleep does not hold the catalog open.
				using (var catalog = new BtsCatalogExplorer
				{
					ConnectionString = _settings.ConnectionString
				})
				{
					// False means the handler has already set the failure message and the
					// Exception template, so the cache is neither invalidated nor refreshed.
					if (!ExecuteOperation(catalog, resourceName, categoryName, applicationName, desiredPortStatus, desiredOrchestrationStatus, enable, userIdentity, status, response))
					{
						return Response_Ok(response);
					}
				}

				LogDebug($"Execute() completed for {resourceName} ({categoryName}), invalidating cache BEFORE delay");
				// Invalidating before the delay means the stale cached state is not reused while
				// the change settles.
				InvalidateSourceCache();

				// Host instances wait 1500 ms and all other categories 500 ms, and the wait blocks
				// the calling thread.
				var delayMs = Strings.Compare(categoryName, "Host Instance") ? 1500 : 500;
				Thread.Sleep(delayMs);
				LogDebug($"Delay complete for {categoryName}, now refreshing resource synchronously");
				// The refresh runs synchronously, so the response is returned only after the
				// changed category has been reloaded.
				RefreshChangedResource(categoryName);
				LogDebug($"Synchronous refresh complete for {categoryName}");
			}
			catch (Exception ex)
			{
				// This also catches exceptions from saving, auditing and refreshing, which flips a
				// status that a handler had already marked ok.
				LogError($"CorrelationId: {correlationId}, there is a problem to execute operation for '{resourceName}' in category '{categoryName}'", ex);
				status.StatusOk = false;
				status.Message = BuildExecuteFailureMessage(resourceName, categoryName, correlationId);
				response.Template = GetTemplate("Exception");

				return Response_Ok(response);
			}

			// The Execute template is reached only when the handler returned true and the refresh
			// completed.
			response.Template = GetTemplate("Execute");

			return Response_Ok(response);
		}

		/// <summary>
		/// Builds the user-facing failure message for an Execute* operation, including the supplied
		/// correlation id so the failure can be matched to a diagnostics entry.
		/// </summary>
		internal static string BuildExecuteFailureMessage(string resourceName, string categoryName, Guid correlationId)
		{
			// For example, resource "SP1" in category "Send Port" gives "There is a problem to
			// execute operation for 'SP1' in category 'Send Port'", followed by the retry text and
			// the correlation id.
			return BuildFailureMessage($"There is a problem to execute operation for '{resourceName}' in category '{categoryName}'", correlationId);
		}

		/// <summary>
		/// Embeds the supplied correlation id so a failure can be matched to a diagnostics entry.
		/// </summary>
		internal static string BuildFailureMessage(string message, Guid correlationId)
		{
			// Trailing periods and spaces are trimmed so that exactly one period follows the
			// message. "Disk full. " becomes "Disk full. Please retry…", and a null message leaves
			// the text starting with ". Please retry".
			return $"{(message ?? string.Empty).TrimEnd('.', ' ')}. Please retry. If the problem persists, contact the system administrator. " +
				$"See diagnostics for details (CorrelationId: {correlationId}).";
		}

		/// <summary>
		/// Logs the full failure details (including the exception) and returns a shorter message
		/// for the client, keeping a correlation id in both so the matching entry can be found.
		/// </summary>
		private string LogFailure(string message, Exception ex)
		{
			// A new id is made for every failure, so each logged entry matches exactly one client
			// message.
			var correlationId = Guid.NewGuid();
			LogError($"CorrelationId: {correlationId}, {message}", ex);
			return BuildFailureMessage(message, correlationId);
		}

		/// <summary>
		/// Performs the actual enable/disable/start/stop operation on the BizTalk catalog.
		/// Returns false if the operation failed and status/response have already been set.
		/// </summary>
		private bool ExecuteOperation(BtsCatalogExplorer catalog, string resourceName, string categoryName, string applicationName, PortStatus desiredPortStatus, OrchestrationStatus desiredOrchestrationStatus, bool enable, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Host Instance is the only category handled without the catalog, because it works
			// through Windows services.
			if (Strings.Compare(categoryName, "Send Port"))
			{
				return ExecuteSendPort(catalog, resourceName, applicationName, desiredPortStatus, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Send Port Group"))
			{
				return ExecuteSendPortGroup(catalog, resourceName, applicationName, desiredPortStatus, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Receive Location"))
			{
				return ExecuteReceiveLocation(catalog, resourceName, applicationName, enable, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Orchestration"))
			{
				return ExecuteOrchestration(catalog, resourceName, applicationName, desiredOrchestrationStatus, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Application"))
			{
				return ExecuteApplication(catalog, applicationName, enable, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Receive Port"))
			{
				return ExecuteReceivePort(catalog, resourceName, applicationName, enable, userIdentity, status, collection);
			}

			if (Strings.Compare(categoryName, "Host Instance"))
			{
				return ExecuteHostInstance(resourceName, applicationName, enable, userIdentity, status, collection);
			}

			// An unknown category is reported as a failure and returns false, so Execute skips the
			// cache refresh.
			status.StatusOk = false;
			status.Message = $"Unsupported operation for category '{categoryName}'";
			collection.Template = GetTemplate("Exception");
			return false;
		}

		private bool ExecuteSendPort(BtsCatalogExplorer catalog, string resourceName, string applicationName, PortStatus desiredPortStatus, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// The send port is looked up by name across the whole catalog, and applicationName is
			// used only in the audit entry.
			var sendPort = catalog.SendPorts[resourceName];

			if (sendPort == null)
			{
				status.StatusOk = false;
				status.Message = $"Send Port not found: '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			sendPort.Status = desiredPortStatus;
			// The message is set after the save, so an exception from saving leaves Execute's
			// catch to write the failure message instead.
			CatalogExtensions.SaveChangesOrDiscard(catalog);
			status.Message = $"Send Port '{resourceName}' set to {desiredPortStatus}";

			if (_settings.AuditIsEnabled)
			{
				// An exception from Audit here is not caught locally, so it reaches Execute's
				// catch and the response reports failure even though the change is already saved.
				_sourceManager?.Connector?.Audit(resourceName, "Send Port", applicationName, status.Message, userIdentity);
			}

			return true;
		}

		private bool ExecuteSendPortGroup(BtsCatalogExplorer catalog, string resourceName, string applicationName, PortStatus desiredPortStatus, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Send port groups are looked up across the whole catalog in the same way as send
			// ports, with the application name kept only for auditing.
			var sendPortGroup = catalog.SendPortGroups[resourceName];

			if (sendPortGroup == null)
			{
				status.StatusOk = false;
				status.Message = $"Send Port Group not found: '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			sendPortGroup.Status = desiredPortStatus;
			CatalogExtensions.SaveChangesOrDiscard(catalog);
			status.Message = $"Send Port Group '{resourceName}' set to {desiredPortStatus}";

			if (_settings.AuditIsEnabled)
			{
				_sourceManager?.Connector?.Audit(resourceName, "Send Port Group", applicationName, status.Message, userIdentity);
			}

			return true;
		}

		private bool ExecuteReceiveLocation(BtsCatalogExplorer catalog, string resourceName, string applicationName, bool enable, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Try to find in specific application first
			var application = string.IsNullOrWhiteSpace(applicationName) ? null : catalog.Applications[applicationName];
			// The named application is searched first and then every application, taking the first
			// name match. If two applications both hold "RL1", the named one wins; otherwise
			// catalog order decides.
			ReceiveLocation receiveLocation = null;

			// Search in specific application first
			if (application != null)
			{
				receiveLocation = application.ReceivePorts.Cast<ReceivePort>()
					.SelectMany(rp => rp.ReceiveLocations.Cast<ReceiveLocation>())
					.FirstOrDefault(r => Strings.Compare(r.Name, resourceName));
			}

			// If not found in specific application, search all applications
			if (receiveLocation == null)
			{
				receiveLocation = catalog.Applications.Cast<Application>()
					.SelectMany(a => a.ReceivePorts.Cast<ReceivePort>())
					.SelectMany(rp => rp.ReceiveLocations.Cast<ReceiveLocation>())
					.FirstOrDefault(r => Strings.Compare(r.Name, resourceName));
			}

			if (receiveLocation == null)
			{
				status.StatusOk = false;
				status.Message = $"Receive Location not found: '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			// The message is set before the save. If the save throws, Execute's catch replaces it
			// with the failure message.
			receiveLocation.Enable = enable;
			status.Message = $"Receive Location '{resourceName}' {(enable ? "enabled" : "disabled")}";

			CatalogExtensions.SaveChangesOrDiscard(catalog);

			if (_settings.AuditIsEnabled)
			{
				// Unlike the other handlers, an audit failure here is only logged, so the
				// operation still reports success.
				try
				{
					_sourceManager?.Connector?.Audit(resourceName, "Receive Location", applicationName, status.Message, userIdentity);
				}
				catch (Exception ex)
				{
					LogError($"Failed to audit {(enable ? "enable" : "disable")} operation for Receive Location '{resourceName}'", ex);
				}
			}

			return true;
		}

		private bool ExecuteOrchestration(BtsCatalogExplorer catalog, string resourceName, string applicationName, OrchestrationStatus desiredOrchestrationStatus, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Finding the orchestration is left to the source manager, which receives the open
			// catalog and the possibly empty application name.
			var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalog, resourceName, applicationName);

			if (orchestration == null)
			{
				status.StatusOk = false;
				status.Message = $"Orchestration not found: '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			orchestration.Status = desiredOrchestrationStatus;
			CatalogExtensions.SaveChangesOrDiscard(catalog);
			status.Message = $"Orchestration '{resourceName}' set to {desiredOrchestrationStatus}";

			if (_settings.AuditIsEnabled)
			{
				_sourceManager?.Connector?.Audit(resourceName, "Orchestration", applicationName, status.Message, userIdentity);
			}

			return true;
		}

		private bool ExecuteApplication(BtsCatalogExplorer catalog, string applicationName, bool enable, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Only applicationName selects the target. The resource name is ignored, and the
			// application name is used as both the resource and the application in the audit
			// entry.
			var application = catalog.Applications[applicationName];

			if (application == null)
			{
				status.StatusOk = false;
				status.Message = $"Application not found: '{applicationName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			if (enable)
			{
				// Starting an application enables all its receive locations, starts its
				// orchestrations, send port groups and send ports, and deploys its policies before
				// the save.
				application.Start(ApplicationStartOption.EnableAllReceiveLocations | ApplicationStartOption.StartAllOrchestrations | ApplicationStartOption.StartAllSendPortGroups | ApplicationStartOption.StartAllSendPorts | ApplicationStartOption.DeployAllPolicies);
				CatalogExtensions.SaveChangesOrDiscard(catalog);
				status.Message = $"Application '{applicationName}' started";
			}
			else
			{
				// Stopping uses StopAll, which covers the same kinds of artifacts in the opposite
				// direction.
				application.Stop(ApplicationStopOption.StopAll);
				CatalogExtensions.SaveChangesOrDiscard(catalog);
				status.Message = $"Application '{applicationName}' stopped";
			}

			if (_settings.AuditIsEnabled)
			{
				_sourceManager?.Connector?.Audit(applicationName, "Application", applicationName, status.Message, userIdentity);
			}

			return true;
		}

		private bool ExecuteReceivePort(BtsCatalogExplorer catalog, string resourceName, string applicationName, bool enable, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// Try to find in specific application first
			var application = string.IsNullOrWhiteSpace(applicationName) ? null : catalog.Applications[applicationName];
			ReceivePort receivePort = null;

			// Search in specific application first
			if (application != null)
			{
				// Receive ports are resolved like receive locations: the named application first,
				// then the first name match across all applications.
				receivePort = application.ReceivePorts.Cast<ReceivePort>().FirstOrDefault(rp => Strings.Compare(rp.Name, resourceName));
			}

			// If not found in specific application, search all applications
			if (receivePort == null)
			{
				receivePort = catalog.Applications.Cast<Application>().SelectMany(app => app.ReceivePorts.Cast<ReceivePort>()).FirstOrDefault(rp => Strings.Compare(rp.Name, resourceName));
			}

			if (receivePort == null)
			{
				status.StatusOk = false;
				status.Message = $"Receive Port not found: '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			// Every location is counted, including those already in the requested state. Three
			// locations give "enabled 3 Receive Location(s)", and a port with none still succeeds
			// with a count of 0.
			var locationCount = 0;

			foreach (ReceiveLocation receiveLocation in receivePort.ReceiveLocations)
			{
				receiveLocation.Enable = enable;
				locationCount++;
			}

			CatalogExtensions.SaveChangesOrDiscard(catalog);
			status.Message = $"Receive Port '{resourceName}': {(enable ? "enabled" : "disabled")} {locationCount} Receive Location(s)";

			if (_settings.AuditIsEnabled)
			{
				_sourceManager?.Connector?.Audit(resourceName, "Receive Port", applicationName, status.Message, userIdentity);
			}

			return true;
		}

		private bool ExecuteHostInstance(string resourceName, string applicationName, bool start, string userIdentity, Libraries.Service.Models.ExecutedActionMessage status, Collection collection)
		{
			// resourceName format: "HostName@ServerName"
			var parts = resourceName.Split(new[] { '@' });
			// Exactly one '@' is required. "Host@Srv" passes, while "Host" or "A@B@C" are rejected
			// before any service call.
			if (parts.Length != 2)
			{
				status.StatusOk = false;
				status.Message = $"Invalid host instance name format. Expected 'HostName@ServerName', got '{resourceName}'";
				collection.Template = GetTemplate("Exception");
				return false;
			}

			var hostName = parts[0];
			var serverName = parts[1];

			try
			{
				// For example, "MyHost@Srv01" targets the Windows service "BTSSvc$MyHost" on
				// server "Srv01".
				var serviceName = $"BTSSvc${hostName}";
				bool result;

				if (start)
				{
					// Only the boolean result is used. False sets a failure message that suggests
					// the service is already running or lacks permission.
					result = Libraries.Common.Windows.Services.WindowsServices.Start(serviceName, serverName);
					status.Message = result
						? $"Host instance '{resourceName}' started successfully"
						: $"Failed to start host instance '{resourceName}'. The service may already be running or there may be a permission issue.";
				}
				else
				{
					result = Libraries.Common.Windows.Services.WindowsServices.Stop(serviceName, serverName);
					status.Message = result
						? $"Host instance '{resourceName}' stopped successfully"
						: $"Failed to stop host instance '{resourceName}'. The service may already be stopped or there may be a permission issue.";
				}

				// The shared status takes the service result, so a false result turns the response
				// into a failure without any exception.
				status.StatusOk = result;

				if (!result)
				{
					collection.Template = GetTemplate("Exception");
				}

				// Only successful host instance changes are audited, and applicationName is used
				// nowhere else in this handler.
				if (_settings.AuditIsEnabled && result)
				{
					_sourceManager?.Connector?.Audit(resourceName, "Host Instance", applicationName, status.Message, userIdentity);
				}

				// Returning false, even after the failure message is set, makes Execute skip the
				// cache invalidation and refresh.
				return result;
			}
			catch (Exception ex)
			{
				status.StatusOk = false;
				// LogFailure makes a new correlation id here, separate from the one Execute
				// received.
				status.Message = LogFailure($"Failed to {(start ? "start" : "stop")} host instance '{resourceName}'", ex);
				collection.Template = GetTemplate("Exception");
				return false;
			}
		}

		private SuspendedInstancesByMonthViewModel GetSuspendedInstancesByMonthViewModel(string resourceName, string categoryName)
		{
			// The group name is read before the database switch is checked, so the connector is
			// used even when the report ends up empty.
			var groupName = _sourceManager.Connector.GetGroupInformation().FullName;

			var viewModel = new SuspendedInstancesByMonthViewModel
			{
				GroupName = groupName,
				CategoryName = categoryName,
				Name = resourceName,
				Title = "Suspended Instances report by month",
				Dates = new List<SuspendedInstancesDateViewModel>()
			};

			// With the monitor database off, the report is returned at once with no dates and
			// NoSuspended set.
			if (!_settings.UseMonitorAgentDatabase)
			{
				viewModel.DatesExists = false;
				viewModel.NoSuspended = true;
				return viewModel;
			}

			var dataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);

			// An unreachable database gives the same empty report as a disabled one instead of an
			// error.
			if (!dataAccess.CanConnect)
			{
				viewModel.DatesExists = false;
				viewModel.NoSuspended = true;
				return viewModel;
			}

			ProcessMonthlyData(viewModel, dataAccess);

			// Both flags come from the same count, so exactly one of them is true once the months
			// have been processed.
			viewModel.DatesExists = viewModel.Dates.Count > 0;
			viewModel.NoSuspended = viewModel.Dates.Count == 0;
			return viewModel;
		}

		/// <summary>
		/// Process suspended instances data by month for the last 6 months.
		/// </summary>
		private void ProcessMonthlyData(SuspendedInstancesByMonthViewModel viewModel, SuspendedInstancesDataAccess dataAccess)
		{
			// The month boundaries are built in UTC. If now falls in month M, the offsets 0 to 5
			// give the first days of M through M-5, sorted from oldest to newest.
			var startOfCurrentMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);

			// Order by oldest start-of-month first so the dates trend from oldest -> newest.
			var monthStarts = Enumerable.Range(0, 6)
				.Select(offset => startOfCurrentMonth.AddMonths(-offset))
				.OrderBy(d => d)
				.ToList();

			// The tab index grows only for months that have data, so the oldest month with
			// suspended instances gets index 0 and becomes the active tab.
			var tabIndex = 0;

			foreach (var monthStart in monthStarts)
			{
				// The month end is computed by the shared DateTimes helper from the month's first
				// day.
				var monthEnd = Libraries.Common.Generic.DateTimes.EndOf(monthStart, Libraries.Common.Generic.DateTimes.Unit.Month);

				// The async query is waited on synchronously, so each month blocks the calling
				// thread until the query finishes or the configured timeout hits.
				var suspended = dataAccess.SelectSuspendedInstancsByCreationTimeAndEndTimeAsync(4, monthStart, monthEnd, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
				// Months with no rows are skipped, so the report can hold fewer than six entries.
				if (suspended == null || suspended.Count == 0) continue;

				var viewModelDate = CreateMonthDateViewModel(suspended, monthStart, monthEnd, tabIndex++);
				viewModel.Dates.Add(viewModelDate);
			}
		}

		/// <summary>
		/// Create a view model for a specific month's suspended instances data.
		/// </summary>
		private SuspendedInstancesDateViewModel CreateMonthDateViewModel(
			List<SuspendedInstance> suspended,
			DateTime monthStart,
			DateTime monthEnd,
			int tabIndex)
		{
			// The maximum values start as int.MinValue and null and are passed by reference, so
			// whatever ProcessApplicationData leaves in them is shown as the month's maximum.
			var maxSuspendedInstancesCount = int.MinValue;
			string maxSuspendedInstancesName = null;
			string maxSuspendedInstancesApplication = null;
			var applications = ProcessApplicationData(suspended, ref maxSuspendedInstancesCount, ref maxSuspendedInstancesName, ref maxSuspendedInstancesApplication);
			// The caller only passes non-empty lists, so First always finds the instance with the
			// earliest creation time.
			var oldest = suspended.OrderBy(s => s.CreationTime).First();

			// TabName joins year and month without zero padding, for example "Tab<year>3" for
			// March and "Tab<year>11" for November, while Title shows both ends as yyyy-MM-dd.
			return new SuspendedInstancesDateViewModel
			{
				Active = tabIndex == 0 ? "active" : string.Empty,
				TabName = $"Tab{monthStart.Year}{monthStart.Month}",
				Year = monthStart.Year,
				Month = monthStart.Month,
				Title = $"{monthStart:yyyy-MM-dd} - {monthEnd:yyyy-MM-dd}",
				Applications = applications,
				Total = suspended.Count,
				Oldest = oldest.CreationTime.ToIsoUtc(),
				OldestUTC = oldest.CreationTime.ToReadableUtc(),
				OldestApplication = oldest.Application,
				MaxSuspendedInstancesName = maxSuspendedInstancesName,
				MaxSuspendedInstancesApplication = maxSuspendedInstancesApplication,
				MaxSuspendedInstancesCount = maxSuspendedInstancesCount
			};
		}
	}
}
