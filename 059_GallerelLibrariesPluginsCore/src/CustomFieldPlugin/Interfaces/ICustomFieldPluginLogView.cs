/*
 * A custom field plugin that turns one custom value into a list of values, using an event message
 * and the plugin settings.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    public interface ICustomFieldPluginLogView : ICustomFieldPluginBase
    {
        /// <summary>
        /// Action that is called when EventMessage is sent and a CustomValue is present.
        /// </summary>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage eventMessage, string settings);
    }
}
