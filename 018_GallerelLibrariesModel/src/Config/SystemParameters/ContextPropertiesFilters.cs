/*
 * Holds an on/off switch and a list of regular-expression filters, each with its own description
 * and switch; the list starts empty on a new instance.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    public class ContextPropertiesFilters
    {
        public bool Enabled { get; set; }

        public List<ContextPropertiesFilter> Filters { get; set; } = new List<ContextPropertiesFilter>();
    }

    public class ContextPropertiesFilter
    {
        public string RegExFilter { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }
    }
}
