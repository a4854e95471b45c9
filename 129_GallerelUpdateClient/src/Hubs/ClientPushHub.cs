/*
 * Empty SignalR hub with no server methods of its own.
 */
using Microsoft.AspNet.SignalR;

namespace Gallerel.UpdateClient.Hubs
{
	public class ClientPushHub : Hub
	{
	}
}
