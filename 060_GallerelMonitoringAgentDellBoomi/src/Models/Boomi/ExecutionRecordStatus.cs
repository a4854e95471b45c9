/*
 * Defines the status values an execution record can hold.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public enum ExecutionRecordStatus
    {
        /// <summary>
        /// No explicit values, so members number from zero in listed order.
        /// </summary>
        ABORTED,
        COMPLETE,
        COMPLETE_WARN,
        DISCARDED,
        ERROR,
        INPROCESS,
        STARTED
    }
}
