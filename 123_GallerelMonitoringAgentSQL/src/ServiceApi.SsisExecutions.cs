/*
 * Builds the data for a paged view of SSIS execution history and returns it as a collection
 * response. The data covers either a folder/project or a folder/project/package, plus the
 * partial-interval settings of the matching configured project. ViewSSISExecutions validates the
 * arguments, splits the resource path and reads settings. It then counts executions, fetches one
 * page of them, builds pagination, finds the project in the connection's SSIS configuration and
 * passes it to GetPartialIntervals for template-ready interval objects. Exceptions raised inside
 * the try block become an internal server error response rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Flurl;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Formatting = Newtonsoft.Json.Formatting;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;
using Link = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Link;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Common.Mustache;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        /// <summary>
        /// Converts each configured interval into an ExpandoObject for a template: booleans become
        /// "checked" or "ng-hide"/"ng-show" strings, and two weekday option lists mark the start
        /// and end days as "selected". When the project, its time configuration or its interval
        /// list is null or empty, an empty list is returned.
        /// </summary>
        private List<object> GetPartialIntervals(SSISProject project)
        {
            var partialIntervals = new List<object>();

            if (project != null && project.TimeConfiguration != null && project.TimeConfiguration.Intervals != null && project.TimeConfiguration.Intervals.Count > 0)
            {
                // Keys use DayOfWeek numbering, where Sunday is 0, so they can be compared
                // directly with the integer cast of an interval's start or end day.
                var weekdays = new Dictionary<int, string>
                {
                    {1, "Monday"},
                    {2, "Tuesday"},
                    {3, "Wednesday"},
                    {4, "Thursday"},
                    {5, "Friday"},
                    {6, "Saturday"},
                    {0, "Sunday"}
                };

                var index = 0;

                foreach (var interval in project.TimeConfiguration.Intervals)
                {
                    dynamic newitem = new ExpandoObject();

                    newitem.DisplayName = interval.DisplayName ?? "";
                    newitem.Id = interval.Id;
                    newitem.Enabled = interval.Enabled ? "checked" : "";
                    newitem.ShowDisabled = interval.Enabled ? "ng-hide" : "ng-show";
                    // Index is the zero-based position in Intervals, so the third interval gets 2.
                    newitem.Index = index++;

                    // Any Type other than Floating or FloatingMultipleDays keeps this default
                    // label.
                    var isFloatingString = "Default(evaluate whole interval)";

                    if (interval.Type == PartialIntervalType.Floating)
                    {
                        isFloatingString = "Floating";
                    }
                    else if (interval.Type == PartialIntervalType.FloatingMultipleDays)
                    {
                        isFloatingString = "Floating multiple days";
                    }

                    newitem.Type = isFloatingString;
                    newitem.FloatingTimeSpan = interval.FloatingTimeSpan;
                    // The time span is shown for both floating types, while the day checkboxes are
                    // shown only for FloatingMultipleDays.
                    newitem.ShowFloatingTimeSpan = interval.Type != PartialIntervalType.Default;
                    newitem.ShowDays = interval.Type == PartialIntervalType.FloatingMultipleDays;
                    // Reads interval.DaysOfWeek without a null check; each day flag becomes
                    // "checked" or an empty string.
                    newitem.DaysOfWeek = new
                    {
                        monday = interval.DaysOfWeek.Monday ? "checked" : "",
                        tuesday = interval.DaysOfWeek.Tuesday ? "checked" : "",
                        wednesday = interval.DaysOfWeek.Wednesday ? "checked" : "",
                        thursday = interval.DaysOfWeek.Thursday ? "checked" : "",
                        friday = interval.DaysOfWeek.Friday ? "checked" : "",
                        saturday = interval.DaysOfWeek.Saturday ? "checked" : "",
                        sunday = interval.DaysOfWeek.Sunday ? "checked" : ""
                    };

                    var startWeekdays = new List<FormSelectValue>();

                    foreach (var day in weekdays)
                    {
                        startWeekdays.Add(new FormSelectValue
                        {
                            DisplayValue = day.Value,
                            Value = day.Key.ToString(),
                            Title = day.Value,
                            Attributes = day.Key == (int)interval.Start.DayOfWeek ? "selected" : ""
                        });
                    }

                    // A second list is needed because the selected option follows End.DayOfWeek,
                    // which can differ from the start day.
                    var endWeekdays = new List<FormSelectValue>();

                    foreach (var day in weekdays)
                    {
                        endWeekdays.Add(new FormSelectValue
                        {
                            DisplayValue = day.Value,
                            Value = day.Key.ToString(),
                            Title = day.Value,
                            Attributes = day.Key == (int) interval.End.DayOfWeek ? "selected" : ""
                        });
                    }

                    newitem.StartDay = startWeekdays;
                    newitem.StartTime = interval.Start.Time;
                    newitem.EndDay = endWeekdays;                    
                    newitem.EndTime = interval.End.Time;
                    partialIntervals.Add(newitem);
                }
            }

            return partialIntervals;
        }

        /// <summary>
        /// Returns the validation response as-is whenever ValidateArgsAndConnection yields one,
        /// before any parsing.
        /// </summary>
        public ApiCollection ViewSSISExecutions(string resourceName, string categoryName, string applicationName, int page)
        {
            var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (response != null)
                return response;

            // Package categories expect "folder/project/package" and "SSIS Project" expects
            // "folder/project"; other categories are not length-checked and use only the first
            // segment.
            var names = resourceName.Split('/');

            // && binds tighter than ||, so this reads as a package category without three segments
            // or a project category without two. The throw sits outside the try, so it reaches the
            // caller instead of becoming a 500 response.
            if ((categoryName == "SSIS Package" || categoryName == "SSIS Master Package") && names.Count() != 3 ||
                categoryName == "SSIS Project" && names.Count() != 2)
            {
                throw new Exception("Application name not valid");
            }

            var folderName = names[0];
            string projectName = null;
            string packageName = null;


            if (categoryName == "SSIS Package" || categoryName == "SSIS Master Package")
            {
                projectName = names[1];
                packageName = names[2];
            }
            else if (categoryName == "SSIS Project")
            {
                projectName = names[1];
            }

            var limit = 10;

            try
            {
                var settings =
                    ReadFromSettingsFileJson<SettingsModel>();

                var sqlHelper = new SqlSourceHelper(ref _settings);

                var connection = GetConnection(applicationName, settings);

                // A page of 0 is treated as 1, so both values request the first page.
                if (page == 0)
                {
                    page++;
                }

                var executions = new List<object>();
                // Counting comes first so the page query is skipped when nothing exists;
                // pagination is still built from the count of 0.
                var count = sqlHelper.SSISPackageExecutionsCount(folderName, projectName, packageName, connection);

                if (count > 0)
                {
                    var history = sqlHelper.SSISPackageExecutions(folderName, projectName, packageName, connection, page, limit);

                    // itemNumber restarts at 0 on every page, numbering rows within the page only.
                    var itemNumber = 0;
                    foreach (var execution in history)
                    {
                        // Each row carries both the offset-aware and the DateTime formatting of
                        // start and end times; an end time equal to DateTimeOffset.MinValue is
                        // rendered as "-".
                        executions.Add(new
                        {
                            itemNumber = itemNumber++,
                            statusIcon = execution.StatusIcon,
                            status = execution.StatusName,
                            executionId = execution.ExecutionId,
                            folderName = execution.FolderName,
                            projectName = execution.ProjectName,
                            packageName = execution.PackageName,
                            startTime = execution.StartTime.ToFormattedDateTime(settings.CultureInfo),
                            startDatetime = execution.StartTime.DateTime.ToFormattedDateTime(settings.CultureInfo),
                            endTime = execution.EndTime == DateTimeOffset.MinValue ? "-" : execution.EndTime.ToFormattedDateTime(settings.CultureInfo),
                            endDatetime = execution.EndTime == DateTimeOffset.MinValue ? "-" : execution.EndTime.DateTime.ToFormattedDateTime(settings.CultureInfo),
                            duration = TimeSpan.FromMilliseconds(execution.Duration).ToReadableString(),
                            machine = execution.Machine,
                            executedCount = execution.ExecutedCount
                        });
                    }
                }

                var pagination = new PaginationViewModel(count, page, limit);

                pagination.GeneratePages();

                // The lookup matches on project and folder names only, so package views show the
                // intervals of their project. If no configured project matches, Intervals stays
                // empty and SaveTimeMessage stays null.
                var ssisProject = connection.SSIS.SSISProjects.Where(x => x.ProjectName == projectName && x.FolderName == folderName).FirstOrDefault();

                var newIntervals = new List<object>();

                if (ssisProject != null)
                {
                    newIntervals = GetPartialIntervals(ssisProject);
                }


                var viewData = new
                {
                    Folder = folderName,
                    Project = projectName,
                    Package = packageName,
                    Executions = executions,
                    CurrentPage = page,
                    Pagination = pagination,
                    Intervals = newIntervals,
                    SaveTimeMessage = newIntervals.Count() > 0 ? "Intervals found" : null
                };

                var collection = CreateCollection_SingleOk(viewData);

                // Only the three known categories set a template; any other category leaves
                // Template unassigned.
                if (categoryName == "SSIS Master Package" || categoryName == "SSIS Package")
                {
                    collection.Template = GetTemplate("ViewSSISExecutionsPackage");
                }
                else if (categoryName == "SSIS Project")
                {
                    collection.Template = GetTemplate("ViewSSISExecutionsProject");
                }


                response = Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // The message combines the resource name and the exception text, but only that
                // string is used, in a response with code "500".
                var fallback = new ExecutedActionMessage
                {
                    Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, ex.Message),
                    StatusOk = false
                };

                response = Response_InternalServerError("500", "Exception", fallback.Message);
            }

            return response;
        }
    }
}
