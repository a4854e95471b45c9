namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    public class SqlSourceHelper
    {
    }
}
