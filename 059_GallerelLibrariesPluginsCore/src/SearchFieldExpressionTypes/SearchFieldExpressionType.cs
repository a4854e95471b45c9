using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using System;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    /// <summary>
    /// Base for plugins that return one value from a message stream. WebSite, SettingsSchema and
    /// Version are settable here rather than abstract.
    /// </summary>
    public abstract class SearchFieldExpressionType : ISearchFieldExpressionType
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
        /// Returns a single string, unlike the multiple-value variant, which returns a list.
        /// </summary>
        public abstract string ExtractValueFromMessage(string expression, System.IO.Stream stream);
    }
}
