/*
 * Reports whether a hard delete completed and which refusals arose; Refusals starts as an empty
 * list, so it is non-null unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Outcome of a hard-delete: whether it completed and any refusals.
    /// </summary>
    [Serializable]
    public class HardDeleteOutcome
    {
        public bool Completed { get; set; }
        public List<HardDeleteRefusal> Refusals { get; set; } = new List<HardDeleteRefusal>();
    }
}
