#nullable disable

using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Stylesheet edit card with configuration options for how changes affects MessageTypes
/// Extends StandardEditCard with stylesheet-specific properties
/// </summary>
public class StylesheetEditCard : StandardEditCard
{
  /// <summary>
  /// False by default; only cards that set it show the MessageTypes alert.
  /// </summary>
  public bool ShowStylesheetsInMessageTypesAlert { get; set; }
}
