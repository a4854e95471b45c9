using Owin;

namespace Gallerel.UpdateClient
{
    public class Startup
    {
        // This code configures SignalR. You can find additional details at http://www.asp.net/signalr.
        public void Configuration(IAppBuilder app)
        {
            // Branch the pipeline here for requests that start with "/signalr"
            app.MapSignalR();
        }
    }
}
