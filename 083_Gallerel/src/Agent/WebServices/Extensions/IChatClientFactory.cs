using Microsoft.Extensions.AI;

namespace Gallerel.Agent.WebServices.Extensions;

/// <summary>
/// Factory interface for <see cref="IChatClient"/>.
/// </summary>
public interface IChatClientFactory
{
	/// <summary>
	/// Whether the client is shared or new per call is left to the implementation.
	/// </summary>
	IChatClient GetChatClient();
}
