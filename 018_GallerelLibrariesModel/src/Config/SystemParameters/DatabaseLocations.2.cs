/*
 * Groups database configurations with the Order of the last one deployed; Configurations starts
 * null.
 */
using System.Collections.Generic;



namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class DatabaseLocations
{
    public List<DatabaseConfiguration> Configurations { get; set; }

    public int LastOrderDeployed { get; set; }
}
