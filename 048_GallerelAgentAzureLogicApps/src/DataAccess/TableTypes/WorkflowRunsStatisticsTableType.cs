/*
 * Holds one workflow's run counts and maxima, keyed by subscription, resource group and workflow
 * identity, for batched counting against the database.
 */
namespace Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;

/// <summary>
/// Used for batching counting of messages (events) against the database.
/// </summary>
public class WorkflowRunsStatisticsTableType
{
    internal Guid SubscriptionId
    {
        get;
        set;
    }

    internal string ResourceGroupAzureId
    {
        get;
        set;
    }

    internal string ResourceGroupName
    {
        get;
        set;
    }

    internal string WorkflowAzureId
    {
        get;
        set;
    }

    internal string WorkflowName
    {
        get;
        set;
    }

    /// <summary>
    /// Counts are ints while the maximum duration is a double, so fractional durations are kept.
    /// </summary>
    internal int ExecutionCount
    {
        get;
        set;
    }

    internal double MaxDuration
    {
        get;
        set;
    }

    internal int MaxInvocationCount
    {
        get;
        set;
    }
}
