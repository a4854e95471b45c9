/*
 * Registers ServiceApi under a WCF service route at the application root, with hosts supplied by
 * AgentWebServiceHostFactory.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.IISHost
{
    using System.ServiceModel.Activation;
    using System.Web.Routing;

    public class Startup
    {
        public static void ApplicationStart()
        {
            // The factory is constructed right here, so its settings-file refresh and Core setup
            // run during route registration.
            RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }
}
