/*
 * Run outcomes kept as fixed integers; Cancelled is 11 and Running is 12, unlike their listed
 * order.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public enum WorkflowRunStatus
{
	NotSpecified = 0,
	Failed = 1,
	Aborted = 2,
	Suspended = 3,
	Waiting = 4,
	Paused = 5,
	TimedOut = 6,
	Succeeded = 7,
	Skipped = 8,
	Ignored = 9,
	Faulted = 10,
	Running = 12,
	Cancelled = 11
}
