/*
 * Checks and drives IIS for a WebApplication through IISAdministration, addressing its Server and,
 * for start and stop, its ApplicationPool name. The Try methods turn any exception into false, so
 * callers cannot tell a refused start or stop from an error.
 */
using System;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Utils;

namespace Gallerel.Service.UpdateService.Helpers
{
    /// <summary>
    /// The web application's IIS server and application pool (IIS administration, Windows only).
    /// </summary>
    public static class IISHelper
    {
        public static bool TestConnection(WebApplication application)
        {
            // Unlike the Try methods, an exception from CheckConnection reaches the caller.
            return new IISAdministration().CheckConnection(application.Server);
        }

        public static bool TryStartApplicationPool(WebApplication application)
        {
            // Any exception, including one from a missing ApplicationPool, gives false just as a
            // refused start does.
            try
            {
                return new IISAdministration().StartApplicationPool(application.ApplicationPool.Name, application.Server);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryStopApplicationPool(WebApplication application)
        {
            try
            {
                return new IISAdministration().StopApplicationPool(application.ApplicationPool.Name, application.Server);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
