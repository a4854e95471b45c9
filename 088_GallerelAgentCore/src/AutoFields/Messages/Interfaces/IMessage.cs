/*
 * Empty base class that gives message objects one common type.
 */
namespace Gallerel.Agent.Core.AutoFields.Messages.Interfaces
{
    public class IMessage
    {
    }
}
