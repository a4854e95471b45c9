#nullable disable

using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Custom value edit card with Show/Delete option attribute
/// Extends EditCard with custom value-specific properties
/// </summary>
public class CustomValueEditCard : EditCard
{
  public string NgShowEdit { get; set; }
  /// <summary>
  /// Defaults to true, so the delete option shows unless a caller turns it off.
  /// </summary>
  public bool ShowDelete { get; set; } = true;
}
