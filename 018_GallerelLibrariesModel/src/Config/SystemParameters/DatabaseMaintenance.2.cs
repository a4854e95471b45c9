/*
 * Single switch for database maintenance, enabled unless set otherwise.
 */
namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class DatabaseMaintenance
{
    public bool Enabled { get; set; } = true;
}
