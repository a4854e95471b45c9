/*
 * Holds the list of database configurations, null until set, and a last-deployed order number.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    public class DatabaseLocations
    {
        public List<DatabaseConfiguration> Configurations { get; set; }
        public int LastOrderDeployed { get; set; }
    }
}
