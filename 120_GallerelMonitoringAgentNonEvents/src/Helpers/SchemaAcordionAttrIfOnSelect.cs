/*
 * Builds an accordion schema entry that also carries a show-on-select attribute, made from a
 * select name and the value that triggers it.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using System.Web;
using System.Runtime.Serialization;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public class SchemaAcordionAttrIfOnSelect : SchemaAcordion
    {
        public SchemaAcordionAttrIfOnSelect(string property, string name, string select, string selectValue) : base(property, name)
        {
            // The attribute is set once here, but the public setter lets callers replace it.
            attr = new AttributeShowOnSelect(select, selectValue);
        }

        [DataMember(Order = 104)]
        public IAttribute attr { get; set; }
    }
}
