/*
 * Each request sent through this handler first gets an access token for the current user from
 * ITokenAcquisition, asking for no scopes. A non-empty token is attached as a Bearer Authorization
 * header; otherwise the request goes on unchanged.
 */
using Microsoft.Identity.Web;

namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers
{
    public class AzureAdBearerTokenHandler : DelegatingHandler
    {
        private readonly ITokenAcquisition _tokenAcquisition;

        public AzureAdBearerTokenHandler(ITokenAcquisition tokenAcquisition)
        {
            this._tokenAcquisition = tokenAcquisition;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await _tokenAcquisition.GetAccessTokenForUserAsync([]);

            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
