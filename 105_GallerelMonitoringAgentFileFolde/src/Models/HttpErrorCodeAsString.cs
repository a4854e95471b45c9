namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    /// <summary>
    /// HTTP status codes as the text the error responses carry.
    /// </summary>
    public static class HttpErrorCodeAsString
    {
        public const string INTERNAL_SERVER_ERROR = "500";
    }
}
