using System.Diagnostics;
using System.Linq.Expressions;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Models;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Extensions;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.Process;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
	using Models = Gallerel.Libraries.Models;

	/// <summary>
	/// Every action here requires an authenticated caller through the Authorize attribute.
	/// ApiController binds complex parameters from the body and rejects invalid model state with a
	/// 400 before the action runs.
	/// </summary>
	[ApiController]
	[Authorize]
	public class ActionsController : BaseController
	{
		/// <summary>
		/// Holds the live BoomiService instances in Boomies; the lookups at the end of the class
		/// match its entries by Key against a configuration name, or by each service's account id.
		/// </summary>
		private BoomiStateHolder _boomiStateHolder;
		private readonly ILogger<ActionsController> _logger;
		/// <summary>
		/// CurrentValue is the settings model whose Boomies list carries per-account defaults plus
		/// per-process and per-certificate overrides; handlers read and change that object
		/// directly.
		/// </summary>
		private ISettingsService<SettingsModel> _settingsService;

		/// <summary>
		/// Settings, view rendering, HTTP context access and the HTTP client factory are passed on
		/// to the base controller as well as kept here.
		/// </summary>
		public ActionsController(IViewRenderService viewRenderService, BoomiStateHolder boomiStateHolder,
			ISettingsService<SettingsModel> settingsService, IHttpContextAccessor httpContextAccessor, ILogger<ActionsController> logger, IHttpClientFactory httpClientFactory) : base(settingsService, viewRenderService, httpContextAccessor, httpClientFactory)
		{
			// _viewRenderService and _httpContextAccessor are not declared in this class, so these
			// assignments set inherited fields.
			_viewRenderService = viewRenderService;
			_boomiStateHolder = boomiStateHolder;
			_settingsService = settingsService;
			_httpContextAccessor = httpContextAccessor;
			_logger = logger;
		}

		// GET: Actions
		[Route("api/actions")]
		[HttpGet]
		public Models.Generic.Api.Collection_Json.ApiCollection Get(string filter = "")
		{
			// Wraps whatever ActionsHelper.GetActions returns for the filter in a version 1.0.0
			// collection; with no query value the filter is the empty string.
			_logger.LogInformation("Get Actions " + filter);

			var collection = new Models.Generic.Api.Collection_Json.Collection
			{
				Version = "1.0.0",
				Items = []
			};

			// Each action becomes the Data of its own Item, so an empty result gives an empty
			// Items list rather than null.
			var actions = ActionsHelper.GetActions(filter);
			foreach (var action in actions)
			{
				var item = new Models.Generic.Api.Collection_Json.Item
				{
					Data = action
				};

				collection.Items.Add(item);
			}

			var apiAction = new Models.Generic.Api.Collection_Json.ApiCollection
			{
				Collection = collection
			};
			return apiAction;
		}

		[Route("api/startprocessschedule")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> StartProcessSchedule([FromBody] ActionPostRequest postRequest)
		{
			// Only resourceName and applicationName are used below; resourceName is the process
			// name for the lookup and the messages.
			RequestParametersFromBody(postRequest, out var resourceName, out var categoryName, out var applicationName);
			_logger.LogDebug("Start Process Schedule " + resourceName);

			// Starts as the success message and is replaced only on error paths, so finishing the
			// try without an exception reports success.
			var responseData = new Models.Generic.Api.Collection_Json.Error
			{
				Title = "Success",
				Message = "Boomi Process Schedule '" + resourceName + "' Resumed successfully"
			};

			try
			{
				// Both the atom name and the configuration name come from the same
				// applicationName; the configuration name selects the service whose cached atoms,
				// processes and schedules are searched.
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);

				// The result of this lookup is null when no configuration key matches, and the
				// next line then throws into the catch.
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				// This looks the atom up within the selected service's atoms. If no atom matches,
				// the Status access below throws and the request is reported as an error.
				var atom = boomiService.Atoms.FirstOrDefault(a => a.Name == atomName);

				// An atom whose Status does not compare equal to online ends the request before
				// any schedule call; this early return renders the error without passing through
				// the catch.
				if (!Strings.Compare(atom.Status, "online", true))
				{
					responseData = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = "Failed to Resume Boomi process schedule '" + resourceName + "'." + "The Atom is " + atom.Status
					};

					_logger.LogError("StartProcessSchedule error, Exception: Atom is not online");
					return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
				}

				var process = boomiService.GetProcess(resourceName, applicationName);

				// A missing process is turned into an exception so that it reaches the catch and
				// gets the standard error message with the exception text.
				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				// The cached status entry must match both the process id and this atom's id.
				var schedule = boomiService.ProcessScheduleStatuses.FirstOrDefault(pss => pss.ProcessId == process.Id && atom.Id == pss.AtomId);

				// An already enabled schedule returns success without calling the service, so a
				// repeated resume request issues no second call.
				if (schedule.Enabled)
				{
					responseData = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Success",
						Message = "Boomi process schedule is already Resumed"
					};

					_logger.LogDebug("StartProcessSchedule. Boomi process schedule " + resourceName + " is already Resumed");
					return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
				}

				// StartProcessAsync is waited on synchronously, and the Enabled value of the
				// schedule it returns is copied onto the status entry found above.
				var newSchedule = boomiService.StartProcessAsync(process.Id, atom.Id).GetAwaiter().GetResult();
				schedule.Enabled = newSchedule.Enabled;
			}
			catch (Exception ex)
			{
				// Any exception replaces the success message with one that carries the full
				// exception text, and the same _Execute template renders it.
				responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Failed to Resume Boomi Process Schedule '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("StartProcessSchedule error, Exception: " + ex.ToString());
			}

			// Reached after a successful resume or after the catch; the two early returns above
			// render their own messages.
			return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
		}

		[Route("api/stopprocessschedule")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> StopProcessSchedule([FromBody] ActionPostRequest postRequest)
		{
			RequestParametersFromBody(postRequest, out var resourceName, out var categoryName, out var applicationName);
			_logger.LogDebug("Stop Process Schedule " + resourceName);

			// Every exit path below, including the catch, assigns err before rendering it.
			Models.Generic.Api.Collection_Json.Error err = null;

			try
			{
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);

				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var atom = boomiService.Atoms.FirstOrDefault(a => a.Name == atomName);

				// Same online check as the resume action: a non-online atom ends the request with
				// the atom's status in the message.
				if (!Strings.Compare(atom.Status, "online", true))
				{
					err = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = "Failed to Stop Boomi process schedule '" + resourceName + "'." + " The Atom is " + atom.Status
					};

					_logger.LogError("StopProcessSchedule error, Exception: Atom is not online");
					return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
				}

				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				var schedule = boomiService.ProcessScheduleStatuses.FirstOrDefault(pss => pss.ProcessId == process.Id && atom.Id == pss.AtomId);

				// A schedule that is already disabled is reported as success, so stopping twice is
				// not an error.
				if (!schedule.Enabled)
				{
					err = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Success",
						Message = "Boomi process schedule is already Stopped"
					};

					_logger.LogDebug("StopProcessSchedule. Boomi process schedule " + resourceName + " is already Stopped");
					return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
				}

				// Mirrors the resume path: the Enabled value returned by StopProcessAsync is
				// copied onto the cached entry, and only then is the success message built.
				var newSchedule = boomiService.StopProcessAsync(process.Id, atom.Id).GetAwaiter().GetResult();
				schedule.Enabled = newSchedule.Enabled;

				err = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Success",
					Message = "Boomi process schedule '" + resourceName + "' Stopped successfully"
				};
			}
			catch (Exception ex)
			{
				err = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Failed to Stop Boomi process schedule '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("StopProcessSchedule error, Exception: " + ex.ToString());
			}

			return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
		}

		[Route("api/clearfailedruns")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> ClearFailedRuns([FromBody] ActionPostRequest postRequest)
		{
			_logger.LogDebug($"ClearFailedRuns started");

			// Clearing failed runs changes no remote data. It stores the current time as a clear
			// date on the process's settings entry, and the failed-execution views then hide
			// failures at or before that time.
			RequestParametersFromBody(postRequest, out var resourceName, out var _, out var applicationName);
			var response = new Models.Generic.Api.Collection_Json.Error
			{
				Title = "Success",
				Message = "The Failed Boomi Process Executions have been cleared."
			};

			try
			{
				var processName = resourceName;
				// The settings entry is keyed by atom name, process name and this folder path.
				// DetailsProcess and DetailsFailedExecutions match on the same three keys, so a
				// clear date recorded here is found there.
				var processFolderFullPath = ProcessFolderFullPath(applicationName);
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				// The account entry is matched by the service's account id; when none matches,
				// nothing is stored and the initial success response stands.
				var boomiConfiguration = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());

				if (boomiConfiguration != null)
				{
					// DateTimeOffset.Now keeps the local offset alongside the time, so the stored
					// clear date identifies an exact instant.
					var date = DateTimeOffset.Now;
					var specificProcess = boomiConfiguration.BoomiProcessSpecifics?.FirstOrDefault(bps => Strings.Compare(bps.AtomName, atomName, true) && Strings.Compare(bps.Name, processName, true) && Strings.Compare(bps.FolderFullPath, processFolderFullPath, true));

					// An existing entry keeps its thresholds; only its clear date is overwritten
					// and switched on.
					if (specificProcess != null)
					{
						specificProcess.ClearDateTime = date;
						specificProcess.EnableClearDateTime = true;
					}
					else
					{
						// A new entry is created just to hold the clear date. Its
						// EnableThresholdEvaluation is false, unlike entries created by
						// SaveProcessEvaluation, which set it to true.
						specificProcess = new BoomiProcessSpecific
						{
							AtomName = atomName,
							FolderFullPath = processFolderFullPath,
							Name = processName,
							ClearDateTime = date,
							EnableClearDateTime = true,
							EnableThresholdEvaluation = false
						};

						boomiConfiguration.AddProcessSpecific(specificProcess);
					}

					// The whole current settings object, including the change made in place above,
					// is written back through WriteToWithoutNotification.
					_settingsService.WriteToWithoutNotification(_settingsService.CurrentValue);
				}

				_logger.LogDebug($"ClearFailedRuns done, returning response to view");
			}
			catch (Exception ex)
			{
				_logger.LogError("ClearFailedRuns error, Exception: " + ex.ToString());

				response = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Failed to clear the  Boomi Failed Process Executions. Exception:" + ex.ToString()
				};
			}

			// Success and error both use the _Execute template; only the Title and Message differ.
			return await GenerateTemplateApiCollection("Shared/General/_Execute", response);
		}

		[Route("api/processreporting")]
		[HttpGet]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> ProcessReporting(string resourceName, string categoryName, string applicationName, int page)
		{
			// The category decides the scope in DetailsExecutionRecords: one atom's records for an
			// atom, or all of the service's records for an account.
			var response = await DetailsExecutionRecords(resourceName, categoryName, applicationName, page);

			return response;
		}

		[Route("api/excuteProcess")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> ExcuteProcess([FromBody] ActionPostRequest postRequest)
		{
			_logger.LogDebug($"ExcuteProcess started");

			// Follows the same order as the schedule actions: configuration name to service, atom
			// by name, online check, then process.
			RequestParametersFromBody(postRequest, out var resourceName, out var categoryName, out var applicationName);
			var status = new Models.Generic.Api.Collection_Json.Error
			{
				Title = "Success",
				Message = $"Boomi process '{resourceName}' Executed successfully"
			};

			try
			{
				var processName = resourceName;
				var processFolderFullPath = ProcessFolderFullPath(applicationName);
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);

				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var atom = boomiService.GetAtomByName(atomName);

				// A non-online atom ends the request with an error view before the process is
				// resolved.
				if (!Strings.Compare(atom.Status, "online", true))
				{
					status = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = $"Failed to Execute Boomi process '{resourceName}'. The Atom is {atom.Status}"
					};

					_logger.LogError($"ExcuteProcess error, Exception: Atom is not online");
					return await GenerateTemplateApiCollection("Shared/General/_Execute", status);
				}

				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				var res = await boomiService.ExecutionRecordsAsync(process.Id, atom.Id, null, null);
				var requestResponse = res;

				_logger.LogDebug($"ExcuteProcess Succedded");
			}
			catch (Exception ex)
			{
				_logger.LogError("ExcuteProcess error, Exception: " + ex.ToString());

				status = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Failed to execute the Boomi Process. Exception:" + ex.ToString()
				};
			}

			return await GenerateTemplateApiCollection("Shared/General/_Execute", status);
		}

		[Route("api/updateatomproperties")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> UpdateAtomProperties([FromBody] ActionPostRequest postRequest)
		{
			_logger.LogDebug($"RestartAtom started");

			// The category value is discarded; resourceName names the atom and applicationName
			// supplies the configuration.
			RequestParametersFromBody(postRequest, out var resourceName, out var _, out var applicationName);
			var propertieJson = postRequest.Data;
			var requestObject = Newtonsoft.Json.JsonConvert.DeserializeObject<AtomUpdate>(propertieJson);

			var response = new Models.Generic.Api.Collection_Json.Error
			{
				Title = "Success",
				Message = $"Boomi Atom '{resourceName}' properties updated successfully"
			};

			try
			{
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);

				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				// Here resourceName is itself the atom name and is used as is, whereas the process
				// actions derive the atom name from applicationName.
				var atom = boomiService.GetAtomByName(resourceName);

				// Any AtomId in the posted JSON is replaced by the id of the atom found by
				// resourceName, so the route's resource name decides which atom is updated.
				requestObject.AtomId = atom.Id;

				// UpdateAtomPropertiesAsync is waited on synchronously; a failure it raises lands
				// in the catch and replaces the success message.
				var res = boomiService.UpdateAtomPropertiesAsync(requestObject).GetAwaiter().GetResult();

				_logger.LogDebug($"Update atom properties Succedded");
			}
			catch (Exception ex)
			{
				_logger.LogError("UpdateAtomProperties error, Exception: " + ex.ToString());

				response = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Failed to update Atom properties. Exception:" + ex.ToString()
				};
			}
			return await GenerateTemplateApiCollection("Shared/General/_Execute", response);
		}

		[Route("api/getprocesslogview")]
		[HttpGet]
		public Models.Generic.Api.Collection_Json.ApiCollection GetProcessLogView(string resourceName, string categoryName, string applicationName, string executionId, string index)
		{
			_logger.LogDebug($"GetProcessLogView started");
			// The log request is keyed only by executionId at the ALL level; the application name
			// serves only to choose the service.
			var payload = new DownloadLogProcessRequest { ExecutionId = executionId, LogLevel = ProcessLogLevel.ALL };

			string logView = "";

			try
			{
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);

				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var atom = boomiService.GetAtomByName(resourceName);

				// Fetching the log takes two calls: the first returns a status holding a URL, and
				// the second reads the log text from that URL.
				var processLogRequestStatus = boomiService.GetDownloadLogProcessUrlAsync(payload).GetAwaiter().GetResult();
				logView = boomiService.GetLogProcess(processLogRequestStatus.URL);

				_logger.LogDebug($"GetProcessLogView Succedded");
			}
			catch (Exception ex)
			{
				// Failures are only logged; logView keeps its empty value and the response below
				// is still returned through Response_Ok.
				_logger.LogError("GetProcessLogView error, Exception: " + ex.ToString());
			}

			var collection = new Models.Generic.Api.Collection_Json.Collection
			{
				Items = []
			};
			// executionId and index are echoed back unchanged next to the log text in a single
			// Item.
			collection.Items.Add(new Models.Generic.Api.Collection_Json.Item
			{
				Data = new { logView, executionId, index }
			});

			return Response_Ok(collection);
		}

		/// <summary>
		/// Rerun all failed documents for a process execution by ExecutionId.
		/// </summary>
		/// <returns>Rerun response with success status</returns>
		[Route("api/rerunalldocuments")]
		[HttpPost]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> RerunAllDocuments([FromBody] ActionPostRequest postRequest)
		{
			try
			{
				// Only applicationName is read from the request fields; its configuration part
				// selects the service.
				RequestParametersFromBody(postRequest, out var _, out var _, out var applicationName);

				// For rerun-all operation, the postRequest.Data contains the executionId
				string executionId = postRequest.Data;

				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);

				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				// CancellationToken.None means the rerun is not cancelled if the caller
				// disconnects mid-request.
				RerunDocumentResponse rerunDocumentResponse = await boomiService.ReRunDocumentIdsAsync(executionId, CancellationToken.None);

				// Wrap response in Collection JSON format
				var collection = new Models.Generic.Api.Collection_Json.Collection
				{
					Items =
					[
						new Models.Generic.Api.Collection_Json.Item
						{
							Data = new { rerunDocumentResponse }
						}
					]
				};

				return Response_Ok(collection);
			}
			catch (Exception ex)
			{
				// Unlike most handlers here, failures are not rendered through a template. The
				// exception is logged with its stack, and the client gets an internal-server-error
				// collection that carries only ex.Message.
				_logger.LogError(ex, "Encountered error while trying to re-run failed documents.");

				// Use internal server error to return exception details to the client
				return Response_InternalServerError("500", "Exception", ex.Message, null);
			}
		}

		[Route("api/edit")]
		[HttpGet]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> Edit(string resourceName, string categoryName, string applicationName)
		{
			// Dispatches on categoryName using the two-argument Strings.Compare, while Details
			// passes true as a third argument for its category checks.
			if (Strings.Compare(categoryName, CategoryTypes.BOOMIPROCESS.Name))
			{
				var response = await EditThresholdEvaluation(resourceName, categoryName, applicationName);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMIATOM.Name))
			{
				var response = await EditAtomProperties(resourceName, categoryName, applicationName);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMI_DEPLOYED_CERTIFICATE.Name))
			{
				var response = await EditCertificateThreshold(resourceName, categoryName, applicationName);
				return response;
			}
			else
			{
				// An unrecognised category throws out of the action instead of rendering an error
				// view.
				throw new NotImplementedException("");
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> EditAtomProperties(string resourceName, string categoryName, string applicationName)
		{
			_logger.LogDebug($"Edit Atom {resourceName}");

			try
			{
				var atomName = resourceName;

				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var atom = boomiService.GetAtomByName(atomName);

				// The numeric atom settings are converted to strings for the edit template;
				// PurgeImmediate is passed through as it is.
				var viewModel = new AtomEditViewModel
				{
					AtomName = atomName,
					PurgeHistoryDays = atom.PurgeHistoryDays.ToString(),
					PurgeImmediate = atom.PurgeImmediate,
					ForceRestartTime = atom.ForceRestartTime.ToString()
				};

				return await GenerateTemplateApiCollection("_templates/Atom/Edit", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Edit page for Boomi Atom '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("EditAtomProperties error, Exception: " + ex.ToString());
				// A missing configuration or atom shows up as an exception here and is rendered
				// with the atom name in the message.
				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> EditThresholdEvaluation(string resourceName, string categoryName, string applicationName)
		{
			BoomiService boomiService;
			Atom selectedAtom;
			string processFolderFullPath;

			try
			{
				// Fills the threshold form in one of two modes: an existing per-process entry
				// fills it in edit mode, otherwise the account defaults fill it in new mode.
				var viewModel = new ProcessEditViewModel
				{
					Name = resourceName
				};

				processFolderFullPath = ProcessFolderFullPath(applicationName);
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);
				boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var process = boomiService.GetProcess(resourceName, applicationName);
				selectedAtom = boomiService.GetAtomByName(atomName);

				// A null result sends the form into new mode below; a non-null result is the
				// configuration that is searched for the per-process entry.
				var boomiConfiguration = SettingsServiceHelper.GetBoomiConfigurationForSpecificProcess(_settingsService, resourceName, selectedAtom, processFolderFullPath);

				viewModel.Atom = selectedAtom;
				// A missing process throws here, after the atom and settings lookups have run, and
				// the catch renders the error template.
				viewModel.Process = process ?? throw new Exception("The selected process did not match any existing process");
				viewModel.FolderFullPath = processFolderFullPath;
				viewModel.Environment = boomiService.GetEnvironmentByAtom(selectedAtom);

				if (boomiConfiguration == null)
				{
					// The account matched by account id supplies the default thresholds, trend
					// evaluation and retry settings. IsNew is set true only when such an account
					// exists; otherwise the form keeps the view model's own defaults.
					var boomi = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());

					if (boomi != null)
					{
						viewModel.IsNew = true;
						viewModel.ErrorTimeSpan = boomi.ErrorTimeSpan;
						viewModel.WarningTimeSpan = boomi.WarningTimeSpan;
						viewModel.EnabledTrendErrorEvaluation = boomi.EnabledTrendErrorEvaluation;
						viewModel.NumberOfRetries = boomi.NumberOfRetries;
						viewModel.TotalTimeForRetrying = boomi.TotalTimeForRetrying;
					}
				}
				else
				{
					//edit
					var specificProcess = boomiConfiguration.BoomiProcessSpecifics.FirstOrDefault(bps => Strings.Compare(bps.AtomName, selectedAtom.Name, true) && Strings.Compare(bps.Name, resourceName) && Strings.Compare(bps.FolderFullPath, processFolderFullPath));

					if (specificProcess != null)
					{
						viewModel.IsNew = false;
						viewModel.ErrorTimeSpan = specificProcess.ErrorTimeSpan;
						viewModel.WarningTimeSpan = specificProcess.WarningTimeSpan;
						viewModel.EnableClearDateTime = specificProcess.EnableClearDateTime;
						// Reading .Value requires the matched entry to carry a clear date.
						// ClearFailedRuns always sets one; a null here ends in the catch and the
						// error view.
						viewModel.ClearDateTimeFormatted = ViewsHelper.FormattedDateTimeOffset(specificProcess.ClearDateTime.Value);
						viewModel.ClearDateTime = specificProcess.ClearDateTime.Value;
						viewModel.EnabledTrendErrorEvaluation = specificProcess.EnabledTrendErrorEvaluation;
						viewModel.NumberOfRetries = specificProcess.NumberOfRetries;
						viewModel.TotalTimeForRetrying = specificProcess.TotalTimeForRetrying;
					}
				}

				return await GenerateTemplateApiCollection("_templates/Process/Edit", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Edit Threshold for Boomi InProcess'" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("InProcessEditThreshold error, Exception: " + ex.ToString());
				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		[Route("api/details")]
		[HttpGet]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> Details(string resourceName, string categoryName, string applicationName, int page)
		{
			// Atoms and molecules share DetailsAtom; an unmatched category throws
			// NotImplementedException out of the action with the resource name in the message.
			if (Strings.Compare(categoryName, CategoryTypes.BOOMIPROCESS.Name, true))
			{
				var response = await DetailsProcess(resourceName, categoryName, applicationName, page);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMIATOM.Name, true) ||
					Strings.Compare(categoryName, CategoryTypes.BOOMIATOM_MOLECULE.Name, true))
			{
				var response = await DetailsAtom(resourceName, applicationName);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMI_ENVIRONMENT.Name, true))
			{
				var response = await DetailsEnvironment(resourceName, categoryName, applicationName);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMIPROCESSFAILEDEXECUTION.Name, true))
			{
				var response = await DetailsFailedExecutions(resourceName, categoryName, applicationName, page);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMI_Account.Name, true))
			{
				var response = await BoomiIntegrationDetails(resourceName, categoryName, applicationName);
				return response;
			}
			else if (Strings.Compare(categoryName, CategoryTypes.BOOMI_DEPLOYED_CERTIFICATE.Name, true))
			{
				var response = await DetailsCertificate(resourceName, categoryName, applicationName);
				return response;
			}
			else
			{
				throw new NotImplementedException($"There is no details page that matches the resources name {resourceName}");
			}
		}

		[Route("api/ClusterStatus")]
		[HttpGet]
		public async Task<Models.Generic.Api.Collection_Json.ApiCollection> ClusterStatus(string resourceName, string categoryName, string applicationName, int page)
		{
			// Page numbers below one are treated as the first page.
			if (page <= 0)
			{
				page = 1;
			}

			try
			{
				var atomName = resourceName;
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationpack, out var integrationpackInstance);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				// When no configuration matches, this raises ArgumentNullException with the
				// parameter name BoomiService, and the catch turns it into the error view.
				ArgumentNullException.ThrowIfNull(boomiService, nameof(BoomiService));

				// The molecule is searched by name, with the atom type given as the text
				// Enum.GetName returns for AtomType.Molecule.
				var selectedMolecule = boomiService.GetAtomByName(name: resourceName, atomType: Enum.GetName(typeof(AtomType), AtomType.Molecule));

				if (selectedMolecule == null)
				{
					var err = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = "The selected Molecule did not match any existing Molecule '" + resourceName + "'."
					};

					return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
				}

				// Node status comes from a separate lookup by molecule id; a null result is
				// reported as an error rather than as an empty node list.
				var clusterSwitch = boomiService.GetMoleculeClusterNodeStatusById(selectedMolecule.Id);

				if (clusterSwitch == null)
				{
					var err = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = "The selected Molecule did not match any existing Molecule Cluster '" + resourceName + "'."
					};

					return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
				}

				// Nodes are cut into pages of 25. The status is lower-cased before matching, so
				// Online maps to badge-success and is displayed as ONLINE; any status outside the
				// four listed gets an empty class.
				var viewModel = new MoleculeClusterDetailsViewModel
				{
					MoleculeId = selectedMolecule?.Id ?? Guid.Empty,
					MoleculeName = selectedMolecule?.Name,
					HostName = selectedMolecule?.HostName,
					MoleculeClusterNodes = clusterSwitch.Node.ToPaginatedList(page, out var total, 25),
					StatusBadgeClass = (selectedMolecule.Status.ToLower()) switch
					{
						"online" => "badge-success",
						"offline" => "badge-danger",
						"warning" => "badge-warning",
						"unknown" => "badge-primary",
						_ => ""
					},
					Status = selectedMolecule.Status?.ToUpper(),
					Pagination = new Models.Generic.Mustache.ViewModels.PaginationViewModel(total, page, Constants.numberOfItems)
				};

				// GeneratePages fills in the page links once the pagination model has been built
				// from the total.
				PageViewModelExtensions.GeneratePages(viewModel.Pagination);

				return await GenerateTemplateApiCollection("_templates/Molecule/ClusterStatus", viewModel);
			}
			catch (Exception ex)
			{
				var err = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Cluster Instance '" + resourceName + "'. Exception: " + ex.ToString()
				};

				// The log label differs from the method name, so search for BoomiInstanceDetails
				// to find these entries.
				_logger.LogError("BoomiInstanceDetails error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsEnvironment(string resourceName, string categoryName, string applicationName)
		{
			_logger.LogDebug($"Details Environment {resourceName}");

			try
			{
				var environmentname = resourceName;
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);
				// The chosen service must have this configuration name as its key and also contain
				// an environment with this name. With no such service, boomiService is null and
				// the initializer below throws into the catch.
				var boomiService = GetBoomiServiceByEnvironmentName(environmentname, configurationName);

				// The environment and its atoms are both looked up by name on the same service;
				// the settings service goes along for the template.
				var viewModel = new EnvironmentDetailsViewModel
				{
					Environment = boomiService.GetEnvironmentByName(environmentname),
					Atoms = boomiService.GetAtomsByEnvironement(environmentname),
					SettingsService = _settingsService
				};

				return await GenerateTemplateApiCollection("_templates/Environment/details", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi Environment '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("DetailsEnvironment error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsProcess(string resourceName, string categoryName, string applicationName, int page)
		{
			_logger.LogDebug($"Details Process {resourceName}");

			// Page numbers below one are treated as the first page.
			if (page <= 0)
			{
				page = 1;
			}

			try
			{
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var viewModel = new ProcessDetailsViewModel();

				var atom = boomiService.GetAtomByName(atomName);
				var processFolderFullPath = ProcessFolderFullPath(applicationName);
				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				// The status entry is matched on process id and atom id, the same list that the
				// resume and stop actions update.
				var scheduleStatus = boomiService.ProcessScheduleStatuses.FirstOrDefault(pss => pss.ProcessId == process.Id && atom.Id == pss.AtomId);
				var scheduleStatusEnabled = scheduleStatus.Enabled;

				var executionRecords = SourceHelper.AllExcutionRecordsForProcess(process, boomiService.ExecutionRecords, atom, processFolderFullPath);

				viewModel.Atom = atom;
				viewModel.Environment = boomiService.GetEnvironmentByAtom(viewModel.Atom);
				viewModel.FolderFullPath = processFolderFullPath;
				viewModel.Process = process;
				// The schedule itself comes from GetProcessSchedule, while ScheduleStatus is the
				// Enabled flag from the cached status list.
				viewModel.Schedule = boomiService.GetProcessSchedule(process.Id, atom.Id);
				viewModel.ScheduleStatus = scheduleStatusEnabled;

				// In-process records are filtered by process id alone, while the failed records
				// below are also restricted to this atom.
				viewModel.InProcessExecutionsViewModel.ExecutionRecords = boomiService.InProcessExecutionRecords.Where(fer => fer.ProcessId == viewModel.Process.Id).ToList();
				viewModel.InProcessExecutionsViewModel.SettingsService = _settingsService;

				viewModel.FailedExecutionsViewModel.SettingsService = _settingsService;
				viewModel.SettingsService = _settingsService;

				// The failed list depends on the settings entry. With a clear date enabled, only
				// later failures count; with no account, no entry, or the clear date off, every
				// failure of this process on this atom is listed.
				var boomiAccount = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());

				if (boomiAccount != null)
				{
					var specificProcessSettings = boomiAccount.BoomiProcessSpecifics?.FirstOrDefault(bps => Strings.Compare(bps.AtomName, atomName, true) && Strings.Compare(bps.Name, resourceName, true) && Strings.Compare(bps.FolderFullPath, processFolderFullPath, true));

					if (specificProcessSettings != null)
					{
						if (specificProcessSettings.EnableClearDateTime)
						{
							viewModel.FailedExecutionsViewModel.ClearDateTime = specificProcessSettings.ClearDateTime;
							// With a clear date enabled, only failures strictly after it are
							// shown. Only failures on this atom are included.
							viewModel.FailedExecutionsViewModel.ExecutionRecords = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == viewModel.Process.Id && Strings.Compare(fer.AtomName, atomName, true) && fer.ExecutionTime > specificProcessSettings.ClearDateTime)
																					  .ToList();
						}
						else
						{
							viewModel.FailedExecutionsViewModel.ExecutionRecords = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == viewModel.Process.Id && Strings.Compare(fer.AtomName, atomName, true)).ToList();
						}
					}
					else
					{
						viewModel.FailedExecutionsViewModel.ExecutionRecords = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == viewModel.Process.Id && Strings.Compare(fer.AtomName, atomName, true)).ToList();
					}
				}
				else
				{
					viewModel.FailedExecutionsViewModel.ExecutionRecords = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == viewModel.Process.Id && Strings.Compare(fer.AtomName, atomName, true)).ToList();
				}

				// Sorting newest first before paging puts the latest failures on page one.
				viewModel.FailedExecutionsViewModel.ExecutionRecords = viewModel.FailedExecutionsViewModel.ExecutionRecords.OrderByDescending(e => e.ExecutionTime).ToList();

				int total;
				// The page holds 25 records; total receives the count that ToPaginatedList
				// reports, which feeds the pagination model on the next line.
				viewModel.FailedExecutionsViewModel.ExecutionRecords = viewModel.FailedExecutionsViewModel.ExecutionRecords.ToPaginatedList(page, out total, 25);
				viewModel.FailedExecutionsViewModel.Pagination = new Models.Generic.Mustache.ViewModels.PaginationViewModel(total, page, Constants.numberOfItems);
				PageViewModelExtensions.GeneratePages(viewModel.FailedExecutionsViewModel.Pagination);

				return await GenerateTemplateApiCollection("_templates/Process/details", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi Process '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("DetailsProcess error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsCertificate(string resourceName, string categoryName, string applicationName)
		{
			_logger.LogDebug($"Details Certificate {resourceName}");

			try
			{
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				// A configuration name with no service is reported as its own message rather than
				// as a null dereference.
				if (boomiService == null)
				{
					throw new Exception($"Could not find Boomi Service for configuration '{configurationName}'");
				}

				// Filter certificates by both resourceName and environmentName
				var certificates = boomiService.Certificates
					.Where(c => c.CertificateName == resourceName && c.EnvironmentName == environmentName)
					.ToList();

				// The same certificate can appear once per container it is deployed to, so several
				// entries may match; they are reduced to a distinct container list below.
				if (!certificates.Any())
				{
					throw new Exception($"Certificate '{resourceName}' not found in environment '{environmentName}'");
				}

				// Take the first one (should be the same certificate in the same environment)
				var certificate = certificates.First();

				// Get environment information
				var environment = boomiService.Environments.FirstOrDefault(e => e.Id.ToString() == certificate.EnvironmentId);

				if (!certificates.Any())
				{
					throw new Exception($"Certificate '{resourceName}' not found in environment '{environmentName}'");
				}

				// Get thresholds from BoomiCertificateSpecific if available
				var boomiConfig = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => Strings.Compare(b.AccountId, boomiService.GetAccountId(), true));
				// Thresholds fall back in three steps: 60 and 30 days when there is no account
				// entry or the account value is null, the account's values otherwise, and non-null
				// certificate-specific values over both. For example, account values of 45 and 20
				// with a specific ErrorDays of 10 and no WarningDays give 45 and 10.
				var warningDays = boomiConfig?.CertificateWarningDays ?? 60;
				var errorDays = boomiConfig?.CertificateErrorDays ?? 30;
				// Stays empty unless a certificate-specific entry supplies a description.
				var description = string.Empty;

				var certificateSpecific = boomiConfig?.BoomiCertificateSpecifics?.FirstOrDefault(cs => Strings.Compare(cs.Name, resourceName, true) && Strings.Compare(cs.EnvironmentName, environmentName, true));

				if (certificateSpecific != null)
				{
					warningDays = certificateSpecific.WarningDays ?? warningDays;
					errorDays = certificateSpecific.ErrorDays ?? errorDays;
					description = certificateSpecific.Description ?? string.Empty;
				}

				// Build the view model for certificate details
				var viewModel = new CertificateDetailsViewModel
				{
					CertificateName = certificate.CertificateName,
					CertificateId = certificate.CertificateId,
					CertificateType = certificate.CertificateType,
					ExpirationDate = certificate.ExpirationDate,
					DaysUntilExpiration = (int)(certificate.ExpirationDate - DateTimeOffset.UtcNow).TotalDays,
					Location = certificate.Location,
					Environment = environment,
					DeployedContainers = certificates.Select(c => c.ContainerName).Distinct().ToList(),
					WarningDays = warningDays,
					ErrorDays = errorDays,
					Description = description
				};

				// DaysUntilExpiration casts TotalDays to int, which truncates toward zero: 2.9
				// days left shows 2, and a certificate that expired half a day ago shows 0, not
				// -1.
				return await GenerateTemplateApiCollection("_templates/Certificate/Details", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = $"Could not get Details for Certificate '{resourceName}'. (Exception: {ex.ToString()}"
				};

				_logger.LogError("DetailsCertificate error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> EditCertificateThreshold(string resourceName, string categoryName, string applicationName)
		{
			_logger.LogDebug($"Edit Certificate Threshold {resourceName}");

			try
			{
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				if (boomiService == null)
				{
					throw new Exception($"Could not find Boomi Service for configuration '{configurationName}'");
				}

				// Filter certificates by both resourceName and environmentName
				var certificates = boomiService.Certificates
					.Where(c => Strings.Compare(c.CertificateName, resourceName, true) && Strings.Compare(c.EnvironmentName, environmentName, true))
					.ToList();

				// Here names and environments are matched with the true flag of Strings.Compare,
				// where DetailsCertificate uses the == operator.
				if (!certificates.Any())
				{
					throw new Exception($"Certificate '{resourceName}' not found in environment '{environmentName}'");
				}

				// Take the first one (should be the same certificate in the same environment)
				var certificate = certificates.First();

				// Get environment information
				var environment = boomiService.Environments.FirstOrDefault(e => Strings.Compare(e.Id.ToString(), certificate.EnvironmentId, true));

				// Unlike the details view, a certificate whose environment id matches no known
				// environment stops the edit form.
				if (environment == null)
				{
					throw new Exception($"Environment '{environmentName}' not found for certificate '{resourceName}'");
				}

				// Get current threshold settings
				var boomiConfig = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => Strings.Compare(b.AccountId, boomiService.GetAccountId(), true));
				var warningDays = boomiConfig?.CertificateWarningDays ?? 60;
				var errorDays = boomiConfig?.CertificateErrorDays ?? 30;
				var description = string.Empty;
				// Stays true until a certificate-specific entry is found. SaveCertificateThreshold
				// later reads an IsNew flag from the posted data to choose between adding and
				// updating.
				var isNew = true;

				var certificateSpecific = boomiConfig?.BoomiCertificateSpecifics?.FirstOrDefault(cs => Strings.Compare(cs.Name, resourceName, true) && Strings.Compare(cs.EnvironmentName, environmentName, true));

				if (certificateSpecific != null)
				{
					warningDays = certificateSpecific.WarningDays ?? warningDays;
					errorDays = certificateSpecific.ErrorDays ?? errorDays;
					description = certificateSpecific.Description ?? string.Empty;
					isNew = false;
				}

				// Build the view model for certificate edit
				var viewModel = new CertificateEditViewModel
				{
					CertificateName = certificate.CertificateName,
					CertificateId = certificate.CertificateId,
					CertificateType = certificate.CertificateType,
					ExpirationDate = certificate.ExpirationDate,
					Environment = environment,
					DeployedContainers = certificates.Select(c => c.ContainerName).Distinct().ToList(),
					WarningDays = warningDays,
					ErrorDays = errorDays,
					Description = description,
					IsNew = isNew
				};

				return await GenerateTemplateApiCollection("_templates/Certificate/Edit", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = $"Could not edit Certificate threshold for '{resourceName}'. (Exception: {ex.ToString()}"
				};

				_logger.LogError("EditCertificateThreshold error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsAtom(string resourceName, string applicationName)
		{
			_logger.LogDebug($"Details Atom {resourceName}");

			try
			{
				var atomName = resourceName;
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				// The atom found by name feeds the environment lookup; a failure in either lookup
				// is rendered as the error view.
				var viewModel = new AtomDetailsViewModel
				{
					Atom = boomiService.GetAtomByName(atomName)
				};

				viewModel.Environment = boomiService.GetEnvironmentByAtom(viewModel.Atom);
				viewModel.SettingsService = _settingsService;

				return await GenerateTemplateApiCollection("_templates/Atom/details", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi Atom '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("DetailsAtom error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsFailedExecutions(string resourceName, string categoryName, string applicationName, int page)
		{
			// Page numbers below one are treated as the first page.
			if (page <= 0)
			{
				page = 1;
			}

			try
			{
				var processFolderFullPath = ProcessFolderFullPath(applicationName);
				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var _, out var _, out var _);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);
				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				// Starts empty, and every branch below replaces it with a filtered list.
				var executionsRecordsFailed = new List<ExecutionRecord>();

				var boomiAccount = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());
				// Remains null unless the settings entry has its clear date enabled, and is then
				// handed to the view model with the filtered list.
				DateTimeOffset? clearDateTime = null;

				if (boomiAccount != null)
				{
					var specificProcessSettings = boomiAccount.BoomiProcessSpecifics?.FirstOrDefault(bps => Strings.Compare(bps.AtomName, atomName, true) && Strings.Compare(bps.Name, resourceName, true) && Strings.Compare(bps.FolderFullPath, processFolderFullPath, true));

					if (specificProcessSettings != null)
					{
						if (specificProcessSettings.EnableClearDateTime)
						{
							clearDateTime = specificProcessSettings.ClearDateTime;

							// Like DetailsProcess, this filter also restricts by atom name. The
							// clear date is strict, so a failure at exactly the clear instant
							// stays hidden.
							executionsRecordsFailed = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == process.Id
														&& Strings.Compare(fer.AtomName, atomName, true)
														&& (fer.ExecutionTime > specificProcessSettings.ClearDateTime))
																						  .ToList();
						}
						else
						{
							executionsRecordsFailed = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == process.Id
													   && Strings.Compare(fer.AtomName, atomName, true))
																						  .ToList();
						}
					}
					else
					{
						executionsRecordsFailed = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == process.Id
												   && Strings.Compare(fer.AtomName, atomName, true))
																						  .ToList();
					}
				}
				else
				{
					executionsRecordsFailed = boomiService.FailedExecutionRecords.Where(fer => fer.ProcessId == process.Id
												   && Strings.Compare(fer.AtomName, atomName, true))
																						  .ToList();
				}

				// The list is paged in the order FailedExecutionRecords holds it, without the
				// newest-first sort that DetailsProcess applies; pages hold 25 records.
				var viewModel = new ExecutionsRecordsDetailsViewModel
				{
					ExecutionRecords = executionsRecordsFailed.ToPaginatedList(page, out var total, 25),
					Pagination = new Models.Generic.Mustache.ViewModels.PaginationViewModel(total, page, Constants.numberOfItems),
					SettingsService = _settingsService,
					ClearDateTime = clearDateTime
				};

				PageViewModelExtensions.GeneratePages(viewModel.Pagination);

				return await GenerateTemplateApiCollection("Shared/ProcessReporting/FailedExecutions_Pagination", viewModel);
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi FailedExecutions '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("DetailsFailedExecutions error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> DetailsExecutionRecords(string resourceName, string categoryName, string applicationName, int page)
		{
			try
			{
				// Stays null for any category other than atom or account, and the else branch
				// below then throws into the catch.
				BoomiService boomiService = null;
				var atomId = Guid.Empty;

				if (Strings.Compare(categoryName, CategoryTypes.BOOMIATOM.Name, true))
				{
					var atomName = resourceName;
					ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);
					boomiService = GetBoomiServiceByConfigurationName(configurationName);
					var atom = boomiService.GetAtomByName(atomName);
					atomId = atom.Id;
				}
				else if (Strings.Compare(categoryName, CategoryTypes.BOOMI_Account.Name, true))
				{
					var accountId = resourceName;
					// SingleOrDefault throws when two services report the same account id, and the
					// catch reports that as an error view.
					boomiService = _boomiStateHolder.Boomies.Values.SingleOrDefault(b => Strings.Compare(b.GetAccountId(), accountId, true));
				}

				if (page <= 0)
				{
					page = 1;
				}

				var viewModels = new List<ExecutionsRecordsDetailsViewModel>();

				if (boomiService != null)
				{
					var executions = new List<ExecutionRecord>();
					// For an account, every cached execution record of the service is listed; the
					// atom category narrows this to records carrying that atom's id.
					executions = boomiService.ExecutionRecords;

					if (Strings.Compare(categoryName, CategoryTypes.BOOMIATOM.Name, true))
					{
						executions = boomiService.ExecutionRecords.Where(exe => exe.AtomId == atomId).ToList();
					}

					// Newest first, so page one holds the latest executions.
					executions = executions.OrderByDescending(e => e.ExecutionTime).ToList();
					var account = new Account();

					// A service without account data gets an empty Account, so the template always
					// receives an object.
					if (boomiService.account != null)
					{
						account = boomiService.account;
					}

					var viewModel = new ExecutionsRecordsDetailsViewModel
					{
						AccountInfo = account,
						ExecutionRecords = executions.ToPaginatedList(page, out var total, 25),
						Pagination = new Models.Generic.Mustache.ViewModels.PaginationViewModel(total, page, Constants.numberOfItems),
						SettingsService = _settingsService
					};

					PageViewModelExtensions.GeneratePages(viewModel.Pagination);
					viewModel.ViewModalTitle = "Process report for " + resourceName;

					return await GenerateTemplateApiCollection("Shared/ProcessReporting/_ExecutionRecords_Pagination", viewModel);
				}
				else
				{
					throw new Exception("Boomi instance should not be null, acound id did not matches with any of the Boomi instances");
				}
			}
			catch (Exception ex)
			{
				var responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi ExecutionRecords/Reporting '" + resourceName + "'. (Exception: " + ex.ToString()
				};

				_logger.LogError("DetailsInProcessExecutions error, Exception: " + ex.ToString());

				return await GenerateTemplateApiCollection("Shared/General/_Execute", responseData);
			}
		}

		private async Task<Models.Generic.Api.Collection_Json.ApiCollection> BoomiIntegrationDetails(string resourceName, string categoryName, string applicationName)
		{
			Models.Generic.Api.Collection_Json.Error err = null;

			try
			{
				var accountId = resourceName;
				var boomiService = _boomiStateHolder.Boomies.Values.FirstOrDefault(b => Strings.Compare(b.GetAccountId(), accountId, true));
				// The settings entry is matched with SingleOrDefault, so duplicate account ids in
				// settings throw and are reported through the catch.
				var boomiConfiguration = _settingsService.CurrentValue.Boomies.SingleOrDefault(b => Strings.Compare(b.AccountId, accountId, true));

				// Both the live service and the settings entry are required; either missing gives
				// the error message below.
				if (boomiService != null && boomiConfiguration != null)
				{
					// UseTokenAuthentication is converted to its string form for the template, and
					// the environments come from the live service.
					var viewModel = new BoomiIntegrationViewModel
					{
						DisplayName = boomiConfiguration.Name,
						AccountId = boomiConfiguration.AccountId,
						UserName = boomiConfiguration.Username,
						UseTokenAuthentication = boomiConfiguration.UseTokenAuthentication.ToString(),
						Environments = boomiService.Environments,
						SettingsService = _settingsService
					};

					return await GenerateTemplateApiCollection("_templates/Account/Details", viewModel);
				}
				else
				{
					err = new Models.Generic.Api.Collection_Json.Error
					{
						Title = "Error",
						Message = "Could not get Details for Boomi Instance '" + resourceName + "'. Account Id did not match any Boomi instances or Configuration"
					};

					_logger.LogError("BoomiInstanceDetails error, Exception: Account Id did not match any Boomi instances or Configuration");
				}
			}
			catch (Exception ex)
			{
				err = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Error",
					Message = "Could not get Details for Boomi Instance '" + resourceName + "'. Exception: " + ex.ToString()
				};

				_logger.LogError("BoomiInstanceDetails error, Exception: " + ex.ToString());
			}

			// Reached only on the error paths, since a successful lookup returns from inside the
			// if; err is set on both of those paths.
			return await GenerateTemplateApiCollection("Shared/General/_Execute", err);
		}

		[Route("api/saveprocessevaluation")]
		[HttpPost]
		public Models.Generic.Api.Collection_Json.ApiCollection SaveProcessEvaluation([FromBody] ActionPostRequest postRequest)
		{
			// Declared outside the try so the catch can name the process in its logged message.
			string resourceName = "";
			Models.Generic.Api.Collection_Json.Error responseData = null;

			try
			{
				RequestParametersFromBody(postRequest, out resourceName, out var _, out var applicationName);
				var jsonData = postRequest.Data;
				var processFolderFullPath = ProcessFolderFullPath(applicationName);

				// A null or empty body is rejected before any lookup.
				if (string.IsNullOrEmpty(jsonData))
				{
					throw new Exception("data object should not be null");
				}

				var atomName = ActionsHelper.GetRealAtomName(applicationName);
				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				var process = boomiService.GetProcess(resourceName, applicationName);

				if (process == null)
				{
					throw new Exception("The selected process did not match any existing process");
				}

				// The posted form is read into ProcessEditViewModel, the same type
				// EditThresholdEvaluation fills, so IsNew and the threshold fields arrive under
				// the same names.
				var viewModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessEditViewModel>(jsonData, new Newtonsoft.Json.JsonSerializerSettings()
				{
					NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore, // Ignorerar null-värden
					DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTimeOffset // Säkerställer DateTimeOffset-hantering
				});

				// The atom is found among the service's cached atoms by the name derived from
				// applicationName.
				var selectedAtom = boomiService.Atoms.FirstOrDefault(a => Strings.Compare(a.Name, atomName, true));

				var boomiConfiguration = SettingsServiceHelper.GetBoomiConfigurationForSpecificProcess(_settingsService, resourceName, selectedAtom, processFolderFullPath);

				//new
				if (viewModel.IsNew && boomiConfiguration == null)
				{
					// A new entry is added only when the form says new and no configuration
					// already holds one. An existing entry is updated even if IsNew is set, and
					// IsNew false with no entry fails in the edit branch and returns a 500.
					var boomi = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());

					// New entries switch threshold evaluation on and copy every threshold,
					// clear-date and retry field from the form.
					var specificProcess = new BoomiProcessSpecific
					{
						Name = resourceName,
						AtomName = atomName,
						FolderFullPath = processFolderFullPath,
						EnableThresholdEvaluation = true,
						ErrorTimeSpan = viewModel.ErrorTimeSpan,
						WarningTimeSpan = viewModel.WarningTimeSpan,
						EnableClearDateTime = viewModel.EnableClearDateTime,
						ClearDateTime = viewModel.ClearDateTime,
						EnabledTrendErrorEvaluation = viewModel.EnabledTrendErrorEvaluation,
						NumberOfRetries = viewModel.NumberOfRetries,
						TotalTimeForRetrying = viewModel.TotalTimeForRetrying
					};

					boomi.AddProcessSpecific(specificProcess);
				}
				else //edit
				{
					// The matched entry is changed in place, and its EnableThresholdEvaluation
					// keeps its stored value.
					var specificProcess = boomiConfiguration.BoomiProcessSpecifics.FirstOrDefault(bps => Strings.Compare(bps.AtomName, selectedAtom.Name, true) && Strings.Compare(bps.Name, resourceName) && Strings.Compare(bps.FolderFullPath, processFolderFullPath));

					specificProcess.WarningTimeSpan = viewModel.WarningTimeSpan;
					specificProcess.ErrorTimeSpan = viewModel.ErrorTimeSpan;
					specificProcess.ClearDateTime = viewModel.ClearDateTime;
					specificProcess.EnableClearDateTime = viewModel.EnableClearDateTime;
					specificProcess.EnabledTrendErrorEvaluation = viewModel.EnabledTrendErrorEvaluation;
					specificProcess.NumberOfRetries = viewModel.NumberOfRetries;
					specificProcess.TotalTimeForRetrying = viewModel.TotalTimeForRetrying;
				}

				responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Success",
					Message = $"InProcess Execution Threshold saved Successfully"
				};
			}
			catch (Exception ex)
			{
				var errorMessage = "Could not save InProcess Execution Threshold for '" + resourceName + "'. (Exception: " + ex.ToString();

				_logger.LogError("SaveProcessEvaluation error, Exception: " + errorMessage);

				// Errors return an internal-server-error collection with ex.Message instead of a
				// rendered template; the fuller text with the stack goes only to the log.
				return Response_InternalServerError("500", "Exception", ex.Message);
			}

			// Only a successful change reaches SaveConfigurationToSettings, which receives the
			// success message; the settings object has already been changed in place.
			return SaveConfigurationToSettings(responseData);
		}

		[Route("api/SaveCertificateThreshold")]
		[HttpPost]
		public Models.Generic.Api.Collection_Json.ApiCollection SaveCertificateThreshold([FromBody] ActionPostRequest postRequest)
		{
			string resourceName = "";
			Models.Generic.Api.Collection_Json.Error responseData = null;

			try
			{
				RequestParametersFromBody(postRequest, out resourceName, out var _, out var applicationName);
				var jsonData = postRequest.Data;

				if (string.IsNullOrEmpty(jsonData))
				{
					throw new Exception("data object should not be null");
				}

				ActionsHelper.SplitApplicationName(applicationName, out var configurationName, out var environmentName, out var integrationPack, out var integrationPackInstance);
				var boomiService = GetBoomiServiceByConfigurationName(configurationName);

				// Parse the JSON data
				var thresholdData = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveCertificateThresholdRequest>(jsonData);

				// A body that deserializes to null is rejected before any settings are touched.
				if (thresholdData == null)
				{
					throw new Exception("Failed to deserialize threshold data");
				}

				// Extract values
				var warningDays = thresholdData.WarningDays;
				var errorDays = thresholdData.ErrorDays;
				var description = thresholdData.Description ?? string.Empty;
				// isNew comes from the posted data, not from a lookup. When it is true, a new
				// entry is added through AddCertificateSpecific without searching for an existing
				// one.
				var isNew = thresholdData.IsNew;

				// The account entry is matched by equality on the service's account id, and a
				// missing entry stops the save.
				var boomiConfig = _settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == boomiService.GetAccountId());

				if (boomiConfig == null)
				{
					throw new Exception("Boomi configuration not found");
				}

				if (isNew)
				{
					// Create new BoomiCertificateSpecific
					var certificateSpecific = new BoomiCertificateSpecific
					{
						Name = resourceName,
						EnvironmentName = environmentName,
						WarningDays = warningDays,
						ErrorDays = errorDays,
						Description = description
					};

					boomiConfig.AddCertificateSpecific(certificateSpecific);
				}
				else
				{
					// Update existing BoomiCertificateSpecific with matching name and environment
					var certificateSpecific = boomiConfig.BoomiCertificateSpecifics?.FirstOrDefault(cs => Strings.Compare(cs.Name, resourceName, true) && Strings.Compare(cs.EnvironmentName, environmentName, true));

					// An update needs an entry that matches both name and environment; if none is
					// found, the save fails with a 500.
					if (certificateSpecific != null)
					{
						certificateSpecific.WarningDays = warningDays;
						certificateSpecific.ErrorDays = errorDays;
						certificateSpecific.Description = description;
					}
					else
					{
						throw new Exception("Certificate-specific settings not found");
					}
				}

				responseData = new Models.Generic.Api.Collection_Json.Error
				{
					Title = "Success",
					Message = "Certificate threshold saved successfully"
				};
			}
			catch (Exception ex)
			{
				var errorMessage = "Could not save certificate threshold for '" + resourceName + "'. (Exception: " + ex.ToString();
				_logger.LogError("SaveCertificateThreshold error, Exception: " + errorMessage);
				// As in SaveProcessEvaluation, the client receives ex.Message in a 500 collection,
				// while the log receives the full text.
				return Response_InternalServerError("500", "Exception", ex.Message);
			}

			return SaveConfigurationToSettings(responseData);
		}

		private string ProcessFolderFullPath(string applicationName)
		{
			try
			{
				string processFolderFullPath = string.Empty;
				// The path segments after the first three form the folder path. For
				// Conf/Env/Atom/Sales/Orders the result is Sales/Orders; with three or fewer
				// segments it is empty.
				var folderList = applicationName.Split("/");

				if (folderList.Count() > 3)
				{
					processFolderFullPath = string.Join("/", folderList.Skip(3));
				}

				return processFolderFullPath;
			}
			catch (Exception)
			{
				// A failure such as a null applicationName is logged and rethrown, so the calling
				// handler's catch reports it.
				_logger.LogError("ProcessFolderFullPath. Failed to get process folder full path");
				throw;
			}
		}

		private BoomiService GetBoomiServiceByConfigurationName(string configurationName)
		{
			// With no matching key, FirstOrDefault yields a default KeyValuePair whose Value is
			// null, so callers get null rather than an exception.
			var boomi = _boomiStateHolder.Boomies.FirstOrDefault(b => Strings.Compare(b.Key, configurationName, true)).Value;
			return boomi;
		}

		private BoomiService GetBoomiServiceByEnvironmentName(string environmentName, string configurationName)
		{
			// The configuration-name check sits inside the environment Any. An entry therefore
			// matches only if its key matches and it has an environment with this name, so a
			// service with no environments never matches.
			var boomi = _boomiStateHolder.Boomies.FirstOrDefault(b => b.Value.Environments.Any(e => Strings.Compare(e.Name, environmentName, true) && Strings.Compare(b.Key, configurationName, true))).Value;
			return boomi;
		}

		private List<Atom> GetAtoms()
		{
			var atoms = new List<Atom>();

			// Gathers the atoms of every service in the state holder into one list, in the order
			// Boomies enumerates them.
			foreach (var boomi in _boomiStateHolder.Boomies.Select(b => b.Value))
			{
				atoms.AddRange(boomi.Atoms);
			}
			return atoms;
		}
	}
}
