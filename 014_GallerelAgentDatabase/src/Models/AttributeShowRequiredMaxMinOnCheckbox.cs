/*
 * Attribute payload for a form field, serialized through Newtonsoft as ngShow, ngRequired, max and
 * min. It ties whether the field is shown and required to a checkbox property, and carries numeric
 * bounds.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.Database.Models
{
    public class AttributeShowRequiredMaxMinOnCheckbox : IAttribute
    {
        public AttributeShowRequiredMaxMinOnCheckbox(string checkbox, int max, int min)
        {
            // A checkbox named "enabled" gives "$data.enabled", and that one expression is used
            // for both show and required.
            NgShow = "$data." + checkbox;
            NgRequired = this.NgShow;
            NgMax = max;
            NgMin = min;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }

        [JsonProperty("max")]
        public int NgMax { get; set; }

        [JsonProperty("min")]
        public int NgMin { get; set; }

    }
}
