/*
 * Audit progress states, implicitly numbered 0 to 3 in declared order.
 */
using System;

namespace Gallerel.Libraries.Model.Log
{
    [Serializable]
    public enum LogAuditStatus
    {
        Started,

        Accepted,

        Succeeded,

        Failed
    }
}
