/*
 * Edit card for custom values; the delete option defaults on, and NgShowEdit starts unset.
 */
using Gallerel.WebClientCore.Models.Cards.Contracts;

namespace Gallerel.WebClientCore.Models.Cards
{

public class CustomValueEditCard : EditCard
{
    public bool ShowDelete { get; set; } = true;
        public string NgShowEdit { get; set; }
    }
}
