/*
 * Monitor item for an application, with an optional id, the monitor agent it belongs to and its
 * linked articles; it reports itself as ConfigItemTypes.Application.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

public class Application : MonitorItem
{
    public int? ApplicationId { get; set; }
    public MonitorAgent MonitorAgent { get; set; }
    public List<Article> Articles { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Application;
    }
}
