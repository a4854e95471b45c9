/*
 * Builds an attribute whose show expression negates the named checkbox on $data; ngRequired is
 * never assigned, so it stays null.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
    public class AttrHideOnCheckbox : IAttribute
    {
        public AttrHideOnCheckbox(string checkbox)
        {
            ngShow = string.Format("!$data.{0}", checkbox);
        }
        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
