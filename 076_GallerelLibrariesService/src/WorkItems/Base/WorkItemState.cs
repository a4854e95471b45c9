/*
 * Declares work-item states, event types, and delegates that take a WorkItemState for state-change
 * and change-request listeners.
 */
using System.ServiceProcess;

namespace Gallerel.Libraries.Service.WorkItems.Base
{
    #region delegates
    public delegate void StateChangedListener(WorkItemState workItemState);
    public delegate void StateChangeRequestListener(WorkItemState workItemState);
    #endregion

    #region Enumerations
    /// <summary>
    /// Running is zero, so it is also the default of an unassigned field.
    /// </summary>
    public enum WorkItemState { Running = 0x00, StopRequested = 0x01, SuspendRequested = 0x02, Idle = 0x04, Unstarted = 0x08, Stopped = 0x10, Suspended = 0x40 }
    public enum WorkItemEventType { None = 0x00, Run = 0x01, Pause = 0x02, Resume = 0x03, Stop = 0x04, UpdateInterval = 0x05 }
    #endregion
}
