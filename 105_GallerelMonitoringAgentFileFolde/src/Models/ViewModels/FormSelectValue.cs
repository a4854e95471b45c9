/*
 * One option of a form select: its value, shown text, title and extra attributes.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models.ViewModels
{
    public class FormSelectValue
    {
        public string Attributes { get; set; }

        public string DisplayValue { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }
    }
}
