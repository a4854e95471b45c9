/*
 * Filter descriptor that pairs an inherited property name with a string value.
 */
namespace Gallerel.Libraries.Model.Queries
{
    public class StringItemPropertyWhere : Interfaces.ItemPropertyWhere
	{
        public string Value { get; set; }
    }
}
