/*
 * Automapping switches for creating and updating; both default to off.
 */
namespace Gallerel.Libraries.Model.Config.RepositoryParameters;

public class AutomappingOperation
{
    public bool Create { get; set; } = false;
    public bool Update { get; set; } = false;
}
