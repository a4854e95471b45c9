/*
 * Gets an app-only access token from Azure AD with a client ID and secret, then calls the Graph
 * "me" endpoint with it. The return value depends only on whether that call succeeds.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
	public class PasswordHelper
	{
        /// <summary>
        /// Blocks the caller on each async call. Returns newPassword when the Graph request
        /// succeeds, otherwise null.
        /// </summary>
        public static string ChangePassword(string username, string currentPassword, string newPassword)
        {

            // The tenant segment of the authority URL picks the directory that issues the token.
            var authority = string.Format(CultureInfo.InvariantCulture, "https://login.microsoftonline.com/{0}", "<tenant-id>");

            //Establish Auth Context
            var authContext = new AuthenticationContext(authority, false);

            // A client credential requests the token as the application, not as the named user.
            var credential  = new ClientCredential("<client-id>", "<client-secret>");

            //Authenticate w/ ClientID & Secret
            var result = authContext.AcquireTokenAsync("https://graph.windows.net", credential).GetAwaiter().GetResult();

            using (var httpClient = new HttpClient())
            {
                // The token is attached to this client before the cache is cleared, so clearing
                // the cache does not affect this request.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);

                //Clear Cached Token
                authContext.TokenCache.Clear();

                // Get Current User
                string getMeUri = $"https://graph.windows.net/me?api-version=1.6";
                // Disposing the response releases the connection whatever the status.
                using (HttpResponseMessage response = httpClient.GetAsync(new Uri(getMeUri)).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return newPassword;
                    }
                }
            }

            // Reached on any non-success status code.
            return null;
        }
    }
}
