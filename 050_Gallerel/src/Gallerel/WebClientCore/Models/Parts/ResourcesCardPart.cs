/*
 * Adds resource-list display options to the standard edit card: a switch for the missing monitor
 * view warning, an Angular limitTo filter suffix and the odd-row colour.
 */
using Gallerel.WebClientCore.Models.Cards;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Display contract for the shared Resources card.
    /// </summary>
    public class ResourcesCardPart : StandardEditCard
    {
        public bool WarnOnMissingMonitorView { get; set; }

        public string LimitTo { get; set; } = "| limitTo: 20";

        public string OddColor { get; set; } = "#edece9";
    }
}
