using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    /// <summary>
    /// Base for plugins that return many values from one message stream. Values come back as a
    /// List, so order and duplicates are kept.
    /// </summary>
    public abstract class SearchFieldMultipleValuesExpressionType : ISearchFieldMultipleValuesExpressionType
    {
        /// <summary>
        /// GUID
        /// </summary>
        protected Guid pluginGUID;
        public abstract Guid PluginGUID { get; }

        /// <summary>
        /// Name of the plugin.
        /// </summary>
        protected string name;
        public abstract string Name { get; }

        /// <summary>
        /// Description
        /// </summary>
        protected string description;
        public abstract string Description { get; }
        /// <summary>
        /// Assigned by the host after construction.
        /// </summary>
        public int SearchFieldExpressionTypeId { get; set; }

        /// <summary>
        /// Gets the web site.
        /// </summary>
        /// <value>The web site.</value>
        public string WebSite { get; set; }

        /// <summary>
        /// Gets the settings schema.
        /// </summary>
        /// <value>The settings schema.</value>
        public string SettingsSchema { get; set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }
        /// <summary>
        /// A List rather than a set, so repeated values stay in the result.
        /// </summary>
        public abstract List<string> ExtractValuesFromMessage(string expression, System.IO.Stream stream);
    }
}
