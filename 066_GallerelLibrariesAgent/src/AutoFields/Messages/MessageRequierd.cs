/*
 * Marked Obsolete with the error flag set to true, so any use of this type fails compilation.
 */
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Messages;

[Obsolete("MessageRequierd is deprecated, use MessageRequired instead", true)]
public class MessageRequierd : IMessage
{
	public MessageRequierd()
	{
	}

	public string @required { get; set; }
}
