using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Represents the time span for the search query.
/// </summary>
public class SearchTimeSpanViewModel
{
  /// <summary>
  /// Gets the duration of the broker event search. Expected human readable format e.g. 15 minutes 30 seconds
  /// </summary>
  /// <returns>Readable duration of the period</returns>
  public string Duration => (FromDateTime - ToDateTime).Duration().ToReadableString();

  /// <summary>
  /// Gets the date from which the search is performed e.g. Messages arrived from this datetime.
  /// </summary>
  public DateTime FromDateTime { get; set; }

  /// <summary>
  /// Gets the from date as an ISO 8601 string with invariant culture, or an empty string if not set.
  /// </summary>
  public string FromDate =>
    FromDateTime == DateTime.MinValue ? string.Empty : FromDateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

  /// <summary>
  /// Date from which messages in the time ran has been messages.
  /// </summary>
  /// <returns>DateTime or string.Empty</returns>
  public string FromTime =>
    FromDateTime == DateTime.MinValue ? string.Empty : FromDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

  /// <summary>
  /// Gets the UTC date and time from which the search covers.
  /// </summary>
  public string FromTimeUTC => "UTC: " + FromTime;

  /// <summary>
  /// Gets the date up to which the search is performed.
  /// </summary>
  public DateTime ToDateTime { get; set; }

  /// <summary>
  /// Gets the to date as an ISO 8601 string with invariant culture, or an empty string if not set.
  /// </summary>
  public string ToDate =>
    ToDateTime == DateTime.MinValue ? string.Empty : ToDateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

  /// <summary>
  /// Returns the last message arrival time in span.
  /// </summary>
  public string ToTime => ToDateTime == DateTime.MinValue
    ? string.Empty
    : ToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

  /// <summary>
  /// Gets the UTC date and time to which the search covers.
  /// </summary>
  /// <value>
  /// The "UTC" sting and the ToTime property.
  /// </value>
  public string ToTimeUTC => "UTC: " + ToTime;
}
