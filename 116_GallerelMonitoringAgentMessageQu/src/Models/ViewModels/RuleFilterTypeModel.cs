using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Topic Rule Filter to be viewed in the UI
    /// </summary>
    public class RuleFilterTypeModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the filter.
        /// </summary>
        /// <value>The type of the filter.</value>
        public string FilterType { get; set; }

        /// <summary>
        /// Gets or sets the rule details.
        /// </summary>
        /// <value>The rule details.</value>
        public List<RuleDetail> RuleDetails { get; set; }

        /// <summary>
        /// Class RuleDetail.
        /// </summary>
        public class RuleDetail
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public string Value { get; set; }
        }
    }
}
