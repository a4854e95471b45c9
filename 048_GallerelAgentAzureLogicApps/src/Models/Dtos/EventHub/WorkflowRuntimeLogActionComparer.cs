/*
 * Supplies a comparer that treats two runtime log records as the same when their action names
 * match, and ignores everything else in them.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the WorkflowRuntimeLogActionComparer.
/// </summary>
public class WorkflowRuntimeLogActionComparer : IEqualityComparer<WorkflowRuntimeLog>
{
    public bool Equals(WorkflowRuntimeLog x, WorkflowRuntimeLog y)
    {
        if (x == null && y == null)
            return false;
        else if (x == null || y == null)
            return false;
        else
        {

            var actionNameX = x?.Properties?.Resource?.ActionName;
            var actionNameY = y?.Properties?.Resource?.ActionName;

            // Records without an action name never match, not even themselves; otherwise
            // "Send_Email" and "send_email" match, because the comparison ignores case.
            if (actionNameX == null || actionNameY == null)
            {
                return false;
            }

            return actionNameX.Equals(actionNameY, StringComparison.OrdinalIgnoreCase);
        }
    }

    public int GetHashCode(WorkflowRuntimeLog obj)
    {
        var actionName = obj.Properties?.Resource?.ActionName;
        var returnValue = actionName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(actionName);
        return returnValue;
    }
}
