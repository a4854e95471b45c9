/*
 * Builds ngShow and ngRequired JSON attributes from one condition: a checkbox is set and a select
 * equals a given value.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers;

public class AttributeShowRequiredOnCheckboxAndSelect : IAttribute
{
  public AttributeShowRequiredOnCheckboxAndSelect(string checkbox, string select, string selectValue)
  {
    NgShow = "$data." + checkbox + " && $data." + select + " == " + selectValue;
    // Reusing the condition makes the field required exactly while it is shown, so a hidden field
    // is never required.
    NgRequired = NgShow;
  }

  [JsonProperty("ngShow")] public string NgShow { get; set; }

  [JsonProperty("ngRequired")] public string NgRequired { get; set; }
}
