/*
 * Carries one Required message text, set through the second constructor or through an object
 * initializer.
 */
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Messages;

public class MessageRequired : IMessage
{
	public MessageRequired()
	{
	}

	public MessageRequired(string messageToShow)
	{
		Required = messageToShow;
	}

	public string Required { get; set; }
}
