/*
 * Holds a single database-maintenance switch, which is on for a newly created instance.
 */
namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    using Gallerel.Libraries.Model.Config.Types;
    using global::System.ComponentModel.DataAnnotations;

    public class DatabaseMaintenance
    {
        public bool Enabled { get; set; } = true;
    }
}
