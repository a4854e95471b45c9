/*
 * Plain holder for one selectable input option: display text, integer value, title and raw
 * attributes.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class InputValue
    {
        public string DisplayValue { get; set; }
        public int Value { get; set; }
        public string Title { get; set; }
        public string Attributes { get; set; }
    }
}
