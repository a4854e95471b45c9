/*
 * Filter part whose constructor passes the fixed key "componentType" to its SelectDirectorPart
 * base.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class ComponentTypePart : SelectDirectorPart
    {
        public ComponentTypePart() : base("componentType")
        {
        }
    }
}
