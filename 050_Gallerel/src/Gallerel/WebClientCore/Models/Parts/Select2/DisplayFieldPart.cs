/*
 * Adds open/close, append-to and change handler expressions, each empty by default, to the default
 * select options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class DisplayFieldPart : DefaultPart
    {
        public string OnOpenClose { get; set; } = "";

        public string AppendTo { get; set; } = "";

        public string OnChange { get; set; } = "";
    }
}
