/*
 * Recovery models are stored as bytes 1 to 3; Full starts at 1, so 0 has no name.
 */
namespace Gallerel.Agent.Database.Services;

public enum DatabaseRecoveryModel : byte
{
    Full = 1,
    BulkLogged,
    Simple
}
