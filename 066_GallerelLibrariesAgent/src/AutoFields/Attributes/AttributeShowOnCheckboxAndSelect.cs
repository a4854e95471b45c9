using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Shows a field while a checkbox is checked and a select has a value; selectValue is pasted in
    /// unquoted: ("Enabled", "Mode", "2") gives "$data.Enabled &amp;&amp; $data.Mode == 2".
    /// </summary>
    public class AttributeShowOnCheckboxAndSelect : IAttribute
    {
        public AttributeShowOnCheckboxAndSelect(string checkbox, string select, string selectValue)
        {
            NgShow = "$data." + checkbox + " && $data." + select + " == " + selectValue;
        }

        [JsonPropertyName("ngShow")] public string NgShow { get; set; }
    }

    /// <summary>
    /// As AttributeShowOnCheckboxAndSelect; the field is also required while it is shown.
    /// </summary>
    public class AttributeShowRequiredOnCheckboxAndSelect : IAttribute
    {
        public AttributeShowRequiredOnCheckboxAndSelect(string checkbox, string select, string selectValue)
        {
            NgShow = "$data." + checkbox + " && $data." + select + " == " + selectValue;
            NgRequired = NgShow;
        }

        [JsonPropertyName("ngShow")] public string NgShow { get; set; }

        [JsonPropertyName("ngRequired")] public string NgRequired { get; set; }
    }
}
