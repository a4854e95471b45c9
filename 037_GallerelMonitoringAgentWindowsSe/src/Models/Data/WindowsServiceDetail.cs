/*
 * Wraps a list of service details from the shared library. The type is written fully qualified
 * because the property has the same name.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Windows.Services;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class WindowsServiceDetail : BaseUsage
{
    public List<Gallerel.Libraries.Models.Generic.Windows.Services.WindowsServiceDetails> WindowsServiceDetails { get; set; }
}
