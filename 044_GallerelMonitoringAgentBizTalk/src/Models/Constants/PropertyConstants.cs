/*
 * Names a description property and a connection string property; the second contains a space.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class PropertyConstants
    {
        public const string DESCRIPTION = "Description";
        public const string CONNECTION_STRING = "Connection String";
    }
}
