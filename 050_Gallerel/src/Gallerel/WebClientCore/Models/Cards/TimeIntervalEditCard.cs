#nullable disable

using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Time interval edit card with configuration options for how changes affects time intervals
/// Extends StandardEditCard with time interval specific properties
/// </summary>
public class TimeIntervalEditCard : StandardEditCard
{
  /// <summary>
  /// Being int?, this is not handled by SafeIntegerModelBinderProvider, which matches int only.
  /// </summary>
  public int? TimeIntervalConfigurationId { get; set; }
}
