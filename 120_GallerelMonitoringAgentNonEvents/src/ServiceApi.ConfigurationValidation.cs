/*
 * Migrates stored settings between schema versions, builds the cached remote-configuration
 * collection and validates non-event and ACK/NAK settings. The upgrade steps are chained by
 * version: 2.3 becomes 2.4 by turning bare clear dates into full timestamps, and 2.4 becomes 2.5
 * by setting authentication fields. Remote configuration is read from the settings file, brought
 * to the latest version, sorted, serialized and cached under ConfigurationCacheKey; later calls
 * reuse the cached copy until it expires. Validators add Error entries to a shared list, and a
 * configuration counts as valid only when that list ends up empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.ServiceModel;
using LazyCache;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.NonEvents
{
	public partial class ServiceApi : MonitoringAgentServiceApiBase, INonEventContract
	{
		/// <summary>
		/// Each migration step checks the version it expects and then sets the next one, so running
		/// it twice changes nothing.
		/// </summary>
		private static void UpgradeToVersion24(SettingsModel settingsModel)
		{
			//Upgrade dates of the form "2022-12-21" to "2022-12-21T23:59:59.999999+01:00"
			//Do that only once and only if version match
			if (!Strings.Compare(settingsModel.Version, "2.3"))
				return;

			// Matches only a bare "yyyy-MM-dd" date, so values that already carry a time part are
			// left unchanged.
			var isDate = new Regex(@"^\d\d\d\d\-\d\d\-\d\d$");

			foreach (var nonEventView in settingsModel.NonEventViews)
			{
				UpdateClearDate(nonEventView.ClearDate,
					date => nonEventView.ClearDate = date,
					isDate);

				foreach (var i in nonEventView.MonthlyIntervals)
				{
					UpdateClearDate(i.ClearDateTime,
						date => i.ClearDateTime = date,
						isDate);
				}

				// A view without a TimeConfiguration or without intervals is skipped here.
				foreach (var i in nonEventView.TimeConfiguration?.Intervals ?? new List<PartialInterval>())
				{
					UpdateClearDate(i.ClearDate,
						date => i.ClearDate = date,
						isDate);
				}
			}

			settingsModel.Version = "2.4";
		}

		/// <summary>
		/// Only views with Impersonation enabled get a new AuthenticationType; the others keep
		/// theirs. A missing OAuthSettings is filled with empty strings so later code finds a
		/// non-null object.
		/// </summary>
		private static void UpgradeToVersion25(SettingsModel settingsModel)
		{
			// Migrate the authentication settings as part of upgrading settings from version 2.4 (v4.2) to 2.5 (v5.0).
			if (!Strings.Compare(settingsModel.Version, "2.4"))
				return;

			foreach (var nonEventView in settingsModel.NonEventViews)
			{
				if (nonEventView.Impersonation != null && nonEventView.Impersonation.Enabled)
					nonEventView.AuthenticationType = AuthenticationType.Impersonation;

				if(nonEventView.OAuthSettings == null)
					nonEventView.OAuthSettings = new OAuthSettings() {  TokenUrl = string.Empty, ClientId = string.Empty, ClientSecret = string.Empty, Scope = string.Empty};
			}

			foreach (var nackView in settingsModel.AckNackViews)
			{
				if (nackView.Impersonation != null && nackView.Impersonation.Enabled)
					nackView.AuthenticationType = AuthenticationType.Impersonation;

				if (nackView.OAuthSettings == null)
					nackView.OAuthSettings = new OAuthSettings() { TokenUrl = string.Empty, ClientId = string.Empty, ClientSecret = string.Empty, Scope = string.Empty };
			}

			settingsModel.Version = "2.5";
		}

		/// <summary>
		/// Turns a bare date into the last moment of that day and passes it to updateAction. Null,
		/// non-matching or unparsable input returns without calling updateAction. Example:
		/// "2022-12-21" parses to midnight, then 23h 59m 59s 999ms and 9990 ticks (0.999 ms) are
		/// added, giving 23:59:59.9999990. The parsed value has unspecified kind, so
		/// ToUniversalTime treats it as local time. On a UTC+1 machine the "o" format then writes
		/// "2022-12-21T22:59:59.9999990Z".
		/// </summary>
		private static void UpdateClearDate(string dateString, Action<string> updateAction, Regex regex)
		{
			if (dateString == null || !regex.IsMatch(dateString)
				|| !DateTime.TryParse(dateString, CultureInfo.InvariantCulture,
					DateTimeStyles.None, out var dt))
				return;

			dt = dt.AddHours(23)
				.AddMinutes(59)
				.AddSeconds(59)
				.AddMilliseconds(999)
				.AddTicks(9990);

			dt = dt.ToUniversalTime();

			updateAction(dt.ToString("o"));
		}

		/// <summary>
		/// Writes environment and debug flags into the ref settings and fixes DefaultCacheTime at
		/// 10. It also makes sure NonEventViews and each view's MonthlyIntervals are non-null
		/// lists, so callers can iterate them without null checks. Returns the same model instance
		/// it was given.
		/// </summary>
		public static SettingsModel UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
		{
			settings.Environment = settingsModel.Environment;
		  settings.EnableDebugOutput = settingsModel.Debug;
      settings.DefaultCacheTime = 10;


      if (settingsModel.NonEventViews == null)
				settingsModel.NonEventViews = new List<NonEventView>();

			settingsModel.NonEventViews.ForEach(v =>
			{
				v.MonthlyIntervals ??= new List<MonthlyInterval>();
			});

			return settingsModel;
		}

		public override ApiCollection ExportConfiguration()
		{
			return base.ExportConfiguration<SettingsModel>();
		}

		public override ApiCollection ImportConfiguration(string settings)
		{
			return base.ImportConfiguration<SettingsModel>(settings);
		}

		/// <summary>
		/// Reads the settings file on every call. The previous source and DurationStatistics are
		/// handed to SourceManager, and DurationStatistics is read back only after GetSource, so
		/// the statistics kept are the ones from this call.
		/// </summary>
		private Source InternalSource()
		{
			var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

			var sourceManager = new SourceManager(_settings, settingsModel);

			_oldSource = sourceManager.GetSource(DurationStatistics, _oldSource);

			DurationStatistics = sourceManager.DurationStatistics;
			
			return _oldSource;
		}

		/// <summary>
		/// On a cache miss the configuration is rebuilt from the settings file and cached by
		/// CreateRemoteConfiguration. A cache hit is returned as it is, so file changes show up
		/// only after the entry expires.
		/// </summary>
		private Collection GetCollectionConfiguration()
		{
      var cache = new Gallerel.Libraries.Api.Extensions.Cache();

      var config = (RemoteConfiguration)cache.Get(ConfigurationCacheKey);

			if (config == null)
			{
				// Read latest settings and refresh cache
				config = CreateRemoteConfiguration(cache);
			}

			return CreateCollectionFromConfig(config);
		}

		/// <summary>
		/// Sorting gives the exported configuration a stable order. A view whose Name is null
		/// sorts before named views.
		/// </summary>
		private static void SortNonEventViews(RemoteConfigurationSettingsModel settingsModel)
		{
			if (settingsModel.NonEventViews == null)
				return;
			
			// Sort NonEventViews by Name
			if (settingsModel.NonEventViews.Count > 1)
			{
				settingsModel.NonEventViews.Sort((NonEventView a, NonEventView b) =>
				{
					return string.Compare(a.Name, b.Name);
				});
			}

			// Sort intervals in TimeConfiguration for each NonEventView
			SortNonEventViewIntervals(settingsModel);

			// Sort IgnoreDates in TimeConfiguration for each NonEventView
			SortNonEventViewIgnoreDates(settingsModel);
		}
		
		/// <summary>
		/// Null display names compare as empty strings through GetDisplayName, so unnamed intervals
		/// sort first.
		/// </summary>
		private static void SortNonEventViewIntervals(RemoteConfigurationSettingsModel settingsModel)
		{
			foreach (var nonEventView in settingsModel.NonEventViews.Where(nev => 
				nev.TimeConfiguration != null && 
				nev.TimeConfiguration.Intervals != null && 
				nev.TimeConfiguration.Intervals.Count > 1))
			{
				nonEventView.TimeConfiguration.Intervals.Sort((PartialInterval a, PartialInterval b) =>
				{
					return GetDisplayName(a).CompareTo(GetDisplayName(b));
				});
			}
		}
		
		/// <summary>
		/// Dates are compared as strings, so the order is textual.
		/// </summary>
		private static void SortNonEventViewIgnoreDates(RemoteConfigurationSettingsModel settingsModel)
		{
			// Sort IgnoreDates in TimeConfiguration for each NonEventView
			foreach (var nonEventView in settingsModel.NonEventViews.Where(nev => 
				nev.TimeConfiguration != null && 
				nev.TimeConfiguration.IgnoreDates != null && 
				nev.TimeConfiguration.IgnoreDates.Count > 1))
			{
				nonEventView.TimeConfiguration.IgnoreDates.Sort((IgnoreDate a, IgnoreDate b) =>
				{
					return a.Date.CompareTo(b.Date);
				});
			}
		}
		
		/// <summary>
		/// With zero or one view the method returns before the IgnoreDates loop, so a single view's
		/// IgnoreDates stay in their stored order.
		/// </summary>
		private static void SortAckNackViews(RemoteConfigurationSettingsModel settingsModel)
		{
			if (settingsModel.AckNackViews == null || settingsModel.AckNackViews.Count <= 1)
				return;
				
			// Sort AckNackViews by Name
			settingsModel.AckNackViews.Sort((AckNackView a, AckNackView b) =>
			{
				return a.Name.CompareTo(b.Name);
			});

			// Sort IgnoreDates for each AckNackView
			foreach (var ackNackView in settingsModel.AckNackViews.Where(anv =>
				anv.IgnoreDates != null && 
				anv.IgnoreDates.Count > 1))
			{
				ackNackView.IgnoreDates.Sort((IgnoreDate a, IgnoreDate b) =>
				{
					return a.Date.CompareTo(b.Date);
				});
			}
		}

		/// <summary>
		/// The model is upgraded before sorting, and sorted before serializing, so the cached JSON
		/// always has the latest layout and a stable order. The entry lives for
		/// _settings.DefaultCacheTime.
		/// </summary>
		private RemoteConfiguration CreateRemoteConfiguration(Cache cache)
		{
			var config = new RemoteConfiguration();

			var settingsModel = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

			settingsModel = (RemoteConfigurationSettingsModel)RefreshToLatestVersion(settingsModel);

			// Sort NonEventViews, AckNackViews, and their intervals
			SortNonEventViews(settingsModel);
			SortAckNackViews(settingsModel);

			config.Settings = SettingsToJson(settingsModel, Formatting.None, Libraries.Models.Generic.Converters.ProtectedStringConverterSettings.None);

			config.Schema = RemoteConfigJsonHelper.GetSchema();

			cache.Add(ConfigurationCacheKey, config, CachePriority.Default, _settings.DefaultCacheTime);
			
			return config;
		}

		/// <summary>
		/// Wraps the configuration in a collection with exactly one item, stamped with the
		/// service's _version.
		/// </summary>
		private Collection CreateCollectionFromConfig(RemoteConfiguration config)
		{
			var collection = new Collection
			{
				Version = _version,
				Items = new List<Item>()
			};

			var item = new Item
			{
				Data = config
			};

			collection.Items.Add(item);
			
			return collection;
		}

		/// <summary>
		/// Returning "" instead of null lets CompareTo be called on the result without a null
		/// reference.
		/// </summary>
		private static string GetDisplayName(PartialInterval a)
		{
			return a.DisplayName ?? "";
		}

		/// <summary>
		/// An exception thrown by a check is recorded as an error. Errors collected before the throw
		/// stay in the list, and the checks after it are skipped. The result is true only when the list is
		/// empty, including errors that were already in it when the method was called.
		/// </summary>
		private static bool VerifyAckNackConfiguration(AckNackView ackNackView, ref List<Error> errors)
		{
		  try
		  {
		    ValidateAckNackSearchTimeSpan(ackNackView, errors);
		    ValidateAckNackScheduling(ackNackView, errors);
		    ValidateAckNackSearchMaxGroups(ackNackView, errors);
		    ValidateAckNackMatchingEvents(ackNackView, errors);
		    ValidateAckNackIgnoreDates(ackNackView, errors);
		    ValidateAuthentication(ackNackView, errors);
		  }
		  catch (Exception ex)
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-VALIDATION-ERROR",
		      Title = "Invalid configuration",
		      Message = $"[{ackNackView?.Name}] The configuration could not be validated: {ex.Message}"
		    });
		  }

		  // Counts every error in the list, including ones that were already there when the method
		  // was called.
		  return errors.Count == 0;
		}

		private static void ValidateAckNackSearchTimeSpan(AckNackView ackNackView, List<Error> errors)
		{
		  // The value is turned into a string and parsed back with the invariant culture, so only
		  // text that TimeSpan accepts passes.
		  if (!TimeSpan.TryParse(ackNackView.SearchTimeSpan.ToString(), CultureInfo.InvariantCulture, out TimeSpan temporaryTimespan))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-001",
		      Title = "Error",
		      Message = $"The value for the full interval '{ackNackView.SearchTimeSpan}' is not a valid time span ({ackNackView.Name})."
		    });
		  }
		}

		private static void ValidateAckNackScheduling(AckNackView ackNackView, List<Error> errors)
		{
		  // Scheduling intervals are checked only when scheduling is enabled; otherwise even
		  // invalid intervals pass.
		  if (!ackNackView.SchedulingEnabled)
		    return;

		  foreach (var interval in ackNackView.SchedulingIntervals)
		  {
		    ValidateAckNackSchedulingInterval(ackNackView, interval, errors);
		  }

		  ValidateAckNackSchedulingIntervalDuplicates(ackNackView, errors);
		}

		/// <summary>
		/// A MultipleDays interval with an empty DaysOfWeek list makes First() throw.
		/// VerifyAckNackConfiguration catches that as NE-VALIDATION-ERROR, and the checks after it
		/// are skipped.
		/// </summary>
		private static void ValidateAckNackSchedulingInterval(AckNackView ackNackView, ScheduleInterval interval, List<Error> errors)
		{
		  // Require non-empty list for multiple days
		  if (interval.Type == ScheduleType.MultipleDays && interval.DaysOfWeek.First() == string.Empty)
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-SCHEDULE-EMPTY-001",
		      Title = "Invalid configuration",
		      Message = $"[{ackNackView.Name} - {interval.DisplayName}] Select at least one day to evaluate using the 'Multiple days' schedule configuration."
		    });
		  }

		  // Validate timespan
		  if (!TimeSpan.TryParse(interval.Interval, CultureInfo.InvariantCulture, out TimeSpan minValue))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-SCHEDULE-INTERVAL-001",
		      Title = "Invalid configuration",
		      Message = $"[{ackNackView.Name} - {interval.DisplayName}] The timespan '{interval.Interval}' is not valid. Use format days.hours:minutes:seconds (e.g. 0.10:10:00)."
		    });
		  }
		}

		private static void ValidateAckNackSchedulingIntervalDuplicates(AckNackView ackNackView, List<Error> errors)
		{
		  if (ackNackView.SchedulingIntervals.Count <= 1)
		    return;

		  // Require unique display name
		  if (ackNackView.SchedulingIntervals
		      .Where(t => !string.IsNullOrEmpty(t.DisplayName ?? ""))
		      .GroupBy(x => x.DisplayName ?? "")
		      .Any(g => g.Count() > 1))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-SCHEDULE-DUPLICATE-001",
		      Title = "Duplicate error",
		      Message = $"Duplicates of 'Scheduled Configuration' (Display Name) are not allowed. Set unique names for intervals in AckNak NonEvents configuration {ackNackView.Name}."
		    });
		  }
		}

		private static void ValidateAckNackSearchMaxGroups(AckNackView ackNackView, List<Error> errors)
		{
		  // Zero and negative values fail; for example 0 gives NE-TS-002.
		  if (ackNackView.SearchMaxNumberOfGroups <= 0)
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-002",
		      Title = $"Configuration error for 'Maximum number of groups to evaluate' for {ackNackView.Name}",
		      Message = $"Value must be a positive integer greater than 0. (value={ackNackView.SearchMaxNumberOfGroups})"
		    });
		  }
		}

		private static void ValidateAckNackMatchingEvents(AckNackView ackNackView, List<Error> errors)
		{
		  // A null MatchingEvents list skips all checks, while a list with zero or one entry is
		  // reported as NE-TS-006.
		  if (ackNackView.MatchingEvents == null)
		    return;

		  if (ackNackView.MatchingEvents.Count > 1)
		  {
		    ValidateAckNackMatchingEventsList(ackNackView, errors);
		    return;
		  }

		  if (ackNackView.MatchingEvents.Count <= 1)
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-006",
		      Title = "Configuration error",
		      Message = $"[{ackNackView.Name}] You must configure at least two 'Message Types' (one for the start event and another for the following event)."
		    });
		  }
		}

		private static void ValidateAckNackMatchingEventsList(AckNackView ackNackView, List<Error> errors)
		{
		  // The index starts at 1 and appears only in the missing-message-type title, for example
		  // "#2: Message Type missing".
		  int i = 1;
		  foreach (var temp in ackNackView.MatchingEvents)
		  {
		    ValidateAckNackMatchingEvent(ackNackView, temp, i, errors);
		    i++;
		  }
		}

		/// <summary>
		/// The three checks are independent, so one matching event can add up to three errors.
		/// </summary>
		private static void ValidateAckNackMatchingEvent(AckNackView ackNackView, MatchingEvent matchingEvent, int index, List<Error> errors)
		{
		  if (!TimeSpan.TryParse(matchingEvent.WarningTimeSpan.ToString(), CultureInfo.InvariantCulture, out TimeSpan temporaryTimespan))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-003",
		      Title = "Warning time span configuration error",
		      Message = $"Error in 'Warning time span' for ACK/NAK interval with MessageType = '{matchingEvent.MessageType}'."
		    });
		  }

		  if (!TimeSpan.TryParse(matchingEvent.ErrorTimeSpan.ToString(), CultureInfo.InvariantCulture, out temporaryTimespan))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-004",
		      Title = "Error time span configuration error",
		      Message = $"Error in 'Error time span' for ACK/NAK interval with MessageType = '{matchingEvent.MessageType}'."
		    });
		  }

		  if (string.IsNullOrWhiteSpace(matchingEvent.MessageType))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-TS-005",
		      Title = $"#{index}: Message Type missing",
		      Message = $"Error in 'Message Type' configuration for ACK/NAK '{ackNackView.Name}'. Message type cannot be empty."
		    });
		  }
		}

		private static void ValidateAckNackIgnoreDates(AckNackView ackNackView, List<Error> errors)
		{
		  if (ackNackView.IgnoreDates == null || ackNackView.IgnoreDates.Count == 0)
		    return;

		  // Dates are grouped by exact string, so one day written in two formats is not seen as a
		  // duplicate. Empty dates are ignored.
		  if (ackNackView.IgnoreDates
		      .Where(t => !string.IsNullOrEmpty(t.Date))
		      .GroupBy(x => x.Date)
		      .Any(g => g.Count() > 1))
		  {
		    errors.Add(new Error
		    {
		      Code = "NE-AN-DUPLICATE-001",
		      Title = "Duplicate error",
		      Message = "Duplicates are not allowed. Set unique values for the list of 'Ignore Dates' in Non Events ACK/NAK configuration."
		    });
		  }
		}

    /// <summary>
    /// Starts with a fresh error list. The query-duration check never stops the run. If the
    /// non-event view checks fail, the method returns at once and ValidateAckNackViews is not
    /// called.
    /// </summary>
    private static bool VerifyConfiguration(SettingsModel settingsModel, out List<Error> errors)
    {
      errors = new();

      ValidateLongRunningQueryDuration(settingsModel, errors);

      if (!ValidateNonEventViews(settingsModel, errors))
				return false;

      if (!ValidateAckNackViews(settingsModel, errors))
				return false;

			return errors.Count == 0;
		}

		private static void ValidateLongRunningQueryDuration(SettingsModel settingsModel, List<Error> errors)
		{
			// Values below 1 fail, for example 0 gives NE-INVALID-WARN-DURATION.
			if (settingsModel.LongRunningQueryDurationWarning < 1)
			{
				errors.Add(new Error
				{
					Code = "NE-INVALID-WARN-DURATION",
					Title = "Bad input",
					Message = "The warning duration for a single query in the settings must be greater than zero (>0)."
				});
			}
		}

		/// <summary>
		/// A null or empty list is valid. A duplicate-name error does not change the return value
		/// by itself; it makes VerifyConfiguration fail later through the error count.
		/// </summary>
		private static bool ValidateNonEventViews(SettingsModel settingsModel, List<Error> errors)
		{
			if (settingsModel.NonEventViews == null || settingsModel.NonEventViews.Count == 0)
				return true; // No NonEventViews to validate

			ValidateNonEventViewDuplicates(settingsModel.NonEventViews, errors);

			// All stops at the first view that fails, so the views after it are not validated and
			// add no errors.
			return settingsModel.NonEventViews.All(nonEventView => ValidateNonEventView(nonEventView, errors));
		}

		private static void ValidateNonEventViewDuplicates(List<NonEventView> nonEventViews, List<Error> errors)
		{
			// Empty names are left out, and grouping is case-sensitive. One error is added no
			// matter how many names repeat.
			if (nonEventViews.Where(t => !string.IsNullOrEmpty(t.Name))
				.GroupBy(x => x.Name)
				.Any(g => g.Count() > 1))
			{
				errors.Add(new Error
				{
					Code = "NE-DUPLICATE-001",
					Title = "Duplicate error",
					Message = "Duplicates are not allowed. Set unique names for the Non-Events configurations."
				});
			}
		}
	}

}
