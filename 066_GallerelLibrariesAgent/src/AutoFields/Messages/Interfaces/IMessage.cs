/*
 * Serves as a concrete base class with no members for field message objects.
 */
namespace Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;

public class IMessage
{
	public IMessage()
	{
	}
}
