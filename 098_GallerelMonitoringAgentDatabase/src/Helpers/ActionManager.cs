/*
 * Builds the responses for remote actions on monitored SQL Server, Azure SQL and PostgreSQL
 * statement resources: view models for edit and detail pages, threshold saves, and commands such
 * as starting, stopping or enabling SQL Agent jobs and ending blocking processes. Each internal
 * static method takes the same RemoteActionExecution, service settings and ConnectionBase, and
 * most first narrow the connection to SqlServerSettings through GetSqlServerSettings. Read actions
 * open a data-access object, check CanConnect, query the server and wrap the result in x.Succeed,
 * x.Fail or x.Cancel with a template name. Save actions change the settings objects in place and
 * then pass settingsModel to the saveConfiguration delegate. Server-info lookups all go through
 * one static cache keyed by connection string, so every action on the same connection shares one
 * cached entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using LazyCache;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Helpers;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Extensions;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.AzureSQL;
using Gallerel.MonitoringAgent.Database.Models.Data;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;

using static Gallerel.MonitoringAgent.Database.Models.RemoteActionExecution;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    /// <summary>
    /// Holds no instance state; every action is a static method, and the cache field below is the
    /// only thing that lasts between calls.
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Static, so one cache is shared by all actions and threads. Entries are keyed only by
        /// connection string, which means BlockingEdit, SqlJobDetails and the other actions reuse
        /// the server info stored by whichever of them ran first until that entry expires.
        /// </summary>
        private static readonly IAppCache _cache = new CachingService();

        /// <summary>
        /// Returns an empty string for null, empty or whitespace-only input and gives back any
        /// other text unchanged. StatementListActionScripts uses it to fill the name field inside
        /// each action script id.
        /// </summary>
        public static string JsonSafeName(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }

            return text;
        }

        /// <summary>
        /// Builds the view model for the blocking threshold edit form from the SQL Server lock
        /// settings. It only reads settings and the cached server info and never opens a database
        /// connection of its own.
        /// </summary>
        internal static RemoteActionExecutionResponse BlockingEdit(RemoteActionExecution x, ExtendedServiceSettings tSettings,
            ConnectionBase connection)
        {
            // Throws NotImplementedException when the connection is not SqlServerSettings, so this
            // action only works on SQL Server connections.
            var sqlSettings = GetSqlServerSettings(connection);

            // GetServerInfo runs only on a cache miss. The expiry is absolute and counts from this
            // call, so with DefaultCacheTime = 300 the entry is rebuilt at most once every five
            // minutes for each connection string.
            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    subTitle = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    durationError = sqlSettings.Lock.DurationError,
                    durationWarning = sqlSettings.Lock.DurationWarning
                },
                Template = "SQLServer_Blocking_Edit"
            });
        }

        /// <summary>
        /// Stores warning and error durations posted from the blocking edit form. x.Json must
        /// deserialize to a Duration, and both values are copied without range checks.
        /// </summary>
        internal static RemoteActionExecutionResponse BlockingSaveThresholds(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var duration = JsonConvert.DeserializeObject<Duration>(x.Json);

            var sqlSettings = GetSqlServerSettings(connection);

            // sqlSettings is the same object as connection, so these assignments change the live
            // settings directly. saveConfiguration below writes settingsModel out.
            sqlSettings.Lock.DurationWarning = duration.DurationWarning;
            sqlSettings.Lock.DurationError = duration.DurationError;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Blocking Thresholds",
                "The blocking thresholds were successfully saved"));
        }

        /// <summary>
        /// Lists the processes blocked on the server, together with the current thresholds, so each
        /// one can be judged against the warning and error durations.
        /// </summary>
        internal static RemoteActionExecutionResponse BlockingListSpid(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            // The cached server info is fetched whether or not the connection works, so dataOrigin
            // is filled even on the failure path below.
            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            // ListBlockedProcesses is called while the anonymous view model is being built, so any
            // exception it throws leaves this method, because there is no try block here.
            if (sqlDataAccess.CanConnect)
            {
                return x.Succeed(new RemoteActionExecutionResponse
                {
                    ViewModel = new
                    {
                        title = x.ResourceName,
                        category = x.CategoryName,
                        subTitle = x.CategoryName,
                        dataOrigin = databaseConnection,
                        appName = x.ApplicationName,
                        durationError = sqlSettings.Lock.DurationError,
                        durationWarning = sqlSettings.Lock.DurationWarning,
                        processes = sqlDataAccess.ListBlockedProcesses()
                    },
                    Template = "SQLServer_Blocking_ListSPID"
                });
            }

            // When CanConnect is false, the queued data-access messages become one "Error" alert
            // each. LogDequeMessages suggests they are taken off the queue as they are read.
            return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Edit Blocked Processes Thresholds",
                "Failed to list the blocking processes",
                sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
        }

        /// <summary>
        /// Ends a server process whose SPID arrives in x.Json as plain integer text, for example
        /// "57", rather than as a JSON object.
        /// </summary>
        internal static RemoteActionExecutionResponse BlockingTerminateSpid(RemoteActionExecution x,
            ExtendedServiceSettings ts, ConnectionBase connection)
        {
            // Non-numeric or empty input is answered with Cancel before any connection is opened.
            // An input such as "57.0" fails int.TryParse and lands here.
            if (string.IsNullOrEmpty(x.Json) || !int.TryParse(x.Json, out var spid))
            {
                return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError(
                    "Terminate blocking by process",
                    "Failed to terminate the blocking by process. The given server process identifier (SPID) was not an integer.")
                );
            }

            try
            {
                var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
                if (sqlDataAccess.CanConnect)
                {
                    // Only runs after CanConnect is true. An exception thrown while connecting or
                    // while ending the process goes to the catch below instead of the
                    // LogDequeMessages failure path.
                    sqlDataAccess.TerminateServiceProcess(spid);

                    return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess(
                        "Terminate blocking by process",
                        $"The blocking by process with SPID '{spid}' was successfully terminated")
                    );
                }

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Terminate blocking by process",
                    $"Failed to terminate the blocking process with SPID '{spid}'",
                    sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
            }
            catch (Exception ex)
            {
                // spid is in scope here because the TryParse guard above returned early for every
                // input that could not be parsed.
                var message =
                  $"Failed to terminate the blocking by process with SPID '{spid}'. An error occurred while trying to terminate the process. Review the diagnostics file for additional information.";

                // The full exception is written to the log, while the response shows only
                // ex.Message in a single "Exception" alert.
                x.Log.Error(message, ex);

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Terminate blocking by process", message,
                    new List<AlertViewModelBase>
                    {
                        new AlertViewModelBase {Heading = "Exception", Paragraph = ex.Message}
                    })
                );
            }
        }

        /// <summary>
        /// Lists the visible action scripts of the enabled statement whose display name matches
        /// x.ResourceName, sorted by display name.
        /// </summary>
        internal static RemoteActionExecutionResponse StatementListActionScripts(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            // Disabled statements are skipped, so a disabled statement is reported as not found.
            // When several enabled statements match, the first one in configuration order wins.
            var sqlStatement = connection.SqlStatements.FirstOrDefault(s =>
                s.Enabled && Strings.Compare(s.DisplayName, x.ResourceName));

            if (sqlStatement == null)
            {
                return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Action Script could not be listed",
                    "Unable to find the statement " + x.ResourceName));
            }

            // The query is deferred: Where, OrderBy and Select run only when the template renderer
            // enumerates actionScripts, so they see the script list as it stands at that moment.
            var actionScripts = sqlStatement.SqlScripts.Where(s => s.Visible).OrderBy(t => t.DisplayName).Select(s => new
            {
                id = JsonConvert.SerializeObject(new
                {
                    base64 = Encoding.UTF8.GetBytes(s.DisplayName),
                    name = JsonSafeName(s.DisplayName)
                }),
                name = s.DisplayName,
                description = s.Description
            });

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            object onvm = new
            {
                title = x.ResourceName,
                category = x.CategoryName,
                dataOrigin = databaseConnection,
                appName = x.ApplicationName,
                actionScripts = actionScripts
            };

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = onvm,
                Template = "SQLStatement_ListActionScripts"
            });
        }

        /// <summary>
        /// Runs one action script of a configured statement and returns its rows, row count and
        /// elapsed time. PostgreSQL statements go through PostgreSqlDatabaseHelper; SQL Server and
        /// Azure SQL statements go through their data-access classes.
        /// </summary>
        internal static RemoteActionExecutionResponse StatementExecuteActionScript(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlStatement = connection.SqlStatements.FirstOrDefault(s =>
                s.Enabled && Strings.Compare(s.DisplayName, x.ResourceName));

            if (sqlStatement == null)
            {
                // Answers with Cancel500 rather than the Cancel used by the other statement
                // actions when the statement is missing.
                return x.Cancel500(new RemoteActionExecutionResponse.CommonTemplateError("Could not Execute Action Script",
                    "Unable to find the statement " + x.ResourceName));
            }

            // Starts as an empty string so the catch message can still include it when base64
            // decoding fails before it is assigned.
            string actionScriptName = "";
            SqlActionScript sqlActionScript;
            try
            {
                // x.Json must be the bare base64 text of the script name, not JSON. Invalid base64
                // throws FormatException, which the catch below turns into a Cancel500.
                actionScriptName = Encoding.UTF8.GetString(Convert.FromBase64String(x.Json));

                // First throws InvalidOperationException when no visible script matches; that
                // exception is handled by the same catch as a decoding error.
                sqlActionScript = sqlStatement.SqlScripts.First(a =>
                    a.Visible && Strings.Compare(a.DisplayName, actionScriptName));
            }
            catch
            {
                return x.Cancel500(new RemoteActionExecutionResponse.CommonTemplateError("Could not Execute Action Script",
                    $"Unable to find the Action Script '{actionScriptName}' for statement '{x.ResourceName}'"));
            }

            ActionScriptResultViewModel result;
            // PostgreSQL is handled in its own branch and returns from inside it, so the code
            // after this block only deals with SQL Server and Azure SQL.
            if (x.DatabaseCategory == DatabaseCategoryId.POSTGRESQL_STATEMENTS)
            {
                try
                {
                    var pgSqlHelper = new PostgreSqlDatabaseHelper();

                    // The timer starts just before the script runs, so the reported duration
                    // covers only ExecuteActionScript and not the statement lookup.
                    var timer = Stopwatch.StartNew();
                    result = pgSqlHelper.ExecuteActionScript(connection.ConnectionString, sqlActionScript, sqlStatement);

                    // rows takes result.Sum. duration converts the stopwatch milliseconds to a
                    // TimeSpan and turns it into verbose readable text.
                    var onvm = new
                    {
                        duration = TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(timer.ElapsedMilliseconds), 1),
                            0, TimeSpans.DisplayFormat.Verbose),
                        rows = result.Sum
                    };

                    // runAt uses local time formatted with the configured culture. The response
                    // carries data and summary with no Template set.
                    return x.Succeed(new RemoteActionExecutionResponse
                    {
                        ViewModel = new
                        {
                            title = sqlActionScript.DisplayName,
                            data = result,
                            summary = (object)onvm,
                            runAt = DateTimes.ToFormattedDateTime(DateTime.Now, tSettings.CultureInfo)
                        }
                    });
                }
                catch (Exception ex)
                {
                    var message =
                        $"Failed to execute action script '{sqlActionScript.DisplayName}'. Review the diagnostics file for more information.";

                    x.Log.Error(message, ex);

                    return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Execute Action Script", message));
                }
            }

            // The chosen data-access type depends on x.DatabaseCategory. Any other category throws
            // NotImplementedException inside this try, so it is logged and reported through Fail
            // rather than thrown to the caller.
            try
            {
                BaseConnectionDataAccess dataAccess;

                if (x.DatabaseCategory == DatabaseCategoryId.SQLSERVER_STATEMENTS)
                {
                    dataAccess = new SQLServerDataAccess(connection.ConnectionString);
                }
                else if (x.DatabaseCategory == DatabaseCategoryId.AZURESQL_STATEMENTS)
                {
                    dataAccess = new AzureDatabaseDataAccess(connection.ConnectionString);
                }
                else
                {
                    throw new NotImplementedException($"Action not implemented for category {x.DatabaseCategory}");
                }

                if (dataAccess.CanConnect)
                {
                    var databaseStopwatch = new Stopwatch();
                    databaseStopwatch.Start();

                    // ExecuteActionScript comes from BaseConnectionDataAccess, so this call is the
                    // same for both concrete classes picked above.
                    result = dataAccess.ExecuteActionScript(sqlActionScript, sqlStatement);

                    var onvm = new
                    {
                        duration = TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(databaseStopwatch.ElapsedMilliseconds), 1), 0,
                            TimeSpans.DisplayFormat.Verbose),
                        rows = result.Sum
                    };

                    return x.Succeed(new RemoteActionExecutionResponse
                    {
                        ViewModel = new
                        {
                            title = sqlActionScript.DisplayName,
                            data = result,
                            summary = (object)onvm,
                            runAt = DateTimes.ToFormattedDateTime(DateTime.Now, tSettings.CultureInfo)
                        }
                    });
                }

                // Reached only when CanConnect is false. The queued connection messages become one
                // "Error" alert each.
                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Execute Action Script",
                    "Failed to execute action script " + sqlActionScript.DisplayName,
                    dataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
            }
            catch (Exception ex)
            {
                // The generic message points to the diagnostics log, where the exception is
                // recorded by the next call.
                var message =
                    $"Failed to execute action script {sqlActionScript.DisplayName}. Review the diagnostics file for more information.";

                x.Log.Error(message, ex);

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Execute Action Script", message));
            }
        }

        /// <summary>
        /// Shows a statement's description and command type on the details page, without connecting
        /// to the database.
        /// </summary>
        internal static RemoteActionExecutionResponse StatementDetails(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlStatement = connection.SqlStatements.FirstOrDefault(s =>
                s.Enabled && Strings.Compare(s.DisplayName, x.ResourceName));

            if (sqlStatement == null)
            {
                return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Could not get details",
                    "Unable to find the statement " + x.ResourceName));
            }

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    description = sqlStatement.Description,
                    appName = x.ApplicationName,
                    commandTypeString = System.Enum.GetName(typeof(CommandType), sqlStatement.CommandType),
                },
                Template = "SQLStatement_Details"
            });
        }

        /// <summary>
        /// Replaces only the description of a configured statement, taking it from the Statement
        /// object deserialized from x.Json.
        /// </summary>
        internal static RemoteActionExecutionResponse StatementSaveDetails(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var sqlStatement = connection.SqlStatements.FirstOrDefault(s =>
                s.Enabled && Strings.Compare(s.DisplayName, x.ResourceName));

            if (sqlStatement == null)
            {
                return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Save Details Statement",
                    "Unable to find the statement " + x.ResourceName));
            }

            // The lookup above runs first, so a request for a missing statement is cancelled
            // before x.Json is parsed.
            var statement = JsonConvert.DeserializeObject<Statement>(x.Json);

            sqlStatement.Description = statement.Description;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Details Statement",
                "The description of the statement was successfully saved"));
        }

        /// <summary>
        /// Collects the details page for one SQL Agent job: stored description and last clearing
        /// dates from the settings, plus live job details, schedules and steps from the server.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobDetails(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            // Captured once so the job, schedule and step view models all measure relative times
            // against the same instant.
            var dtNow = DateTime.Now;

            // The job-specific override is optional. Without one, the description is empty and
            // both clearing dates stay null.
            var specificJob = sqlSettings.Job.SpecificJobs.FirstOrDefault(s => Strings.Compare(s.JobName, x.ResourceName));

            string lastClearingDate = null, lastClearingDateLocal = null;

            string description;

            if (specificJob != null)
            {
                description = specificJob.Description;

                if (specificJob.LastClearDateTimeUTC != null)
                {
                    // The stored UTC clearing time is shown twice: once converted to local time
                    // and once formatted as stored.
                    lastClearingDateLocal = ((DateTime)specificJob.LastClearDateTimeUTC).ToLocalTime().ToFormattedDateTime(tSettings.CultureInfo);
                    lastClearingDate =
                        ((DateTime) specificJob.LastClearDateTimeUTC).ToFormattedDateTime(tSettings.CultureInfo);
                }
            }
            else
            {
                description = string.Empty;
            }

            var errorInGetJobHistory = false;

            JobDetailsViewModel jobDetailsViewModel = null;

            List<JobDetailsScheduleViewModel> jobScheduleViewModel = null;
            List<JobDetailsStepsViewModel> jobStepsViewModel = null;

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
            if (sqlDataAccess.CanConnect)
            {
                try
                {
                    var jobDetails = sqlDataAccess.GetJobDetails(x.ResourceName);

                    // A job missing from the server fails the whole action, whereas a connection
                    // failure or exception still returns the page with empty job sections.
                    if (jobDetails == null)
                    {
                        return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Details SQL Job",
                            $"Unable to find Job with name {x.ResourceName}",
                            sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
                    }

                    jobDetailsViewModel = new JobDetailsViewModel(jobDetails, dtNow, tSettings.CultureInfo);

                    // Jobb Schedules
                    var schedules = sqlDataAccess.GetJobSchedules(jobDetails.JobId);
                    // SetIsActive is called on every schedule with the shared dtNow before
                    // sorting, so the schedule state is set before the view models read it.
                    schedules.ForEach(s =>
                    {
                        s.SetIsActive(dtNow);
                    });

                    // Enabled schedules come first; within each group, schedules are ordered by
                    // next run time, earliest first.
                    jobScheduleViewModel = schedules
                        .OrderByDescending(s => s.enabled)
                        .ThenBy(s => s.NextRunDateTime)
                        .Select(s => new JobDetailsScheduleViewModel(s, dtNow, tSettings.CultureInfo))
                        .ToList();

                    // Jobb Steps
                    var steps = sqlDataAccess.GetJobSteps(jobDetails.JobId);

                    // Each step view model also receives the whole step list, so a step can be
                    // described relative to the other steps of the same job.
                    jobStepsViewModel = steps.Select(s => new JobDetailsStepsViewModel(s, steps, dtNow, tSettings.CultureInfo)).ToList();
                }
                catch (Exception ex)
                {
                    // The flag makes the block below clear jobDetails, so the page is not shown
                    // with a partly built job when schedules or steps fail.
                    errorInGetJobHistory = true;

                    x.Log.Error("Failed to get Job information", ex);
                }
            }

            // Schedules or steps built before an exception keep whatever values they had, while
            // jobDetails is always cleared here on failure.
            if (!sqlDataAccess.CanConnect || errorInGetJobHistory)
            {
                GetDataAccessErrorText(sqlDataAccess);

                jobDetailsViewModel = null;
            }

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    description = description,
                    appName = x.ApplicationName,
                    jobDetails = jobDetailsViewModel,
                    jobSchedules = jobScheduleViewModel,
                    jobSteps = jobStepsViewModel,
                    lastClearingDateLocal = lastClearingDateLocal,
                    lastClearingDate = lastClearingDate,
                },
                Template = "SQLServer_Job_Details"
            });
        }

        /// <summary>
        /// Builds the threshold edit form for one job. It shows the job-specific override when one
        /// exists and otherwise the common job settings, which editingCommonSettings reports to the
        /// template.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerJobEdit(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var commonJob = sqlSettings.Job;

            bool editingCommonSettings = true;

            // TimeDuration is the shared type of the common job settings and of
            // SqlServerSpecificJob, so this one variable can hold either source for the four
            // threshold fields read below.
            TimeDuration settings = sqlSettings.Job;

            string lastClearingDate = null,
                lastClearingDateLocal = null;
            int numberOfAllowedFails = 0;

            SqlServerSpecificJob specificJob = sqlSettings.Job.SpecificJobs.FirstOrDefault(s => Strings.Compare(s.JobName, x.ResourceName));
            if (specificJob != null)
            {
                editingCommonSettings = false;
                settings = specificJob;

                numberOfAllowedFails = specificJob.NumberOfAllowedFails;

                if (specificJob.LastClearDateTimeUTC != null)
                {
                    lastClearingDateLocal = ((DateTime)specificJob.LastClearDateTimeUTC).ToLocalTime().ToFormattedDateTime(tSettings.CultureInfo);
                    // The UTC value goes out as DateTime.ToString text. SqlServerJobSave parses
                    // that form back with DateTime.TryParse when the form is posted.
                    lastClearingDate = specificJob.LastClearDateTimeUTC.Value.ToString();
                }
            }

            // Without an override the checkbox is checked; with one, it is checked only when
            // ExpectedState is true.
            string isEnabled = specificJob == null || specificJob.ExpectedState == true ? "Checked" : "";

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            JobDetailsViewModel jobDetailsViewModel = null;

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
            if (sqlDataAccess.CanConnect)
            {
                try
                {
                    var jobDetails = sqlDataAccess.GetJobDetails(x.ResourceName);
                    if (jobDetails == null)
                    {
                        return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Edit SQL Server Job thresholds",
                            $"Unable to find Job with name {x.ResourceName}",
                            sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
                    }

                    // Live job details only fill the subtitle. An exception is logged and the form
                    // still opens, with subTitle left null.
                    jobDetailsViewModel = new JobDetailsViewModel(jobDetails, DateTime.UtcNow, tSettings.CultureInfo);
                }
                catch (Exception ex)
                {
                    x.Log.Error("Failed to get Job information", ex);
                }
            }

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    subTitle = jobDetailsViewModel?.Description,
                    dataOrigin = databaseConnection,
                    description = specificJob?.Description ?? commonJob.Description,
                    appName = x.ApplicationName,
                    durationError = settings.DurationError,
                    durationWarning = settings.DurationWarning,
                    errorTimeSpan = settings.ErrorTimeSpan,
                    warningTimeSpan = settings.WarningTimeSpan,
                    numberOfAllowedFails = numberOfAllowedFails,
                    isEnabled = isEnabled,
                    editingCommonSettings = editingCommonSettings,
                    lastClearingDateLocal = lastClearingDateLocal,
                    lastClearingDateUTC = lastClearingDate
                },
                Template = "SQLServer_Job_Edit"
            });
        }

        /// <summary>
        /// Creates or updates the job-specific override from the posted form and saves the
        /// configuration.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerJobSave(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var dataFromJson = JsonConvert.DeserializeObject<SQLServerJobSave>(x.Json);

            var specificJob = sqlSettings.Job.SpecificJobs.FirstOrDefault(s => Strings.Compare(s.JobName, x.ResourceName));

            // A new override is added only after the clearing date has been validated, so an
            // invalid date cancels the action without leaving a half-filled entry in SpecificJobs.
            var isNewSpecificJob = specificJob == null;
            if (specificJob == null)
            {
                specificJob = new SqlServerSpecificJob { JobName = x.ResourceName };
            }

            // An empty or whitespace date leaves any earlier LastClearDateTimeUTC unchanged rather
            // than clearing it.
            if (!string.IsNullOrWhiteSpace(dataFromJson.LastClearDateTimeUTC))
            {
                // We need to parse the last clearing date.
                if (DateTime.TryParse(dataFromJson.LastClearDateTimeUTC, out DateTime result))
                {
                    // DateTime.TryParse uses the current culture and, for text with no offset,
                    // gives a DateTime whose Kind is Unspecified.
                    specificJob.LastClearDateTimeUTC = result;
                }
                else
                {
                    var message = "Invalid date time for last clear date time. " +
                              $"'{dataFromJson.LastClearDateTimeUTC}' is not a valid date time.";

                    return x.Cancel(new RemoteActionExecutionResponse(message));
                }

            }

            if (isNewSpecificJob)
            {
                sqlSettings.Job.SpecificJobs.Add(specificJob);
            }

            // Every threshold field is taken from the post as sent, overwriting earlier values
            // even when the form leaves them at their defaults.
            specificJob.DurationWarning = dataFromJson.DurationWarning;
            specificJob.DurationError = dataFromJson.DurationError;
            specificJob.WarningTimeSpan = dataFromJson.WarningTimeSpan;
            specificJob.ExpectedState = dataFromJson.ExpectedState;
            specificJob.NumberOfAllowedFails = dataFromJson.NumberOfAllowedFails;
            specificJob.ErrorTimeSpan = dataFromJson.ErrorTimeSpan;
            specificJob.Description = dataFromJson.Description;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Job Thresholds",
                "The SQL Job thresholds were successfully saved"));
        }

        /// <summary>
        /// Records now as the job's clearing time, which the message below describes as ignoring
        /// earlier failures until the job runs again.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobClear(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var sqlSettings = GetSqlServerSettings(connection);
            SqlServerSpecificJob specificJob = sqlSettings.Job.SpecificJobs.FirstOrDefault(s => Strings.Compare(s.JobName, x.ResourceName));

            if (specificJob != null)
            {
                specificJob.LastClearDateTimeUTC = DateTime.UtcNow;
            }
            else
            {
                // A job with no override gets one that copies the four common thresholds and sets
                // ExpectedState to true, so recording the clearing time leaves its effective
                // thresholds as they were.
                sqlSettings.Job.SpecificJobs.Add(new SqlServerSpecificJob
                {
                    JobName = x.ResourceName,
                    LastClearDateTimeUTC = DateTime.UtcNow,
                    DurationError = sqlSettings.Job.DurationError,
                    DurationWarning = sqlSettings.Job.DurationWarning,
                    WarningTimeSpan = sqlSettings.Job.WarningTimeSpan,
                    ErrorTimeSpan = sqlSettings.Job.ErrorTimeSpan,
                    ExpectedState = true,
                });
            }

            // Saving happens before the response is built; an exception from saveConfiguration
            // propagates, because there is no try block here.
            saveConfiguration(settingsModel);

            // Normal Response
            var viewModel = new Error
            {
                Title = "Success",
                Message = $"The System now Ignores any previous failures until the SQL Job '{x.ResourceName}' runs again"
            };

            return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = "Information" });
        }

        /// <summary>
        /// Asks SqlSourceHelper to stop the named job. Every outcome is returned through x.Succeed,
        /// and the template name ("Execute" or "Exception") tells success from failure.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobStop(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            // Get sqlSettings
            var sqlSettings = GetSqlServerSettings(connection);

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);

            string templateName;

            var viewModel = new Error();
            var stopJobResult = false;

            // When CanConnect is false the stop is never tried, stopJobResult stays false, and the
            // else branch below sends the "not running" message.
            if (sqlDataAccess.CanConnect)
            {
                try
                {
                    var sqlSourceHelper = new SqlSourceHelper(tSettings);
                    stopJobResult = sqlSourceHelper.StopSqlJob(x.ResourceName, sqlSettings);
                }
                catch (Exception ex)
                {
                    x.Log.Error("Failed to get Job information", ex);

                    viewModel.Title = "SQL Job stop: Failure";
                    viewModel.Message =
                        $"Failed to stop the SQL Job '{x.ResourceName}', please review the diagnostics file for additional information. Exception: {ex.Message}";

                    templateName = "Exception";

                    // The error is returned through Succeed with the Exception template, so the
                    // caller shows the failure page rather than a failed action.
                    return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = templateName });
                }
            }

            // A false result from StopSqlJob is taken to mean that the job was not running.
            if (stopJobResult)
            {
                viewModel.Title = "SQL Job stop: Success";
                viewModel.Message = $"The SQL Job '{x.ResourceName}' was successfully stopped";

                templateName = "Execute";
            }
            else
            {
                viewModel.Title = "SQL Job stop: Failure";
                viewModel.Message =
                    $"Failed to stop the SQL Job '{x.ResourceName}' since it is not running";

                templateName = "Exception";
            }

            return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = templateName });
        }

        /// <summary>
        /// Disables the named job through SqlSourceHelper.UpdateSqlJob with false. The success
        /// message is returned without checking any result, and exceptions from the update
        /// propagate.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobDisable(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSourceHelper = new SqlSourceHelper(tSettings);

            var sqlSettings = GetSqlServerSettings(connection);

            sqlSourceHelper.UpdateSqlJob(x.ResourceName, false, sqlSettings);

            var viewModel = new Error
            {
                Title = "Success",
                Message = $"The SQL Job '{x.ResourceName}' is now Disabled"
            };

            return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = "Execute" });
        }

        /// <summary>
        /// Starts a database shrink on the named database and answers at once.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlSizeShrink(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSourceHelper = new SqlSourceHelper(tSettings);

            var sqlSettings = GetSqlServerSettings(connection);

            // The task is not awaited, so the response is sent before the shrink finishes, and any
            // exception from Shrink stays inside the task instead of reaching this method.
            Task.Run(() => sqlSourceHelper.Shrink(sqlSettings, x.ResourceName));

            var viewModel = new Error
            {
                Title = "Success",
                Message =
                    $"Invocation of DBCC SHRINKDATABASE operation on database: '{x.ResourceName}' was successful. NOTE: To succeed, the Service Account in use by the Monitoring Agent must be member of the built in sysadmin role."
            };

            return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = "Execute" });
        }

        /// <summary>
        /// Enables the named job through UpdateSqlJob with true; otherwise it works like
        /// SqlJobDisable.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobEnable(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSourceHelper = new SqlSourceHelper(tSettings);

            var sqlSettings = GetSqlServerSettings(connection);

            sqlSourceHelper.UpdateSqlJob(x.ResourceName, true, sqlSettings);

            var viewModel = new Error
            {
                Title = "Success",
                Message = $"The SQL Job '{x.ResourceName}' is now Enabled"
            };

            return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel, Template = "Execute" });
        }

        /// <summary>
        /// Shows one page of a job's run history, 25 rows per page, grouped by run, along with
        /// pagination controls and the stored job description.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobHistory(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var dtNow = DateTime.Now;

            var jobHistoryGroups = new List<JobHistoryGroupViewModel>();

            var jobHistoryCount = 0;

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);

            var page = 1;

            // x.Json is optional JSON such as {"page":3}. Malformed JSON, or a page value that
            // cannot be converted to int, throws inside the dynamic code and is swallowed, so page
            // stays 1.
            if (x.Json != null)
            {
                try
                {
                    dynamic data = JObject.Parse(x.Json);

                    page = data.page;
                }
                catch
                {
                    // Do not break for this
                }
            }

            // Both the history query and PaginationViewModel below use this page size, so they
            // stay in step.
            var numberOfItems = 25;

            JobDetailsViewModel jobDetailsViewModel = null;

            if (sqlDataAccess.CanConnect)
            {
                var jobDetails = sqlDataAccess.GetJobDetails(x.ResourceName);
                // Unlike the details action, nothing here is wrapped in try/catch, so exceptions
                // from these history queries propagate out of the method.
                if (jobDetails == null)
                {
                    return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("SQL Job History",
                        $"Unable to find Job with name {x.ResourceName}",
                        sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
                }

                jobDetailsViewModel = new JobDetailsViewModel(jobDetails, dtNow, tSettings.CultureInfo);

                var jobId = jobDetailsViewModel.JobId;

                jobHistoryCount = sqlDataAccess.JobHistoryCount(jobId);

                // With 60 history rows and page 3, the check passes and rows 51 to 60 are shown;
                // page 4 fails it, so jobHistoryGroups stays empty and the template shows no rows.
                if (ValidPaginationGetAll(jobHistoryCount, numberOfItems, page))
                {
                    var jobHistory = sqlDataAccess.JobHistory(jobId, page, numberOfItems);

                    // Rows with the same GroupNumber are collected into one
                    // JobHistoryGroupViewModel, keyed by that number.
                    foreach (var jobHistoryGroupBy in jobHistory.GroupBy(j => j.GroupNumber))
                    {
                        var jobHistoryGroupViewModel = new JobHistoryGroupViewModel(
                            jobHistoryGroupBy.Select(j => new JobHistoryViewModel(j, dtNow, tSettings.CultureInfo)), jobHistoryGroupBy.Key);

                        jobHistoryGroups.Add(jobHistoryGroupViewModel);
                    }
                }
            }

            var sqlSettings = GetSqlServerSettings(connection);

            var specificJob = sqlSettings.Job.SpecificJobs.FirstOrDefault(s => Strings.Compare(s.JobName, x.ResourceName));

            var description = string.Empty;

            if (specificJob != null)
            {
                description = specificJob.Description;
            }

            // Built even when the connection failed; jobHistoryCount is then 0, so the pagination
            // covers no items.
            var pagination = new PaginationViewModel(jobHistoryCount, page, numberOfItems);
            pagination.GeneratePages();

            // Get Database Connection info
            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    description = description,
                    jobDetails = jobDetailsViewModel,
                    appName = x.ApplicationName,
                    jobHistory = jobHistoryGroups,
                    pagination = pagination,
                },
                Template = "SQLServer_Job_History"
            });
        }

        /// <summary>
        /// Loads a job's details and its steps so the user can choose the step to start from. The
        /// choice is handled by SqlJobStartAtStep.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobSelectStep(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var dtNow = DateTime.Now;

            var errorInGetStepsForJob = false;

            JobDetailsViewModel jobDetails = null;
            List<JobDetailsStepsViewModel> jobSteps = null;

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
            if (sqlDataAccess.CanConnect)
            {
                try
                {
                    var jobDetailsDb = sqlDataAccess.GetJobDetails(x.ResourceName);

                    // jobDetailsDb is used without a null check, so any exception from a missing
                    // job is caught below and handled like a connection failure.
                    jobDetails = new JobDetailsViewModel(jobDetailsDb, dtNow, tSettings.CultureInfo);

                    var steps = sqlDataAccess.GetJobSteps(jobDetailsDb.JobId);

                    jobSteps = steps.Select(s => new JobDetailsStepsViewModel(s, steps, dtNow, tSettings.CultureInfo)).ToList();
                }
                catch (Exception ex)
                {
                    errorInGetStepsForJob = true;

                    x.Log.Error("Failed to get Job information", ex);
                }
            }

            // On failure the page is still returned as a success, with jobDetails cleared and
            // jobSteps null.
            if (!sqlDataAccess.CanConnect || errorInGetStepsForJob)
            {
                GetDataAccessErrorText(sqlDataAccess);

                jobDetails = null;
            }

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    jobDetails = jobDetails,
                    jobSteps = jobSteps
                },
                Template = "SQLServer_Job_StartAtStep"
            });
        }

        /// <summary>
        /// Fetches the instance view model in one call to SqlSourceHelper and passes it to the
        /// template unchanged. The per-connection server info supplies dataOrigin.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlInstanceDetails(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var sqlSourceHelper = new SqlSourceHelper(tSettings);

            SqlnstanceViewModel instanceView = sqlSourceHelper.SQLInstanceDetails(sqlSettings);

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    sqlInstance = instanceView // Contains all sections
                },
                Template = "SQLServer_Instance_Details"
            });
        }

        /// <summary>
        /// Same shape as SqlInstanceDetails, but for the SQL Server Agent view model.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlAgentDetails(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var sqlSourceHelper = new SqlSourceHelper(tSettings);

            SqlServerAgenetGeneralDetailsViewModel agentView = sqlSourceHelper.SQLAgentDetails(sqlSettings);

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    sqlAgent= agentView // Contains all sections
                },
                Template = "SQLServer_Agent_Details"
            });
        }

        /// <summary>
        /// Starts a job at the chosen step. x.Json must be a JSON SQLServerJobStep whose Id holds
        /// the base64 UTF-8 step name, together with the JobId and step Number used in the
        /// messages.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobStartAtStep(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {

            // Both empty input and JSON that does not give a step object are rejected before any
            // connection is made.
            if (string.IsNullOrEmpty(x.Json) || !TryGetJobStep(x.Json, out SQLServerJobStep jobStep))
            {
                return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Start Job at step",
                    "Failed to start SQL Job at step due to bad input data"));
            }

            try
            {
                var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
                if (sqlDataAccess.CanConnect)
                {
                    // Decoding happens inside the try, so bad base64 in Id becomes a logged Fail
                    // response instead of an unhandled exception.
                    var stepName = Encoding.UTF8.GetString(Convert.FromBase64String(jobStep.Id));

                    sqlDataAccess.StartJobAtStep(jobStep.JobId, stepName);

                    return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Start Job at step",
                        "The SQL Job was successfully started at step " + jobStep.Number));
                }

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Start Job at step",
                    "Failed to start SQL Job at step " + jobStep.Number,
                    sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
            }
            catch (Exception ex)
            {
                var message = "Failed to start SQL Job " + jobStep.JobId +
                              " at step " + jobStep.Number + ", an error occurred while trying to start SQL Job at step";

                x.Log.Error(message, ex);

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Start Job at step", message,
                    new List<AlertViewModelBase> { new AlertViewModelBase { Heading = "Exception", Paragraph = ex.Message } }));
            }
        }

        /// <summary>
        /// Starts a job from the first step in the list GetJobSteps returns. The job is started
        /// through the same StartJobAtStep call the step-picker path uses.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlJobStart(RemoteActionExecution x, ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            try
            {
                var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
                if (sqlDataAccess.CanConnect)
                {
                    var jobDetails = sqlDataAccess.GetJobDetails(x.ResourceName);
                    var steps = sqlDataAccess.GetJobSteps(jobDetails.JobId);
                    // A job with no steps is cancelled instead of started, because there is no
                    // step name to give StartJobAtStep.
                    if (steps == null || steps.Count == 0)
                    {
                        return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Start Job",
                          $"Cannot Start the SQL job as it does not contain any steps."));
                    }
                    // steps[0] is the first step in the order GetJobSteps returns; this method
                    // does not sort the list.
                    var logicalStartStep = steps[0];
                    sqlDataAccess.StartJobAtStep($"{jobDetails.JobId}", logicalStartStep.Name);

                    return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Success",
                        $"The SQL Job '{jobDetails.Name}' was successfully started at step: #{logicalStartStep.Number}: '{logicalStartStep.Name}'"));
                }

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Start Job",
                    "Failed to start SQL Job " + x.ResourceName,
                    sqlDataAccess.LogDequeMessages().Select(m => new AlertViewModelBase { Heading = "Error", Paragraph = m.message }).ToList()));
            }
            catch (Exception ex)
            {
                var message = "Failed to start SQL Job " + x.ResourceName + ", an error occurred while trying to start SQL Job";

                x.Log.Error(message, ex);

                return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Start Job", message,
                    new List<AlertViewModelBase> { new AlertViewModelBase { Heading = "Exception", Paragraph = ex.Message } }));
            }
        }

        /// <summary>
        /// Wraps deserialization so that bad JSON and the literal JSON null both give false with
        /// jobStep set to null, instead of throwing.
        /// </summary>
        private static bool TryGetJobStep(string json, out SQLServerJobStep jobStep)
        {
            try
            {
                jobStep = JsonConvert.DeserializeObject<SQLServerJobStep>(json);
                if (jobStep != null)
                {
                    return true;
                }
            }
            catch
            {
            }

            jobStep = null;
            return false;
        }

        /// <summary>
        /// Creates the backup override for the database named by x.ResourceName if needed, then
        /// stores the posted warning and error time spans and description.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerBackupSave(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var dataFromJson = JsonConvert.DeserializeObject<SQLServerBackupSave>(x.Json);

            var specificBackup = sqlSettings.Backup.SpecificBackups.FirstOrDefault(s => Strings.Compare(s.DatabaseName, x.ResourceName));

            // The new override is added to SpecificBackups before its fields are set, so the
            // assignments below apply in the same way to new and existing entries.
            if (specificBackup == null)
            {
                specificBackup = new SqlServerSpecificBackup { DatabaseName = x.ResourceName };
                sqlSettings.Backup.SpecificBackups.Add(specificBackup);
            }

            specificBackup.WarningTimeSpan = dataFromJson.WarningTimeSpan;
            specificBackup.ErrorTimeSpan = dataFromJson.ErrorTimeSpan;
            specificBackup.Description = dataFromJson.Description;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Backup Thresholds",
                "The Size Check thresholds for the SQL Server Database was successfully saved"));
        }

        /// <summary>
        /// Creates or updates the size-check override for one database from the posted form and
        /// saves the configuration.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerSizeCheckSave(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            var dataFromJson = JsonConvert.DeserializeObject<SQLServerSizeCheckSave>(x.Json);

            var specificSizeCheck =
                sqlSettings.SizeCheck.SpecificSizeChecks.FirstOrDefault(s => Strings.Compare(s.DatabaseName, x.ResourceName));

            if (specificSizeCheck == null)
            {
                specificSizeCheck = new SqlServerSpecificSizeCheck { DatabaseName = x.ResourceName };
                sqlSettings.SizeCheck.SpecificSizeChecks.Add(specificSizeCheck);
            }

            // The posted names lack the MB suffix; they map one-to-one to the MB fields for data
            // and transaction log sizes.
            specificSizeCheck.WarningSizeMB = dataFromJson.WarningSize;
            specificSizeCheck.ErrorSizeMB = dataFromJson.ErrorSize;
            specificSizeCheck.TransactionLogWarningSizeMB = dataFromJson.WarningSizeLog;
            specificSizeCheck.TransactionLogErrorSizeMB = dataFromJson.ErrorSizeLog;
            specificSizeCheck.Description = dataFromJson.Description;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Size Check Thresholds",
                "The Size Check thresholds for the SQL Server Database was successfully saved"));
        }

        /// <summary>
        /// Shows the size-check form for one database with its live collation, compatibility level,
        /// recovery model and space usage, plus the override or common thresholds.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerSizeCheckEdit(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            bool editingCommonSettings;
            // SizeBase is the shared type of the common size-check settings and of
            // SqlServerSpecificSizeCheck, so the four threshold fields below read the same way
            // from either source.
            SizeBase settings;

            var description = "";

            // Get sqlSettings
            var specificSizeCheck = sqlSettings.SizeCheck.SpecificSizeChecks.FirstOrDefault(s => Strings.Compare(s.DatabaseName, x.ResourceName));

            if (specificSizeCheck != null)
            {
                // We found setting for this specific Database. Lets use them
                settings = specificSizeCheck;

                description = specificSizeCheck.Description;

                editingCommonSettings = false;
            }
            else
            {
                // We did not find specific settings for this Database.
                // Lets use Common default.
                settings = sqlSettings.SizeCheck;
                editingCommonSettings = true;
            }

            var errorInGetDatabaseState = false;

            // Starts as an empty state so the view model below can read its properties even when
            // the connection fails or an exception is thrown before a value is assigned.
            var databaseState = new SqlDatabaseState();

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
            if (sqlDataAccess.CanConnect)
            {
                try
                {
                    databaseState = sqlDataAccess.GetDatabaseState(x.ResourceName, 5);

                    // A null state is replaced by a fresh empty instance, so the anonymous view
                    // model below never dereferences null.
                    if (databaseState == null)
                    {
                        errorInGetDatabaseState = true;
                        databaseState = new SqlDatabaseState();
                    }
                }
                catch (Exception ex)
                {
                    errorInGetDatabaseState = true;

                    x.Log.Error("There is a problem to get database information for database: '" + x.ResourceName + "'", ex);
                }
            }

            if (!sqlDataAccess.CanConnect || errorInGetDatabaseState)
            {
                GetDataAccessErrorText(sqlDataAccess);
            }

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    collation = databaseState.Collation,
                    compatibilityLevel = databaseState.CompatibilityLevel,
                    recoveryModel = System.Enum.GetName(typeof(DatabaseRecoveryModel), databaseState.RecoveryModel),
                    usedSpaceTitle = databaseState.UsedSpaceTitle,
                    usedSpace = databaseState.UsedSpace,
                    usedSpaceLogTitle = databaseState.UsedSpaceLogTitle,
                    usedSpaceLog = databaseState.UsedSpaceLog,
                    errorSize = settings.ErrorSizeMB,
                    warningSize = settings.WarningSizeMB,
                    errorSizeLog = settings.TransactionLogErrorSizeMB,
                    warningSizeLog = settings.TransactionLogWarningSizeMB,
                    description = description,
                    editingCommonSettings = editingCommonSettings
                },
                Template = "SQLServer_SizeCheck_Edit"
            });
        }

        /// <summary>
        /// Joins the data-access log messages with ". ", so ["Timeout", "Login failed"] becomes
        /// "Timeout. Login failed". Returns an empty string when there are no messages, which
        /// avoids Aggregate's exception on an empty sequence.
        /// </summary>
        private static string GetDataAccessErrorText(DataAccessConnect dataAccess)
        {
            var messages = dataAccess.LogGetMessages();

            var errorText = string.Empty;

            if (messages.Count > 0)
            {
                errorText = messages.Select(m => m.message).Aggregate((current, next) => current + ". " + next);
            }

            return errorText;
        }

        /// <summary>
        /// Shows the backup threshold form with the database's last backup, using the override when
        /// one exists and otherwise the common backup settings.
        /// </summary>
        internal static RemoteActionExecutionResponse SqlServerBackupEdit(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            var sqlSettings = GetSqlServerSettings(connection);

            bool editingCommonSettings;
            SqlServerBackupBase settings;
            string description;

            var specificBackup = sqlSettings.Backup.SpecificBackups.FirstOrDefault(s => Strings.Compare(s.DatabaseName, x.ResourceName));

            if (specificBackup != null)
            {
                // We found setting for this specific Database. Lets use them
                settings = specificBackup;

                description = specificBackup.Description;

                editingCommonSettings = false;
            }
            else
            {
                settings = sqlSettings.Backup;
                description = string.Empty;
                editingCommonSettings = true;
            }

            BackupState backupState;

            var sqlDataAccess = new SQLServerDataAccess(connection.ConnectionString);
            if (sqlDataAccess.CanConnect)
            {
                // Called outside any try block, so a query exception propagates. When CanConnect
                // is false, an empty BackupState supplies the last-backup fields instead.
                backupState = sqlDataAccess.GetBackupLastTaken(x.ResourceName, 5);
            }
            else
            {
                GetDataAccessErrorText(sqlDataAccess);

                backupState = new BackupState();
            }

            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    subTitle = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    lastBackup = backupState.LastBackup,
                    lastBackupTimeUTC = backupState.LastBackupTimeUTC,
                    errorTimeSpan = settings.ErrorTimeSpan,
                    warningTimeSpan = settings.WarningTimeSpan,
                    description = description,
                    editingCommonSettings = editingCommonSettings
                },
                Template = "SQLServer_Backup_Edit"
            });
        }

        /// <summary>
        /// Validate that SELECT TOP(@numberOfItems) * FROM [PKID] WHERE PKID NOT IN    -- Example: 1*25 = 25... etc
        ///    (SELECT TOP((@page)*@numberOfItems) PKID FROM [Table] WHERE 1 = 1 ORDER BY PKID DESC)
        /// </summary>
        private static bool ValidPaginationGetAll(int totalNumberOfItems, int numberOfItems, int page)
        {
            // fromRecord is the row count up to and including the requested page; with 25 items
            // and page 2 it is 50.
            var fromRecord = numberOfItems * page;

            // An empty table never gives a valid page, so SqlJobHistory skips the history query
            // entirely.
            if (totalNumberOfItems == 0)
            {
                return false;
            }

            // Page 0, or a page size of 0, makes fromRecord 0 and is rejected.
            if (fromRecord == 0)
            {
                return false;
            }

            if (fromRecord > 0)
            {
                // The page is beyond the data when the rows before it already cover every row;
                // with 25 items, page 3 is rejected for 50 rows (75 - 25 = 50 >= 50) and accepted
                // for 51.
                if (fromRecord - numberOfItems >= totalNumberOfItems)
                {
                    // The -1 values skip the rejection. A negative fromRecord never reaches this
                    // block, so negative page numbers fall through to true.
                    if (numberOfItems != -1 && page != -1)
                    {
                        // Too high page number
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves the warning and error size and the evaluation type for an Azure SQL database. The
        /// pattern match requires an AzureSqlDatabaseSettings connection.
        /// </summary>
        internal static RemoteActionExecutionResponse AzureSizeCheckSave(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, SettingsModel settingsModel, ConnectionBase connection,
            SaveConfiguration saveConfiguration)
        {
            // The pattern variable refers to the same connection object, so the assignments below
            // change the live settings that saveConfiguration then saves.
            if (!(connection is AzureSqlDatabaseSettings azureSqlDatabaseSettings))
            {
                throw new NotImplementedException($"Bad connection type ({connection.GetType()})");
            }

            var sqlSizeCheck = JsonConvert.DeserializeObject<AzureSqlSizeCheck>(x.Json);

            azureSqlDatabaseSettings.SizeCheck.WarningSize = sqlSizeCheck.WarningSize;
            azureSqlDatabaseSettings.SizeCheck.ErrorSize = sqlSizeCheck.ErrorSize;
            azureSqlDatabaseSettings.SizeCheck.SizeEvaluationType = sqlSizeCheck.SizeEvaluationType;

            saveConfiguration(settingsModel);

            return x.Succeed(new RemoteActionExecutionResponse.CommonTemplateSuccess("Save Size Check Thresholds",
                "The Size Check thresholds for the Azure Database were successfully saved"));
        }

        /// <summary>
        /// Shows the Azure size-check form with live used, allocated and maximum storage sizes, and
        /// a select list for choosing percent or megabyte evaluation.
        /// </summary>
        internal static RemoteActionExecutionResponse AzureSizeCheckEdit(RemoteActionExecution x,
            ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            if (!(connection is AzureSqlDatabaseSettings azureSqlDatabaseSettings))
            {
                throw new NotImplementedException($"Bad type ({connection.GetType()}) of connection");
            }

            // Both branches below set the same seven members. Reading any of them later would
            // throw a RuntimeBinderException if one branch left a member unset.
            dynamic onvm = new ExpandoObject();

            // Get Database Connection info
            var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                () => SqlSourceHelper.GetServerInfo(connection),
                DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

            var sqlDataAccess = new AzureDatabaseDataAccess(connection.ConnectionString);

            if (sqlDataAccess.CanConnect)
            {
                // If we are connected, then show usage information.
                var databaseSize = sqlDataAccess.GetDatabaseSize(databaseConnection.Database, 5);

                var percent = databaseSize.GetPercent();
                // The "P" format multiplies by 100, so a percent of 0.256 shows as "(25.60 %)" or
                // similar, depending on the culture's number format.
                onvm.usedSpacePercent = $"({percent.ToString("P", tSettings.CultureInfo.TryCultureOrCurrent().NumberFormat)})";
                onvm.usedSpaceTitle = $"{databaseSize.UsedSpace} MB"; // MB as returned from SP.
                // The returned megabytes are turned into bytes before formatting, so 512 MB
                // becomes 536870912 bytes and is formatted to one decimal place.
                onvm.usedSpace = (databaseSize.UsedSpace * 1024 * 1024).ConvertByteSizeToString(1);
                onvm.allocatedSpaceTitle = $"{databaseSize.AllocatedSpace} MB"; // MB as returned from SP.
                onvm.allocatedSpace = (databaseSize.AllocatedSpace * 1024 * 1024).ConvertByteSizeToString(1);
                onvm.maximumStorageSizeTitle = $"{databaseSize.MaximumStorageSize} MB"; // MB as returned from SP.
                onvm.maximumStorageSize = (databaseSize.MaximumStorageSize * 1024 * 1024).ConvertByteSizeToString(1);
            }
            else
            {
                // The joined error text takes the place of the tooltip titles, and each size value
                // shows "N/A".
                var sqlErrorMessage = GetDataAccessErrorText(sqlDataAccess);

                onvm.usedSpaceTitle = sqlErrorMessage;
                onvm.usedSpace = "N/A";
                onvm.usedSpacePercent = "";
                onvm.allocatedSpaceTitle = sqlErrorMessage;
                onvm.allocatedSpace = "N/A";
                onvm.maximumStorageSizeTitle = sqlErrorMessage;
                onvm.maximumStorageSize = "N/A";
            }

            // Lists both evaluation types as options. The one matching the stored
            // SizeEvaluationType gets the "selected" attribute, so the form opens on the current
            // setting.
            var evaluationTypes = new List<FormSelectValue>
            {
                new FormSelectValue
                {
                    // Value is the enum's integer text, so the posted form returns a number that
                    // AzureSizeCheckSave deserializes into SizeEvaluationType.
                    DisplayValue = "Percent",
                    Value = ((int)Models.Settings.SizeEvaluationType.Percent).ToString(),
                    Title = "Percent",
                    Attributes = azureSqlDatabaseSettings.SizeCheck.SizeEvaluationType == Models.Settings.SizeEvaluationType.Percent
                        ? "selected"
                        : ""
                },
                new FormSelectValue
                {
                    DisplayValue = "Megabyte",
                    Value = ((int)Models.Settings.SizeEvaluationType.Megabyte).ToString(),
                    Title = "Megabyte",
                    Attributes = azureSqlDatabaseSettings.SizeCheck.SizeEvaluationType == Models.Settings.SizeEvaluationType.Megabyte
                        ? "selected"
                        : ""
                }
            };

            // The dynamic members are copied into an anonymous object, so the template receives
            // ordinary properties.
            return x.Succeed(new RemoteActionExecutionResponse
            {
                ViewModel = new
                {
                    title = x.ResourceName,
                    category = x.CategoryName,
                    dataOrigin = databaseConnection,
                    appName = x.ApplicationName,
                    usedSpaceTitle = onvm.usedSpaceTitle,
                    usedSpace = onvm.usedSpace,
                    usedSpacePercent = onvm.usedSpacePercent,
                    allocatedSpaceTitle = onvm.allocatedSpaceTitle,
                    allocatedSpace = onvm.allocatedSpace,
                    maximumStorageSizeTitle = onvm.maximumStorageSizeTitle,
                    maximumStorageSize = onvm.maximumStorageSize,
                    errorSize = azureSqlDatabaseSettings.SizeCheck.ErrorSize,
                    warningSize = azureSqlDatabaseSettings.SizeCheck.WarningSize,
                    evaluationTypes = evaluationTypes
                },
                Template = "AzureDatabase_SizeCheck_Edit"
            });
        }

        /// <summary>
        /// Narrows a connection to SqlServerSettings and returns the same reference rather than a
        /// copy, so the save actions change the live settings in place. Any other connection type
        /// throws NotImplementedException, naming the actual type.
        /// </summary>
        internal static SqlServerSettings GetSqlServerSettings(ConnectionBase connection)
        {
            if (connection is SqlServerSettings s)
            {
                return s;
            }

            throw new NotImplementedException($"Bad connection type ({connection.GetType()})");
        }
    }
}
