/*
 * A custom field plugin that derives a list of custom values from one custom value and a monitor
 * view, using the plugin settings.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    public interface ICustomFieldPluginMonitorView : ICustomFieldPluginBase
    {
        /// <summary>
        /// Action that is called when EventMessage is sent and a CustomValue is present.
        /// </summary>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
    }
}
