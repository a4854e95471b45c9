using System;
using System.Configuration;
using System.Threading;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;

namespace Gallerel.UpdateClient.SelfHost
{
    /// <summary>
    /// Serves the update client's Web API 2 routes (WebApiConfig) and its SignalR hubs (Startup) at the address in
    /// app.config until the process is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Url"];
            using (Start(url))
            {
                Console.WriteLine("Gallerel Update Client listens on " + url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static IDisposable Start(string url)
        {
            return WebApp.Start(url, app =>
            {
                var config = new HttpConfiguration();
                WebApiConfig.Register(config);
                config.EnsureInitialized();
                app.UseWebApi(config);
                new Startup().Configuration(app);
            });
        }
    }
}
