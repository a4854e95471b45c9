/*
 * Label, name and value for a clipboard input; all are optional.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class InputClipboardPart
{
    public string? Label { get; set; }
    public string? Name { get; set; }
    public string? Value { get; set; }
}
