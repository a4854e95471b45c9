/*
 * Serves the agent's web API for source, actions and configuration. GetActions picks the offered
 * actions from a category name. Each action method hands RunAction a lambda: RunAction checks the
 * caller, URL-decodes the three names, checks the category and finds the active CRM instance by
 * name. The lambda then reads the agent's database through the data-access classes and shapes the
 * rows with WorkflowHelper or AuditHelper. SaveConfiguration writes the settings file, updates the
 * shared settings, reloads the source manager and asks the request coordinator to run, then
 * answers with the configuration read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Contracts;
using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Helpers;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.ViewModels;
using Gallerel.MonitoringAgent.DynamicsCRM.WorkerItems;
using Newtonsoft.Json;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.DynamicsCRM
{
    /// <summary>
    /// The agent's web API. Source is built from the instances the request work items keep up to
    /// date; the actions read the history and the users those work items stored in the agent's
    /// database; the configuration routes read and write the settings file.
    /// </summary>
    public class ServiceApi : MonitoringAgentServiceApiBase, IDynamicsCRMContract
    {
        /// <summary>
        /// Rows per page for the on-screen history and inactive-user actions; the exports ask for
        /// int.MaxValue rows on page 1 instead.
        /// </summary>
        private const int PageSize = 25;

        /// <summary>
        /// GetActions and RunAction both match against these names case-insensitively, and the
        /// history methods treat every name except Processing step as a workflow.
        /// </summary>
        private static readonly string[] WorkflowCategories = { "Workflow", "Dialog", "Business Rule", "Action", "Business Process Flow", "Processing step" };

        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Kept so SaveConfiguration can ask the coordinator to run straight after the source
        /// manager reloads.
        /// </summary>
        private readonly RequestCoordinatorWorkerItem _requestCoordinatorWorkerItem;
        /// <summary>
        /// Not readonly because it is passed by ref to the helpers and to
        /// Core.UpdateServiceSettingsFromModel, and C# allows that for a readonly field only inside
        /// a constructor.
        /// </summary>
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// The source manager and coordinator are stored as references to the caller's objects, so
        /// the instance lists and the coordinator are shared with the rest of the agent.
        /// </summary>
        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings, ref RequestCoordinatorWorkerItem requestCoordinatorWorkerItem)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            _sourceManager = sourceManager;
            // The cast throws InvalidCastException when the settings are some other
            // IServiceSettings implementation.
            _settings = (ExtendedServiceSettings)settings;
            _requestCoordinatorWorkerItem = requestCoordinatorWorkerItem;
        }

        #region Actions

        /// <summary>
        /// The filter is a category name; an empty or unknown filter gives an empty list.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            // The three names every action takes; RunAction decodes them and resolves
            // applicationName to an instance.
            var fields = new List<Field>
            {
                new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" },
                new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" },
                new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" }
            };
            // Paged actions add a page number, which the handlers raise to at least 1.
            var pageFields = fields.Concat(new[] { new Field { Name = "page", FieldType = FieldType.Int, Description = "Page to show" } }).ToList();
            // Export actions add the CSV delimiter, which falls back to a comma when empty.
            var exportFields = fields.Concat(new[] { new Field { Name = "delimiter", FieldType = FieldType.String, Description = "Delimiter between the fields of the CSV file" } }).ToList();

            var actions = new List<Action>();
            // Workflow categories are checked before Audit, and both checks ignore case, so
            // "workflow" gets the history actions.
            if (WorkflowCategories.Any(c => Strings.Compare(filter, c, true)))
            {
                actions.Add(new Action { ActionId = Guid.Parse("5C0E7A31-9B2D-4E86-A1F4-3D6B8C2E9A10"), Name = "WorkflowHistory", DisplayName = "History", Description = "Shows the runs of the workflow or processing step", Method = "GET", Fields = pageFields });
                actions.Add(new Action { ActionId = Guid.Parse("A7F3C915-2E4B-4D08-9C61-B5E2D7A38F42"), Name = "ExportWorkflowHistory", DisplayName = "Export history", Description = "Downloads the runs of the workflow or processing step as a CSV file", Method = "GET", Fields = exportFields });
            }
            else if (Strings.Compare(filter, "Audit", true))
            {
                actions.Add(new Action { ActionId = Guid.Parse("3E9B6D24-7F1A-4C53-8B0E-C4A9F2D16E73"), Name = "InactiveUsers", DisplayName = "Inactive users", Description = "Shows the licensed users and their last login", Method = "GET", Fields = pageFields });
                actions.Add(new Action { ActionId = Guid.Parse("D18C4F57-6A3E-4B92-A7D0-E2F5B8C41A95"), Name = "ExportInactiveUsers", DisplayName = "Export inactive users", Description = "Downloads the licensed users and their last login as a CSV file", Method = "GET", Fields = exportFields });
                // UserLogins takes no page field: its rows come from a single seven-day query with
                // no paging.
                actions.Add(new Action { ActionId = Guid.Parse("8B2A5E60-C3D7-4F19-9E84-1A6C3F7D2B08"), Name = "UserLogins", DisplayName = "User logins", Description = "Shows the logins of the last seven days", Method = "GET", Fields = fields });
            }

            return actions;
        }

        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            // The list is built on each call and answered with an ETag.
            return Response_Ok_WithEtag(CreateCollection_MultipleOk(GetActions(filter)));
        }

        public ApiCollection WorkflowHistory(string resourceName, string categoryName, string applicationName, int page)
        {
            return RunAction("show the history", ref resourceName, ref categoryName, ref applicationName, WorkflowCategories, crm =>
            {
                // Page 0 or a negative page is shown as page 1.
                page = Math.Max(page, 1);
                // The cutoff is now minus the instance's HistoryTimeSpan: at 10:00 UTC with a
                // 2-hour span it is 08:00 UTC. The select and the count below get the same cutoff,
                // so the page links match the rows.
                var completedOn = DateTimeOffset.UtcNow.Subtract(crm.WorkflowOptions.HistoryTimeSpan);
                var history = new WorkflowHistoryDataAccess(_settings.MonitorAgentConnectionString);
                var data = new RowsViewModel<WorkflowHistoryRowViewModel> { Name = resourceName, ApplicationName = crm.Name };
                long count;

                // Processing steps are looked up by their step id; every other category in
                // WorkflowCategories goes down the workflow branch.
                if (Strings.Compare(categoryName, "Processing step", true))
                {
                    var step = FindProcessingStep(crm, resourceName);
                    // The History property is filled first because ConvertHistoryToGrid reads the
                    // rows from the step it is given.
                    step.History = history.SelectHistoryByProcessingStepId(crm.DynamicsInstance, step.ProcessingStepId, PageSize, page, completedOn);
                    count = history.CountHistoryByProcessingStepId(crm.DynamicsInstance, step.ProcessingStepId, completedOn);
                    data.Rows = WorkflowHelper.ConvertHistoryToGrid(step, ref _settings, resourceName, crm);
                }
                else
                {
                    var workflow = FindWorkflow(crm, resourceName);
                    // History is keyed by the active workflow id; a workflow without one falls
                    // back to its own WorkflowId, and the count uses the same id.
                    var activeWorkflowId = workflow.ActiveWorkflowId ?? workflow.WorkflowId;
                    workflow.History = history.SelectHistoryByActiveWorkflowId(crm.DynamicsInstance, activeWorkflowId, PageSize, page, completedOn);
                    count = history.CountHistoryByActiveWorkflowId(crm.DynamicsInstance, activeWorkflowId, completedOn);
                    data.Rows = WorkflowHelper.ConvertHistoryToGrid(workflow, ref _settings, resourceName, crm);
                }

                // Built from the total count, not from the rows on this page, so the links cover
                // the whole history within the cutoff.
                data.Pagination = new PaginationViewModel(count, page, PageSize);
                data.Pagination.GeneratePages();
                // The single item carries the view model, and the embedded WorkflowHistory
                // template renders it.
                return new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate("WorkflowHistory") };
            });
        }

        public ApiCollection ExportWorkflowHistory(string resourceName, string categoryName, string applicationName, string delimiter)
        {
            return RunAction("export the history", ref resourceName, ref categoryName, ref applicationName, WorkflowCategories, crm =>
            {
                var completedOn = DateTimeOffset.UtcNow.Subtract(crm.WorkflowOptions.HistoryTimeSpan);
                var history = new WorkflowHistoryDataAccess(_settings.MonitorAgentConnectionString);
                Libraries.Models.Generic.File.Transfer transfer;

                if (Strings.Compare(categoryName, "Processing step", true))
                {
                    var step = FindProcessingStep(crm, resourceName);
                    // int.MaxValue rows on page 1 asks for the whole history within the cutoff in
                    // one query.
                    step.History = history.SelectHistoryByProcessingStepId(crm.DynamicsInstance, step.ProcessingStepId, int.MaxValue, 1, completedOn);
                    transfer = WorkflowHelper.ConvertHistoryToCSV(step, ref _settings, resourceName, crm, Delimiter(delimiter));
                }
                else
                {
                    var workflow = FindWorkflow(crm, resourceName);
                    workflow.History = history.SelectHistoryByActiveWorkflowId(crm.DynamicsInstance, workflow.ActiveWorkflowId ?? workflow.WorkflowId, int.MaxValue, 1, completedOn);
                    transfer = WorkflowHelper.ConvertHistoryToCSV(workflow, ref _settings, resourceName, crm, Delimiter(delimiter));
                }

                // No template: the item data is the CSV file transfer itself.
                return new Collection { Items = new List<Item> { new Item { Data = transfer } } };
            });
        }

        public ApiCollection InactiveUsers(string resourceName, string categoryName, string applicationName, int page)
        {
            return RunAction("show the inactive users", ref resourceName, ref categoryName, ref applicationName, new[] { "Audit" }, crm =>
            {
                page = Math.Max(page, 1);
                var data = new RowsViewModel<UserInactiveRowViewModel> { Name = resourceName, ApplicationName = crm.Name };
                // AuditHelper computes the rows and the pagination together and returns the
                // pagination through the out parameter.
                data.Rows = AuditHelper.ConvertInactiveToGrid(ref _settings, crm, out var pagination, page, PageSize);
                data.Pagination = pagination;
                return new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate("InactiveUsers") };
            });
        }

        public ApiCollection ExportInactiveUsers(string resourceName, string categoryName, string applicationName, string delimiter)
        {
            return RunAction("export the inactive users", ref resourceName, ref categoryName, ref applicationName, new[] { "Audit" }, crm =>
                new Collection { Items = new List<Item> { new Item { Data = AuditHelper.ConvertInactiveToCSV(ref _settings, crm, Delimiter(delimiter)) } } });
        }

        public ApiCollection UserLogins(string resourceName, string categoryName, string applicationName)
        {
            return RunAction("show the user logins", ref resourceName, ref categoryName, ref applicationName, new[] { "Audit" }, crm =>
            {
                // Logins come straight from the stored system users of this instance, not through
                // a paged query.
                var logins = new SystemUsersDataAccess(_settings.MonitorAgentConnectionString).Select_ActionLast7Days(crm.DynamicsInstance);
                var data = new RowsViewModel<UserLoginRowViewModel> { Name = resourceName, ApplicationName = crm.Name, Rows = AuditHelper.ConvertToGrid(ref _settings, logins) };
                return new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate("UserLogins") };
            });
        }

        /// <summary>
        /// Checks the key and the category, finds the instance by the application name, and
        /// answers an action's failure with the Exception template.
        /// </summary>
        private ApiCollection RunAction(string what, ref string resourceName, ref string categoryName, ref string applicationName, string[] categories, Func<DynamicsCRMObject, Collection> action)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            // Decoded in place: because these are ref parameters, the lambdas in the calling
            // methods capture the same variables and see the decoded names.
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
            // Copied to a local because a lambda cannot capture a ref parameter; applicationName
            // is copied below for the same reason.
            var category = categoryName;

            // Checked before the try, so a wrong category gives 400 Bad Request instead of the
            // Exception template.
            if (!categories.Any(c => Strings.Compare(category, c, true)))
            {
                return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' has no action to {what}");
            }

            try
            {
                var application = applicationName;
                // The first instance whose name matches, ignoring case; when none matches, the
                // exception is answered by the catch below.
                var crm = _sourceManager.ActiveDynamicsCRMObjects.FirstOrDefault(c => Strings.Compare(c.Name, application, true))
                          ?? throw new Exception($"There is no Dynamics CRM instance named '{applicationName}'");
                // DynamicsInstance is set by the coordinator once the instance's database record
                // is found or added; until then the error it stored is shown, or a not-read-yet
                // message when there is none.
                if (crm.DynamicsInstance == null)
                {
                    throw new Exception(crm.Error ?? $"The Dynamics CRM instance '{applicationName}' has not been read yet");
                }

                return Response_Ok(action(crm));
            }
            catch (Exception ex)
            {
                // Failures are answered with 200 OK and the Exception template rather than an
                // error status, and the message names both the action and the resource.
                var error = new Error { Title = "Action failed", Message = $"Failed to {what} of '{resourceName}'. Error: {ex.Message}" };
                LogError(error.Message, ex);
                return Response_Ok(new Collection { Items = new List<Item> { new Item { Data = error } }, Template = GetTemplate("Exception") });
            }
        }

        /// <summary>
        /// Reads every workflow of the instance and lets GetUniqueFlow pick the named one; a null
        /// result throws, and RunAction turns that into the Exception template.
        /// </summary>
        private DbWorkflow FindWorkflow(DynamicsCRMObject crm, string resourceName)
        {
            return WorkflowHelper.GetUniqueFlow(resourceName, new WorkflowDataAccess(_settings.MonitorAgentConnectionString).SelectAll(crm.DynamicsInstance))
                   ?? throw new Exception($"There is no workflow named '{resourceName}'");
        }

        private DbProcessingStep FindProcessingStep(DynamicsCRMObject crm, string resourceName)
        {
            // GetUniqueStep gets the instance's workflows along with its processing steps.
            return WorkflowHelper.GetUniqueStep(resourceName, new ProcessingStepDataAccess(_settings.MonitorAgentConnectionString).SelectAll(crm.DynamicsInstance),
                                                new WorkflowDataAccess(_settings.MonitorAgentConnectionString).SelectAll(crm.DynamicsInstance))
                   ?? throw new Exception($"There is no processing step named '{resourceName}'");
        }

        private static string Delimiter(string delimiter)
        {
            // Null or empty gives a comma; any other value is URL-decoded, so %09 becomes a tab.
            return string.IsNullOrEmpty(delimiter) ? "," : UrlEncodedToString(delimiter);
        }

        internal static string UrlEncodedToString(string encodedString)
        {
            // Null becomes an empty string; false tells Flurl not to turn + into a space, so a +
            // sign stays as it is.
            return encodedString == null ? string.Empty : Flurl.Url.Decode(encodedString, false);
        }

        private static Template GetTemplate(string name)
        {
            // Templates are embedded resources of this assembly, looked up by the name built from
            // the template name.
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.DynamicsCRM.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        #endregion

        #region Source

        public override Source Source()
        {
            if (!IsAuthenticated()) { return Source_Unauthorized(); }

            try
            {
                // Unlike the actions, a failure here is logged and rethrown rather than answered
                // with a response.
                return Source_Ok_WithEtag(_sourceManager.GetSource());
            }
            catch (Exception ex)
            {
                LogError("Problem to get Source", ex);
                throw;
            }
        }

        #endregion

        #region Configuration

        public override ApiCollection Configuration()
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            try
            {
                // The file's model is brought to the latest settings version before it is sent;
                // protected strings go out encrypted, and the schema goes along with the settings.
                var settingsModel = Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());
                var configuration = new RemoteConfiguration
                {
                    Settings = SettingsToJson(settingsModel, Formatting.None, ProtectedStringConverterSettings.Encrypt),
                    Schema = RemoteConfigJsonHelper.GetSchema()
                };
                return Response_Ok_WithEtag(CreateCollection_SingleOk(configuration));
            }
            catch (Exception ex)
            {
                LogError("There is a problem to fetch the Configuration", ex);
                return Response_InternalServerError("500", "Error", "There is a problem to fetch the Configuration. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the settings file, hands the instances to the source manager and lets the
        /// coordinator start, stop or update their work items at once.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            try
            {
                // The posted JSON is upgraded before it is written, so the file holds the upgraded
                // model.
                var settingsModel = Core.RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(settings));
                WriteToSettingsFileJson(settingsModel);

                // The shared settings object is updated first, then the source manager reloads,
                // and only then is the coordinator asked to run, so it works from the new instance
                // lists.
                Core.UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                _sourceManager.Reload();
                _requestCoordinatorWorkerItem.RunNow();

                // Answers by reading the file back, so the caller sees what was stored, encrypted
                // as in Configuration.
                return Configuration();
            }
            catch (Exception ex)
            {
                LogError("There is a problem to save the configuration", ex);
                return Response_InternalServerError("500", "Error while saving settings", ex.Message);
            }
        }

        public override ApiCollection ExportConfiguration()
        {
            // The base class does the export and import for this settings model type.
            return ExportConfiguration<RemoteConfigurationSettingsModel>();
        }

        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<RemoteConfigurationSettingsModel>(settings);
        }

        #endregion
    }
}
