/*
 * Threshold settings for a time span, with partial intervals and dates to ignore; both lists start
 * empty rather than null.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.Settings
{

  public class NonEventTimeConfiguration
  {
    public MinMax Error { get; set; }
    public string TimeSpan { get; set; }
    public List<IgnoreDate> IgnoreDates { get; set; } =
      [];
    public List<PartialInterval> Intervals { get; set; } =
      [];

    public MinMax Warning { get; set; }
  }
}
