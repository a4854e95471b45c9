namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the repair-send encoding select.
    /// </summary>
    public class RepairSendEncodingPart
    {
        /// <summary>The HTML element id for the select element. Conventional value: "repair-send-encoding".</summary>
        public string ElementId { get; set; }

        /// <summary>Optional help text displayed below the select element.</summary>
        public string? HelpText { get; set; }
    }
}
