using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    /// <summary>
    /// Handles many expressions in one call. Each expression arrives paired with an int key, and
    /// results come back grouped by int key.
    /// </summary>
    public abstract class SearchFieldContextBodyMultipleExpressionType : ISearchFieldContextBodyMultipleExpressionType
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
        /// Assigned by the host, not by the plugin.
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
        /// Context property values here are object, not string as in the single-expression types.
        /// </summary>
        public abstract Dictionary<int, HashSet<string>> ExtractValuesFromEvent(List<KeyValuePair<int, string>> expressions, IDictionary<string, object> contextProperties, System.IO.Stream bodyStream);
        public abstract string UpdateExpression(string expression);
    }
}
