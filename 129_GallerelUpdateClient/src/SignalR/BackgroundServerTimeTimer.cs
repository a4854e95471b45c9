/*
 * Pushes the current UTC server time, with " a" appended, to all ClientPushHub clients: first
 * after one second, then every five seconds. Registering with the hosting environment lets ASP.NET
 * call Stop at shutdown. Stop disposes the timer and then unregisters the object.
 */
using Microsoft.AspNet.SignalR;
using Gallerel.UpdateClient.Hubs;
using System;
using System.Threading;
using System.Web.Hosting;

namespace Gallerel.UpdateClient.SignalR
{
    public class BackgroundServerTimeTimer : IRegisteredObject
    {
        private readonly Timer _taskTimer;
        private readonly IHubContext _hub;

        public BackgroundServerTimeTimer()
        {
            HostingEnvironment.RegisterObject(this);

            _hub = GlobalHost.ConnectionManager.GetHubContext<ClientPushHub>();

            // The hub context is fetched before the timer starts, so the first callback always
            // finds _hub assigned.
            _taskTimer = new Timer(OnTimerElapsed, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
        }

        private void OnTimerElapsed(object sender)
        {
            _hub.Clients.All.serverTime(DateTime.UtcNow.ToString() + " a");
        }

        public void Stop(bool immediate)
        {
            _taskTimer.Dispose();
            HostingEnvironment.UnregisterObject(this);
        }
    }
}
