/*
 * Filter part for tags, named "tag" and "tags".
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class TagPart : SelectDirectorPart
    {
        public TagPart() : base("tag")
        {
        }
    }
}
