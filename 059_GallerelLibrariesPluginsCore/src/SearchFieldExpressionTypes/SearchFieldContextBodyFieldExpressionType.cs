using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    /// <summary>
    /// Like the context-body base type, but extraction also receives a dictionary of field values
    /// as an extra input.
    /// </summary>
    public abstract class SearchFieldContextBodyFieldExpressionType : ISearchFieldContextBodyFieldExpressionType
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
        /// Settable so the host can assign the identifier after construction.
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
        /// The result is a set, so repeated matches are reported once.
        /// </summary>
        public abstract HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, System.IO.Stream bodyStream, IDictionary<string, object> fieldValues);

        public abstract string UpdateExpression(string expression);
    }
}
