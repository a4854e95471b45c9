/*
 * Turns the SSIS catalog state of a monitored SQL Server into applications and resources, and
 * serves the remote actions that page through SSIS executions, their event overview and their
 * event messages. GetState runs an availability query first and, only if it succeeds, loads
 * folders, projects, packages and failed executions through SSISDBDataAccess; SSISInstance and
 * Evaluate then read that SqlServerState. Evaluate creates one application per folder/project,
 * named "connection/folder/project". It marks packages with failed executions newer than the
 * configured clear dates, and adds Unavailable entries for configured projects and packages that
 * the server lacks. The remote actions recover connection, folder and project from that same name
 * through TryParseSSISNames, so the name format and the parser must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Managers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.SSIS;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using LazyCache;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    internal class SSISHelper
    {
        readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Static, so one cache is shared by every SSISHelper and by the static action methods;
        /// SSISViewExecutions stores server info in it, keyed by connection string.
        /// </summary>
        static readonly IAppCache _cache = new CachingService();
        protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger("SSIS Helper");
        /// <summary>
        /// Registers a new application for one folder/project pair and a project resource under it,
        /// and appends both to a.result. The application name joins connection, folder and project
        /// with slashes, the format TryParseSSISNames splits apart again. Each call takes a new id
        /// from the source manager. Returns the project resource so callers can change its status
        /// afterwards.
        /// </summary>
        private static Resource Folder(Folder folder, Project project, out Application application, ref EvaluateData a)
        {
            application = new Application
            {
                ApplicationId = a.sourceManager.GetNextApplicationId(),
                Name = $"{a.connection.Name}/{folder.Name}/{project.Name}"
            };
            a.result.Applications.Add(application);

            var res = new Resource
            {
                ApplicationId = application.ApplicationId,
                CategoryId = 11,
                StatusCode = ResourceStatusCode.Ok,
                Name = project.Name,
                Description = project.Description
            };
            a.result.Resources.Add(res);

            return res;
        }

        /// <summary>
        /// Adds one package resource under the given application; entry-point packages get category
        /// 12, all others 13. Status starts as Ok, and Evaluate downgrades it after the call by
        /// changing the returned object, which is the same instance held in a.result.
        /// </summary>
        private static Resource Package(Application application, Package package, ref EvaluateData a)
        {
            var result = new Resource
            {
                ApplicationId = application.ApplicationId,
                CategoryId = package.EntryPoint ? 12 : 13,
                StatusCode = ResourceStatusCode.Ok,
                Name = package.Name,
                Description = package.Description
            };
            a.result.Resources.Add(result);
            return result;
        }
        /// <summary>
        /// Bundles the values Folder and Package need into one argument. It is a struct passed by
        /// ref, so its fields are not copied per call, and the result collections it references are
        /// shared throughout one Evaluate run.
        /// </summary>
        private struct EvaluateData
        {
            public ISourceManager sourceManager;
            public SqlServerSettings connection;
            public ResourcesApplications result;
        }
        public SSISHelper(ExtendedServiceSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Builds applications and resources from an SqlServerState produced by GetState, together
        /// with the configured project list. When the server or the SSIS catalog is unreachable, or
        /// SSIS state is null, it returns an empty ResourcesApplications, so the missing-project
        /// checks below also run only when the catalog is reachable.
        /// </summary>
        public ResourcesApplications Evaluate(SqlServerState serverState, SqlServerSettings connection, ISourceManager sourceManager)
        {
            EvaluateData a;
            a.sourceManager = sourceManager;
            a.connection = connection;
            a.result = new ResourcesApplications();
            if (serverState.IsConnectionAvailable && serverState.SSIS != null)
            {
                var SSIS = serverState.SSIS;
                if (SSIS.IsConnectionAvailable)
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    // Maps configured project names to what the server actually has, so the second
                    // pass can tell configured projects that exist from those that do not. Only
                    // projects that have settings are recorded.
                    var createdProjects = new Dictionary<string, CreatedProject>();

                    foreach (var folder in SSIS.Folders)
                    {
                        foreach (var project in folder.Projects)
                        {
                            // Every server project gets an application and an Ok project resource,
                            // whether or not it is configured.
                            var folderRes = Folder(folder, project, out var application, ref a);

                            // Null when the project is not in the settings; CheckClearDateTime
                            // then counts every failure of the project.
                            var projectSettings = a.connection.SSIS.GetSSISProject(folder.Name, project.Name);

                            // A deferred query: it runs again for each package in the loop below.
                            // Each run keeps only this project's project-level failures that pass
                            // the clear-date check.
                            var projectFailedExecutions = SSIS.FailedExecutions.Where(e => e.ObjectType == ObjectType.Project &&
                                                                                     e.ObjectId == project.ProjectId &&
                                                                                    CheckClearDateTime(e, projectSettings));
                            foreach (var package in project.Packages)
                            {
                                var packageRes = Package(application, package, ref a);

                                // A package turns to Error when any remaining failure carries its
                                // name, as matched by Strings.Compare; the project resource itself
                                // keeps its Ok status.
                                if (projectFailedExecutions.Any(e => Strings.Compare(e.PackageName, package.Name)))
                                {
                                    packageRes.StatusCode = ResourceStatusCode.Error;
                                    packageRes.LogText = "Failed executions detected";
                                }
                            }

                            // Keyed by project name only, so if two folders hold a configured
                            // project with the same name, only the later one stays in the map.
                            if (projectSettings != null)
                                createdProjects[projectSettings.ProjectName] =
                                    new CreatedProject(project.Packages, application);
                        }
                    }

                    // Come from json config file BEGIN
                    foreach (SSISProject projectSettings in
                             a.connection.SSIS.SSISProjects)
                    {
                        // Second pass over the settings. A configured project absent from the
                        // server still gets an application and a project resource, marked
                        // Unavailable, but none of its configured packages are added.
                        if (!createdProjects.ContainsKey(projectSettings.ProjectName))
                        {
                            var folder1 = new Folder
                            {
                                Name = projectSettings.FolderName
                            };
                            var project1 = new Project
                            {
                                Description = projectSettings.Description,
                                Name = projectSettings.ProjectName
                            };

                            var folderRes1 = Folder(folder1, project1, out var application, ref a);
                            // Folder() returned the resource object stored in a.result, so setting
                            // the status here updates that stored entry.
                            folderRes1.StatusCode = ResourceStatusCode.Unavailable;
                        }
                        else
                        {
                            var createdProject = createdProjects[projectSettings.ProjectName];
                            var application = createdProjects[projectSettings.ProjectName].Application;
                            foreach (var packageSettings in projectSettings.Packages)
                            {
                                // Configured packages that the server project lacks are added as
                                // Unavailable, non-entry-point resources (category 13) under the
                                // existing application. Packages already present keep the status
                                // set in the first pass.
                                if (!createdProject.CreatedPackages.ContainsKey(packageSettings.PackageName))
                                {
                                    var package2 = new Package
                                    {
                                        Name = packageSettings.PackageName,
                                        EntryPoint = false,
                                        Description = String.Empty
                                    };
                                    var packageRes2 = Package(application, package2, ref a);
                                    packageRes2.StatusCode = ResourceStatusCode.Unavailable;
                                }
                            }
                        }
                    }
                    // Come from json config file END
                }
            }

            return a.result;
        }

        /// <summary>
        /// A missing date compares as true, so any start time counts as "after" it.
        /// </summary>
        private static bool CompareDateTime(DateTimeOffset dt, DateTimeOffset? dt2)
        {
            if (dt2.HasValue)
            {
                // Strictly greater, so an execution that starts exactly at the clear date is not
                // counted.
                return dt > dt2;
            }
            return true;
        }
        /// <summary>
        /// An execution counts as a failure only if it started strictly after the clear date set
        /// for it. When no project settings exist, every execution counts. When settings exist but
        /// no clear date is set, CompareDateTime returns true and the execution counts.
        /// </summary>
        private static bool CheckClearDateTime(Execution e, SSISProject projectSettings)
        {
            if (projectSettings != null)
            {
                // Package-level executions must first pass the clear date of their own package,
                // matched by exact, case-sensitive name; when no package entry matches, this check
                // is skipped.
                if (e.ObjectType == ObjectType.Package)
                {
                    var pp = projectSettings.Packages.FirstOrDefault(p => String.Equals(p.PackageName, e.PackageName));
                    if (pp != null && !CompareDateTime(e.StartTime, pp.GetClearDateTime()))
                    {
                        return false;
                    }
                }

                // Every execution, package-level or not, must then also pass the project clear
                // date, so the later of the two dates decides. With a project clear date T1 and a
                // later package clear date T2, a package execution started between T1 and T2 fails
                // the package check and is ignored, while one started after T2 passes both.
                if (!CompareDateTime(e.StartTime, projectSettings.GetClearDateTime()))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Records one server project's package names and its application, so the settings pass can
        /// add missing packages under the same application.
        /// </summary>
        private class CreatedProject
        {
            public CreatedProject(List<Package> packages, Application application)
            {
                // Only the keys are used, as a set. Package names must be unique within a project,
                // because ToDictionary throws on a duplicate key.
                CreatedPackages = packages.ToDictionary(p => p.Name, _ => true);
                Application = application;
            }

            public Dictionary<string, bool> CreatedPackages { get; set; }
            public Application Application { get; set; }
        }

        /// <summary>
        /// Opens a connection and runs the embedded SSIS_CheckAvailability.sql script. Any
        /// exception while connecting, running or reading means unavailable: it is logged and
        /// returned through the out parameter, which is null on success.
        /// </summary>
        internal bool CheckAvailability(SqlServerSettings connection, out Exception exception)
        {
            try
            {
                using (var conn = new SqlConnection(connection.ConnectionString))
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = SqlSourceHelper.GetSqlStatement("SSIS_CheckAvailability.sql");

                        cmd.CommandType = CommandType.Text;

                        using (var reader = cmd.ExecuteReader())
                        {
                            // Reads every row and discards it, so errors raised while streaming
                            // results also surface inside the try.
                            do { } while (reader.Read());
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception x)
            {
                exception = x;
                _log.Error($"Error while connecting to check the SSISDB availability, for SQL Server configuration {connection.Name}", x);
                return false;
            }
            exception = null;
            return true;
        }

        /// <summary>
        /// Checks availability first and loads folders and failed executions only when that
        /// succeeds. Otherwise those two properties are not set here and ConnectionException holds
        /// the cause; Evaluate does not read them in that case.
        /// </summary>
        internal SSISState GetState(SqlServerSettings connection)
        {
            var sSIS = new SSISState();
            sSIS.IsConnectionAvailable = CheckAvailability(connection, out var exception);
            sSIS.ConnectionException = exception;
            if (sSIS.IsConnectionAvailable)
            {
                var helper = new SSISDBDataAccess(connection.ConnectionString);

                sSIS.Folders = helper.GetAllPaths();
                sSIS.FailedExecutions = helper.GetFailedExecutions();

            }
            return sSIS;
        }

        /// <summary>
        /// Produces exactly one resource, category 10, that stands for SSIS on this server under
        /// the given application.
        /// </summary>
        internal ResourcesApplications SSISInstance(SqlServerState serverState, Application application)
        {
            var resources = new ResourcesApplications();
            var res = new Resource
            {
                ApplicationId = application.ApplicationId,
                CategoryId = 10,
                StatusCode = ResourceStatusCode.Ok,
                Name = "SSIS",
                Description = "SQL Server Integration Services"
            };

            // There are two failure cases. If the server connection is down or no SSIS state was
            // gathered, the server's own log text is used. If the server is up but the SSISDB
            // check failed, the log text comes from the stored connection exception.
            if (serverState.IsConnectionAvailable && serverState.SSIS != null)
            {
                var SSIS = serverState.SSIS;
                if (!SSIS.IsConnectionAvailable)
                {
                    res.StatusCode = ResourceStatusCode.Unavailable;
                    res.LogText = SqlSourceHelper.GetSqlExceptionLogText(SSIS.ConnectionException);

                }
            }
            else
            {
                res.StatusCode = ResourceStatusCode.Unavailable;
                res.LogText = serverState.IsConnectionAvailableLogText;
            }

            resources.Resources = new List<Resource> { res };

            return resources;
        }

        /// <summary>
        /// Splits an application name built by Folder() into its three parts. The first group is
        /// greedy, so extra slashes stay in the first part: "a/b/c/d" gives configuration "a/b",
        /// folder "c" and project "d". Names with fewer than two slashes fail and set all outputs
        /// to null. Empty segments are allowed, so "//" succeeds with three empty strings.
        /// </summary>
        internal static bool TryParseSSISNames(string applicationName, out string configruationName, out string folderName,
                                               out string projectName)
        {
            var m = Regex.Match(applicationName, @"^(.*)\/(.*)\/(.*)$");

            if (m.Success)
            {
                configruationName = m.Groups[1].Value;
                folderName = m.Groups[2].Value;
                projectName = m.Groups[3].Value;
                return true;
            }
            else
            {
                configruationName = null;
                folderName = null;
                projectName = null;
                return false;
            }
        }

        /// <summary>
        /// Remote action that lists one page of executions for an SSIS project or package resource.
        /// Filters come from x.Json when it is present and are defaults otherwise. The response
        /// carries the rows, the pagination, cached server info and the effective filters,
        /// serialised so the view can resubmit them.
        /// </summary>
        internal static RemoteActionExecutionResponse SSISViewExecutions(RemoteActionExecution x, ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            if (TryParseSSISNames(x.ApplicationName, out var configurationName, out var folderName, out var projectName))
            {
                const int maxCount = 10;

                SSISViewExecutionsFilterSettings filters;
                if (!string.IsNullOrEmpty(x.Json))
                {
                    filters = JsonConvert.DeserializeObject<SSISViewExecutionsFilterSettings>(x.Json);
                }
                else
                {
                    filters = new SSISViewExecutionsFilterSettings();
                }
                // Page provided or default
                var page = filters.Page;
                // Page 0 is treated as unset and becomes the first page.
                if (page == 0)
                {
                    page = 1;
                }

                string packageName = null;
                // Any category other than SSIS_PROJECT is treated as a package resource.
                var isPackageResource = x.DatabaseCategory != DatabaseCategoryId.SSIS_PROJECT;
                if (isPackageResource)
                {
                    // For a package resource, an empty package filter defaults to the resource's
                    // own name, so the query covers that package unless the caller names another.
                    if (string.IsNullOrEmpty(filters.PackageName))
                    {
                        filters.PackageName = x.ResourceName;
                    }

                    packageName = x.ResourceName;
                }


                var serverSettings = ActionManager.GetSqlServerSettings(connection);

                var helper = new SqlSourceHelper(tSettings);

                var rows = new List<object>();

                // The total count comes first, and the page query runs only when it is positive;
                // otherwise rows stays empty and pagination is built from zero rows.
                var numberOfRows = helper.SSISPackageExecutionsCount(folderName, projectName, filters, serverSettings);

                if (numberOfRows > 0)
                {
                    var executions = helper.SSISPackageExecutions(folderName, projectName, filters,
                                                                   serverSettings, page, maxCount);
                    var count = 0;
                    foreach (var execution in executions)
                    {
                        // Each row is an anonymous object the template reads by these property
                        // names. index is the zero-based position within the page, an EndTime of
                        // DateTimeOffset.MinValue is shown as "-", and the duration in
                        // milliseconds is floored before formatting.
                        rows.Add(new
                        {
                            index = count++,

                            statusIcon = execution.StatusIcon,
                            statusText = execution.StatusName,

                            executionId = execution.ExecutionId,

                            folderName = execution.FolderName,
                            projectName = execution.ProjectName,
                            packageName = execution.PackageName,

                            startTime = execution.StartTime.ToFormattedDateTime(tSettings.CultureInfo),

                            startTimeTicksDotNet = execution.StartTime.DateTime.ToFormattedDateTime(tSettings.CultureInfo),

                            endTime = execution.EndTime == DateTimeOffset.MinValue ? "-" : execution.EndTime.ToFormattedDateTime(tSettings.CultureInfo),

                            endTimeTicksDotNet = execution.EndTime == DateTimeOffset.MinValue ? "-" : execution.EndTime.DateTime.ToFormattedDateTime(tSettings.CultureInfo),

                            durationText = TimeSpans.Floor(TimeSpan.FromMilliseconds(execution.Duration), 1).ToReadableString(0, TimeSpans.DisplayFormat.Concatenate),
                            machineName = execution.Machine,

                            executedCount = execution.ExecutedCount
                        });
                    }

                }

                // Sized from the total count, the requested page and ten rows per page.
                var pagination = new PaginationViewModel(numberOfRows, page, maxCount);

                pagination.GeneratePages();

                _ = serverSettings.SSIS.SSISProjects.Where(p => p.ProjectName == projectName && p.FolderName == folderName)
                                                    .FirstOrDefault();

                // Server info is fetched once per connection string and reused until an absolute
                // expiry set DefaultCacheTime seconds after the fetch.
                var databaseConnection = _cache.GetOrAdd(connection.ConnectionString,
                                                                     () => SqlSourceHelper.GetServerInfo(connection), DateTimeOffset.Now.AddSeconds(tSettings.DefaultCacheTime));

                // Update Page to match NumberOfPages
                filters.Page = Math.Min(pagination.NumberOfPages, page);

                // The page clamp above and the date defaults below take effect after both queries
                // have run, so they change only the filters returned in filtersJsonString, not the
                // rows already fetched. A request for page 5 when only 2 pages exist still queries
                // page 5 but returns Page as 2.
                if (filters.DateTimeTo == null)
                {
                    filters.DateTimeTo = DateTime.UtcNow;
                }

                if (filters.DateTimeFrom == null)
                {
                    // The clear date is read from the settings file, using the configuration name
                    // parsed from the application name. Package resources use their package's
                    // clear date and project resources the project's, converted to UTC.
                    var folder = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>().Connections.First(l => l.Name == configurationName)
                                                                                                .SSIS.GetSSISProject(folderName, projectName);

                    if (folder != null)
                    {
                        if (isPackageResource)
                        {

                            var packageProject = folder.Packages.FirstOrDefault(p => string.Equals(p.PackageName, filters.PackageName));
                            if (packageProject != null)
                            {
                                var date = packageProject.GetClearDateTime();
                                if (date.HasValue)
                                {
                                    filters.DateTimeFrom = date.Value.ToUniversalTime().DateTime;
                                }
                            }

                        }
                        else
                        {
                            var date = folder.GetClearDateTime();
                            if (date.HasValue)
                            {
                                filters.DateTimeFrom = date.Value.ToUniversalTime().DateTime;
                            }
                        }
                    }

                    // When no clear date is found, the window starts seven days before now.
                    if (filters.DateTimeFrom == null)
                    {
                        filters.DateTimeFrom = DateTime.UtcNow.AddDays(-7);
                    }
                }


                // filtersJsonString lets the view send the effective filters back with the next
                // page request.
                var vm = new
                {
                    resourceName = x.ResourceName,
                    folderName = folderName,
                    applicationName = x.ApplicationName,
                    databaseConnection = databaseConnection,
                    projectName = projectName,
                    packageName = packageName,
                    isPackageResource = isPackageResource,
                    rows = rows,
                    pagination = pagination,
                    selectedCategory = x.CategoryName,
                    filtersJsonString = JsonConvert.SerializeObject(filters)
                };

                return x.Succeed(new RemoteActionExecutionResponse { ViewModel = vm, Template = "SSIS_ViewExecutions" });
            }

            // Reached only when the application name does not split into three parts; the error is
            // logged and returned as a common error template.
            var msg = $"Bad application name '{x.ApplicationName}'";
            x.Log.Error(msg);
            return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("View SSIS Executions", msg, new List<AlertViewModelBase>
            {
                new AlertViewModelBase
                {
                    Heading = "Error",
                    Paragraph = msg
                }
            }));
        }

        /// <summary>
        /// Remote action that returns one page of ten rows from the event overview of a single
        /// execution. x.Json must be a JSON array whose first element has executionId, index and
        /// page. It is parsed before the name check, so malformed input throws here instead of
        /// producing the error template. index and page are echoed back in the view model.
        /// </summary>
        internal static RemoteActionExecutionResponse SSISGetEventOverview(RemoteActionExecution x, ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            const int maxCount = 10;
            dynamic json = JObject.Parse(JArray.Parse(x.Json)[0].ToString());
            var executionId = (long)json.executionId;
            var index = (int)json.index;
            var page = (int)json.page;

            if (TryParseSSISNames(x.ApplicationName, out var configurationName, out var folderName, out var projectName))
            {
                var serverSettings = ActionManager.GetSqlServerSettings(connection);
                var helper = new SqlSourceHelper(tSettings);

                // The parsed names only validate the request; both queries use just the connection
                // settings and executionId. The count is a separate query, so pagination covers
                // every overview entry of the execution.
                var pagination = new PaginationViewModel(helper.SSISPackageExecutionOverviewCount(serverSettings, executionId), page, maxCount);
                pagination.GeneratePages();

                var viewModel = new
                {
                    index,
                    rows = helper.SSISPackageExecutionOverview(serverSettings, executionId, page, maxCount).Select(p =>
                                            new
                                            {
                                                statusIcon = p.StatusIcon,
                                                startTimeTicksDotNet = p.StartTime.ToFormattedDateTime(tSettings.CultureInfo),
                                                startTimeTicks = p.StartTime.DateTime.ToFormattedDateTime(tSettings.CultureInfo),
                                                durationText = TimeSpans.Floor(TimeSpan.FromMilliseconds(p.ExecutionDuration), 1).ToReadableString(0, TimeSpans.DisplayFormat.Concatenate),
                                                packageName = p.PackageName,
                                                executableName = p.ExecutableName,
                                                execPath = p.ExecutionPath
                                            }).ToList(),
                    page,
                    pagination,
                };

                return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel });
            }

            var msg = $"Bad application name '{x.ApplicationName}'";
            x.Log.Error(msg);
            return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Get SSIS Event Overview", msg, new List<AlertViewModelBase>
            {
                new AlertViewModelBase
                {
                    Heading = "Error",
                    Paragraph = msg
                }
            }));
        }

        /// <summary>
        /// Uses the same request shape, name check and ten-row paging as SSISGetEventOverview, but
        /// returns the execution's event messages with type, time, text, source, subcomponent and
        /// execution path.
        /// </summary>
        internal static RemoteActionExecutionResponse SSISGetEventMessages(RemoteActionExecution x, ExtendedServiceSettings tSettings, ConnectionBase connection)
        {
            const int maxCount = 10;
            dynamic json = JObject.Parse(JArray.Parse(x.Json)[0].ToString());
            var executionId = (long)json.executionId;
            var index = (int)json.index;
            var page = (int)json.page;

            if (TryParseSSISNames(x.ApplicationName, out var configurationName, out var folderName, out var projectName))
            {
                var serverSettings = ActionManager.GetSqlServerSettings(connection);
                var helper = new SqlSourceHelper(tSettings);

                // Counts all messages of the execution to size the pagination; the rows come from
                // a second query for the requested page.
                var pagination = new PaginationViewModel(helper.SSISPackageEventMessagesCount(serverSettings, executionId), page, maxCount);
                pagination.GeneratePages();

                var viewModel = new
                {
                    index,
                    rows = helper.SSISPackageEventMessages(serverSettings, executionId, page, maxCount).Select(p =>
                                            new
                                            {
                                                statusIcon = p.StatusIcon,
                                                messageType = p.MessageTypeText,
                                                messageTime = p.MessageTime.ToFormattedDateTime(tSettings.CultureInfo),
                                                messageTimeTicksDotNet = p.MessageTime.DateTime.ToFormattedDateTime(tSettings.CultureInfo),
                                                message = p.Message,
                                                messageSourceName = p.MessageSourceName,
                                                subcomponentName = p.SubcomponentName,
                                                execPath = p.ExecutionPath
                                            }).ToList(),
                    page,
                    pagination,
                };

                return x.Succeed(new RemoteActionExecutionResponse { ViewModel = viewModel });
            }

            var msg = $"Bad application name '{x.ApplicationName}'";
            x.Log.Error(msg);
            return x.Fail(new RemoteActionExecutionResponse.CommonTemplateError("Get SSIS Event Messages", msg, new List<AlertViewModelBase>
            {
                new AlertViewModelBase
                {
                    Heading = "Error",
                    Paragraph = msg
                }
            }));
        }
    }
}
