using System.ServiceModel.Activation;
using System.Web.Routing;

namespace Gallerel.MonitoringAgent.Mule.IISHost
{
    public class Startup
    {
        /// <summary>
        /// ApplicationStart
        /// Adds the Service API using provided Service Factorys
        /// </summary>
        public static void ApplicationStart()
        {
            // The empty route prefix puts ServiceApi at the application root, and the factory is
            // built once here at startup.
            RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }
}
