namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    using System;

    /// <summary>
    ///     BizTalk Pipeline
    /// </summary>
    public class BizTalkPipeline : BizTalkArtifact
    {
        public BizTalkPipeline()
        {
            // Details is created up front so a pipeline that arrives without details still has an
            // empty object instead of null.
            Details = new Details();
        }

        public bool Visible { get; set; }

        public Details Details { get; set; }

        public string Version { get; set; }

        public int Category { get; set; }

        /// <summary>
        ///     At the moment Unknown or Assembly
        /// </summary>
        public string Type { get; set; }

        public string Assembly { get; set; }
    }
}
