/*
 * Resolved is zero, so an unset status reads as Resolved.
 */
namespace Gallerel.Libraries.Core;

public enum ReferenceTargetStatus
{
  Resolved = 0,
  Missing = 1,
  Deleted = 2,
  WrongType = 3,
  TypeMismatch = WrongType
}
