using Microsoft.Extensions.Options;
using System;
using System.Net.Http.Headers;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    /// <summary>
    /// Supplies the value sent as the HTTP Authorization header on API calls.
    /// </summary>
    public interface IBoomiAuthentication
    {
        /// <summary>
        /// Creates the authorization header.
        /// </summary>
        /// <returns>System.String.</returns>
        string CreateAuthorizationHeader();
    }
}
