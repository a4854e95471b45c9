/*
 * Holds one schema's group, name, XML text and an action status message.
 */
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SchemaViewModel
{
      public string GroupName { get; set; }
      public string Name { get; set; }
      public ExecutedActionMessage StatusOk { get; set; }
      public string XmlContent { get; set; }
}
