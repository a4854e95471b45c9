/*
 * Attribute object, serialized under the given JSON names, that shows and requires a field while
 * the named checkbox is true and carries numeric bounds.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttrShowRequiredMaxMinOnCheckbox : IAttribute
    {

        public AttrShowRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
        {
            this.NgFocus = "";
            // Both expressions read the checkbox from $data, e.g. checkbox "useLimit" gives
            // "$data.useLimit".
            this.NgRequired = "$data." + checkbox;
            this.NgShow = "$data." + checkbox;

            this.Max = max;
            this.Min = min;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }

        [JsonPropertyName("max")]
        public long Max { get; set; }

        [JsonPropertyName("min")]
        public long Min { get; set; }
    }
}
