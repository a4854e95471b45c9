using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
/// Extention card for Repository objects
/// </summary>
public class RepositoryExtentionsEditCard : EditCard
{

}
