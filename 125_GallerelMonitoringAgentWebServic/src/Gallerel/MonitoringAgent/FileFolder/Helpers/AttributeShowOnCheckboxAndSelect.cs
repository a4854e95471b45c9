/*
 * Builds an ngShow JSON attribute that shows a field while a checkbox is set and a select equals a
 * given value.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers;

public class AttributeShowOnCheckboxAndSelect : IAttribute
{
  public AttributeShowOnCheckboxAndSelect(string checkbox, string select, string selectValue)
  {
    // selectValue is inserted unquoted, so ("on", "mode", "2") gives "$data.on && $data.mode ==
    // 2".
    NgShow = "$data." + checkbox + " && $data." + select + " == " + selectValue;
  }

  [JsonProperty("ngShow")] public string NgShow { get; set; }
}
