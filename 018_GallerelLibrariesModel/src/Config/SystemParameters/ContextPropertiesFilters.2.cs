/*
 * Holds context property filter settings: a master Enabled switch and a list, empty by default, of
 * regular-expression filters that each have their own Enabled flag.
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
