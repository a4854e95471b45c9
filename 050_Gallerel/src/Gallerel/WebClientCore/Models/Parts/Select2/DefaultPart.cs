/*
 * Adds a placeholder to the select director options; the other select parts here build on it.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class DefaultPart : SelectDirectorPart
    {
        public string Placeholder {get; set;}
    }
}
