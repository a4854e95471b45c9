/*
 * Keeps three rolling histories of one metric, one point per minute for an hour, per 15 minutes
 * for a day and per 2 hours for a week, each coarser point being an average over the level below.
 * PushData starts a cascade: raw samples become a minute point in PastHour, which can trigger a
 * 15-minute point built from PastHour into PastDay, which can trigger a 2-hour point built from
 * PastDay into PastWeek. Before enqueuing a new point, each level fills the gap since its previous
 * point at its own interval, so the queues stay evenly spaced. How values are combined depends on
 * the runtime statistic type, and LastUpdated gates how often the minute level advances.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
	/// <summary>
	/// Writers hold _updateLock for the whole cascade; the public snapshot methods return copies so
	/// callers never enumerate the live queues.
	/// </summary>
	public class ValueMetrics
	{
		public DateTime LastUpdated { get; private set; }

		public FixedSizedQueue<IStatistic> PastHour { get; private set; }

		public FixedSizedQueue<IStatistic> PastDay { get; private set; }

		public FixedSizedQueue<IStatistic> PastWeek { get; private set; }

		private readonly object _updateLock = new object(); // Paranoid thread safety
		/// <summary>
		/// Snapshot reads take this lock, which is separate from _updateLock, so they are
		/// serialized only against each other.
		/// </summary>
		private readonly object _readLock = new object(); // Concurrent safe read
		public ValueMetrics()
		{
			Init();
		}
		private void Init()
		{
			LastUpdated = DateTime.MinValue;
			// 61 one-minute points cover the past hour plus one.
			PastHour = new FixedSizedQueue<IStatistic>(61);
			// 97 points at 15-minute spacing cover 24 hours plus one.
			PastDay = new FixedSizedQueue<IStatistic>((4 * 24) + 1);
			// 85 points at 2-hour spacing cover 7 days plus one.
			PastWeek = new FixedSizedQueue<IStatistic>((7 * 12) + 1);
		}

		/// <summary>
		/// Each of these constructors restores the queues from a saved file model of one metric
		/// kind, reloading LastUpdated first so the next PushData resumes after the saved minute.
		/// </summary>
		public ValueMetrics(MemoryMetricsInFile memory)
		{
			Init();

			LastUpdated = memory.LastUpdated;

			AddPastHour(memory.PastHour);
			AddPastDay(memory.PastDay);
			AddPastWeek(memory.PastWeek);
		}

		public ValueMetrics(CpuMetricsInFile cpu)
		{
			Init();

			LastUpdated = cpu.LastUpdated;

			AddPastHour(cpu.PastHour);
			AddPastDay(cpu.PastDay);
			AddPastWeek(cpu.PastWeek);
		}

		public ValueMetrics(DiskMetricsInFile disk)
		{
			Init();

			LastUpdated = disk.LastUpdated;

			AddPastHour(disk.PastHour);
			AddPastDay(disk.PastDay);
			AddPastWeek(disk.PastWeek);
		}

		public ValueMetrics(NetworkMetricsInFile network)
		{
			Init();

			LastUpdated = network.LastUpdated;

			AddPastHour(network.PastHour);
			AddPastDay(network.PastDay);
			AddPastWeek(network.PastWeek);
		}

		public ValueMetrics(PingResponseTimeMetricsInFile pingResponseTime)
		{
			Init();

			LastUpdated = pingResponseTime.LastUpdated;

			AddPastHour(pingResponseTime.PastHour);
			AddPastDay(pingResponseTime.PastDay);
			AddPastWeek(pingResponseTime.PastWeek);
		}

		/// <summary>
		/// Copies the saved sequence into a list and passes it to Enqueue in one call; a null or
		/// empty sequence leaves the queue untouched, and the same holds for AddPastDay and
		/// AddPastWeek.
		/// </summary>
		private void AddPastHour(IEnumerable<IStatistic> data)
		{
			if (data == null)
			{
				return;
			}

			var orderedList = new List<IStatistic>();

			foreach (var item in data)
			{
				orderedList.Add(item);
			}

			if (orderedList.Count > 0)
			{
				this.PastHour.Enqueue(orderedList);
			}
		}

		private void AddPastDay(IEnumerable<IStatistic> data)
		{
			if (data == null)
			{
				return;
			}

			var orderedList = new List<IStatistic>();

			foreach (var item in data)
			{
				orderedList.Add(item);
			}

			if (orderedList.Count > 0)
			{
				this.PastDay.Enqueue(orderedList);
			}
		}

		private void AddPastWeek(IEnumerable<IStatistic> data)
		{
			if (data == null)
			{
				return;
			}

			var orderedList = new List<IStatistic>();

			foreach (var item in data)
			{
				orderedList.Add(item);
			}

			if (orderedList.Count > 0)
			{
				this.PastWeek.Enqueue(orderedList);
			}
		}
		/// <summary>
		/// Entry point for new raw samples: history holds the recent fine-grained readings, and
		/// loggedDateTime is when they were logged.
		/// </summary>
		public void PushData(FixedSizedQueue<IStatistic> history, DateTime loggedDateTime)
		{
			lock (_updateLock)
			{
				DateTime loggedDateTimeFloored = DateTimes.StartOf(loggedDateTime, DateTimes.Unit.Minutes);

				// A minute is processed only when it is more than one minute past LastUpdated;
				// with LastUpdated 10:05, a push at 10:06 is skipped and one at 10:07 proceeds.
				if (LastUpdated.AddMinutes(1) < loggedDateTimeFloored)
				{
					List<IStatistic> data = history.GetData();

					this.PushHourData(loggedDateTimeFloored, data);
				}
			}
		}

		public List<IStatistic> GetPastHourSnapshot()
		{
			lock (_readLock)
			{
				return PastHour.GetData().ToList();
			}
		}

		public List<IStatistic> GetPastDaySnapshot()
		{
			lock (_readLock)
			{
				return PastDay.GetData().ToList();
			}
		}

		public List<IStatistic> GetPastWeekSnapshot()
		{
			lock (_readLock)
			{
				return PastWeek.GetData().ToList();
			}
		}

		public void UpdateLastUpdated(DateTime timestamp)
		{
			lock (_updateLock)
			{
				LastUpdated = timestamp;
			}
		}

		/// <summary>
		/// Locked counterpart of InternalPushDayData with the same logic; it calls PushWeekData,
		/// whose nested lock on _updateLock is allowed because Monitor locks are reentrant on the
		/// same thread.
		/// </summary>
		public void PushDayData(DateTime currentTime)
		{
			lock (_updateLock)
			{
				var pastDayLast = PastDay.GetLastOrDefault();

				// The window and gate rules are traced in InternalPushDayData.
				DateTime loggedDateTimeFloored = GetEach15Min(currentTime);

				if (pastDayLast == null || pastDayLast.LogDateTime.AddMinutes(15) < loggedDateTimeFloored)
				{
					DateTime minStart = loggedDateTimeFloored.AddSeconds(-930);
					DateTime minEnd = loggedDateTimeFloored.AddSeconds(-30);

					var pastHourData = PastHour.GetData();

					if (pastHourData.Count > 0 && pastHourData[pastHourData.Count - 1].LogDateTime >= minEnd)
					{
						if (TryCalculateSumBetween(loggedDateTimeFloored.AddMinutes(-8), pastHourData, minStart, minEnd, out IStatistic result))
						{
							var lastOrDef = PastDay.GetLastOrDefault();

							var newest = lastOrDef != null ? lastOrDef.LogDateTime.AddMinutes(15) : loggedDateTimeFloored.AddMinutes(-8).AddDays(-1);

							AddMissingValues(PastType.Day, pastHourData, minStart, newest, 15);

							// Push 1 DataPoint representing the last hour with 15 minute intervals now
							PastDay.Enqueue(result);

							PushWeekData(loggedDateTimeFloored);
						}
					}
				}
			}
		}

		/// <summary>
		/// Locked counterpart of InternalPushWeekData, with the same window and gap rules.
		/// </summary>
		public void PushWeekData(DateTime currentTime)
		{
			lock (_updateLock)
			{
				var pastWeekLast = PastWeek.GetLastOrDefault();

				DateTime loggedDateTimeFloored = GetEach2Hour(currentTime);
				loggedDateTimeFloored = loggedDateTimeFloored.AddHours(-2);

				if (pastWeekLast == null || pastWeekLast.LogDateTime.AddHours(2) < loggedDateTimeFloored)
				{
					DateTime minStart = loggedDateTimeFloored.AddHours(-1);
					DateTime minEnd = loggedDateTimeFloored.AddHours(1);

					var pastDayData = PastDay.GetData();

					if (pastDayData.Count > 0 && pastDayData[pastDayData.Count - 1].LogDateTime >= minEnd)
					{
						if (TryCalculateSumBetween(loggedDateTimeFloored, pastDayData, minStart, minEnd, out IStatistic result))
						{
							var lastOrDef = PastWeek.GetLastOrDefault();

							var newest = lastOrDef != null ? lastOrDef.LogDateTime.AddHours(2) : loggedDateTimeFloored.AddDays(-7);

							AddMissingValues(PastType.Week, pastDayData, minStart, newest, 120);

							// Push 1 DataPoint representing the last 2 hours now
							PastWeek.Enqueue(result);
						}
					}
				}
			}
		}

		/// <summary>
		/// Caller must hold _updateLock. For floored 10:07 the window is (10:05:30, 10:06:30] and
		/// the point is stamped 10:06.
		/// </summary>
		private void PushHourData(DateTime loggedDateTimeFloored, List<IStatistic> data)
		{
			DateTime minStart = loggedDateTimeFloored.AddSeconds(-90);
			DateTime minEnd = loggedDateTimeFloored.AddSeconds(-30);

			// Proceeds only once the newest raw sample reaches the window end, so the minute is
			// not averaged from partial data.
			if (data.Count > 0 && data[data.Count - 1].LogDateTime >= minEnd)
			{
				if (TryCalculateSumBetween(loggedDateTimeFloored.AddMinutes(-1), data, minStart, minEnd, out IStatistic result))
				{
					var lastOrDef = PastHour.GetLastOrDefault();
					// Gap filling starts one minute after the last hour point; with an empty queue
					// it starts 60 minutes back so a fresh hour is padded in full.
					var newest = lastOrDef != null ? lastOrDef.LogDateTime.AddMinutes(1) : loggedDateTimeFloored.AddMinutes(-60);

					// Continuing the example with a previous point at 10:04: newest is 10:05,
					// which is before 10:05:30, so 10:05 is filled from raw data and the loop
					// stops before the new 10:06 point is enqueued.
					AddMissingValues(PastType.Hour, data, minStart, newest, 1);

					// Push 1 DataPoint representing the last seconds data.
					PastHour.Enqueue(result);

					// The day level is checked after every new minute point; it acts only when a
					// 15-minute boundary has passed.
					InternalPushDayData(loggedDateTimeFloored);

					// Set only after a successful minute point, so a failed average lets the next
					// PushData retry the same minute.
					UpdateLastUpdated(loggedDateTimeFloored);
				}
			}
		}

		/// <summary>
		/// Caller holds _updateLock. For now 10:24, GetEach15Min gives 10:23, the gate needs the
		/// last day point earlier than 10:08, the window covers hour points in (10:07:30,
		/// 10:22:30], and the point is stamped 10:15.
		/// </summary>
		private void InternalPushDayData(DateTime now)
		{
			var pastDayLast = PastDay.GetLastOrDefault();

			DateTime loggedDateTimeFloored = GetEach15Min(now);

			if (pastDayLast == null || pastDayLast.LogDateTime.AddMinutes(15) < loggedDateTimeFloored)
			{
				DateTime minStart = loggedDateTimeFloored.AddSeconds(-930);
				DateTime minEnd = loggedDateTimeFloored.AddSeconds(-30);

				var pastHourData = PastHour.GetData();

				// Requires the newest hour point to have reached the window end.
				if (pastHourData.Count > 0 && pastHourData[pastHourData.Count - 1].LogDateTime >= minEnd)
				{
					if (TryCalculateSumBetween(loggedDateTimeFloored.AddMinutes(-8), pastHourData, minStart, minEnd, out IStatistic result))
					{
						var lastOrDef = PastDay.GetLastOrDefault();

						// With no day points, padding starts 24 hours plus 8 minutes back.
						var newest = lastOrDef != null ? lastOrDef.LogDateTime.AddMinutes(15) : loggedDateTimeFloored.AddMinutes(-8).AddDays(-1);

						AddMissingValues(PastType.Day, pastHourData, minStart, newest, 15);

						// Push 1 DataPoint representing the last hour with 15 minute intervals now
						PastDay.Enqueue(result);

						InternalPushWeekData(loggedDateTimeFloored);
					}
				}
			}
		}
		/// <summary>
		/// Steps back to the latest minute 8, 23, 38 or 53; the double modulo keeps the offset
		/// non-negative. Minute 30 gives 30 - 7 = 23, and minute 5 gives (-3 + 15) % 15 = 12,
		/// landing on minute 53 of the previous hour. Seconds are kept as they are.
		/// </summary>
		public static DateTime GetEach15Min(DateTime now)
		{
			// -8 because of delay that data is collected and logged. 

			return now.AddMinutes(-((((now.Minute - 8) % 15) + 15) % 15));
		}

		/// <summary>
		/// Drops the minutes and moves odd hours up to the next even hour: 13:40 gives 14:00 and
		/// 14:40 gives 14:00. Seconds are kept as they are.
		/// </summary>
		public static DateTime GetEach2Hour(DateTime now)
		{
			now = now.AddMinutes(-now.Minute);

			return now.AddHours(now.Hour % 2);
		}

		/// <summary>
		/// Caller holds _updateLock. For now 13:40, the 2-hour mark is 14:00 and stepping back 2
		/// hours gives 12:00, so day points in (11:00, 13:00] are averaged into a point stamped
		/// 12:00, and only once the newest day point has reached 13:00.
		/// </summary>
		private void InternalPushWeekData(DateTime now)
		{
			var pastWeekLast = PastWeek.GetLastOrDefault();

			DateTime loggedDateTimeFloored = GetEach2Hour(now);
			loggedDateTimeFloored = loggedDateTimeFloored.AddHours(-2);

			if (pastWeekLast == null || pastWeekLast.LogDateTime.AddHours(2) < loggedDateTimeFloored)
			{
				DateTime minStart = loggedDateTimeFloored.AddHours(-1);
				DateTime minEnd = loggedDateTimeFloored.AddHours(1);

				var pastDayData = PastDay.GetData();

				if (pastDayData.Count > 0 && pastDayData[pastDayData.Count - 1].LogDateTime >= minEnd)
				{
					if (TryCalculateSumBetween(loggedDateTimeFloored, pastDayData, minStart, minEnd, out IStatistic result))
					{
						var lastOrDef = PastWeek.GetLastOrDefault();

						// With no week points, padding starts 7 days back; afterwards it steps in
						// 120-minute increments from the last point.
						var newest = lastOrDef != null ? lastOrDef.LogDateTime.AddHours(2) : loggedDateTimeFloored.AddDays(-7);

						AddMissingValues(PastType.Week, pastDayData, minStart, newest, 120);

						// Push 1 DataPoint representing the last 2 hours now
						PastWeek.Enqueue(result);
					}
				}
			}
		}

		/// <summary>
		/// Enqueues one point per interval from newest while it stays before minStart, each
		/// averaged over a window of half an interval on each side: ±30 s for hour, ±7.5 min for
		/// day and ±1 h for week.
		/// </summary>
		private void AddMissingValues(PastType forType, List<IStatistic> data, DateTime minStart, DateTime newest, int dataIntervalMinutes)
		{
			// To avoid mixing values add "all" strictly in between the new minimum start and the last old min start, otherwise mixing mights occure.
			// Mixing shows as strech mark where graph wanders up/down abruptly.

			int marginInSeconds = dataIntervalMinutes * 30;

			while (newest < minStart)
			{
				// The result is enqueued even when this returns false; it then carries NaN values,
				// which keeps the spacing even across periods with no data.
				TryCalculateSumBetween(
					newest,
					data,
					newest.AddSeconds(-marginInSeconds),
					newest.AddSeconds(marginInSeconds),
					out IStatistic result);

				switch (forType)
				{
					case PastType.Hour:
					{
						PastHour.Enqueue(result);

						break;
					}
					case PastType.Day:
					{
						PastDay.Enqueue(result);

						break;
					}
					case PastType.Week:
					{
						PastWeek.Enqueue(result);

						break;
					}
				}

				newest = newest.AddMinutes(dataIntervalMinutes);
			}
		}

		/// <summary>
		/// Picks the statistic type from data[0], so data must be non-empty and every element must
		/// share that runtime type, since each one is cast to it. Points are taken in
		/// (startDateTime, endDateTime]; when none qualify it returns false with a NaN-filled
		/// statistic stamped at logDateTime.
		/// </summary>
		private static bool TryCalculateSumBetween(DateTime logDateTime, List<IStatistic> data, DateTime startDateTime, DateTime endDateTime, out IStatistic sumToEnqueue)
		{
			var genericType = data[0].GetType();

			if (genericType == typeof(MemoryUsageStatistic))
			{
				double sum = 0;
				double totalMemory = double.NaN;

				int nrOfDataPoints = 0;

				for (int i = 0; i < data.Count; i++)
				{
					var obj = (MemoryUsageStatistic)data[i];

					if (!double.IsNaN(obj.FreeMemory) && !double.IsNaN(obj.TotalMemory))
					{
						if (obj.LogDateTime > startDateTime && obj.LogDateTime <= endDateTime)
						{
							sum += obj.FreeMemory;
							nrOfDataPoints++;

							// TotalMemory is taken from the first valid point in the window, while
							// FreeMemory is averaged.
							if (double.IsNaN(totalMemory))
							{
								totalMemory = obj.TotalMemory;
							}
						}
					}
				}

				if (nrOfDataPoints > 0)
				{
					sumToEnqueue = new MemoryUsageStatistic()
					{
						LogDateTime = logDateTime,
						FreeMemory = sum / nrOfDataPoints,
						TotalMemory = totalMemory
					};

					return true;
				}
				else
				{
					sumToEnqueue = new MemoryUsageStatistic
					{
						LogDateTime = logDateTime,
						FreeMemory = double.NaN,
						TotalMemory = double.NaN
					};

					return false;
				}
			}

			if (genericType == typeof(CpuUsageStatistic))
			{
				double sum = 0;
				int nrOfDataPoints = 0;

				for (int i = 0; i < data.Count; i++)
				{
					var obj = (CpuUsageStatistic)data[i];

					if (!double.IsNaN(obj.Usage))
					{
						if (obj.LogDateTime > startDateTime && obj.LogDateTime <= endDateTime)
						{
							sum += obj.Usage;
							nrOfDataPoints++;
						}
					}
				}

				if (nrOfDataPoints > 0)
				{
					sumToEnqueue = new CpuUsageStatistic()
					{
						LogDateTime = logDateTime,
						Usage = sum / nrOfDataPoints
					};

					return true;
				}
				else
				{
					sumToEnqueue = new CpuUsageStatistic
					{
						LogDateTime = logDateTime,
						Usage = double.NaN
					};

					return false;
				}

			}

			if (genericType == typeof(DiskUsageStatistic))
			{
				double avgFreeSpace = double.NaN;
				double lastFreeSpace = double.NaN;
				DateTime lastTimestamp = DateTime.MinValue;
				int nrOfDataPoints = 0;

				for (int i = 0; i < data.Count; i++)
				{
					var obj = (DiskUsageStatistic)data[i];

					// Unlike the other types, disk points have no upper bound: every valid point
					// after startDateTime counts.
					if (!double.IsNaN(obj.FreeSpace) &&
						!double.IsNaN(obj.TotalSize)
						/*Exclude status if someone calls stopped the agent for x min as than DateTime is current but measures and time is zero.
						  Agent can't have been down for more than 15m as data then is outdated.*/
						&& obj.LogDateTime > startDateTime)
					{
						nrOfDataPoints++;

						// TotalSize comes from the first valid point, despite the variable's name.
						if (double.IsNaN(avgFreeSpace))
						{
							avgFreeSpace = obj.TotalSize;
						}

						// FreeSpace is the value at the latest timestamp, not an average, so the
						// newest reading wins.
						if (obj.LogDateTime > lastTimestamp)
						{
							lastTimestamp = obj.LogDateTime;
							lastFreeSpace = obj.FreeSpace;
						}
					}
				}

				if (nrOfDataPoints > 0)
				{
					sumToEnqueue = new DiskUsageStatistic()
					{
						LogDateTime = logDateTime,
						TotalSize = avgFreeSpace,
						FreeSpace = lastFreeSpace
					};

					return true;
				}
				else
				{
					sumToEnqueue = new DiskUsageStatistic
					{
						LogDateTime = logDateTime,
						FreeSpace = double.NaN,
						TotalSize = double.NaN
					};

					return false;
				}
			}

			if (genericType == typeof(NetworkUsageStatistic))
			{
				double totalSpeed = double.NaN;
				double uploadSpeed = 0;
				double downloadSpeed = 0;
				int nrOfDataPoints = 0;

				for (int i = 0; i < data.Count; i++)
				{
					var obj = (NetworkUsageStatistic)data[i];

					if (!double.IsNaN(obj.Speed) && !double.IsNaN(obj.UploadSpeed) && !double.IsNaN(obj.DownloadSpeed))
					{
						if (obj.LogDateTime > startDateTime && obj.LogDateTime <= endDateTime)
						{
							// Link speed comes from the first valid point; upload and download
							// speeds are averaged.
							if (double.IsNaN(totalSpeed))
							{
								totalSpeed = obj.Speed;
							}

							uploadSpeed += obj.UploadSpeed;
							downloadSpeed += obj.DownloadSpeed;

							nrOfDataPoints++;
						}
					}
				}

				if (nrOfDataPoints > 0)
				{
					sumToEnqueue = new NetworkUsageStatistic()
					{
						LogDateTime = logDateTime,
						Speed = totalSpeed,
						UploadSpeed = uploadSpeed / nrOfDataPoints,
						DownloadSpeed = downloadSpeed / nrOfDataPoints
					};

					return true;
				}
				else
				{
					sumToEnqueue = new NetworkUsageStatistic
					{
						LogDateTime = logDateTime,
						Speed = double.NaN,
						UploadSpeed = double.NaN,
						DownloadSpeed = double.NaN
					};

					return false;
				}
			}

			if (genericType == typeof(PingResponseTimeStatistic))
			{
				double sum = 0;
				int nrOfDataPoints = 0;

				for (int i = 0; i < data.Count; i++)
				{
					var obj = (PingResponseTimeStatistic)data[i];

					if (!double.IsNaN(obj.ResponseTime))
					{
						if (obj.LogDateTime > startDateTime && obj.LogDateTime <= endDateTime)
						{
							sum += obj.ResponseTime;
							nrOfDataPoints++;
						}
					}
				}

				if (nrOfDataPoints > 0)
				{
					sumToEnqueue = new PingResponseTimeStatistic()
					{
						LogDateTime = logDateTime,
						ResponseTime = sum / nrOfDataPoints
					};

					return true;
				}
				else
				{
					sumToEnqueue = new PingResponseTimeStatistic
					{
						LogDateTime = logDateTime,
						ResponseTime = double.NaN
					};

					return false;
				}
			}

			// An unrecognised statistic type gives null and false.
			sumToEnqueue = null;

			return false;
		}
	}
}
