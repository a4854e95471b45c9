/*
 * Concrete EditCard with no members; resource, role and stylesheet cards derive from it.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards
{
public class StandardEditCard : EditCard
    {
    }
}
