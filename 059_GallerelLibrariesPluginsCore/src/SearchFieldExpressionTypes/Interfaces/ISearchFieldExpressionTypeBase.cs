/*
 * Identity and descriptive members shared by every search field expression type.
 * SearchFieldExpressionTypeId is the only settable member. Settings appear only as a schema, with
 * no settings string or update call like the alarm and custom field plugins have.
 */
using System;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Plugin unique identifier.
        /// </summary>
        Guid PluginGUID { get; }

        /// <summary>
        /// Plugin unique name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Plugin unique description.
        /// </summary>
        string Description { get; }

        /// <summary>
        ///     Eager loaded ID from database.
        /// </summary>
        int SearchFieldExpressionTypeId { get; set; }

        /// <summary>
        /// Web site for where to find more information about the plugin.
        /// </summary>
        string WebSite { get; }

        /// <summary>
        /// JSON settings schema.
        /// </summary>
        string SettingsSchema { get; }

        /// <summary>
        ///	Plugin version.
        /// </summary>
        string Version { get; }

    }
}
