namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    /// <summary>
    /// The values a view's AuthenticationType holds: the numbers the settings form selects
    /// (0 Windows, 1 user and password, 2 OAuth).
    /// </summary>
    public static class AuthenticationType
    {
        public const int Windows = 0;

        public const int Impersonation = 1;

        public const int OAuth = 2;
    }
}
