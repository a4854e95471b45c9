/*
 * Carries the element id and help text for one encoding field.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class RepairSendEncodingPart
{
    public string ElementId { get; set; }

    public string HelpText { get; set; }
}
