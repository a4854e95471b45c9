/*
 * Declares an empty public class that has no members.
 */
namespace Gallerel.Agent.Core.SourceGenertations;

public class ConfigurationJsonContext
{

}
