/*
 * Only the codes 20 and 30 are named, so the default 0 and every other number have no member.
 */
namespace Gallerel.Agent.Database.Services;

public enum SSISObjectType
{
    Package = 20,
    Project = 30
}
