/*
 * Adds nothing to EditCard; it exists as a distinct concrete card type.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards
{
public class RepositoryExtentionsEditCard : EditCard
    {
    }
}
