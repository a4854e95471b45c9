/*
 * Builds chart data for the metrics API: it parses requested metric ids, picks x-axis time scales
 * from a graph's time range, and turns each metric's timestamped values into bar datasets bucketed
 * by interval. GetLogPointMetrics drives the main path. It calls GetTimeScale for the chart
 * options, names each log point, lays out one label per interval step, then sums each metric's
 * values per step, using SafeInt64 to convert the raw byte values. Labels on the response are
 * filled once and shared by every dataset, and dataset labels are shortened at the end according
 * to how many datasets were kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LazyCache;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.DisplayFormat;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;


namespace Gallerel.WebAPICore.Helper
{
  public class MetricsHelper
  {
    /// <summary>
    /// Parses a comma separated id string into Metric objects with only MetricId set; null, empty
    /// or whitespace input yields an empty list and no errors.
    /// </summary>
    internal static List<Metric> GetMetrics(string metricIds, out List<Error> inputErrors)
    {
      inputErrors = new List<Error>();
      var metrics = new List<Metric>();

      if (!string.IsNullOrWhiteSpace(metricIds))
      {
        // Any non-numeric, empty or out-of-range entry, such as "3,,5" or "3,x", makes int.Parse
        // throw; one error is recorded, and ids parsed before the bad entry stay in the returned
        // list.
        try
        {
          var ids = metricIds.Split(',');
          foreach (var id in ids)
          {
            metrics.Add(new Metric { MetricId = int.Parse(id) });
          }
        }
        catch
        {
          inputErrors.Add(
            new Error
            {
              Title = "metricIds",
              Message = "metricIds should be a comma separated list containing only available metricIds"
            }
          );
        }
      }

      return metrics;
    }

    /// <summary>
    /// Builds chart options with responsive layout and index-mode tooltips, choosing the x axis
    /// from graphAction.Options.TimeRange; when Options is null no x axis is built, and only the
    /// supplied y axes, if any, are set.
    /// </summary>
    internal static ScalesResponsiveTooltipsOptions GetTimeScale(GraphAction graphAction, List<IYAxesScale> yAxesScales = null)
    {
      var returnValue = new ScalesResponsiveTooltipsOptions
      {
        responsive = true,
        tooltips = new
        {
          mode = "index",
          intersect = new { footer = "[gallerelFunctionSum]" },
          callbacks = "normal"
        }
      };

      #region Scales settings per timeRange

      XAxesScales scales = null;

      if (graphAction.Options != null)
      {
        switch (graphAction.Options.TimeRange)
        {
          // Each case maps a time range to a unit, step size, tick format and tooltip format; for
          // example "hourly" gives a tick every 5 minutes shown as HH:mm.
          case "past 15 min":
            {
              scales = MakeXAxesScales("minute", 1, new DisplayFormatMinute { minute = "HH:mm" }, "YYYY-MM-DD HH:mm:ss");
              break;
            }
          case "hourly":
            {
              scales = MakeXAxesScales("minute", 5, new DisplayFormatMinute { minute = "HH:mm" }, "YYYY-MM-DD HH:mm:ss");
              break;
            }
          case "daily":
          case "past day":
            {
              scales = MakeXAxesScales("minute", 180, new DisplayFormatMinute { minute = "MMM D, HH:mm" }, "YYYY-MM-DD HH:mm:ss");
              break;
            }
          case "weekly":
          case "past week":
            {
              scales = MakeXAxesScales("day", 1, new DisplayFormatDay { day = "MMM D" }, "YYYY-MM-DD HH:mm:ss");
              break;
            }
          case "monthly":
          case "this month":
            {
              scales = MakeXAxesScales("week", 1, new DisplayFormatWeek { week = "MMM D, YYYY" }, "YYYY-MM-DD");
              break;
            }
          case "yearly":
            {
              scales = MakeXAxesScales("month", 1, new DisplayFormatMonth { month = "MMM, YYYY" }, "YYYY-MM");
              break;
            }

          // Any unlisted range, including "last month", falls back to one tick per 60 seconds.
          default:
            {
              scales = MakeXAxesScales("second", 60, new DisplayFormatSecond { second = "HH:mm:ss" }, "YYYY-MM-DD HH:mm:ss");
              break;
            }
        }
      }
      #endregion

      returnValue.scales = SetYAxesScales(yAxesScales, scales);

      return returnValue;
    }

    /// <summary>
    /// With y axes given, returns a combined scale object holding the x axes (null if none were
    /// built) and those y axes; otherwise returns the x-only scales unchanged, which may be null.
    /// </summary>
    private static IScales SetYAxesScales(List<IYAxesScale> yAxesScales, XAxesScales scales)
    {
      if (yAxesScales != null)
      {
        return new XYAxesScales
        {
          XAxes = scales?.XAxes,
          YAxes = yAxesScales
        };
      }

      return scales;
    }

    private static XAxesScales MakeXAxesScales(string unit, int unitStepSize, IDisplayFormat displayFormat, string tooltipFormat)
    {
      XAxesScales scales = new();
      // A single time axis with stacked set, so the datasets sharing one label are drawn on top of
      // each other.
      scales.XAxes = [new BarXAxesStackedTimeScale { stacked = true, time = new TimeScale { unit = unit, unitStepSize = unitStepSize, displayFormats = displayFormat, tooltipFormat = tooltipFormat } }];

      return scales;
    }

    /// <summary>
    /// Maps a Direction to the text used in log point labels; any value not listed yields an empty
    /// string.
    /// </summary>
    public static string GetDirectionText(Direction direction)
    {
      var returnValue = "";

      if (direction == Direction.Receive)
      {
        returnValue = "Receive";
      }
      else if (direction == Direction.Send)
      {
        returnValue = "Send";
      }
      else if (direction == Direction.TwoWayReceive)
      {
        returnValue = "Two way receive";
      }
      else if (direction == Direction.TwoWaySend)
      {
        returnValue = "Two way send";
      }
      else if (direction == Direction.None)
      {
        returnValue = "None";
      }
      else if (direction == Direction.Unknown)
      {
        returnValue = "Unknown";
      }

      return returnValue;
    }

    /// <summary>
    /// Builds a stacked bar response of event counts per time step, with one dataset per metric
    /// that has values in the range; the range is the given one or, by default, the current or
    /// previous calendar month.
    /// </summary>
    internal static GraphBarDateTimeResponse GetLogPointMetrics(List<Metric> metrics, List<LogPoint> logPoints, GraphAction graphAction, ConfigItemTypes configItemType, MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange = null)
    {
      GraphBarDateTimeResponse returnValue = new GraphBarDateTimeResponse();
      returnValue.Options = GetTimeScale(graphAction, new List<IYAxesScale> { new LineYAxesStackedLableTicksBeginAtZeroScale("Number of events") { stacked = true } });

      var colorPallet = new ColorPallet(GallerelColor.mixed);

      #region Create Labels

      // Create List with LogPointName for each LogPointId
      var logPointIdNames = new Dictionary<int, string>();

      // Names are made only as specific as needed: a unique endpoint name is used as is; if
      // several log points share it, a direction with one log point gets "[Send] Name", and
      // directions with several also get the endpoint id, as in "[12] [Send] Name". Adding the
      // same LogPointId twice would throw.
      if (configItemType == ConfigItemTypes.EndPoint)
      {
        foreach (var logPointGroup in logPoints.GroupBy(lp => lp.EndPoint.Name))
        {
          if (logPointGroup.Count() == 1)
          {
            var logPoint = logPointGroup.Single();
            logPointIdNames.Add(logPoint.LogPointId.Value, logPoint.EndPoint.Name);
          }
          else
          {
            var endPointName = logPointGroup.Key;

            foreach (var logPoint in logPointGroup.GroupBy(lp => lp.EndPoint.DirectionId))
            {
              if (logPoint.Count() == 1)
              {
                var directionLogPoint = logPoint.Single();
                logPointIdNames.Add(directionLogPoint.LogPointId.Value, $"[{GetDirectionText(directionLogPoint.EndPoint.DirectionId)}] {endPointName}");
              }
              else
              {
                foreach (var directionLogPoint in logPoint)
                {
                  logPointIdNames.Add(directionLogPoint.LogPointId.Value, $"[{directionLogPoint.EndPoint.EndPointId}] [{GetDirectionText(directionLogPoint.EndPoint.DirectionId)}] {endPointName}");
                }
              }
            }
          }
        }
      }

      #endregion

      #region Dates

      if (dateTimeRange == null)
      {
        var startTime = DateTime.Now;

        // "last month" moves the default range back one month, so it covers the previous calendar
        // month.
        if (graphAction.Options.TimeRange == "last month")
        {
          startTime = startTime.AddMonths(-1);
        }

        // Without a given range, the default is the current month, from day 1 to the end of the
        // last day, so with hourly steps that last day gets all its labels.
        dateTimeRange = new DateTimeRange(new DateTime(startTime.Year, startTime.Month, 1), new DateTime(startTime.Year, startTime.Month, DateTime.DaysInMonth(startTime.Year, startTime.Month)).AddDays(1).AddTicks(-1));
      }

      #endregion

      #region Add DataSets

      foreach (var metric in metrics)
      {
        // Get the LogPoint that holds the metric
        var logPoint = logPoints.Single(lp => lp.Metrics.Any(m => m.MetricId == metric.MetricId));

        if (Strings.Compare(graphAction.Options.Name, "Number of events", true))
        {
          // The end of the current hour in UTC; buckets ending after it are treated as future, see
          // dataZero below.
          var rightNowTime = DateTimes.EndOf(DateTime.Now, DateTimes.Unit.Hour).ToUniversalTime();

          DateTime date = dateTimeRange.Start;
          var end = dateTimeRange.End;

          DateTime lastDate = date;

          // Labels are laid out only for the first metric that reaches here, so all datasets share
          // one axis; the step loop below repeats the same stepping so each label gets exactly one
          // value.
          if (returnValue.Labels.Count == 0)
          {
            while (date <= end)
            {
              returnValue.AddLabel(date);
              if (metricIntervalType == MetricIntervalTypes.Year)
              {
                date = date.AddYears(1);
              }
              else if (metricIntervalType == MetricIntervalTypes.Month)
              {
                date = date.AddMonths(1);
              }
              else if (metricIntervalType == MetricIntervalTypes.Day &&
                            graphAction.Options.TimeRange == "monthly")
              {
                // With a "monthly" range, daily metrics step by 7 days, matching the week ticks
                // chosen in GetTimeScale.
                date = date.AddDays(7);
              }
              else if (metricIntervalType == MetricIntervalTypes.Day)
              {
                date = date.AddDays(1);
              }
              else
              {
                date = date.AddHours(1);
              }
            }
          }

          // Reset to the start; the date is advanced before each sum, so each value covers the
          // half-open span from lastDate up to date.
          date = dateTimeRange.Start;

          string label;
          if (configItemType == ConfigItemTypes.MessageType)
          {
            label = logPoint.MessageType.Name;
          }
          else
          {
            // For other item types the name comes from the dictionary built above.
            label = logPointIdNames[logPoint.LogPointId.Value];
          }

          var dataSet = new BarLongDataSet { label = label, data = [] };

          // MoveNext is called once per dataset, before SetColor reads the palette.
          colorPallet.MoveNext();
          dataSet.SetColor(colorPallet);

          // showDataSet records whether any metric value fell in any bucket, and datasets with
          // none are dropped. dataZero turns true once a bucket ends past the current hour, after
          // which the remaining buckets get 0 without summing.
          var showDataSet = false;
          var dataZero = false;


          // Example: the default range for a 30-day month with hourly steps gives 720 labels and
          // 720 values, the first summing values from 00:00 up to but not including 01:00 on day
          // 1.
          while (date <= end)
          {
            if (metricIntervalType == MetricIntervalTypes.Year)
            {
              date = date.AddYears(1);
            }
            else if (metricIntervalType == MetricIntervalTypes.Month)
            {
              date = date.AddMonths(1);
            }
            else if (metricIntervalType == MetricIntervalTypes.Day &&
                          graphAction.Options.TimeRange == "monthly")
            {
              date = date.AddDays(7);
            }
            else if (metricIntervalType == MetricIntervalTypes.Day)
            {
              date = date.AddDays(1);
            }
            else
            {
              date = date.AddHours(1);
            }

            if (dataZero)
            {
              dataSet.data.Add(0);
              continue;
            }

            // A metric with null MetricValues contributes 0 to every bucket and its dataset is
            // never shown.
            Int64 value = 0;

            if (metric.MetricValues != null)
            {
              var metricValues = metric.MetricValues.Where(mv => mv.Key.Value >= lastDate && mv.Key.Value < date);

              if (showDataSet == false)
              {
                showDataSet = metricValues.Any();
              }

              value = metricValues.Sum(mv => MetricsHelper.SafeInt64(mv.Value.Value));
            }

            dataSet.data.Add(value);

            // The bucket that first passes the current hour keeps its summed value; only the
            // buckets after it are zeroed.
            if (date > rightNowTime)
            {
              dataZero = true;
            }

            lastDate = date;
          }

          if (showDataSet)
          {
            returnValue.Datasets.Add(dataSet);
          }
        }
      }

      #endregion

      #region Fix Chart display

      // The label length limit shrinks as datasets grow: more than 10 datasets or over 192
      // combined characters gives 16, more than 6 gives 32, more than 4 gives 48, otherwise 64.
      // For example, 8 datasets totalling 100 characters give 32, so a 40-character label becomes
      // its first 32 characters plus "..".
      var combinedLabelLength = Enumerable.Sum(returnValue.Datasets, ds => ds.label.Length);
      var limit = 64;

      if (returnValue.Datasets.Count > 10 || combinedLabelLength > 3 * 64)
      {
        limit = 16;
      }
      else if (returnValue.Datasets.Count > 6)
      {
        limit = 32;
      }
      else if (returnValue.Datasets.Count > 4)
      {
        limit = 48;
      }

      foreach (var ds in returnValue.Datasets)
      {
        if (ds.label.Length > limit)
        {
          ds.label = ds.label.Substring(0, limit) + "..";
        }
      }

      #endregion

      return returnValue;
    }

    /// <summary>
    /// Converts raw bytes to a count: null gives 0, arrays shorter than 8 bytes are zero-padded at
    /// the end, and BitConverter reads the first 8 bytes in the machine's byte order.
    /// </summary>
    public static Int64 SafeInt64(byte[] bytes)
    {
      if (bytes == null)
      {
        return 0;
      }

      if (bytes.Length < 8)
      {
        byte[] newArray = new byte[8];
        Buffer.BlockCopy(bytes, 0, newArray, 0, bytes.Length);
        bytes = newArray;
      }

      var returnValue = BitConverter.ToInt64(bytes, 0);
      // Values above this threshold are reduced modulo it; a value equal to it, or a negative
      // value, is returned as is.
      if (returnValue > 281474976710656)
      {
        returnValue = returnValue % 281474976710656;
      }

      return returnValue;
    }
  }
}
