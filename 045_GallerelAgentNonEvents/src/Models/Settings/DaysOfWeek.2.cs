namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents the selection of days of the week, typically used to indicate which days are considered part of a schedule or interval (-b).
/// </summary>
public class DaysOfWeek
{
  /// <summary>
  /// Indicates whether Friday is selected.
  /// </summary>
  public bool Friday { get; set; }

  /// <summary>
  /// Indicates whether Monday is selected.
  /// </summary>
  public bool Monday { get; set; }

  /// <summary>
  /// Indicates whether Saturday is selected.
  /// </summary>
  public bool Saturday { get; set; }

  /// <summary>
  /// Indicates whether Sunday is selected.
  /// </summary>
  public bool Sunday { get; set; }

  /// <summary>
  /// Indicates whether Thursday is selected.
  /// </summary>
  public bool Thursday { get; set; }

  /// <summary>
  /// Indicates whether Tuesday is selected.
  /// </summary>
  public bool Tuesday { get; set; }

  /// <summary>
  /// Indicates whether Wednesday is selected.
  /// </summary>
  public bool Wednesday { get; set; }

  /// <summary>
  /// Gets a comma separated value of the selected days.
  /// </summary>
  /// <value>
  /// If no days are selected, this property will return an empty string.
  /// </value>
  public string Selected => string.Join(", ", SelectedDays());

  /// <summary>
  /// When returning a single day.
  /// </summary>
  /// <returns>The first day selected, or an empty string if none</returns>
  public string First() => SelectedDays().FirstOrDefault() ?? string.Empty;

  /// <summary>
  /// When returning a single day.
  /// </summary>
  /// <returns>The last day selected, or an empty string if none</returns>
  public string Last() => SelectedDays().LastOrDefault() ?? string.Empty;

  /// <summary>
  /// Returns a collection of the days that are currently selected.
  /// </summary>
  /// <returns>All witch are true</returns>
  private IEnumerable<string> SelectedDays()
  {
    // The checks run Monday to Sunday, so Selected, First and Last always list days in that order.
    // For example, with Sunday, Wednesday and Monday set, Selected is "Monday, Wednesday, Sunday",
    // First is "Monday" and Last is "Sunday". This is a lazy iterator, so each call reads the
    // flags as they are at that moment.
    if (Monday)
    {
      yield return "Monday";
    }

    if (Tuesday)
    {
      yield return "Tuesday";
    }

    if (Wednesday)
    {
      yield return "Wednesday";
    }

    if (Thursday)
    {
      yield return "Thursday";
    }

    if (Friday)
    {
      yield return "Friday";
    }

    if (Saturday)
    {
      yield return "Saturday";
    }

    if (Sunday)
    {
      yield return "Sunday";
    }
  }
}
