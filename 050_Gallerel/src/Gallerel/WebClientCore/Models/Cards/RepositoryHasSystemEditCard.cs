/*
 * Repository edit card with one extra flag, HideSystem, which defaults to false.
 */
namespace Gallerel.WebClientCore.Models.Cards
{
public class RepositoryHasSystemEditCard : RepositoryEditCard
{
    // ShowSystemFilter (HideSystem) is a special kind of filter for message types and message paths.
    public bool HideSystem { get; set; }
}
}
