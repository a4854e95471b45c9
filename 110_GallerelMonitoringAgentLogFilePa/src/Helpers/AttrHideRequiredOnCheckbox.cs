/*
 * Builds an attribute that uses one negated checkbox expression for both show and required; for
 * example, "Done" gives "!$data.Done" for each.
 */
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
    public class AttrHideRequiredOnCheckbox : IAttribute
    {
        public AttrHideRequiredOnCheckbox(string checkbox)
        {
            ngShow = string.Format("!$data.{0}", checkbox);
            ngRequired = ngShow;
        }

        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
