/*
 * Adds to SimpleServiceBase only a static field that holds WorkItemController.Instance, read when
 * the type initializes.
 */
using Gallerel.Libraries.Service.WorkItems;

namespace Gallerel.Libraries.Service;

public abstract class WorkItemControllerServiceBase : SimpleServiceBase
{
    private static readonly WorkItemController leader = WorkItemController.Instance;

    public WorkItemControllerServiceBase(string serviceName) : base(serviceName)
    {
    }
}
