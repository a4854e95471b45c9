#nullable disable

using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Role card with additional permission flags
/// Extends StandardEditCard with role-specific properties
/// </summary>
public class RoleEditCard : StandardEditCard
{
  /// <summary>
  /// Role cards add permission options and a ViewType; edit rules still come from EditCard.
  /// </summary>
  public bool ShowPermissions { get; set; }
  public bool UseC4DiagramSetPermissions { get; set; }
  public MessageViewType ViewType { get; set; }
}
