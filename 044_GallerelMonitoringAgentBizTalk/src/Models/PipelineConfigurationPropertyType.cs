namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    // http://msdn.microsoft.com/en-us/library/aa561456.aspx
    public static class PipelineConfigurationPropertyType
    {
        /// <summary>
        /// String (default).
        /// </summary>
        public const string STRING = "8";

        /// <summary>
        /// Integer.
        /// </summary>
        public const string INTEGER = "3";

        /// <summary>
        /// Boolean.
        /// </summary>
        public const string BOOLEAN = "11";
    }
}
