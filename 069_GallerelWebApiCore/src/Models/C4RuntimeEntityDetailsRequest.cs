using System.Collections.Generic;

namespace Gallerel.WebAPICore.Models
{
    /// <summary>
    /// Request for runtime source/method details for selected C4 entities.
    /// </summary>
    public sealed class C4RuntimeEntityDetailsRequest
    {
        /// <summary>
        /// Selected System identifiers.
        /// </summary>
        public List<int> SystemIds { get; set; } = new List<int>();

        /// <summary>
        /// Selected Service identifiers represented by Source/Method materializations.
        /// </summary>
        public List<int> ServiceIds { get; set; } = new List<int>();

        /// <summary>
        /// Selected Contract identifiers.
        /// </summary>
        public List<int> ContractIds { get; set; } = new List<int>();
    }
}
