namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// Names of the embedded action templates (Templates/NAME.html).
    /// </summary>
    public static class TemplateFileProducer
    {
        public const string CommonScripts = "_CommonScripts";

        public const string ResourceGroupDetails = "ResourceGroupDetails";
    }
}
