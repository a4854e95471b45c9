/*
 * Hides a field while the named checkbox is true, by writing "$data.<checkbox>" into the ngHide
 * property.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeHideOnCheckbox : IAttribute
    {
        public AttributeHideOnCheckbox(string checkbox)
        {
            this.NgHide = "$data." + checkbox;
        }
        
        [JsonPropertyName("ngHide")]
        public string NgHide { get; set; }
    }
}
