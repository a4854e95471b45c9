using System.ServiceModel.Activation;

namespace Gallerel.MonitoringAgent.WindowsServer.IISHost
{
    /// <summary>
    /// Registers the agent's service route at application start, so every request to this web
    /// application goes through AgentWebServiceHostFactory.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// StartUp is called once when the AppDomain starts. 
        /// It is the place to register routes using the WCF ServiceRoute. 
        /// </summary>
        public static void ApplicationStart()
        {
            // Register AgentWebServiceHostFactory as our ServiceHostFactory, which is aspnet.routing version of WebServiceHost.
            System.Web.Routing.RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }
}
