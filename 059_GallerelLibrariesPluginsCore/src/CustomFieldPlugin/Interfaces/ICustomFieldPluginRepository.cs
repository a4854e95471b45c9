/*
 * A custom field plugin that derives a list of custom values from one custom value and a
 * repository item, using the plugin settings.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    public interface ICustomFieldPluginRepository : ICustomFieldPluginBase
    {
        /// <summary>
        /// Action that is called when CustomField is present when transferring a RepositoryItem
        /// </summary>
        List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
    }
}
