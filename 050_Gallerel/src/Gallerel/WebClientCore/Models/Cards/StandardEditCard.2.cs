#nullable disable

using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Parent to generic edit card with common configuration properties.
/// </summary>
public class StandardEditCard : EditCard
{
}
