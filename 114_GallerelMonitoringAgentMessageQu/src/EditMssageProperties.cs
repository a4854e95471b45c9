using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>Properties used for edit messages.</summary>
    public class EditMssageProperties
    {
        /// <summary>Gets or sets the identifiers.</summary>
        /// <value>The identifiers.</value>
        public List<long> identifiers { get; set; }

        /// <summary>Gets or sets the encoding.</summary>
        /// <value>The encoding.</value>
        public string encoding { get; set; }

        /// <summary> Gets or sets the name of the formatter. </summary>
        /// <value> The name of the formatter. </value>
        public string formatterName { get; set; }

        /// <summary> Gets or sets the tab name. </summary>
        /// <value> The tab name. </value>
        public string tab { get; set; }
    }
}
