/*
 * Builds a hide expression that names a checkbox field on the bound data: "enabled" becomes
 * "$data.enabled", written to JSON as "ngHide".
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes
{
    public class AttributeHideOnCheckbox : IAttribute
    {
        public AttributeHideOnCheckbox(string checkbox)
        {
            this.NgHide = "$data." + checkbox;
        }

        [JsonProperty("ngHide")]
        public string NgHide { get; set; }
    }
}
