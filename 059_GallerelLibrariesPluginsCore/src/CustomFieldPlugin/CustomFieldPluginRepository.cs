/*
 * Abstract base for custom field plugins that work only on repository items, through the single
 * ExtractCustomValues overload that takes an IRepositoryItem, while sharing the base members of
 * the full variant.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin
{
    public abstract class CustomFieldPluginRepository : ICustomFieldPluginRepository, ICustomFieldPluginBase
    {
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
        public abstract string UpdateSettings(string settings);
        /// <summary>
        /// Takes a CustomValue, the repository item and the settings and returns a list, so one
        /// input can give several values.
        /// </summary>
        public abstract List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
    }
}
