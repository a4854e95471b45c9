using Microsoft.Extensions.AI;

namespace Gallerel.Agent.PickupService.Extensions;

/// <summary>
///   Builds IChatClient instances from AIDiagnostics settings.
/// </summary>
public interface IChatClientFactory
{
	/// <summary>
	///   Builds an IChatClient from the current AIDiagnostics settings.
	///   Returns null if AIDiagnostics is not configured (empty endpoint or model).
	/// </summary>
	IChatClient? GetChatClient();
}
