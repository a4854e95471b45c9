/*
 * A fixed catalogue of workflow run statuses, each a name paired with a numeric code from 0 to 12.
 * Every getter builds a new WorkflowRunStatus, so each caller gets a separate object and changing
 * one leaves the catalogue untouched. The run and trigger status lists are assembled from these
 * getters, and a lookup maps a status name to its code.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels
{
    public static class WorkflowRunsStatus
    {
        public static WorkflowRunStatus FAILED
        {
            get
            {
                return new WorkflowRunStatus("Failed", 1);
            }
        }

        public static WorkflowRunStatus ABORTED
        {
            get
            {
                return new WorkflowRunStatus("Aborted", 2);
            }
        }

        public static WorkflowRunStatus SUSPENDED
        {
            get
            {
                return new WorkflowRunStatus("Suspended", 3);
            }
        }

        public static WorkflowRunStatus WAITING
        {
            get
            {
                return new WorkflowRunStatus("Waiting", 4);
            }
        }

        public static WorkflowRunStatus PAUSED
        {
            get
            {
                return new WorkflowRunStatus("Paused", 5);
            }
        }

        public static WorkflowRunStatus TIMEDOUT
        {
            get
            {
                return new WorkflowRunStatus("TimedOut", 6);
            }
        }

        public static WorkflowRunStatus SUCCEEDED
        {
            get
            {
                return new WorkflowRunStatus("Succeeded", 7);
            }
        }

        public static WorkflowRunStatus SKIPPED
        {
            get
            {
                return new WorkflowRunStatus("Skipped", 8);
            }
        }

        public static WorkflowRunStatus IGNORED
        {
            get
            {
                return new WorkflowRunStatus("Ignored", 9);
            }
        }

        public static WorkflowRunStatus FAULTED
        {
            get
            {
                return new WorkflowRunStatus("Faulted", 10);
            }
        }

        public static WorkflowRunStatus CANCELLED
        {
            get
            {
                return new WorkflowRunStatus("Cancelled", 11);
            }
        }

        public static WorkflowRunStatus RUNNING
        {
            get
            {
                return new WorkflowRunStatus("Running", 12);
            }
        }

        public static WorkflowRunStatus NOTSPECIFIED
        {
            get
            {
                // NotSpecified carries code 0, which is also the fallback code returned by
                // GetActualOrDefaultWorkflowRunStatusCode.
                return new WorkflowRunStatus("NotSpecified", 0);
            }
        }

        /// <summary>
        /// Returns a new list on each call, ordered by code 1 to 12 with NotSpecified (0) last.
        /// </summary>
        public static List<WorkflowRunStatus> GetWorkflowRunsStatus()
        {
            return new List<WorkflowRunStatus>
            {
                FAILED,
                ABORTED,
                SUSPENDED,
                WAITING,
                PAUSED,
                TIMEDOUT,
                SUCCEEDED,
                SKIPPED,
                IGNORED,
                FAULTED,
                CANCELLED,
                RUNNING,
                NOTSPECIFIED
            };
        }

        //
        // https://learn.microsoft.com/en-us/azure/logic-apps/logic-apps-debug-run
        //
        public static List<WorkflowRunStatus> GetWorkflowTriggersStatus()
        {
            // The four trigger statuses reuse run statuses and their codes; their order here is
            // not code order.
            return new List<WorkflowRunStatus>
            {
                SUCCEEDED,
                FAILED,
                CANCELLED,
                SKIPPED
            };
        }

        /// <summary>
        /// Searches GetWorkflowRunsStatus for the first entry that Strings.Compare matches against
        /// the given name. For example, a match on "Succeeded" returns 7, and a name that matches
        /// nothing returns 0.
        /// </summary>
        public static int GetActualOrDefaultWorkflowRunStatusCode(string status)
        {
            var code = NOTSPECIFIED.StatusCode;
            var runStatus = GetWorkflowRunsStatus().FirstOrDefault(wr => Strings.Compare(wr.Status, status, true));

            // When nothing matches, runStatus is null and the default code 0 is kept.
            if (runStatus != null)
                code = runStatus.StatusCode;

            return code;
        }
    }

    public class WorkflowRunStatus
    {
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public string StatusIcon { get; set; }

        /// <summary>
        /// This constructor leaves StatusIcon null; every getter in WorkflowRunsStatus uses it, so
        /// none of those statuses carries an icon.
        /// </summary>
        public WorkflowRunStatus(string status, int statusCode)
        {
            StatusCode = statusCode;
            Status = status;
        }

        public WorkflowRunStatus(string status, int statusCode, string icon)
        {
            StatusCode = statusCode;
            Status = status;
            StatusIcon = icon;
        }
    }
}
