/*
 * Abstract base for custom field plugins that serve three sources at once: event messages, monitor
 * views and repository items. Each source has its own ExtractCustomValues overload, picked at
 * compile time by the type of the second argument, and every overload also takes the plugin's
 * settings string.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin
{
    public abstract class CustomFieldPluginFull : ICustomFieldPluginMonitorView, ICustomFieldPluginBase, ICustomFieldPluginLogView, ICustomFieldPluginRepository
    {
        /// <summary>
        /// The only member with an implementation here, a plain settable id.
        /// </summary>
        public int CustomFieldTypeId
        {
            get;
            set;
        }

        public abstract Guid PluginGUID { get; }
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract string Settings { get; }
        public abstract string SettingsSchema { get; }
        public abstract string Version { get; }
        public abstract string WebSite { get; }
        public abstract List<CustomValue> DefaultCustomValues(string settings);
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage eventMessage, string settings);
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
        public abstract string UpdateSettings(string settings);
    }
}
