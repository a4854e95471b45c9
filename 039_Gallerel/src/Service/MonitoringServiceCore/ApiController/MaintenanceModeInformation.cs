/*
 * Holds a single flag, false by default, that reports whether the service is in maintenance.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.DAL.Model;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Service.MonitoringServiceCore.ApiController;

public class MaintenanceModeInformation
{
    public bool IsInMaintenance { get; set; } = false;
}
