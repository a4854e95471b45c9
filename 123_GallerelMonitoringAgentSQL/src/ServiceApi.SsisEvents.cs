/*
 * These ServiceApi members serve SSIS and SQL Agent monitoring pages: a paged execution overview
 * and paged event messages for one SSIS execution, a paged SQL job history, and an action that
 * clears an SSIS project's alarm. The read endpoints follow one path. They validate the arguments,
 * load SettingsModel from the settings JSON, pick a connection, ask SqlSourceHelper for a total
 * count and one page of rows, then map the rows into anonymous view models. Those models are
 * wrapped with a PaginationViewModel into a single-item collection. The clear action works the
 * other way, writing a timestamp back into the settings file and the in-memory _settings.
 */
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using ConnectionModel = Gallerel.MonitoringAgent.SQL.Models.Settings.Connection;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        public ApiCollection GetSSISEventOverView(string resourceName, string categoryName, string applicationName, string data)
        {
            // A non-null result is an error collection built by ValidateArgsAndConnection, and it
            // is returned unchanged before any parsing or SQL work.
            var collection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (collection != null)
            {
                return collection;
            }

            // The page size is fixed here. The client only picks which page, so with 23 rows, page
            // 3 holds rows 21–23.
            var pageSize = 10;

            // data must be a JSON array whose first element is an object with executionId, index
            // and page. An empty array or malformed JSON throws here, outside the try block.
            var jArray = Newtonsoft.Json.Linq.JArray.Parse(data);
            dynamic dResourceFilter = Newtonsoft.Json.Linq.JObject.Parse(jArray[0].ToString());
            // The dynamic conversions turn the JSON tokens into long and int. index is not used
            // for the query and is only echoed back in the view model.
            long executionId = dResourceFilter.executionId;
            int index = dResourceFilter.index;
            int page = dResourceFilter.page;

            object vm = null;

            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var sqlHelper = new SqlSourceHelper(ref _settings);

                // applicationName is matched against connection names in settings, not against the
                // resource name.
                ConnectionModel connection = GetConnection(applicationName, settingsModel);

                // The count query sizes the pagination, and the page query below uses the same
                // executionId, page and pageSize.
                int totalCount = sqlHelper.SSISPackageExecutionOverviewCount(connection, executionId);

                PaginationViewModel pagination = new PaginationViewModel(totalCount, page, pageSize);

                pagination.GeneratePages();

                var list = sqlHelper.SSISPackageExecutionOverview(connection, executionId, page, pageSize);

                // ExecutionDuration is read as milliseconds. The template's FailureMessage and
                // SourceName keys carry the package name and executable name here.
                var vmList = list.Select(x => new
                {
                    x.StatusIcon,
                    ExecutionTimeText = TimeSpan.FromMilliseconds(x.ExecutionDuration).ToReadableString(),
                    FailureMessage = x.PackageName,
                    SourceName = x.ExecutableName,
                    x.ExecutionPath
                }).ToList();

                // The anonymous object's property names become the keys the Mustache template
                // reads, so renaming one breaks the rendered page.
                vm = new
                {
                    index = index,
                    vmList,
                    page = page,
                    pagination = pagination
                };
            }
            catch
            {
                throw;
            }

            var mustacheCollection = CreateCollection_SingleOk(vm);

            return Response_Ok(mustacheCollection);
        }

        /// <summary>
        /// This mirrors GetSSISEventOverView, but it queries event messages instead of executable
        /// overview rows.
        /// </summary>
        public ApiCollection GetSSISEventMessages(string resourceName, string categoryName, string applicationName, string data)
        {
            var collection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (collection != null)
            {
                return collection;
            }

            var pageSize = 10;

            var jArray = Newtonsoft.Json.Linq.JArray.Parse(data);
            dynamic dResourceFilter = Newtonsoft.Json.Linq.JObject.Parse(jArray[0].ToString());
            long executionId = dResourceFilter.executionId;
            int index = dResourceFilter.index;
            int page = dResourceFilter.page;

            object vm = null;

            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var sqlHelper = new SqlSourceHelper(ref _settings);

                ConnectionModel connection = GetConnection(applicationName, settingsModel);

                int totalCount = sqlHelper.SSISPackageEventMessagesCount(connection, executionId);

                PaginationViewModel pagination = new PaginationViewModel(totalCount, page, pageSize);

                pagination.GeneratePages();

                var list = sqlHelper.SSISPackageEventMessages(connection, executionId, page, pageSize);

                // Each message yields two time strings from MessageTime, one formatted directly
                // and one through its DateTime property, both using the configured CultureInfo.
                var vmList = list.Select(x => new
                {
                    x.StatusIcon,
                    MessageTypeText = x.MessageTypeText,
                    LocalMessageTimeText = x.MessageTime.ToFormattedDateTime(settingsModel.CultureInfo),
                    UTCTimeText = x.MessageTime.DateTime.ToFormattedDateTime(settingsModel.CultureInfo),
                    FailureMessage = x.Message,
                    SourceName = x.MessageSourceName,
                    TaskName = x.SubcomponentName,
                    x.ExecutionPath,
                }).ToList();

                vm = new
                {
                    index = index,
                    vmList,
                    page = page,
                    pagination = pagination
                };
            }
            catch
            {
                throw;
            }

            var mustacheCollection = CreateCollection_SingleOk(vm);

            return Response_Ok(mustacheCollection);
        }

        /// <summary>
        /// This is a linear search that returns the first connection whose Name equals serverName
        /// exactly (ordinal, case-sensitive ==). With duplicate names, later entries are never
        /// reached.
        /// </summary>
        static ConnectionModel GetConnection(string serverName, SettingsModel settingsModel)
        {
            ConnectionModel connection = null;

            foreach (var item in settingsModel.Connections)
            {
                if (item.Name == serverName)
                {
                    connection = item;
                    break;
                }
            }

            // An unknown name becomes a plain Exception, and the calling endpoints let it
            // propagate rather than turning it into an error response.
            if (connection == null)
            {
                throw new Exception(String.Format("Could not find the server name: {0}", serverName));
            }

            return connection;
        }

        /// <summary>
        /// Unlike the read endpoints, this action skips ValidateArgsAndConnection and relies on its
        /// own catch block to turn any failure into a 500 response.
        /// </summary>
        public ApiCollection SSISProjectLog_Clear(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                ApiCollection result;

                // The three names are passed by ref, so the rewritten values from
                // StandardUrlEncoded are the ones used below.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // resourceName is expected as "folder/project". For example, "Finance/Loader"
                // gives folder Finance and project Loader, and any further segments are ignored. A
                // name with no slash makes items[1] throw, which lands in the catch.
                var items = resourceName.Split('/');

                var folderName = items[0];
                var projectName = items[1];

                var collection = new Collection();
                collection.Items = new List<Item>();

                // The timestamp comes from DateTime.Now, the local clock, despite the variable's
                // name.
                DateTime uTCDateTime = DateTime.Now;

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                // First throws when no connection has this name, and that failure is reported
                // through the catch.
                var ssis = settingsModel.Connections.First(l => l.Name == applicationName).SSIS;

                SSISProject projectToClear = ssis.SSISProjects.FirstOrDefault(l => l.ProjectName == projectName && l.FolderName == folderName);

                // If the project is not yet listed in settings, an enabled entry is created so the
                // clear timestamp has somewhere to persist.
                if (projectToClear == null)
                {
                    projectToClear = new SSISProject()
                    {
                        Enabled = true,
                        FolderName = folderName,
                        ProjectName = projectName
                    };
                    ssis.SSISProjects.Add(projectToClear);
                }

                // The "O" round-trip format stores the timestamp as an ISO 8601 string that can be
                // parsed back exactly.
                projectToClear.ClearDateTime = String.Format("{0:O}", uTCDateTime);

                // The in-memory _settings is refreshed from the model before the file is written,
                // so the running service and the saved file agree.
                UpdateServiceSettingsFromModel(ref this._settings, settingsModel);

                WriteToSettingsFileJson(settingsModel);

                // Note the placeholder order: {1} is the resource name and {0} is the formatted
                // clear time.
                var model = new Item()
                {
                    Data = new Error()
                    {
                        Title = "Clearing SSIS Project Status",
                        Message = string.Format("SSIS Project '{1}' will no longer show failure runs older than {0}", uTCDateTime.ToFormattedDateTime(settingsModel.CultureInfo), resourceName)
                    }
                };

                collection.Items.Add(model);

                collection.Template = GetTemplate("Execute");

                result = Response_Ok(collection);

                return result;
            }
            catch (Exception ex)
            {
                // Here the failure is logged through LogError and returned as a 500 carrying the
                // original exception message.
                var actionResult = new ExecutedActionMessage();
                actionResult.Message = String.Format("Failed to clear SSIS Project alarm '{0}'.\r\n{1}", resourceName, ex.Message);
                actionResult.StatusOk = false;

                LogError(actionResult.Message, ex);

                return Response_InternalServerError("500", "Exception", actionResult.Message);
            }
        }
     
        /// <summary>
        /// Retrieves history for a specific SQL Job named in resourceName.
        /// Requires configuration of Applications to work. 
        /// </summary>
        /// <param name="resourceName">Requires a Name on a SQL Job in category SQL Jobs or SQL Jobs - Specific.</param>
        /// <param name="categoryName">A valid category that represent SQL Server Custom Properties</param>
        /// <param name="applicationName">The name of the Application the SQL Job belongs to</param>
        /// <param name="page">The page of history to show</param>
        /// <returns>A valid Gallerel Collection+JSON document.</returns>
        public ApiCollection ViewSqlJobHistory(
         string resourceName,
         string categoryName,
         string applicationName,
         int page = 1)
        {
            // This returns early with the validation error collection when the arguments or
            // connection check fail.
            var validateArgs = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validateArgs != null)
            {
                return validateArgs;
            }

	        // Job history uses a larger page size than the SSIS event pages.
	        var pageSize = 25;

	        try
	        {
				SettingsModel settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
				var helper = new SqlSourceHelper(ref this._settings);

				// -1 means no application in settings matches applicationName.
				int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);
				ConnectionModel connectionModel = null;

				foreach (ConnectionModel item in settingsModel.Connections)
				{
					// Because this check sits inside the loop, it only fires when at least one
					// connection exists. With an empty Connections list the method instead reaches
					// the "Job not found" response.
					if (tempApplicationId == -1)
					{
						return Response_InternalServerError("500", "Application Id not defined.", $"The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");
					}

					// For "SQL Jobs" a connection qualifies when its job settings belong to the
					// application. For "SQL Jobs - Specific" it must list a specific job with this
					// exact name and application id. The first match wins.
					if (categoryName == "SQL Jobs" && item.Job.ApplicationId == tempApplicationId)
					{
						connectionModel = item;
						break;
					}

					if (categoryName == "SQL Jobs - Specific")
					{
						if (item.Job.SpecificJobs != null && item.Job.SpecificJobs.Count > 0)
						{
							var jobExist = item.Job.SpecificJobs.FirstOrDefault(sj => sj.JobName == resourceName && sj.ApplicationId == tempApplicationId);
							if (jobExist != null)
							{
								connectionModel = item;
								break;
							}
						}
					}              
				}

		        // Page 0 is treated as the first page. Other values, including negative ones, pass
		        // through unchanged.
		        if (page == 0)
		        {
			        page++;
		        }

				// A null connectionModel means no connection matched the category and application,
				// which leads to the "Job not found" response below.
				if (connectionModel != null)
				{
					var totalCount = helper.JobHistoryCount(resourceName, connectionModel);
					var list = helper.JobHistory(resourceName, connectionModel, page, pageSize);

					var vmList = new List<object>();

					foreach (var item in list)
					{
						string icon = string.Empty;
						string text = string.Empty;

						// RunStatus is an int compared against the enum values. Each known status
						// picks a Font Awesome icon class and label.
						switch (item.RunStatus)
						{
							case (int)RunStatusEnum.Failed:
								icon = "fa-window-close text-danger";
								text = "Failed";
								break;

							case (int)RunStatusEnum.Succeeded:
								icon = "fa-check text-success";
								text = "Succeeded";
								break;

							case (int)RunStatusEnum.Retry:
								icon = "fa-refresh text-warning";
								text = "Retry";
								break;

							case (int)RunStatusEnum.Canceled:
								icon = "fa-ban text-danger";
								text = "Canceled";
								break;

							case (int)RunStatusEnum.Overrun:
								icon = "fa-turtle text-danger";
								text = "Overrun";
								break;

							// InProgress and any unrecognised status value share the hourglass
							// icon and the "In Progress" label.
							case (int)RunStatusEnum.InProgress:
							default:
								icon = "fa-hourglass-half text-info";
								text = "In Progress";
								break;
						}

						// RunDate keeps a sortable timestamp with milliseconds and offset, while
						// ColumnRunDate is the culture-formatted text for display.
						vmList.Add(new
						{
							StatusIcon = icon,
							StatusText = text,
							RunDate = item.RunDate.ToString("yyyy-MM-dd HH:mm:ss.fffzzz"),
							ColumnRunDate = item.RunDate.ToFormattedDateTime(settingsModel.CultureInfo),
							Duration = item.RunDuration.ToReadableString(),
							ServerName = item.Server,
							StepNumber = item.StepId,
							StepName = item.StepName,
							Message = item.Message,
						});
					}

					PaginationViewModel pagination = new PaginationViewModel(totalCount, page, pageSize);
					pagination.GeneratePages();

					var viewModel = new
					{
						jobName = resourceName,
						page,
						vmList,
						pagination = pagination
					};

					// The template is set explicitly here, whereas the SSIS read endpoints leave
					// the collection's template as CreateCollection_SingleOk produced it.
					var mustacheCollection = CreateCollection_SingleOk(viewModel);
					mustacheCollection.Template = GetTemplate("SqlJobViewHistory");
					return Response_Ok(mustacheCollection);
				}

				var actionResult = new ExecutedActionMessage();
				actionResult.Message = $"Job not found '{resourceName}'.";
				actionResult.StatusOk = false;

				return Response_InternalServerError("500", "Exception", actionResult.Message);
			}
	        catch (Exception ex)
	        {
		        // Unlike SSISProjectLog_Clear, this path returns the exception message as a 500
		        // without calling LogError.
		        var actionResult = new ExecutedActionMessage();
		        actionResult.Message = $"Action failed for resource '{resourceName}'.\r\n{ex.Message}";
		        actionResult.StatusOk = false;

		        return Response_InternalServerError("500", "Exception", actionResult.Message);
	        }
        }
    }
}
