/*
 * Filter descriptor that pairs an inherited property name with an integer value.
 */
namespace Gallerel.Libraries.Model.Queries
{
    public class IntItemPropertyWhere : Interfaces.ItemPropertyWhere
    {
        public int Value { get; set; }
    }
}
