/*
 * Passes "direction" to the select director base constructor and adds an icon helper name.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class DirectionPart : Base.SelectDirectorPart
    {
        public DirectionPart() : base("direction")
        {
        }

        public string IconHelper { get; set; }
    }
}
