/*
 * Pairs an optional alarm configuration with a monitor status code as one plain data object. It
 * has no behaviour of its own, so any check that the two values fit together happens in the code
 * that reads it.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Authorization.Shared.Constants;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Alarm;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Libraries.Utils.Plugin.Alarm;
using Gallerel.Service.MonitoringServiceCore.ApiController;
using Gallerel.Service.MonitoringServiceCore.Configuration;
using Gallerel.Service.MonitoringServiceCore.Controllers.Logic;
using Gallerel.Libraries.Plugins.Model;
using Gallerel.Libraries.Plugins.Reqistry;

namespace Gallerel.Service.MonitoringServiceCore.ApiController;

public class TestAlarmDto
{
    /// <summary>
    /// Nullable with no default, so an instance built without setting it carries no alarm, and code
    /// reading it must handle null.
    /// </summary>
    public Gallerel.Libraries.Model.Config.Alarm? alarm { get; set; }
    /// <summary>
    /// A value type, so when it is not set it holds the default value of MonitorStatusCode rather
    /// than null.
    /// </summary>
    public MonitorStatusCode status { get; set; }
}
