/*
 * Declares an empty configuration type with no members or behavior.
 */
namespace Gallerel.Libraries.Agent.BackgroundServices;

public class BatchingConfiguration
{
}
