/*
 * Filter part whose constructor passes the fixed key "alarm" to SelectDirectorPart.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class AlarmPart : SelectDirectorPart
    {
        public AlarmPart() : base("alarm")
        {
        }
    }
}
