/*
 * Select director options that pass "componentType" to the base constructor.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class ComponentTypePart : Base.SelectDirectorPart
    {
        public ComponentTypePart() : base("componentType")
        {
        }
    }
}
