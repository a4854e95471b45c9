/*
 * Carries one select option's value, its shown text, a title and extra attribute text.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class FormSelectValue
    {
        public string Attributes { get; set; }
        
        public string DisplayValue { get; set; }
        
        public string Title { get; set; }
        
        public string Value { get; set; }
    }
}
