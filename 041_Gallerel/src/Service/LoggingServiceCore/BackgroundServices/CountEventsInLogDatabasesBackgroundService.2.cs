/*
 * Declares an empty class with no fields, constructor or methods, so it holds no state and does no
 * work.
 */
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Controllers;
using Gallerel.Service.LoggingServiceCore.Model;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

public class CountEventsInLogDatabasesBackgroundService
{
}
