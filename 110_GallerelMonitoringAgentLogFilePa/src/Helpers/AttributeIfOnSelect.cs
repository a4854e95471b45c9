/*
 * Builds one expression that is true when a $data field equals any of one to three given values,
 * and uses it for both show and required. The constructors differ only in how many equality tests
 * they join with ||.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
    public class AttributeIfOnSelect : IAttribute
    {
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // Values go in verbatim: select "Mode" with value "2" gives "$data.Mode == 2", so text
            // values need their own quotes.
            ngShow = string.Format("$data.{0} == {1}", select,selectValue);
            ngRequired = ngShow;
        }
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            ngShow = string.Format("$data.{0} == {1} || $data.{0} == {2}", select, selectValue, selectValue2);
            ngRequired = ngShow;
        }
        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            ngShow = string.Format("$data.{0} == {1} || $data.{0} == {2} || $data.{0} == {3}", select, selectValue, selectValue2, selectValue3);
            ngRequired = ngShow;
        }
        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
