/*
 * Serializable value record with text, description and web site, returned in lists by custom field
 * plugins.
 */
using System;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    [Serializable]
    public class CustomValue
    {
        public CustomValue()
        {
        }

        public string Value { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
    }
}
