using LazyCache;

using log4net;

using Newtonsoft.Json;

using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.NonEvents;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.Caching;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Web;


namespace Gallerel.MonitoringAgent.NonEvents
{
	public partial class ServiceApi : MonitoringAgentServiceApiBase, INonEventContract
	{
		/// <summary>
		///Verifies the integrity of a partial interval by validating its time spans, start and end times,
		///days of week, and thresholds against the provided view. Returns false if any validation errors are found.
		/// </summary>
		/// <param name="nonEventView">
		///Populates the validation with contextual configuration details such as
		///floating windows, start/end times, and thresholds.
		/// </param>
		/// <param name="partialInterval">
		///Will be inspected to ensure it contains valid values according to the business rules.
		/// </param>
		/// <param name="errors">
		///Collects validation messages. Any errors detected during the checks are added here, and the method returns false if at least one error was reported.
		/// </param>
		private static bool VerifyPartialInterval(NonEventView nonEventView, PartialInterval partialInterval, ref List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			// Run all validation checks
			ValidateSlidingWindowTimeSpan(nonEventView, partialInterval, errors);
			ValidateSlidingWindowAgainstSearchTimeSpan(nonEventView, partialInterval, errors);
			ValidateStartTime(nonEventView, partialInterval, errors);
			ValidateEndTime(nonEventView, partialInterval, errors);

			// Critical validations that return early
			if (ValidateDaysOfWeekNotEmpty(nonEventView, partialInterval, errors))
				return false;

			if (ValidateTimeRangeForSingleDay(nonEventView, partialInterval, errors))
				return false;

			ValidateThresholds(nonEventView, partialInterval, errors);

			// Ensure display name is set
			EnsureDisplayNameIsSet(partialInterval);

			return errors.Count == 0;
		}

		/// <summary>
		/// Validates that the sliding window time span is correctly specified and has a valid format.
		/// </summary>
		private static void ValidateSlidingWindowTimeSpan(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			if (partialInterval.Type == PartialIntervalType.SlidingWindow ||
				partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays)
			{
				if (!TimeSpan.TryParse(partialInterval.FloatingTimeSpan, CultureInfo.InvariantCulture, out _))
				{
					errors.Add(CreatePartialIntervalError("NE-FLOATING-001", nonEventView, partialInterval,
						$"The configuration parameter ' Time span - Sliding Window' does not contain a valid time span (value='{partialInterval.FloatingTimeSpan}')"));
				}
			}
		}
		private static void ValidateSlidingWindowAgainstSearchTimeSpan(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			if (partialInterval.Type == PartialIntervalType.SlidingWindow ||
				partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays)
			{
				if (TimeSpan.TryParse(partialInterval.FloatingTimeSpan, CultureInfo.InvariantCulture, out var slidingWindow) &&
					TimeSpan.TryParse(nonEventView.TimeConfiguration.TimeSpan, CultureInfo.InvariantCulture, out var searchTimeSpan))
				{
					if (slidingWindow >= searchTimeSpan)
					{
						errors.Add(CreatePartialIntervalError("NE-FLOATING-002", nonEventView, partialInterval,
							$"The Sliding Window time span ({partialInterval.FloatingTimeSpan}) must be SMALLER than the Search time span ({nonEventView.TimeConfiguration.TimeSpan}). The system needs a larger data window to properly evaluate the sliding window interval. Either enlarge the window or reduce the sliding window time span."));
					}
				}
			}
		}

		/// <summary>
		/// Validates that the start time is correctly specified and has a valid format.
		/// </summary>
		private static void ValidateStartTime(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			// Validate that start time is a valid TimeSpan
			if (!TimeSpan.TryParse(partialInterval.Start.Time, CultureInfo.InvariantCulture, out _))
			{
				errors.Add(CreatePartialIntervalError("NE-STARTTIME-001", nonEventView, partialInterval,
					$"The configuration parameter 'Start time' does not contain a valid time span (value='{partialInterval.Start.Time}')"));
			}
		}

		/// <summary>
		/// Validates that the end time is correctly specified and has a valid format.
		/// </summary>
		private static void ValidateEndTime(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			// Validate that end time is a valid TimeSpan
			if (!TimeSpan.TryParse(partialInterval.End.Time, CultureInfo.InvariantCulture, out _))
			{
				errors.Add(CreatePartialIntervalError("NE-ENDTIME-001", nonEventView, partialInterval,
					$"The configuration parameter 'End time' does not contain a valid time span (value='{partialInterval.End.Time}')"));
			}
		}

		/// <summary>
		/// Validates that at least one day of the week is selected for sliding window and multiple days interval types.
		/// </summary>
		private static bool ValidateDaysOfWeekNotEmpty(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			if (partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays &&
				partialInterval.DaysOfWeek.First() == string.Empty)
			{
				errors.Add(CreatePartialIntervalError("NE-EMPTY-001", nonEventView, partialInterval,
					"You must select at least one day to be evaluated using 'Sliding Window - Multiple days' Non Events partial configuration"));
				return true;
			}

			if (partialInterval.Type == PartialIntervalType.MultipleDays &&
				partialInterval.DaysOfWeek.First() == string.Empty)
			{
				errors.Add(CreatePartialIntervalError("NE-EMPTY-002", nonEventView, partialInterval,
					"You must select at least one day to be evaluated using 'Multiple days' Non Events partial configuration"));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Validates that start time is not greater than or equal to end time for single day evaluations.
		/// </summary>
		private static bool ValidateTimeRangeForSingleDay(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			if (IsSingleDayEvaluation(partialInterval) && IsStartTimeGreaterOrEqualToEndTime(partialInterval))
			{
				var errorCode = partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays ? "NE-TIMERANGE-001" : "NE-TIMERANGE-002";
				var intervalType = GetConfigurationTypeDescription(partialInterval.Type);

				errors.Add(CreatePartialIntervalError(errorCode, nonEventView, partialInterval,
					$"Start time ({partialInterval.Start.Time}) is not allowed to be greater or equal than the end time ({partialInterval.End.Time}) for single day evaluation using {intervalType}"));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if the evaluation is for a single day by checking if start day equals end day.
		/// </summary>
		private static bool IsSingleDayEvaluation(PartialInterval partialInterval)
		{
			// For multi-day types, check if the DaysOfWeek array contains duplicate days
			if (partialInterval.Type == PartialIntervalType.SlidingWindowMultipleDays ||
				partialInterval.Type == PartialIntervalType.MultipleDays)
			{
				// Check if the DaysOfWeek array has the same day at first and last position
				return partialInterval.DaysOfWeek.First() == partialInterval.DaysOfWeek.Last();
			}
			// For SlidingWindow, Monthly, and other types, check the Start and End DayOfWeek
			else
			{
				return partialInterval.Start.DayOfWeek == partialInterval.End.DayOfWeek;
			}
		}

		/// <summary>
		/// Checks if start time is greater than or equal to end time.
		/// </summary>
		private static bool IsStartTimeGreaterOrEqualToEndTime(PartialInterval partialInterval)
		{
			return TimeSpan.TryParse(partialInterval.Start.Time, CultureInfo.InvariantCulture, out var startTime) &&
				   TimeSpan.TryParse(partialInterval.End.Time, CultureInfo.InvariantCulture, out var endTime) &&
				   startTime >= endTime;
		}

		/// <summary>
		/// Gets a user-friendly description for the interval type used in error messages.
		/// </summary>
		private static string GetConfigurationTypeDescription(PartialIntervalType type)
		{
			return type switch
			{
				PartialIntervalType.SlidingWindowMultipleDays => "'Partial Interval - Sliding Window - Multiple days' Non Events configuration",
				PartialIntervalType.MultipleDays => "'Partial Interval - Multiple days' Non Events configuration",
				_ => "Non Events 'Partial Interval' configuration"
			};
		}

		/// <summary>
		/// Validates that at least one threshold (Min or Max) is enabled for either Error or Warning.
		/// </summary>
		private static void ValidateThresholds(NonEventView nonEventView, PartialInterval partialInterval, List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors)
		{
			if (partialInterval.Error.Max == -1 && partialInterval.Error.Min < 1 &&
				partialInterval.Warning.Max == -1 && partialInterval.Warning.Min < 1)
			{
				errors.Add(CreatePartialIntervalError("NE-EMPTY-003", nonEventView, partialInterval,
					"All thresholds (Min/Max) are currently set to disabled values, which is not allowed"));
			}
		}

		/// <summary>
		/// Ensures the partial interval has a display name, auto-generating one if not set.
		/// </summary>
		private static void EnsureDisplayNameIsSet(PartialInterval partialInterval)
		{
			if (string.IsNullOrWhiteSpace(partialInterval.DisplayName))
			{
				partialInterval.DisplayName = "Auto generated name: " + partialInterval.AutoGeneratedNameToDisplay();
			}
		}

		/// <summary>
		/// Creates a standardized error message for partial interval validation.
		/// </summary>
		private static Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error CreatePartialIntervalError(string code, NonEventView nonEventView, PartialInterval partialInterval, string message)
		{
			return new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
			{
				Code = code,
				Title = "Invalid configuration",
				Message = $"[{nonEventView.Name} - {partialInterval.DisplayName}] - {message}"
			};
		}

		public ApiCollection SavePartialInterval(string resourceName, string categoryName, string applicationName, string data)
		{
			if (!IsAuthenticated()) return Response_Unauthorized();


			// Default the time span when it is empty
			var newPartialInterval = JsonConvert.DeserializeObject<PartialInterval>(data);

			if (string.IsNullOrWhiteSpace(newPartialInterval.FloatingTimeSpan))
				newPartialInterval.FloatingTimeSpan = "0.00:00:00";
			else
				newPartialInterval.FloatingTimeSpan = UrlEncodedToString(newPartialInterval.FloatingTimeSpan);


			var settings = ReadFromSettingsFileJson<SettingsModel>();

			var nonEventView = settings.NonEventViews.FirstOrDefault(v => v.Name == UrlEncodedToString(applicationName));

			if (nonEventView == null)
				return Response_BadRequest("400", "Error: Resource not found in collection", $"Non Event configuration '{UrlEncodedToString(applicationName)}' does not exist. Press the synchronize button and then retry the operation.");

			var verificationErrors = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>();

			if (!VerifyPartialInterval(nonEventView, newPartialInterval, ref verificationErrors))
				return Response_BadRequest("400", "Error in configuration", "Correct the errors and retry the save operation again. " + verificationErrors.Select(query => query.Message).Aggregate((a, b) => a + ", " + b), verificationErrors);

			// Get correct Interval
			var intervalToUpdate = GetPartialIntervalFromResourceName(resourceName, categoryName, nonEventView);

			// Remove old Partial Interval from settings
			nonEventView.TimeConfiguration.Intervals.Remove(intervalToUpdate);

			// Set new values
			intervalToUpdate.DisplayName = resourceName;
			intervalToUpdate.DaysOfWeek = newPartialInterval.DaysOfWeek;
			intervalToUpdate.FloatingTimeSpan = newPartialInterval.FloatingTimeSpan;
			intervalToUpdate.Start.DayOfWeek = newPartialInterval.Start.DayOfWeek;
			intervalToUpdate.Start.Time = UrlEncodedToString(newPartialInterval.Start.Time);
			intervalToUpdate.End.DayOfWeek = newPartialInterval.End.DayOfWeek;
			intervalToUpdate.End.Time = UrlEncodedToString(newPartialInterval.End.Time);
			intervalToUpdate.Warning.Min = newPartialInterval.Warning.Min;
			intervalToUpdate.Warning.Max = newPartialInterval.Warning.Max;
			intervalToUpdate.Warning.LogText = UrlEncodedToString(newPartialInterval.Warning.LogText);
			intervalToUpdate.Error.Min = newPartialInterval.Error.Min;
			intervalToUpdate.Error.Max = newPartialInterval.Error.Max;
			intervalToUpdate.Error.LogText = UrlEncodedToString(newPartialInterval.Error.LogText);
			intervalToUpdate.ClearDate = newPartialInterval.ClearDate;

			// Verify Clear date
			if (!String.IsNullOrWhiteSpace(newPartialInterval.ClearDate))
			{
				if (NonEventsHelper.TryParseDate(newPartialInterval.ClearDate, out DateTime clearDate))
				{
					if (clearDate < DateTime.UtcNow.Date)
						return Response_BadRequest("400", "Invalid date", $"The date '{intervalToUpdate.ClearDate}', must be either today, or empty");
				}
				else
					return Response_BadRequest("400", "Invalid date", $"There is a problem to parse a valid date for value: '{newPartialInterval.ClearDate}'");
			}

			// Add the new Partial Interval
			nonEventView.TimeConfiguration.Intervals.Add(intervalToUpdate);

			WriteToSettingsFileJson<SettingsModel>(settings);

			if (!String.IsNullOrWhiteSpace(nonEventView.LogViewId))
				Task.Factory.StartNew(async () => await DeleteCheckup(nonEventView.LogViewId, nonEventView.URI));

			var collection = new Collection()
			{
				Items = new List<Item>()
			};

			var executeOk = new ExecutedActionMessage()
			{
				StatusOk = true
			};

			collection.Items.Add(new Item()
			{
				Data = new ExternalData1<ExecutedActionMessage, string>(executeOk, resourceName)
			});

			collection.Items.Add(new Item()
			{
				Data = executeOk
			});

			return Response_Ok(collection);
		}
	private Collection DetailsMonthlyInterval(string resourceName, string categoryName, string applicationName)
	{
		try
		{
			// Get Non Event View configuration and calculate values
			var settings = ReadFromSettingsFileJson<SettingsModel>();
			var nonEventView = settings.NonEventViews.FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));
			
			var monthlyInterval = GetMonthlyIntervalFromResourceName(resourceName, nonEventView);

			// Calculate the interval and count messages
			PrepareMonthlyInterval(nonEventView, monthlyInterval, out var count, out var dateInterval, out var searchJson);

			// Create the view model and render the view
			var collection = new Collection()
			{
				Items = new List<Item>()
			};
			
			var now = DateTimeOffset.Now;
			
			var _vm = new MonthlyIntervalViewModel()
			{
				Title = SourceManager.GetMonthlyResourceName(nonEventView, monthlyInterval),
				ResourceName = resourceName,
				Description = monthlyInterval.Description,
				HasSchedule = nonEventView.SchedulingEnabled,
				ScheduleCount = nonEventView.SchedulingEnabled ? nonEventView.SchedulingIntervals.Count : 0,
				ErrorThresholdMin = monthlyInterval.Error.Min == -1 || monthlyInterval.Error.Min == 0 ? "Disabled" : monthlyInterval.Error.Min.ToString(),
				ErrorThresholdMax = monthlyInterval.Error.Max == -1 ? "Disabled" : monthlyInterval.Error.Max.ToString(),
				WarningThresholdMin = monthlyInterval.Warning.Min == -1 || monthlyInterval.Warning.Min == 0 ? "Disabled" : monthlyInterval.Warning.Min.ToString(),
				WarningThresholdMax = monthlyInterval.Warning.Max == -1 ? "Disabled" : monthlyInterval.Warning.Max.ToString(),
				WarningLogText = monthlyInterval.Warning.LogText,
				ErrorLogText = monthlyInterval.Error.LogText,
				NumberOfEvents = count,
				InsideInterval = now > dateInterval.Start && now < dateInterval.End,
				AuthenticationMethod = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
				SearchTimeSpan = new SearchTimeSpanViewModel()
				{
					FromDateTime = dateInterval.Start.DateTime.ToUniversalTime(),
					ToDateTime = dateInterval.End.DateTime.ToUniversalTime()
				},
				LogViewIdHrefQuery = "{'searchJson':'" + searchJson.Replace("'", "\\'") + "' }",
				LogViewIdHref = "{{actionApi.href.logView(" + nonEventView.LogViewId + ", logViewHrefSearchJson)}}",
				SuppressAlertsInPeriod = monthlyInterval.SuppressAlertsInPeriod
			};
			
			// Parse clear date if exists
			if (!String.IsNullOrWhiteSpace(monthlyInterval.ClearDateTime) && 
				NonEventsHelper.TryParseDate(monthlyInterval.ClearDateTime, out DateTime clearDateTime))
			{
				_vm.ClearDateTime = clearDateTime;
			}

			// Add schedules
			var scheduleCounter = 1;
			foreach (var schedule in nonEventView.SchedulingIntervals)
			{
				_vm.Schedules.Add(new ScheduleViewModel()
				{
					DisplayName = schedule.DisplayName,
					Interval = schedule.Interval,
					Index = scheduleCounter++,
					Name = schedule.AutoGeneratedNameToDisplay()
				});
			}

			collection.Items.Add(new Item()
			{
				Data = _vm
			});

			collection.Template = GetTemplates(new List<string>
			{
				"_CommonScripts",
				"MonthlyIntervalDetails"
			});

			return collection;
		}
		catch (Exception ex)
		{
			var errorMessage = $"There is a problem presenting the 'Details' for the Non-Events Monthly configuration: '{resourceName}'.";

			_log.Error(errorMessage, ex);

			var collection = new Collection()
			{
				Items = new List<Item>()
			};

			collection.Items.Add(new Item()
			{
				Data = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
				{
					Title = "Error",
					Message = errorMessage + " Please review the diagnostics file for additional information."
				}
			});

			collection.Template = GetTemplate("Exception");

			return collection;
		}
	}
		private static void PrepareMonthlyInterval(NonEventView nonEventView, MonthlyInterval monthlyInterval, out long count, out DateTimeInterval dateInterval, out string searchJson)
		{
			var start = DateTime.Now;
			dateInterval = SourceManager.GetDatesForMonthlyInterval(start, monthlyInterval);
			count = DoSearchForMonthlyInterval(nonEventView, dateInterval, out searchJson);
		}

		/// <summary>
		/// Executes a flow search for the given date interval and returns the matching message count.
		/// </summary>
		/// <param name="nonEventView">
		/// The monitoring context that contains the search configuration to be used.
		/// </param>
		/// <param name="dateInterval">
		/// The time window that bounds the search.
		/// </param>
		/// <param name="searchJsonOut">
		/// The serialized search definition that was executed.
		/// </param>
		/// <returns>
		/// The number of messages that match the supplied criteria.
		/// </returns>
		private static long DoSearchForMonthlyInterval(NonEventView nonEventView, DateTimeInterval dateInterval, out string searchJsonOut)
		{
			var searchJsonCount = FlowSearchHelper.FixUri(nonEventView, dateInterval.Start, dateInterval.End, searchResultsSize: 0);
			var count = FlowSearchHelper.DoFlowSearchCount(nonEventView, searchJsonCount);

			var tzi = TimeZoneInfo.Local;

			TimeSpan timeZoneOffsetStart = tzi.GetUtcOffset(dateInterval.Start.ToUniversalTime());
			DateTimeOffset dateTimeStartWithOffset = new DateTimeOffset(dateInterval.Start.DateTime.ToLocalTime(), timeZoneOffsetStart);

			var tzOffsetEnd = TimeZoneInfo.Local;

			TimeSpan timeZoneOffsetEnd = tzOffsetEnd.GetUtcOffset(dateInterval.End.ToUniversalTime());
			DateTimeOffset dateTimeEndWithOffset = new DateTimeOffset(dateInterval.End.DateTime.ToLocalTime(), timeZoneOffsetEnd);

			// Build the search definition for the interval
			FlowSearchHelper.FixUri(nonEventView, dateTimeStartWithOffset, dateTimeEndWithOffset, searchResultsSize: 100, out searchJsonOut, out var searchJson);

			return count;
		}

		private static MonthlyInterval GetMonthlyIntervalFromResourceName(string resourceName, NonEventView nonEventView)
		{
			var intervalText = ExtractIntervalTextFromResourceName(resourceName);
			var split = intervalText.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);

			int startDay = ParseDayValue(split[0]);
			int endDay = ParseEndDay(split, startDay);

			return nonEventView.MonthlyIntervals.FirstOrDefault(mi => mi.StartDay == startDay && mi.EndDay == endDay);
		}

		private static string ExtractIntervalTextFromResourceName(string resourceName)
		{
			var intervalText = resourceName;
			intervalText = intervalText.Substring(0, intervalText.Length - 1);
			intervalText = intervalText.Substring(intervalText.LastIndexOf("'") + 1);
			return intervalText;
		}

		private static int ParseDayValue(string dayText)
		{
			if (dayText.Contains("day of month"))
				return ParseNegativeDayOfMonth(dayText);
			
			return int.Parse(dayText.Split(':')[0]);
		}

		private static int ParseNegativeDayOfMonth(string dayText)
		{
			for (int i = -1; i >= -31; i--)
			{
				if (SourceManager.AddNegativeDaySuffix(i) == dayText)
					return i;
			}
			return 0;
		}

		private static int ParseEndDay(string[] split, int startDay)
		{
			return split.Count() == 1 ? startDay : ParseDayValue(split[1]);
		}

		public ApiCollection EditMonthlyInterval(string resourceName, string categoryName, string applicationName, string data)
		{
			try
			{
				string effectiveResourceName = GetEffectiveResourceName(resourceName, data);
				var settings = ReadFromSettingsFileJson<SettingsModel>();
				var nonEventView = settings.NonEventViews.FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));
				
				var monthlyInterval = GetMonthlyIntervalFromResourceName(effectiveResourceName, nonEventView);
				
				if (monthlyInterval == null)
				{
					return Response_BadRequest("400", "Error: Resource not found in collection", $"MonthlyInterval '{effectiveResourceName}' does not exists since someone either changed the name or removed the monthly interval configuration. Either wait a while or press the synchronize button and then retry the operation.");
				}

				// Calculate the interval and count messages
				var (count, searchJson, dateInterval) = ExecuteMonthlyIntervalSearch(nonEventView, monthlyInterval);

				var collection = new Collection()
				{
					Items = new List<Item>()
				};

				var clearPeriodInfo = CalculateClearPeriodInfo(monthlyInterval, dateInterval);

				collection.Items.Add(CreateMonthlyIntervalEditItem(
					nonEventView, 
					monthlyInterval, 
					settings, 
					count, 
					searchJson, 
					dateInterval, 
					clearPeriodInfo));

				collection.Template = GetTemplates(new List<string>
				{
					"_CommonScripts",
					"MonthlyIntervalEdit"
				});

				return Response_Ok(collection);
			}
			catch (Exception ex)
			{
				return HandleEditMonthlyIntervalError(resourceName, ex);
			}
		}

		private static string GetEffectiveResourceName(string resourceName, string data)
		{
			return string.IsNullOrWhiteSpace(data) ? resourceName : data;
		}

		/// <summary>
		/// Calculates and executes a search for monthly interval messages.
		/// </summary>
		/// <param name="nonEventView">
		/// The monitoring context that provides search configuration and metadata.
		/// </param>
		/// <param name="monthlyInterval">
		/// The monthly interval definition describing the window to inspect.
		/// </param>
		/// <returns>
		/// A tuple that contains the message count, the search definition that was executed, and the derived date interval.
		/// </returns>
		private static (long count, string searchJson, DateTimeInterval dateInterval) ExecuteMonthlyIntervalSearch(NonEventView nonEventView, MonthlyInterval monthlyInterval)
		{
			try
			{
				var start = DateTime.Now;
				var dateInterval = SourceManager.GetDatesForMonthlyInterval(start, monthlyInterval);
				var count = DoSearchForMonthlyInterval(nonEventView, dateInterval, out var searchJson);

				return (count, searchJson, dateInterval);
			}
			catch (Exception ex)
			{
				_log.Error($"There is a fatal problem with the Non Event configuration '{nonEventView.Name}', Log View URI: '{nonEventView.URI}'.", ex);

				throw new InvalidOperationException($"There is a fatal problem with the Log View with Id: {nonEventView.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.");
			}
		}
	}
}
