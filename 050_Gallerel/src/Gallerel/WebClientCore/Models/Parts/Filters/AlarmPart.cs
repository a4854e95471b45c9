/*
 * Select director options that pass "alarm" to the base constructor.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class AlarmPart : Base.SelectDirectorPart
    {
        public AlarmPart() : base("alarm")
        {
        }
    }
}
