/*
 * Builds attributes whose ngShow and ngRequired share one expression that tests a $data field
 * against one to three values, so an element is shown and required together; an accordion schema
 * subclass carries a show-on-select attribute in attr.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    public class SchemaAccordionAttrIfOnSelect : SchemaAcordion
    {
        public SchemaAccordionAttrIfOnSelect(string property, string name, string select, string selectValue) : base(property, name)
        {
            attr = new AttributeShowOnSelect(select, selectValue);
        }
        public IAttribute attr { get; set; }
    }
    public class AttributeIfOnSelect : IAttribute
    {
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // Values are inserted verbatim, so select "type" and value "2" give "$data.type == 2";
            // string values need their own quotes.
            ngShow = $"$data.{select} == {selectValue}";
            ngRequired = ngShow;
        }
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            // Further values are joined with ||, so the element appears when any one of them
            // matches.
            ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2}";
            ngRequired = ngShow;
        }
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            ngRequired = ngShow;
        }

        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
