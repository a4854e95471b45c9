/*
 * Empty base class that declares no members of its own.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseMainPart
{
}
