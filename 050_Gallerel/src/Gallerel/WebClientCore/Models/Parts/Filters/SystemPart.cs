/*
 * Filter part for systems, named "system" and "systems".
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class SystemPart : SelectDirectorPart
    {
        public SystemPart() : base("system")
        {
        }
    }
}
