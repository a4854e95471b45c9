/*
 * Four outcomes of resolving a reference target, numbered 0 to 3.
 */
namespace Gallerel.Libraries.Core;

public enum ReferenceTargetStatus
{
    Resolved = 0,
    Missing = 1,
    Deleted = 2,
    WrongType = 3
}
