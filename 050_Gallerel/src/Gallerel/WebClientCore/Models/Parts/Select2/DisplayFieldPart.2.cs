/*
 * Select2 part adding OnOpenClose, AppendTo and OnChange strings, each empty by default rather
 * than null.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class DisplayFieldPart : DefaultPart
    {
        public string OnOpenClose { get; set; } = "";

        public string AppendTo { get; set; } = "";
        public string OnChange { get; set; } = "";
    }
}
