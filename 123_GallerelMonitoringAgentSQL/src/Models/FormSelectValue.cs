/*
 * One option of a form select list: the submitted Value, the shown DisplayValue, a Title and raw
 * Attributes text.
 */
namespace Gallerel.MonitoringAgent.SQL.Models
{
    /// <summary>
    /// Form model for select
    /// </summary>
    public class FormSelectValue
    {
        public string Value { get; set; }
        public string DisplayValue { get; set; }
        public string Title { get; set; }
        public string Attributes { get; set; }
    }
}
