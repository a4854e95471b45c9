namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// User-configurable options for inspect and action on non-event queries and evaluation (emptiness detection).
///
/// Used in the Settings Web App UI when configuring a NonEvent resource.
/// </summary>
public class NonEventView : BaseView
{
  /// <summary>
  /// If ClearDate is set, the messages will no longer be evaluated for errors or warnings.
  /// </summary>
  [System.Text.Json.Serialization.JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
  public DateTimeOffset? ClearDate { get; set; } = default!;

  /// <summary>
  /// Gets or sets a value indicating whether the full interval is evaluated.
  /// </summary>
  public bool FullIntervalEvaluationEnabled { get; set; }

  /// <summary>
  /// Gets or sets the collection of monthly intervals associated with the resource.
  /// </summary>
  /// <remarks>
  /// Each interval defines a specific period within a calendar month. Use this property to retrieve or update the
  /// schedule of monthly intervals for the resource.
  /// </remarks>
  public List<MonthlyInterval> MonthlyIntervals { get; set; } = [];

  /// <summary>
  /// Gets or sets the time configuration settings for the event generation system.
  /// </summary>
  public NonEventTimeConfiguration TimeConfiguration { get; set; }

  public NonEventView()
  {
    // A new view and a deserialized one whose JSON omits this property both evaluate the full
    // interval by default. System.Text.Json runs this constructor before it sets properties, so an
    // explicit false in the JSON still wins.
    FullIntervalEvaluationEnabled = true;
  }
}
