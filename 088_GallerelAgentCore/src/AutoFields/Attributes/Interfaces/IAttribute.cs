/*
 * Empty base class that gives attribute objects one common type.
 */
namespace Gallerel.Agent.Core.AutoFields.Attributes.Interfaces
{
    public class IAttribute
    {

    }
}
