/*
 * Filter descriptor that pairs an inherited property name with a boolean value.
 */
namespace Gallerel.Libraries.Model.Queries
{
    public class BoolItemPropertyWhere : Interfaces.ItemPropertyWhere
    {
        public bool Value { get; set; }
    }
}
