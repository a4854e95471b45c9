using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    /// <summary>
    /// Base for plugins that pull a set of values from an event's context properties and body
    /// stream. Identity members are abstract, so each plugin supplies its own.
    /// </summary>
    public abstract class SearchFieldContextBodyExpressionType : ISearchFieldContextBodyExpressionType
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
        /// Settable rather than abstract, so the host can assign this identifier after the plugin
        /// is constructed.
        /// </summary>
        public int SearchFieldExpressionTypeId { get; set; }

        /// <summary>
        /// Gets the web site.
        /// </summary>
        /// <value>The web site.</value>
        public abstract string WebSite { get; }

        /// <summary>
        /// Gets the settings schema.
        /// </summary>
        /// <value>The settings schema.</value>
        public abstract string SettingsSchema { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public abstract string Version { get; }

        /// <summary>
        /// A HashSet is returned, so duplicate values found in one event collapse to one entry.
        /// </summary>
        public abstract HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, System.IO.Stream bodyStream);
        public abstract string UpdateExpression(string expression);
    }
}
