/*
 * Alarm trigger sources: MonitorViewState is 0, ResourceState is 1.
 */
namespace Gallerel.Libraries.Model.Config
{
    public enum AlarmTriggerTypes 
    { 
        MonitorViewState, 
        ResourceState
    }
}
