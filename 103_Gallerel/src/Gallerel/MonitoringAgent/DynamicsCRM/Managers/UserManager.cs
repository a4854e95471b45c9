/*
 * Sends a GET for the accounts resource at Web API version v8_1 through the connection manager
 * inherited from _BaseManager.
 */
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Managers
{
    internal class UserManager : _BaseManager
    {
        /// <summary>
        /// Hands the connection manager to _BaseManager, which stores it and derives the connection
        /// string.
        /// </summary>
        internal UserManager(ref DynamicsCrmConnectionManager dynamicsCrmManagerManager) : base(ref dynamicsCrmManagerManager) { }

        internal List<object> GetUsers()
        {
            var relativeUrl = "accounts";

            var result = _dynamicsCrmManagerManager.GetRequest(relativeUrl, Models.ApiVersion.v8_1);


            return null;
        }
    }
}
