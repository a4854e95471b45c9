/*
 * Members shared by custom field plugins: identity, a settings string with its schema,
 * UpdateSettings, which returns a settings string, and DefaultCustomValues, which builds initial
 * values from a settings string. CustomFieldTypeId is the only settable member.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    public interface ICustomFieldPluginBase
    {
        int CustomFieldTypeId { get; set; }
        Guid PluginGUID { get; }
        string Name { get; }
        string Description { get; }
        string WebSite { get; }

        public string Settings { get; }
        public string SettingsSchema { get; }

        string Version { get; }

        string UpdateSettings(string settings);

        List<CustomValue> DefaultCustomValues(string settings);
    }
}
