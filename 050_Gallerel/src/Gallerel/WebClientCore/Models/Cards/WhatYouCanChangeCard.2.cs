#nullable disable
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Card for configuration elements that cannot be edited (not startup configuration)
/// Extends BaseCard with DisplayName property
/// </summary>
public class WhatYouCanChangeCard : BaseCard
{
  /// <summary>
  /// Shown as "Article" unless the caller sets another display name.
  /// </summary>
  public string DisplayName { get; set; } = "Article";
}
