using Gallerel.WebClientCore.Models.Cards;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>Parameters for the ResourcesCard.cshtml component. Extends StandardEditCard with optional alarm-awareness.</summary>
    public class ResourcesCardPart : StandardEditCard
    {
        /// <summary>Angular filter expression applied to each resource name. Default: "| limitTo: 20".</summary>
        public string LimitTo { get; set; } = "| limitTo: 20";

        /// <summary>Hex color applied to alternating rows. Default: "#edece9".</summary>
        public string OddColor { get; set; } = "#edece9";

        /// <summary>Enables alarm-awareness of the card. Example: WarnOnMissingMonitorView = true.</summary>
        public bool WarnOnMissingMonitorView { get; set; }
    }
}
