/*
 * View settings that add monthly intervals, a clear date and a time configuration. Full interval
 * evaluation is on unless the JSON turns it off.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models.Settings;

public class NonEventView : BaseView
{
    public List<MonthlyInterval> MonthlyIntervals { get; set; } = [];

    /// <summary>
    /// An empty string reads as no clear date.
    /// </summary>
    [JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
    public DateTimeOffset? ClearDate { get; set; }

    public bool FullIntervalEvaluationEnabled { get; set; } = true;

    public NonEventTimeConfiguration TimeConfiguration { get; set; }
}
