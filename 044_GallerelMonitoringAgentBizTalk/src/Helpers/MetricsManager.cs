/*
 * Keeps an in-memory cache of metric definitions and time zones loaded from the monitor agent
 * database, writes incoming hourly max values, and rolls them up into daily, monthly and yearly
 * maxima per time zone. Init must run first: it syncs the built-in time zones into the database
 * and then loads every metric, and later lookups only search these cached lists. AddUtcMaxHourly
 * finds or creates a metric by name, attaches the values for one merge call and then detaches them
 * again. Refresh reads the lower-interval values for each period and walks backwards in time until
 * a whole pass changes nothing.
 */
using System;
using System.Globalization;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Models.Generic.Base.TimeZones;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using log4net;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{

	public class MetricsManager
	{
		// Logger instance for this service.
		static readonly ILog Log = LogManager.GetLogger(typeof(MetricsManager));

		#region Properties
		/// <summary>
		/// Cache of metric definitions; filled by Init, extended by TryCreateMetric, and the set
		/// Refresh iterates over.
		/// </summary>
		public List<Metric> metrics { get; set; } = [];
		/// <summary>
		/// Time zones as stored in the database after InitTimeZones; stays as it was if the
		/// database could not be reached.
		/// </summary>
		public List<Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone> _timeZones { get; set; } = [];

		readonly MetricsDataAccess _metricsDataAccess;
		readonly ExtendedServiceSettings _settings;
		public const string Metric_MsgBox_SpoolCount = "MsgBox_SpoolCount";
		public const string Metric_MsgBox_TrackingDataCount = "MsgBox_TrackingDataCount";
		const string MetricPrefix_Throttling = "Throttling_";
		/// <summary>
		/// Interval flag combination given to every metric this class creates;
		/// CreateAggregatedMetrics only rolls up metrics whose flags include the interval being
		/// processed.
		/// </summary>
		const MetricIntervalTypes DefaultMetricIntervals = (MetricIntervalTypes)463;

		#endregion

		#region Constructor
		public MetricsManager(ref IServiceSettings settings)
		{
			// The cast throws InvalidCastException unless the settings object is an
			// ExtendedServiceSettings; the ref parameter is never reassigned.
			this._settings = (ExtendedServiceSettings)settings;
			this._metricsDataAccess = new MetricsDataAccess(this._settings.MonitorAgentConnectionString);
		}

		protected void LogDebug(string msg)
		{
			// Debug output is written if either the global debug flag or the per-service setting
			// is on.
			if (MonitoringAgent.BizTalk.DebugFlag.DebugMode || _settings.EnableDebugOutput)
			{
				Log.Debug(msg);
			}
		}

		#endregion


		public void Init()
		{
			// Time zones are synced before metrics are loaded; the two steps do not depend on each
			// other's results.
			InitTimeZones();
			this.metrics = this._metricsDataAccess.SelectAll();
		}

		/// <summary>
		/// Centralized method to persist metric values to Monitor agent database with comprehensive logging
		/// </summary>
		/// <param name="metricName">Name of the metric</param>
		/// <param name="metricValues">Dictionary of metric values with intervals</param>
		public void AddUtcMaxHourly(string metricName, Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> metricValues)
		{
			// Every failure is logged and swallowed, so callers get no signal that a write was
			// skipped.
			try
			{
				// Check if connected to Monitor agent database
				if (_metricsDataAccess.CanConnect)
				{
					if (metricValues.Count > 0)
					{
						// Find or create metric
						var metric = GetOrAddMetric(metricName);

						// Set values and persist to database
						if (metric != null)
						{
							// The cached metric itself carries the values only for the length of
							// the merge call; they are cleared afterwards so the cache never holds
							// stale values. If MergeMaxValues throws, the values stay attached
							// until the next call replaces them.
							metric.MetricValues = metricValues;

							LogDebug($"MetricsManager: Persisting {metricValues.Count} metric values for '{metricName}' to database");

							// Persist max-only metric values
							_metricsDataAccess.MergeMaxValues(metric);

							LogDebug($"MetricsManager: Successfully persisted '{metricName}' metrics to database");

							// Clear metric values from memory after database persistence
							metric.MetricValues = null;
						}
						else
						{
							Log.Error($"MetricsManager: Failed to get or create metric '{metricName}'. Skipping persistence.");
						}
					}
					else
					{
						LogDebug($"MetricsManager: No metric values to persist for '{metricName}'");
					}
				}
				else
				{
					Log.Error($"MetricsManager: Cannot connect to database, skipping persistence for '{metricName}'");
				}
			}
			catch (Exception ex)
			{
				Log.Error($"MetricsManager: Error persisting '{metricName}' to database: {ex.Message}", ex);
			}
		}


		public Metric? GetMetric(string metricName)
		{
			// Returns a clone so callers cannot change the cached definition; the result is null
			// when no name matches, as far as MetricExtensions.Clone passes null through.
			var ms = this.metrics.FirstOrDefault(m => Strings.Compare(m.Name, metricName));

			return MetricExtensions.Clone(ms);
		}

		public Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone? GetTimeZone(string timeZoneName)
		{
			return _timeZones.FirstOrDefault(tz => Strings.Compare(tz.Name, timeZoneName));
		}

		private Metric? GetOrAddMetric(string metricName)
		{
			// Check if metric exists in memory cache
			var metric = this.metrics.FirstOrDefault(m => Strings.Compare(m.Name, metricName));

			if (metric == null)
			{
				// Only names accepted by TryResolveMetricDefinition are created; other names give
				// null and a warning.
				metric = TryCreateMetric(metricName);
			}

			return metric;
		}

		private Metric? TryCreateMetric(string metricName)
		{
			if (!TryResolveMetricDefinition(metricName, out var metricDataType))
			{
				Log.Warn($"MetricsManager: Attempted to get unsupported metric '{metricName}'. Supported metrics are '{Metric_MsgBox_SpoolCount}', '{Metric_MsgBox_TrackingDataCount}' and '{MetricPrefix_Throttling}*'.");
				return null;
			}

			try
			{
				// Insert is expected to return the stored row; a null result is passed back
				// without being cached.
				var metric = _metricsDataAccess.Insert(new Metric
				{
					MetricDataType = metricDataType,
					Name = metricName,
					MetricIntervalTypes = DefaultMetricIntervals
				});

				if (metric != null)
				{
					metrics.Add(metric);
				}

				return metric;
			}
			catch (Microsoft.Data.SqlClient.SqlException ex) when (IsUniqueConstraintViolation(ex))
			{
				LogDebug($"MetricsManager: Metric '{metricName}' already exists, reusing existing record");

				// Another writer created the same name first, so the existing row is loaded and
				// added to the cache unless the cache already has it.
				var existingMetric = _metricsDataAccess.SelectByName(metricName);

				if (existingMetric != null)
				{
					if (!metrics.Any(m => Strings.Compare(m.Name, metricName)))
					{
						metrics.Add(existingMetric);
					}
					return existingMetric;
				}

				Log.Warn($"MetricsManager: Duplicate metric '{metricName}' detected but could not load existing record after constraint violation");
				return null;
			}
			catch (Exception ex)
			{
				Log.Error($"MetricsManager: Unexpected error creating metric '{metricName}'", ex);
				return null;
			}
		}

		private static bool IsUniqueConstraintViolation(Microsoft.Data.SqlClient.SqlException ex)
		{
			// Treats exactly these two SQL Server error numbers as a duplicate-key insert, which
			// TryCreateMetric recovers from by reloading the row.
			return ex.Number == 2627 || ex.Number == 2601;
		}

		private static bool TryResolveMetricDefinition(string metricName, out MetricDataTypes metricDataType)
		{
			// Both fixed names store integers, for example "msgbox_spoolcount" matches ignoring
			// case and gives Integer.
			if (Strings.Compare(Metric_MsgBox_SpoolCount, metricName, ignoreCase: true)
				|| Strings.Compare(Metric_MsgBox_TrackingDataCount, metricName, ignoreCase: true))
			{
				metricDataType = MetricDataTypes.Integer;
				return true;
			}

			// Any name starting with the prefix, ignoring case, stores doubles, for example
			// "THROTTLING_Rate" gives Double; all other names give Undefined and false.
			if (metricName.StartsWith(MetricPrefix_Throttling, StringComparison.OrdinalIgnoreCase))
			{
				metricDataType = MetricDataTypes.Double;
				return true;
			}

			metricDataType = MetricDataTypes.Undefined;
			return false;
		}

		private void InitTimeZones()
		{
			try
			{
				// The built-in list is the reference: each entry is inserted when no stored zone
				// has its name (ignoring case), and updated when the stored description or offset
				// text differs.
				var defaultTimeZones = DefaultTimeZones.GetDefaultTimeZones();

				var timeZonesDAL = new TimeZonesDataAccess(_settings.MonitorAgentConnectionString);

				if (timeZonesDAL.CanConnect)
				{
					var timeZones = timeZonesDAL.SelectAll();

					foreach (var defaultTimeZone in defaultTimeZones)
					{
						var timeZone = timeZones.FirstOrDefault(tz => Strings.Compare(tz.Name, defaultTimeZone.Name, true));

						if (timeZone == null)
						{
							timeZonesDAL.Insert(new Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone
							{
								Name = defaultTimeZone.Name,
								Description = defaultTimeZone.Description,
								UtcOffset = defaultTimeZone.UtcOffset.ToString()
							});

							LogDebug($"MetricsManager: Inserted new time zone '{defaultTimeZone.Name}'");
						}
						else if (!Strings.Compare(timeZone.Description, defaultTimeZone.Description) || !Strings.Compare(timeZone.UtcOffset, defaultTimeZone.UtcOffset.ToString()))
						{
							// The name is rewritten as well, so a stored name differing only in
							// case takes the built-in spelling.
							timeZone.Name = defaultTimeZone.Name;
							timeZone.Description = defaultTimeZone.Description;
							timeZone.UtcOffset = defaultTimeZone.UtcOffset.ToString();

							timeZonesDAL.Update(timeZone);

							LogDebug($"MetricsManager: Updated time zone '{defaultTimeZone.Name}'");
						}
					}

					// Reloading after the writes makes the cache include newly inserted zones with
					// their database ids.
					_timeZones = timeZonesDAL.SelectAll();

					LogDebug($"MetricsManager: Loaded {_timeZones.Count} time zones");
				}
			}
			catch (Exception ex)
			{
				Log.Error($"MetricsManager: Error initializing time zones: {ex.Message}", ex);
			}
		}

		internal bool TestConnection()
		{
			return _metricsDataAccess.TestConnection();
		}

		/// <summary>
		/// Aggregates metrics from lower intervals to higher intervals by reading from detailed 
		/// and writing to max-only entries of the time zone, for days, months and years.
		/// </summary>
		internal void Refresh(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone)
		{
			// Get rid of minutes, seconds and milliseconds
			var utcOffset = TimeSpan.Parse(timeZone.UtcOffset, CultureInfo.InvariantCulture);
			// The offset is parsed with the invariant culture, for example "02:00:00" gives two
			// hours; a text TimeSpan cannot parse throws to the caller.
			var zone = new DateTimeZone(timeZone.Name);
			// Current UTC time cut to the hour, then moved to the zone's wall clock: 13:47 UTC
			// with +02:00 gives 15:00.
			var now = DateTimes.StartOf(DateTime.UtcNow, DateTimes.Unit.Hour).Add(utcOffset);

			// Order matters: monthly values are built from daily ones and yearly values from
			// monthly ones, so each level must be written before the next reads it.
			CreateAggregatedMetrics(timeZone, utcOffset, zone, now, MetricIntervalTypes.Daily);
			CreateAggregatedMetrics(timeZone, utcOffset, zone, now, MetricIntervalTypes.Monthly);
			CreateAggregatedMetrics(timeZone, utcOffset, zone, now, MetricIntervalTypes.Yearly);

		}

		private void CreateAggregatedMetrics(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone, TimeSpan utcOffset, DateTimeZone zone, DateTime now, MetricIntervalTypes metricIntervalType)
		{
			bool hasValues;

			// Step back in time as long as values were updated
			do
			{
				// Each pass covers one period for all matching metrics; the loop continues only
				// while at least one aggregate changed.
				hasValues = false;

				var metricsWithIntervalTypes = this.metrics.
					Where(m => m.MetricIntervalTypes.HasFlag(metricIntervalType));

				foreach (var metric in metricsWithIntervalTypes)
				{
					// Always, ALWAYS operate on global time zone or this is not aggregated correctly....!
					var metricsWithValues = SetValuesForMetric(utcOffset, timeZone, now, metric, metricIntervalType);
					// The first call reads the lower-interval source values, the second reads the
					// aggregate already stored for this period in this zone and returns the period
					// start through dateTime.
					var metricsWithValueAcumulated = SetValuesForMetric(timeZone, now, metric, metricIntervalType, out var dateTime);

					// A period without source values adds nothing to hasValues, so with no other
					// change the walk stops there.
					if (metricsWithValues.MetricValues != null && metricsWithValues.MetricValues.Count > 0)
					{

						// Create or get metric aggregated value
						var metricValue = GetOrAddMetricValue(timeZone, zone, metricsWithValueAcumulated, dateTime, metricIntervalType);

						// Update value and save to database
						if (SaveToDatabase(metricsWithValues, metricsWithValueAcumulated, metricValue))
						{
							hasValues = true;
						}
					}
				}

				// Step back one unit of the interval being built, so the next pass targets the
				// previous day, month or year.
				if (metricIntervalType == MetricIntervalTypes.Yearly)
				{
					// Step one year back
					now = now.AddYears(-1);
				}
				else if (metricIntervalType == MetricIntervalTypes.Monthly)
				{
					// Step one month back
					now = now.AddMonths(-1);
				}
				else
				{
					// Step one day back
					now = now.AddDays(-1);
				}

			} while (hasValues);

		}

		private static MetricValue GetOrAddMetricValue(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone, DateTimeZone zone, Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric metricsWithValueAcumulated, DateTime dateTime, MetricIntervalTypes metricIntervalType)
		{
			MetricValue metricValue;

			// With no stored aggregate a new value with a null Value is keyed by interval and
			// period start in the given zone; otherwise the first stored entry for the period is
			// reused.
			if (metricsWithValueAcumulated.MetricValues == null || metricsWithValueAcumulated.MetricValues.Count == 0)
			{
				// Create new record

				metricValue = new MetricValue
				{
					DateTime = dateTime,
					MetricIntervalType = metricIntervalType,
					Value = null,
					TimeZoneId = timeZone.TimeZoneId,
				};

				metricsWithValueAcumulated.MetricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>()
				{
					{
						new KeyValuePair<MetricIntervalTypes, ZonedDateTime>(metricIntervalType, new ZonedDateTime
						{
							DateTime = dateTime,
							Zone = zone
						}),metricValue
					}
				};
			}
			else
			{
				metricValue = metricsWithValueAcumulated.MetricValues.First().Value;
			}

			return metricValue;
		}

		private bool SaveToDatabase(Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric metricsWithValueDetailed, Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric metricsWithValueAcumulated, MetricValue metricValue)
		{
			// Store values
			if (metricsWithValueAcumulated.MetricDataType == MetricDataTypes.Integer)
			{
				// The aggregate is the maximum of the source values: hourly 3, 7 and 5 give 7; a
				// stored 5 is replaced by 7 and true is returned.
				var current = metricsWithValueDetailed.MetricValues!.Select(mv => mv.Value.GetIntValue(metricsWithValueAcumulated)).Max();
				// -1 stands for a new record, so any other maximum is written on first run.
				var stored = -1;

				if (metricValue.Value != null)
				{
					// Existing record
					stored = metricValue.GetIntValue(metricsWithValueAcumulated);
				}

				// Writing only on change is what lets CreateAggregatedMetrics stop once it reaches
				// periods already up to date.
				if (current != stored)
				{
					metricValue.SetIntValue(metricsWithValueAcumulated, current);

					// Persist max-only metric values
					_metricsDataAccess.MergeMaxValues(metricsWithValueAcumulated);
					return true;
				}
			}
			else if (metricsWithValueAcumulated.MetricDataType == MetricDataTypes.Long)
			{
				var current = metricsWithValueDetailed.MetricValues!.Select(mv => mv.Value.GetLongValue(metricsWithValueAcumulated)).Max();
				var stored = -1L;

				if (metricValue.Value != null)
				{
					// Existing record
					stored = metricValue.GetLongValue(metricsWithValueAcumulated);
				}

				if (current != stored)
				{
					metricValue.SetLongValue(metricsWithValueAcumulated, current);
					// Persist max-only metric values
					_metricsDataAccess.MergeMaxValues(metricsWithValueAcumulated);
					return true;
				}
			}
			else if (metricsWithValueAcumulated.MetricDataType == MetricDataTypes.Double)
			{
				// NaN source values are ignored; if every value is NaN nothing is written and
				// false is returned.
				var values = metricsWithValueDetailed.MetricValues!
					.Select(mv => mv.Value.GetDoubleValue(metricsWithValueAcumulated))
					.Where(val => !double.IsNaN(val))
					.ToList();

				if (values.Count == 0)
				{
					return false; // No detailed values with data
				}

				var current = values.Max();
				// A new record keeps NaN here, which forces the first write.
				var stored = double.NaN; // Start with NaN for comparison

				if (metricValue.Value != null)
				{
					// Existing record
					stored = metricValue.GetDoubleValue(metricsWithValueAcumulated);
				}

				// Only save if values are different using approximate comparison
				if (double.IsNaN(stored) || !AreApproximatelyEqual(current, stored))
				{
					metricValue.SetDoubleValue(metricsWithValueAcumulated, current);
					// Persist max-only metric values
					_metricsDataAccess.MergeMaxValues(metricsWithValueAcumulated);
					return true;
				}
			}

			// Data types other than Integer, Long and Double are never written.
			return false;
		}

		private static bool AreApproximatelyEqual(double left, double right, double epsilon = 0.0001)
		{
			// Two NaN values count as equal; otherwise the values must differ by less than
			// epsilon, so 1.00005 and 1.0 are equal and 1.0002 and 1.0 are not.
			if (double.IsNaN(left) && double.IsNaN(right))
			{
				return true;
			}

			return Math.Abs(left - right) < epsilon;
		}

		private Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric SetValuesForMetric(Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone, DateTime now, Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric metric, MetricIntervalTypes metricIntervalType, out DateTime dateTime)
		{
			DateTimeRange dateTimeRange;

			if (metricIntervalType == MetricIntervalTypes.Yearly)
			{
				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Year),
					DateTimes.EndOf(now, DateTimes.Unit.Year)
				);
			}
			else if (metricIntervalType == MetricIntervalTypes.Monthly)
			{
				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Month),
					DateTimes.EndOf(now, DateTimes.Unit.Month)
				);
			}
			else
			{
				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Day),
					DateTimes.EndOf(now, DateTimes.Unit.Day)
				);
			}

			// The period start becomes the key date of a newly created aggregate.
			dateTime = dateTimeRange.Start;

			// Reads the target interval for this zone from a clone, so the cached metric never
			// receives values.
			return _metricsDataAccess.SelectValues(metric.Clone(), metricIntervalType, dateTimeRange, timeZone);
		}

		private Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric SetValuesForMetric(TimeSpan utcOffset, Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone, DateTime now, Gallerel.Libraries.Models.Generic.Metrics.Storage.Metric metric, MetricIntervalTypes metricIntervalType)
		{
			DateTimeRange dateTimeRange;
			MetricIntervalTypes originalMetricIntervalTypes;
			Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone? originalTimeZone;

			// Each level reads the one below: yearly reads monthly, monthly reads daily, both from
			// the same zone's entries.
			if (metricIntervalType == MetricIntervalTypes.Yearly)
			{
				// Get month of current year

				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Year),
					DateTimes.EndOf(now, DateTimes.Unit.Year)
				);

				originalMetricIntervalTypes = MetricIntervalTypes.Monthly;

				// Always, ALWAYS use global time zone or this is not aggregated correctly....!
				originalTimeZone = timeZone;
			}
			else if (metricIntervalType == MetricIntervalTypes.Monthly)
			{
				// Get days of current month

				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Month),
					DateTimes.EndOf(now, DateTimes.Unit.Month)
				);

				// Daily entries of this zone are read, so monthly maxima depend on daily maxima
				// already built.
				originalMetricIntervalTypes = MetricIntervalTypes.Daily;

				// Always, ALWAYS use global time zone or this is not aggregated correctly....!
				originalTimeZone = timeZone;
			}
			else
			{
				// Get hour of current date

				// Get rid of seconds and milliseconds
				dateTimeRange = new DateTimeRange(
					DateTimes.StartOf(now, DateTimes.Unit.Day).Subtract(utcOffset),
					DateTimes.EndOf(now, DateTimes.Unit.Day).Subtract(utcOffset)
				);

				originalMetricIntervalTypes = MetricIntervalTypes.Hourly;

				// Max-only stored metrics!
				originalTimeZone = null;
			}

			return _metricsDataAccess.SelectValues(metric.Clone(), originalMetricIntervalTypes, dateTimeRange, originalTimeZone);
		}

	}
}
