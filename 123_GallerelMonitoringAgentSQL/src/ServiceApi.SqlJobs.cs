/*
 * Service endpoints for SQL jobs and SSIS project intervals. They save job monitoring settings
 * into the JSON settings model and start, stop, enable, disable or start-at-step a job through
 * SqlSourceHelper. Most methods follow the same order: check the arguments with
 * ValidateArgsAndConnection, read the SettingsModel, resolve the application id from the
 * application name and reject -1, then act and wrap the outcome in a Collection response. The
 * settings are read fresh in each call, changed in memory and written back. Exceptions are logged
 * and turned into 500 responses in the methods that have a try block.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Gallerel.MonitoringAgent.SQL
{
    /// <summary>
    /// The Monitoring Agent common WCF Service API.
    /// </summary>
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        /// <summary>
        /// Saves the SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <param name="description">The description.</param>
        /// <param name="warningTimeSpan">The warning time span.</param>
        /// <param name="errorTimeSpan">The error time span.</param>
        /// <param name="durationWarning">Duration of the warning.</param>
        /// <param name="durationError">Duration of the error.</param>
        /// <param name="expectedState">if set to <c>true</c> [expected state].</param>
        /// <returns>
        /// ApiCollection
        /// </returns>
        public ApiCollection SaveSqlJob(string resourceName, string categoryName, string applicationName, int applicationId, string description, string warningTimeSpan, string errorTimeSpan, int durationWarning, int durationError, bool expectedState)
        {
            // A non-null result from ValidateArgsAndConnection is a finished response and is
            // returned unchanged. This check runs before the processing steps below, so it sees
            // the arguments as received. It also sits outside the try block, so an exception here
            // is not turned into the 500 response further down.
            var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (result != null)
            {
                return result;
            }

            // The three names are passed by ref, so StandardUrlEncoded rewrites them in place.
            // Every later comparison uses the processed values, including the job name match, the
            // 'SQL Jobs' category check and the application lookup.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            description = UrlEncodedToString(description);
            // Both thresholds are converted by UrlEncodedToTimeSpan, and the returned strings are
            // what get stored in the job settings.
            warningTimeSpan = UrlEncodedToTimeSpan(warningTimeSpan);
            errorTimeSpan = UrlEncodedToTimeSpan(errorTimeSpan);

            try
            {
                // The settings are read fresh on each call, so changes to this model are kept only
                // if SaveSettingsAndClearCache writes them back.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                SpecificJob existingJob = null;

                // Jobs are matched by the id resolved from the application name, not by the
                // applicationId argument. A result of -1 means no application was resolved, and
                // the call stops with a 500 before anything is written.
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);
                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                                     "500",
                                     "Application Id not defined.",
                                     "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration." ); 
            

                // Searches every connection for the first specific job with the same name and
                // resolved application id, and breaks on the first hit. For example, job
                // 'NightlyLoad' with an application resolved to 7 matches only an entry with
                // JobName 'NightlyLoad' and ApplicationId 7.
                foreach (var connection in settingsModel.Connections)
                {
                    // Connections whose SpecificJobs list is null or empty are skipped, so no null
                    // list is enumerated.
                    if (connection.Job.SpecificJobs != null
                        && connection.Job.SpecificJobs.Count > 0)
                    {
                        existingJob = connection.Job.SpecificJobs.FirstOrDefault(sj => sj.JobName == resourceName
                                               && sj.ApplicationId == tempApplicationId);
                        if (existingJob != null) break;
                    }
                }

                // The new entry stores the applicationId argument, which can differ from the id
                // used for matching. This object is used only in the add branch.
                SpecificJob newSettings = new SpecificJob
                {
                    ApplicationId = applicationId,
                    JobName = resourceName,
                    Description = description,
                    DurationError = durationError,
                    DurationWarning = durationWarning,
                    ErrorTimeSpan = errorTimeSpan,
                    ExpectedState = expectedState,
                    WarningTimeSpan = warningTimeSpan
                };

                // No match means add. The job is stored only when the category is 'SQL Jobs' and
                // some connection's Job has the resolved application id. Otherwise nothing is
                // written, and the method still reaches the OK response.
                if (existingJob == null)
                {
                    //ADD
                    if (categoryName == "SQL Jobs")
                    {
                        // Only the first connection whose Job.ApplicationId equals the resolved id
                        // receives the new job.
                        var socket = settingsModel.Connections.Where(c => c.Job.ApplicationId == tempApplicationId).FirstOrDefault();
                        if (socket != null)
                        {
                            // A connection with no specific jobs yet gets a new list, so its first
                            // job can be added.
                            if (socket.Job.SpecificJobs == null)
                            {
                                socket.Job.SpecificJobs = new List<SpecificJob>();
                            }
                            socket.Job.SpecificJobs.Add(newSettings);
                            SaveSettingsAndClearCache(settingsModel);
                        }
                    }
                }
                else
                {
                    //CHANGE
                    foreach (var connection in settingsModel.Connections)
                    {
                        // The change branch scans all connections again rather than reusing
                        // existingJob. Every connection holding a job with this name and resolved
                        // id is updated, and the settings are saved once per matching connection.
                        if (connection.Job.SpecificJobs != null
                            && connection.Job.SpecificJobs.Count > 0)
                        {
                            var currentSettingsJob = connection.Job.SpecificJobs.FirstOrDefault(ssc => 
                                                                                ssc.JobName == resourceName
                                                                                && ssc.ApplicationId == tempApplicationId);

                            if (currentSettingsJob != null)
                            {
                                // ApplicationId is overwritten with the argument, so after this
                                // save the job is found under the new id. JobName is left as it
                                // is.
                                currentSettingsJob.ApplicationId = applicationId;
                                currentSettingsJob.Description = description;
                                currentSettingsJob.DurationError = durationError;
                                currentSettingsJob.DurationWarning = durationWarning;
                                currentSettingsJob.ErrorTimeSpan = errorTimeSpan;
                                currentSettingsJob.ExpectedState = expectedState;
                                currentSettingsJob.WarningTimeSpan = warningTimeSpan;

                                SaveSettingsAndClearCache(settingsModel);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // resourceName here is the value already processed by StandardUrlEncoded, so that
                // form is what gets logged and returned.
                var errorMessage = String.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            // On success the response is a collection with one item, an ExecutedActionMessage with
            // StatusOk set; no template is attached.
            Collection cj = new Collection();
            cj.Items = new List<Item>();
            ExecutedActionMessage message = new ExecutedActionMessage { StatusOk = true };
            cj.Items.Add(new Item { Data = message });

            return Response_Ok(cj);
        }

        /// <summary>
        /// Save the partial run interval settings.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="data">The partial interval settings data.</param>
        /// <returns>
        /// ApiCollection
        /// </returns>
        public ApiCollection SavePartialInterval(string resourceName, string categoryName, string applicationName, string data)
        {
            // This method checks only authentication and does not call ValidateArgsAndConnection
            // or the application id lookup.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // data is a JSON array of PartialInterval objects, deserialized with Json.NET. Each
            // element is copied onto the stored interval that has the same Id.
            var partialIntervalList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PartialInterval>>(data);
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
            // The connection is matched by Name against applicationName as received, without URL
            // processing. The project is matched by the combined path FolderName/ProjectName; for
            // example, folder 'Finance' and project 'Loads' match resourceName 'Finance/Loads'.
            var socket = settingsModel.Connections.Where(x => x.Name == applicationName).FirstOrDefault();
            var project = socket.SSIS.SSISProjects.Where(p => p.FolderName + "/" + p.ProjectName == resourceName).FirstOrDefault();

            // Only intervals named in the list are changed; stored intervals with other Ids keep
            // their previous values.
            foreach (var partialIntervalToSave in partialIntervalList)
            {
                //Get PartialTimeWindow to save into
                var partialTimeWindowToSave = project.TimeConfiguration.Intervals.FirstOrDefault(i => i.Id.Equals(partialIntervalToSave.Id));

                // A blank or whitespace display name is stored as null; any other value is
                // URL-decoded first.
                if (string.IsNullOrWhiteSpace(partialIntervalToSave.DisplayName))
                {
                    partialIntervalToSave.DisplayName = null;
                }
                else
                {
                    partialIntervalToSave.DisplayName = UrlEncodedToString(partialIntervalToSave.DisplayName);
                }

                // Values are normalised on the incoming object first and then copied, so the
                // stored interval never receives a blank display name.
                partialTimeWindowToSave.DisplayName = partialIntervalToSave.DisplayName;

                partialTimeWindowToSave.Enabled = partialIntervalToSave.Enabled;

                // A blank floating time span defaults to '0.00:00:00', a zero span in
                // days.hours:minutes:seconds form, so the stored value is never empty.
                if (string.IsNullOrWhiteSpace(partialIntervalToSave.FloatingTimeSpan))
                {
                    partialIntervalToSave.FloatingTimeSpan = "0.00:00:00";
                }
                else
                {
                    partialIntervalToSave.FloatingTimeSpan = UrlEncodedToString(partialIntervalToSave.FloatingTimeSpan);
                }

                // DaysOfWeek and the Start and End day-of-week values are copied as sent; only
                // text fields pass through UrlEncodedToString.
                partialTimeWindowToSave.DaysOfWeek = partialIntervalToSave.DaysOfWeek;

                partialTimeWindowToSave.FloatingTimeSpan = partialIntervalToSave.FloatingTimeSpan;

                //Start
                partialTimeWindowToSave.Start.DayOfWeek = partialIntervalToSave.Start.DayOfWeek;
                // Start and End times are decoded unconditionally, unlike the display name and the
                // floating span, which get a blank check first.
                partialTimeWindowToSave.Start.Time = UrlEncodedToString(partialIntervalToSave.Start.Time);

                //End
                partialTimeWindowToSave.End.DayOfWeek = partialIntervalToSave.End.DayOfWeek;
                partialTimeWindowToSave.End.Time = UrlEncodedToString(partialIntervalToSave.End.Time);

                // Warning and Error thresholds keep their Min and Max numbers as sent, while their
                // log texts are decoded.
                partialTimeWindowToSave.Warning.Min = partialIntervalToSave.Warning.Min;
                partialTimeWindowToSave.Warning.Max = partialIntervalToSave.Warning.Max;
                partialTimeWindowToSave.Warning.LogText = UrlEncodedToString(partialIntervalToSave.Warning.LogText);

                partialTimeWindowToSave.Error.Min = partialIntervalToSave.Error.Min;
                partialTimeWindowToSave.Error.Max = partialIntervalToSave.Error.Max;
                partialTimeWindowToSave.Error.LogText = UrlEncodedToString(partialIntervalToSave.Error.LogText);
            }

            // The whole settings model is written back once, after every interval in the list has
            // been copied.
            WriteToSettingsFileJson(settingsModel);

            // Same OK shape as SaveSqlJob: one item with StatusOk set.
            Collection cj = new Collection
            {
                Items = new List<Item>()
            };
            ExecutedActionMessage message = new ExecutedActionMessage { StatusOk = true };
            cj.Items.Add(new Item { Data = message });

            return Response_Ok(cj);
        }

        /// <summary>
        /// Start an SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>
        /// ApiCollection
        /// </returns>
        public ApiCollection StartSqlJob(string resourceName, string categoryName, string applicationName)
        {
            // Validation sits inside the try here, so an exception thrown while validating is
            // logged and returned as a 500 like any other failure.
            try
            {
                var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (result != null)
                {
                    return result;
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                // -1 means the application name did not resolve to an id, so the job is not
                // touched.
                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                        "500",
                        "Application Id not defined.",
                        "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

                // _settings is passed by ref, so the helper can reassign the service's field and
                // not only read it. A new helper is created for each call.
                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                // The value returned by GetConnection is the connection the helper acts on. It is
                // built from the settings, the helper, the job and category names, and the
                // resolved id.
                var connection = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

                // Any exception from starting the job lands in the catch below, so the success
                // message is built only if RunSqlJob returns normally.
                sqlSourceHelper.RunSqlJob(resourceName, connection);
            }
            catch (Exception exception)
            {
                var errorMessage = String.Format("StartSqlJob Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            // The success notice is carried in the Title and Message of an Error item and rendered
            // through the 'Execute' template.
            Collection cj = new Collection();
            cj.Items = new List<Item>();
            Error message = new Error();
            message.Title = "SQL job started";
            message.Message = String.Format("The SQL job '{0}' was successfully started", resourceName);

            cj.Items.Add(new Item { Data = message });
            cj.Template = GetTemplate("Execute");

            return Response_Ok(cj);
        }

        /// <summary>
        /// Stops a SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> as Json.
        /// </returns>
        public ApiCollection StopSqlJob(string resourceName, string categoryName, string applicationName)
        {
            // Same sequence as StartSqlJob: validate, resolve the application id, build the helper
            // and connection, then call the helper's StopSqlJob.
            try
            {
                var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (result != null)
                {
                    return result;
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                        "500",
                        "Application Id not defined.",
                        "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                var connection = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

                sqlSourceHelper.StopSqlJob(resourceName, connection);
            }
            catch (Exception exception)
            {
                var errorMessage = String.Format("StopSqlJob Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            // As in StartSqlJob, the outcome is an Error item holding title and text, plus the
            // 'Execute' template.
            Collection cj = new Collection();
            cj.Items = new List<Item>();
            Error message = new Error();
            message.Title = "SQL job stopped";
            message.Message = String.Format("The SQL job '{0}' was successfully stopped", resourceName);

            cj.Items.Add(new Item { Data = message });
            cj.Template = GetTemplate("Execute");

            return Response_Ok(cj);
        }

        /// <summary>
        /// Enables a SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> as Json.
        /// </returns>
        public ApiCollection EnableSqlJob(string resourceName, string categoryName, string applicationName)
        {
            // Enable and Disable share this flow and differ only in the flag passed to
            // UpdateSqlJob: true here, false in DisableSqlJob.
            try
            {
                var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (result != null)
                {
                    return result;
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                        "500",
                        "Application Id not defined.",
                        "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                var connection = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

                sqlSourceHelper.UpdateSqlJob(resourceName, true, connection);
            }
            catch (Exception exception)
            {
                var errorMessage = String.Format("EnableSqlJob Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            Collection cj = new Collection();
            cj.Items = new List<Item>();

            // Unlike start and stop, this reply is an ExecutedActionMessage with StatusOk and a
            // message text, and it attaches no template.
            ExecutedActionMessage message = new ExecutedActionMessage { StatusOk = true };
            message.Message = string.Format("The SQL job '{0}' is now Enabled", resourceName);
            cj.Items.Add(new Item { Data = message });

            return Response_Ok(cj);
        }

        /// <summary>
        /// Disables a SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> as Json.
        /// </returns>
        public ApiCollection DisableSqlJob(string resourceName, string categoryName, string applicationName)
        {
            // Mirrors EnableSqlJob, but passes false as the flag to UpdateSqlJob.
            try
            {
                var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (result != null)
                {
                    return result;
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                        "500",
                        "Application Id not defined.",
                        "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                var connection = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

                sqlSourceHelper.UpdateSqlJob(resourceName, false, connection);
            }
            catch (Exception exception)
            {
                var errorMessage = String.Format("DisableSqlJob Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            Collection cj = new Collection();
            cj.Items = new List<Item>();

            ExecutedActionMessage message = new ExecutedActionMessage { StatusOk = true };
            message.Message = string.Format("The SQL job '{0}' is now Disabled", resourceName);
            cj.Items.Add(new Item { Data = message });

            return Response_Ok(cj);
        }

        /// <summary>
        /// Show input form that let the user select at which step to run the SQL job.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> as Json.
        /// </returns>
        public ApiCollection StartSqlJobSelectStep(string resourceName, string categoryName, string applicationName)
        {
            // This form builder has no try block, so exceptions from reading settings, the helper
            // or the connection string propagate to the caller instead of becoming a 500 response
            // here.
            var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (result != null) return result;

            Collection cj = new Collection();
            cj.Items = new List<Item>();

            // The view model is added to the collection before it is filled. The item holds a
            // reference to the same object, so the assignments further down still appear in the
            // response.
            var viewModel = new SqlStartJobAtstepViewModel();
            cj.Items.Add(new Item { Data = viewModel });

            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
            int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

            if (tempApplicationId == -1)
                return Response_InternalServerError(
                   "500",
                   "Application Id not defined.",
                   "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

            var sqlSourceHelper = new SqlSourceHelper(ref _settings);
            var connectionSetting = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

            // Steps are read through the helper using the CultureInfo from the settings, and they
            // become the choices offered in the form.
            List<Step> steps = sqlSourceHelper.GetJobSteps(resourceName, connectionSetting, settingsModel.CultureInfo);

            // Only the name and description are set here. The description comes from the helper,
            // not from any saved SpecificJob settings.
            SpecificJob specificJob = new SpecificJob
            {
                JobName = resourceName,
                Description = sqlSourceHelper.JobDescription(connectionSetting, resourceName)
            };

            // SqlConnectionStringBuilder only parses the connection string. InitialCatalog gives
            // the database and DataSource gives the server shown in the form, and no connection is
            // opened for this.
            SqlConnectionStringBuilder connStringBuilder =
                new SqlConnectionStringBuilder(connectionSetting.ConnectionString);

            viewModel.DatabaseConnection = new DatabaseConnection
            {
                Database = connStringBuilder.InitialCatalog,
                Server = connStringBuilder.DataSource
            };

            viewModel.job = specificJob;
            viewModel.Steps = steps;
            viewModel.Applications = CreateViewModelApplicationsList(settingsModel, tempApplicationId, false);
            // The 'SqlJobStartSelectStep' template is attached so the client renders the
            // step-selection form from this view model.
            cj.Template = GetTemplate("SqlJobStartSelectStep");

            return Response_Ok(cj);
        }

        /// <summary>
        /// Starts the SQL job at selected step.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the resource group.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="selectedStep">The step to start the SQL job at.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> as Json.
        /// </returns>
        public ApiCollection StartSqlJobAtStep(string resourceName, string categoryName, string applicationName, string selectedStep)
        {
            try
            {
                var result = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (result != null)
                {
                    return result;
                }

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                int tempApplicationId = GetApplicationIdFromName(applicationName, settingsModel);

                if (tempApplicationId == -1)
                    return Response_InternalServerError(
                        "500",
                        "Application Id not defined.",
                        "The SQL job must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.");

                // The step is decoded only after validation and the application check. The decoded
                // value is both passed to RunJobAtStep and shown in the success message.
                selectedStep = UrlEncodedToString(selectedStep);

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                var connection = GetConnection(settingsModel, sqlSourceHelper, resourceName, categoryName, tempApplicationId);

                // RunJobAtStep receives the job name, the decoded step and the connection. If it
                // throws, the catch returns a 500 and no 'started at step' message is built.
                sqlSourceHelper.RunJobAtStep(resourceName, selectedStep, connection);
            }
            catch (Exception exception)
            {
                var errorMessage = String.Format("Start job at step Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                LogError(errorMessage, exception);
                return Response_InternalServerError("500", "Exception", errorMessage);
            }

            // On success the response carries an Error item titled 'SQL job started at step'
            // together with the 'Execute' template, like the other start and stop replies.
            Collection cj = new Collection();
            cj.Items = new List<Item>();
            Error message = new Error { Title = "SQL job started at step" };
            message.Message = string.Format("The SQL job '{0}' was successfully started at step '{1}'", resourceName, selectedStep);

            cj.Items.Add(new Item { Data = message });
            cj.Template = GetTemplate("Execute");

            return Response_Ok(cj);
        }
    }
}
