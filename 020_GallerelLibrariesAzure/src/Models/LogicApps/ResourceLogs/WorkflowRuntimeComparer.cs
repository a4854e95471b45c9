namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

using System.Collections.Generic;

/// <summary>
/// Comparer used to check duplicated log messages for a LogicApp/Workflow.
/// </summary>
public class WorkflowRuntimeComparer : IEqualityComparer<WorkflowRuntimeLog>
{
    /// <summary>
    /// Determine equality.
    /// </summary>
    /// <param name="x">First object instance.</param>
    /// <param name="y">Second object instance.</param>
    /// <returns>True if objects are evaluated to be the same, False otherwise.</returns>
    public bool Equals(WorkflowRuntimeLog x, WorkflowRuntimeLog y)
    {
        // The same instance, or two nulls, counts as a duplicate.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        // Exactly one null is never a duplicate.
        if (x == null || y == null)
        {
            return false;
        }

        // Only these five fields decide duplication. Properties and Category are ignored, so
        // entries differing only in those count as the same message.
        if (x.Time != y.Time ||
            x.Level != y.Level ||
            x.WorkflowId != y.WorkflowId ||
            x.OperationName != y.OperationName ||
            x.ResourceId != y.ResourceId)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Get the hash code.
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <returns>The hash code.</returns>
    public int GetHashCode(WorkflowRuntimeLog obj)
    {
        // A null obj throws here. Hashing uses the same five fields compared in Equals.
        return System.HashCode.Combine(obj.Time, obj.Level, obj.WorkflowId, obj.OperationName, obj.ResourceId);
    }
}  
