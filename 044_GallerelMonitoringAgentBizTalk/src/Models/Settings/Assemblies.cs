namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    using System.Collections.Generic;

    /// <summary>
    ///     Monitoring for Assemblies.
    /// </summary>
    public class Assemblies
    {
        /// <summary>
        ///     Gets or sets a value indicating whether to check for CU.
        /// </summary>
        public bool CheckCumulativeUpdates { get; set; } = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Assemblies" /> class.
        /// </summary>
        public Assemblies()
        {
            // The filter list starts empty rather than null, so an object with no filters can
            // still be enumerated. Of the checks, only CheckCumulativeUpdates defaults to true.
            // The other checks and Enabled start false.
            this.AssemblyFilters = new List<BizTalkFilter>();
        }

        /// <summary>
        ///     Gets or sets the list of assemblies.
        /// </summary>
        public List<BizTalkFilter> AssemblyFilters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to check the BizTalk configuration.
        /// </summary>
        public bool CheckBizTalkConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to check the installation folder.
        /// </summary>
        public bool CheckInstallationFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to check the pipeline folder.
        /// </summary>
        public bool CheckPipelineFolder { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="Assemblies" /> is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    ///     BizTalkFilter.
    /// </summary>
    public class BizTalkFilter
    {
        /// <summary>
        ///     Gets or sets the filter.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="BizTalkFilter" /> is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
