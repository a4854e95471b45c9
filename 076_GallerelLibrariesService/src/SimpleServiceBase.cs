/*
 * Windows service base that sets its name when built and requires an Init method.
 */
using System.ServiceProcess;

namespace Gallerel.Libraries.Service;

public abstract class SimpleServiceBase : ServiceBase
{
    public SimpleServiceBase(string serviceName)
    {
        ServiceName = serviceName;
    }

    public abstract void Init();
}
