namespace Gallerel.MonitoringAgent.NonEvents
{
    using log4net;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Common.Time;
    using Gallerel.Libraries.Model.Api.v4.FlowSearch;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Service;
    using Gallerel.MonitoringAgent.NonEvents.Contracts;
    using Gallerel.MonitoringAgent.NonEvents.Helpers;
    using Gallerel.MonitoringAgent.NonEvents.Models;
    using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
    using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
    using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// ApiService.
    /// </summary>
    public partial class ServiceApi
    {
        #region Methods

        /// <summary>
        /// Determines the type and settings for a partial interval.
        /// </summary>
        /// <param name="partialInterval">The partial interval configuration.</param>
        /// <returns>A tuple containing the interval type name, sliding window flag, floating timespan text, and selected weekdays text.</returns>
        private static (string PartialIntervalType, bool IsSlidingWindow, string FloatingTimeSpanText, string SelectedWeekdays) DeterminePartialIntervalTypeInfo(PartialInterval partialInterval)
        {
            var isSlidingWindow = false;
            var floatingTimeSpanText = string.Empty;
            var partialIntervalType = "Default (evaluate whole interval)";

            switch (partialInterval.Type)
            {
                case PartialIntervalType.SlidingWindow:
                    partialIntervalType = "Sliding Window";
                    isSlidingWindow = true;
                    floatingTimeSpanText = TimeSpans.ToReadableString(TimeSpan.Parse(partialInterval.FloatingTimeSpan, CultureInfo.InvariantCulture));
                    break;
                case PartialIntervalType.SlidingWindowMultipleDays:
                    partialIntervalType = "Sliding Window - Multiple Days";
                    isSlidingWindow = true;
                    floatingTimeSpanText = TimeSpans.ToReadableString(TimeSpan.Parse(partialInterval.FloatingTimeSpan, CultureInfo.InvariantCulture));
                    break;
                case PartialIntervalType.MultipleDays:
                    partialIntervalType = "Multiple Days";
                    break;
            }

            var selectedWeekdays = GetSelectedWeekdaysText(partialInterval, ref partialIntervalType);

            return (partialIntervalType, isSlidingWindow, floatingTimeSpanText, selectedWeekdays);
        }

        /// <summary>
        /// Gets the selected weekdays text and may modify the partial interval type.
        /// </summary>
        /// <param name="partialInterval">The partial interval configuration.</param>
        /// <param name="partialIntervalType">The partial interval type name (will be modified).</param>
        /// <returns>The selected weekdays text.</returns>
        private static string GetSelectedWeekdaysText(PartialInterval partialInterval, ref string partialIntervalType)
        {
            switch (partialInterval.Type)
            {
                case PartialIntervalType.Default:
                    return FormatDayRange(partialInterval);
                case PartialIntervalType.MultipleDays:
                    return partialInterval.DaysOfWeek.Selected;
                case PartialIntervalType.SlidingWindow:
                    partialIntervalType = $"{partialIntervalType} ({partialInterval.FloatingTimeSpan})";
                    return FormatDayRange(partialInterval);
                case PartialIntervalType.SlidingWindowMultipleDays:
                    partialIntervalType = $"{partialIntervalType} ({partialInterval.FloatingTimeSpan})";
                    return partialInterval.DaysOfWeek.Selected;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Formats a day range (start and end day) as a string.
        /// </summary>
        /// <param name="partialInterval">The partial interval configuration.</param>
        /// <returns>A formatted day range string.</returns>
        private static string FormatDayRange(PartialInterval partialInterval)
        {
            return $"{Enum.GetName(typeof(DayOfWeek), partialInterval.Start.DayOfWeek)} {partialInterval.Start.Time} -> {Enum.GetName(typeof(DayOfWeek), partialInterval.End.DayOfWeek)} {partialInterval.End.Time}";
        }

        /// <summary>
        /// Creates a view model for partial interval details display.
        /// </summary>
        /// <param name="nonEventView">The non-event view configuration.</param>
        /// <param name="partialInterval">The partial interval configuration.</param>
        /// <param name="count">The count of events found.</param>
        /// <param name="dateTimeinterval">The date time interval for the search.</param>
        /// <param name="searchJson">The search JSON.</param>
        /// <param name="intervalTypeInfo">The interval type information.</param>
        /// <returns>A formatted PartialIntervalViewModel.</returns>
        private PartialIntervalViewModel CreatePartialIntervalViewModel(
            NonEventView nonEventView,
            PartialInterval partialInterval,
            long count,
            DateTimeInterval dateTimeinterval,
            string searchJson,
            (string PartialIntervalType, bool IsSlidingWindow, string FloatingTimeSpanText, string SelectedWeekdays) intervalTypeInfo)
        {
            var timeSpanSearchInterval = TimeSpans.ToReadableString(TimeSpan.Parse(nonEventView.TimeConfiguration.TimeSpan, CultureInfo.InvariantCulture));
            var nowDateTimeLocal = DateTimeOffset.Now;

            PartialIntervalViewModel result = new PartialIntervalViewModel
            {
                Title = $"[{nonEventView.Name}].[{partialInterval.DisplayName}]".Replace("'", "'"),
                Description = nonEventView.Description,
                TimeSpan = timeSpanSearchInterval,
                TimeSpanToolTip = nonEventView.TimeConfiguration.TimeSpan,
                AuthenticationMethod = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
                PartialIntervalType = intervalTypeInfo.PartialIntervalType,
                IsSlidingWindow = intervalTypeInfo.IsSlidingWindow,
                FloatingTimeSpan = intervalTypeInfo.FloatingTimeSpanText,
                SelectedWeekdays = intervalTypeInfo.SelectedWeekdays,
                HasSchedule = nonEventView.SchedulingEnabled,
                ScheduleCount = nonEventView.SchedulingEnabled ? nonEventView.SchedulingIntervals.Count : 0,
                NumberOfEvents = count,
                IgnoreDates = GetIgnoreDates(ExtractIgnoreDatesIfPresent(nonEventView)),
                SearchTimeSpan = new SearchTimeSpanViewModel
                {
                    FromDateTime = dateTimeinterval.Start.DateTime.ToUniversalTime(),
                    ToDateTime = dateTimeinterval.End.DateTime.ToUniversalTime(),
                },
                InsideInterval = nowDateTimeLocal > dateTimeinterval.Start && nowDateTimeLocal < dateTimeinterval.End,

                ErrorThresholdMin = FormatThresholdMin(partialInterval.Error.Min, nonEventView.TimeConfiguration.Error.Min),
                ErrorThresholdMax = FormatThresholdMax(partialInterval.Error.Max),
                ErrorLogText = partialInterval.Error.LogText,
                WarningThresholdMin = FormatThresholdMin(partialInterval.Warning.Min, partialInterval.Warning.Min),
                WarningThresholdMax = FormatThresholdMax(partialInterval.Warning.Max),
                WarningLogText = partialInterval.Warning.LogText,
                LogViewIdHrefQuery = $"{{'searchJson':'{searchJson.Replace("'", "\\'")}' }}",
                LogViewIdHref = "{{actionApi.href.logView(" + nonEventView.LogViewId + ", logViewHrefSearchJson)}}",
            };

            if (!string.IsNullOrWhiteSpace(partialInterval.ClearDate))
            {
                result.ClearDate = partialInterval.ClearDate;
            }

            return result;
        }

        /// <summary>
        /// Extracts ignore dates from a non-event view if they exist.
        /// </summary>
        /// <param name="nonEventView">The non-event view to extract ignore dates from.</param>
        /// <returns>A list of ignore dates, or an empty list if none exist.</returns>
        private static List<IgnoreDate> ExtractIgnoreDatesIfPresent(NonEventView nonEventView)
        {
            if (nonEventView?.TimeConfiguration?.IgnoreDates != null
                && nonEventView.TimeConfiguration.IgnoreDates.Count > 0)
            {
                return nonEventView.TimeConfiguration.IgnoreDates;
            }

            return new List<IgnoreDate>();
        }

        /// <summary>
        /// Formats a minimum threshold value for display.
        /// </summary>
        /// <param name="minValue">The minimum value from the partial interval.</param>
        /// <param name="configMinValue">The minimum value from the time configuration.</param>
        /// <returns>Formatted string or "Disabled".</returns>
        private static string FormatThresholdMin(int minValue, int configMinValue)
        {
            return minValue != -1 && configMinValue != 0 ? minValue.ToString() : "Disabled";
        }

        /// <summary>
        /// Formats a maximum threshold value for display.
        /// </summary>
        /// <param name="maxValue">The maximum value to format.</param>
        /// <returns>Formatted string or "Disabled".</returns>
        private static string FormatThresholdMax(int maxValue)
        {
            return maxValue != -1 ? maxValue.ToString() : "Disabled";
        }

        /// <summary>
        /// Populates schedules for non-event view model.
        /// </summary>
        /// <param name="viewModel">The view model to populate schedules into.</param>
        /// <param name="nonEventView">The non-event view to get schedules from.</param>
        private static void PopulateSchedules(PartialIntervalViewModel viewModel, NonEventView nonEventView)
        {
            var index = 1;
            foreach (var schedule in nonEventView.SchedulingIntervals)
            {
                viewModel.Schedules.Add(new ScheduleViewModel
                {
                    DisplayName = schedule.DisplayName,
                    Interval = schedule.Interval,
                    Index = index++,
                    Name = schedule.AutoGeneratedNameToDisplay(),
                });
            }
        }

        /// <summary>
        /// Sets the suppress alerts flag based on ignore dates.
        /// </summary>
        /// <param name="viewModel">The view model to set the flag on.</param>
        /// <param name="nonEventView">The non-event view containing ignore dates.</param>
        /// <param name="dateTimeinterval">The date time interval to check against.</param>
        private static void SetSuppressAlertsFlag(PartialIntervalViewModel viewModel, NonEventView nonEventView, DateTimeInterval dateTimeinterval)
        {
            var ignoreDates = ExtractIgnoreDatesIfPresent(nonEventView);

            viewModel.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(
                ignoreDates,
                dateTimeinterval.Start,
                dateTimeinterval.Start);
        }

        /// <summary>
        /// Handles errors for partial interval details.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="ex">The exception that occurred.</param>
        /// <returns>An error collection response.</returns>
        private ApiCollection HandleDetailsPartialIntervalError(string resourceName, string categoryName, Exception ex)
        {
            var errorMessage = $"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'.";
            _log.Error(errorMessage, ex);

            var result = new Collection
            {
                Items = new List<Item>(),
            };

            result.Items.Add(new Item
            {
                Data = new Error
                {
                    Title = "Error",
                    Message = $"{errorMessage} Please review the diagnostics file for additional information.",
                },
            });

            result.Template = GetTemplate("Exception");
            return this.Response_Ok(result);
        }

        private static long DoSearchForPartialInterval(NonEventView nonEventView, PartialInterval partialInterval, out DateTimeInterval dateTimeinterval, out string searchJsonOut)
        {
            searchJsonOut = "null";
            long count = 0;
            var nowDateTimeLocal = DateTime.Now;
            var searchFromDateTimeLocal = nowDateTimeLocal.Subtract(TimeSpan.Parse(nonEventView.TimeConfiguration.TimeSpan, CultureInfo.InvariantCulture));
            var searchToDateTimeLocal = nowDateTimeLocal.Add(new TimeSpan(0, 0, 0));

            var uTCOffSet = TimeZoneInfo.Local.GetUtcOffset(searchFromDateTimeLocal.ToUniversalTime());
            var fromDateTimeOffSet = new DateTimeOffset(searchFromDateTimeLocal.ToLocalTime(), uTCOffSet);

            var uTCOffSetEnd = TimeZoneInfo.Local.GetUtcOffset(searchToDateTimeLocal.ToUniversalTime());
            var searchToDateTimeOffSet = new DateTimeOffset(searchToDateTimeLocal.ToLocalTime(), uTCOffSetEnd);
            dateTimeinterval = new DateTimeInterval
            {
                End = searchToDateTimeOffSet,
                Start = fromDateTimeOffSet,
            };

            // Get the endpoint, we need to know if 'sliding window - multiple days is used.
            // This will help us determine the starting day of the week to use.

            DateTime startTimeOfWeek;

            if (partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays ||
                partialInterval.Type == PartialIntervalType.MultipleDays)
            {
                // In this case there can be a search interval ending on any day of the week, the search
                // interval is always the same.

                startTimeOfWeek = SourceManager.GetStartDayForMultipleDays(nowDateTimeLocal, searchFromDateTimeLocal, searchToDateTimeLocal, partialInterval).LastOrDefault();
            }
            else
            {
                // Special case where we do not have any DaysOfWeek set
                var weekDateTime = DateTimeHelper.DayOfWeekDateTimes(searchFromDateTimeLocal, searchToDateTimeLocal, partialInterval.Start.DayOfWeek);
                if (weekDateTime.Count == 0)
                {
                    _ = FlowSearchHelper.FixUri(nonEventView, fromDateTimeOffSet, searchToDateTimeOffSet, 100, out var searchJson, out _);
                    searchJsonOut = searchJson;
                }

                startTimeOfWeek = weekDateTime.LastOrDefault();
            }

            if (startTimeOfWeek.Year > 1)
            {
                if (partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays ||
                    partialInterval.Type == PartialIntervalType.MultipleDays)
                {
                    // We are using Multiple Days, fix the partialInterval.End.DayOfWeek
                    partialInterval.End.DayOfWeek = startTimeOfWeek.DayOfWeek;
                }

                PartialIntervalSearchData psd = SourceManager.CreatePartialIntervalSearchData(DateTime.Now, partialInterval, startTimeOfWeek);

                var endPoint = FlowSearchHelper.FixUri(nonEventView, psd.StartInterval, psd.EndInterval, 0);
                _ = FlowSearchHelper.FixUri(nonEventView, fromDateTimeOffSet, searchToDateTimeOffSet, 100, out var searchJson, out _);
                searchJsonOut = searchJson;

                count = FlowSearchHelper.DoFlowSearchCount(nonEventView, endPoint);
            }

            return count;
        }

        /// <summary>
        /// Gets the partial interval from the resource name by matching display name or time range.
        /// </summary>
        private static PartialInterval GetPartialIntervalFromResourceName(
            string resourceName,
            string categoryName,
            NonEventView nonEventView)
        {
            // First try direct display name match
            var partialInterval = nonEventView.TimeConfiguration.Intervals
                .FirstOrDefault(pi => pi.DisplayName.Compare(resourceName));

            if (partialInterval != null)
            {
                return partialInterval;
            }

            // If not found, try parsing as day range
            var workString = resourceName;
            workString = workString.Substring(0, workString.Length - 1);

            var splitIndex = workString.LastIndexOf("'") + 1;
            workString = workString.Substring(splitIndex);

            var displayNameArray = workString.Split(' ');

            if (categoryName == "Partial Interval - Sliding Window - Multiple Days")
            {
                return null;
            }

            var dow = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), displayNameArray[0]);
            var dowEndDay = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), displayNameArray[3]);
            var start = new DayTime
            {
                DayOfWeek = dow,
                Time = displayNameArray[1],
            };

            var end = new DayTime
            {
                DayOfWeek = dowEndDay,
                Time = displayNameArray[4],
            };

            return nonEventView.TimeConfiguration.Intervals.FirstOrDefault(pi =>
                pi.Start.DayOfWeek == start.DayOfWeek && pi.Start.Time == start.Time && pi.End.DayOfWeek == end.DayOfWeek && pi.End.Time == end.Time);
        }

        /// <summary>
        /// Edits a partial interval by finding and presenting its configuration.
        /// </summary>
        /// <param name="resourceName">The resource name (encoded).</param>
        /// <param name="categoryName">The category name (e.g., "Hourly Interval", "Partial Interval").</param>
        /// <param name="applicationName">The application name (encoded).</param>
        /// <returns>API collection response.</returns>
        public ApiCollection EditPartialInterval(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                var nonEventView = settingsModel.NonEventViews.FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));

                var partialInterval = GetPartialIntervalFromResourceName(resourceName, categoryName, nonEventView);
                if (partialInterval == null)
                {
                    return this.Response_BadRequest("400", "Error: Resource not found in collection", $"PartialInterval '{resourceName}' does not exists since someone either changed the name or removed the partial interval configuration. Either wait a while or press the synchronize button and then retry the operation.");
                }

                // Execute partial interval search
                (long count, string searchJson) = ExecutePartialIntervalSearch(nonEventView, partialInterval);

                var result = new Collection
                {
                    Items = new List<Item>(),
                };

                // Create day of week lists and select items
                var daysOfWeekList = CreateDayOfWeekList();
                var startDays = this.BuildDaySelectList(daysOfWeekList, partialInterval.Start.DayOfWeek);
                var endDays = this.BuildDaySelectList(daysOfWeekList, partialInterval.End.DayOfWeek);

                // Convert interval type to display name
                var intervalTypeName = GetPartialIntervalTypeName(partialInterval.Type);

                result.Items.Add(this.CreatePartialIntervalEditItem(nonEventView, partialInterval, settingsModel, count, searchJson, startDays, endDays, intervalTypeName));

                result.Template = GetTemplates(new List<string>
                {
                    "_CommonScripts",
                    "PartialIntervalEdit",
                });
                return this.Response_Ok(result);
            }
            catch (Exception e)
            {
                return this.HandleEditPartialIntervalError(resourceName, categoryName, e);
            }
        }

        /// <summary>
        /// Executes the partial interval search.
        /// </summary>
        private static (long count, string searchJson) ExecutePartialIntervalSearch(
            NonEventView nonEventView,
            PartialInterval partialInterval)
        {
            try
            {
                var count = DoSearchForPartialInterval(nonEventView, partialInterval, out DateTimeInterval dateTimeinterval, out var searchJson);
                return (count, searchJson);
            }
            catch (Exception e)
            {
                _log.Error($"There is a problem to evaluate the Non Event configuration '{nonEventView.Name}', Log View URI: '{nonEventView.URI}'.", e);
                throw new InvalidOperationException($"There is a fatal problem with the Log View with Id: {nonEventView.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.");
            }
        }

        /// <summary>
        /// Creates the day of week list.
        /// </summary>
        private static Dictionary<int, string> CreateDayOfWeekList()
        {
            return new Dictionary<int, string> { { 1, "Monday" }, { 2, "Tuesday" }, { 3, "Wednesday" }, { 4, "Thursday" }, { 5, "Friday" }, { 6, "Saturday" }, { 0, "Sunday" } };
        }

        /// <summary>
        /// Builds a select list for days of week.
        /// </summary>
        private List<FormSelectValue> BuildDaySelectList(
            Dictionary<int, string> dayOfWeekList,
            DayOfWeek selectedDay)
        {
            var result = new List<FormSelectValue>();

            foreach (var item in dayOfWeekList)
            {
                result.Add(new FormSelectValue
                {
                    DisplayValue = item.Value,
                    Value = item.Key.ToString(),
                    Title = item.Value,
                    Attributes = item.Key == (int)selectedDay ? "selected" : string.Empty,
                });
            }

            return result;
        }

        /// <summary>
        /// Gets the display name for a partial interval type.
        /// </summary>
        private static string GetPartialIntervalTypeName(PartialIntervalType type)
        {
            return type switch
            {
                PartialIntervalType.SlidingWindow => "Sliding Window",
                PartialIntervalType.SlidingWindowMultipleDays => "Sliding Window - Multiple Days",
                PartialIntervalType.MultipleDays => "Multiple Days",
                _ => "Default (evaluate whole interval)",
            };
        }

        /// <summary>
        /// Creates the partial interval edit item.
        /// </summary>
        private Item CreatePartialIntervalEditItem(
            NonEventView nonEventView,
            PartialInterval partialInterval,
            SettingsModel settingsModel,
            long count,
            string searchJson,
            List<FormSelectValue> startDays,
            List<FormSelectValue> endDays,
            string intervalType)
        {
            return new Item
            {
                Data = new
                {
                    Title = $"Non Event: {nonEventView.Name}",
                    ServerName = settingsModel.Environment,
                    NumberOfEvents = count,
                    IgnoreDates = GetIgnoreDates(nonEventView.TimeConfiguration != null && nonEventView.TimeConfiguration.IgnoreDates != null && nonEventView.TimeConfiguration.IgnoreDates.Count > 0 ? nonEventView.TimeConfiguration.IgnoreDates : null),
                    LogViewIdHrefQuery = $"{{'searchJson':'{searchJson.Replace("'", "\\'")}' }}",
                    LogViewIdHref = "{{actionApi.href.logView(" + nonEventView.LogViewId + ", logViewHrefSearchJson)}}",
                    Settings = this.CreatePartialIntervalSettings(nonEventView, partialInterval, startDays, endDays, intervalType),
                },
            };
        }

        /// <summary>
        /// Creates the partial interval settings grid.
        /// </summary>
        private object CreatePartialIntervalSettings(
            NonEventView nonEventView,
            PartialInterval partialInterval,
            List<FormSelectValue> startDays,
            List<FormSelectValue> endDays,
            string intervalType)
        {
            return new
            {
                NonEventsName = nonEventView.Name,
                DisplayName = partialInterval.DisplayName ?? string.Empty,
                SearchInterval = nonEventView.TimeConfiguration.TimeSpan,
                ClearDate = partialInterval.ClearDate,
                AuthenticationType = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
                StartDays = startDays,
                StartTime = partialInterval.Start.Time,
                PartialintervalType = intervalType,
                PartialintervalTypeId = (int)partialInterval.Type,
                PartialintervalTypeSlidingWindow = partialInterval.FloatingTimeSpan,
                IsSlidingWindowType = IsSlidingWindowType(partialInterval.Type),
                IsMultipleDaysType = IsMultipleDaysType(partialInterval.Type),
                DaysOfWeekSettings = this.CreateDaysOfWeekSettings(partialInterval.DaysOfWeek),
                EndDays = endDays,
                EndTime = partialInterval.End.Time,
                WarningMin = partialInterval.Warning.Min,
                WarningMax = partialInterval.Warning.Max,
                WarningLogtext = partialInterval.Warning.LogText,
                ErrorMin = partialInterval.Error.Min,
                ErrorMax = partialInterval.Error.Max,
                ErrorLogtext = partialInterval.Error.LogText,
            };
        }

        /// <summary>
        /// Checks if the partial interval type is a sliding window type.
        /// </summary>
        private static bool IsSlidingWindowType(PartialIntervalType type)
        {
            return type == PartialIntervalType.SlidingWindow || type == PartialIntervalType.SlidingWindowMultipleDays;
        }

        /// <summary>
        /// Checks if the partial interval type is a multiple days type.
        /// </summary>
        private static bool IsMultipleDaysType(PartialIntervalType type)
        {
            return type == PartialIntervalType.SlidingWindowMultipleDays || type == PartialIntervalType.MultipleDays;
        }

        /// <summary>
        /// Creates the days of week settings.
        /// </summary>
        private object CreateDaysOfWeekSettings(DaysOfWeek daysOfWeek)
        {
            return new
            {
                Monday = daysOfWeek.Monday ? "checked" : string.Empty,
                Tuesday = daysOfWeek.Tuesday ? "checked" : string.Empty,
                Wednesday = daysOfWeek.Wednesday ? "checked" : string.Empty,
                Thursday = daysOfWeek.Thursday ? "checked" : string.Empty,
                Friday = daysOfWeek.Friday ? "checked" : string.Empty,
                Saturday = daysOfWeek.Saturday ? "checked" : string.Empty,
                Sunday = daysOfWeek.Sunday ? "checked" : string.Empty,
            };
        }

        /// <summary>
        /// Handles errors in the EditPartialInterval method.
        /// </summary>
        private ApiCollection HandleEditPartialIntervalError(string resourceName, string categoryName, Exception ex)
        {
            var errorMessage = $"There is a problem presenting the 'Edit' modal for the Non-Events {categoryName} configuration: '{resourceName}'.";
            _log.Error(errorMessage, ex);

            var result = new Collection
            {
                Items = new List<Item>(),
            };

            result.Items.Add(new Item
            {
                Data = new Error
                {
                    Title = "Error",
                    Message = $"{errorMessage} Please review the diagnostics file for additional information.",
                },
            });

            result.Template = GetTemplate("Exception");
            return this.Response_Ok(result);
        }

        /// <summary>
        /// Verifies the full interval.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>True if no errors.</returns>
        private bool VerifyFullInterval(string timeSpan, ref List<Error> errors)
        {
            if (!TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out var timeSpanToParse))
            {
                errors.Add(new Error
                {
                    Code = "NE-FULL-001",
                    Title = "Invalid configuration",
                    Message = $"The configuration parameter 'Search time span' does not contain a valid time span (value='{timeSpan}')",
                });
            }

            if (timeSpanToParse.TotalSeconds < 1)
            {
                errors.Add(new Error
                {
                    Code = "NE-FULL-002",
                    Title = "Invalid configuration",
                    Message = $"The configuration parameter 'Search time span' must be greater than value='{timeSpan}'",
                });
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Verifies the monthly interval.
        /// </summary>
        /// <param name="nonEventView">The non event view.</param>
        /// <param name="month">The month.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>True if no errors.</returns>
        private static bool VerifyMonthlyInterval(NonEventView nonEventView, MonthlyInterval month, ref List<Error> errors)
        {
            if (month.StartDay == 0)
            {
                errors.Add(new Error
                {
                    Code = "NE-MONTHLY-001",
                    Title = "Invalid configuration",
                    Message = $"[{nonEventView.Name}] The configuration parameter 'Start day' is not allowed to be set to 0 for the 'Montly Interval'",
                });
            }

            if (month.EndDay == 0)
            {
                errors.Add(new Error
                {
                    Code = "NE-MONTHLY-002",
                    Title = "Invalid configuration",
                    Message = $"[{nonEventView.Name}] The configuration parameter 'End day' is not allowed to be set to 0 for the 'Monthly Interval'",
                });
            }

            if (month.StartDay > month.EndDay)
            {
                errors.Add(new Error
                {
                    Code = "NE-MONTHLY-003",
                    Title = "Invalid configuration",
                    Message = $"[{nonEventView.Name}] The configuration parameter 'End day' (value={month.EndDay}) must be set to a value larger than 'Start day' (value={month.StartDay}) for the 'Monthly Interval'",
                });
            }

            if (month.Error.Max == -1 &&
                month.Error.Min < 1 &&
                month.Warning.Max == -1 &&
                month.Warning.Min < 1)
            {
                errors.Add(new Error
                {
                    Code = "NE-MONTHLY-004",
                    Title = "Invalid configuration",
                    Message = $"[{nonEventView.Name}] All thresholds (Min/Max) are currently set to disabled values for the 'Monthly Interval', which is not allowed",
                });
            }

            return errors.Count == 0;
        }

        #endregion
    }
}
