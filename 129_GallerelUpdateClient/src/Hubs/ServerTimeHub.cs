using Microsoft.AspNet.SignalR;
using System;

namespace Gallerel.UpdateClient.Hubs
{
	/// <summary>
	/// Lets clients read the server's UTC time as text.
	/// </summary>
	public class ServerTimeHub : Hub
	{
		// may be called from client to get Server Time
		public string GetServerTime()
		{
			return DateTime.UtcNow.ToString();
		}
	}
}
