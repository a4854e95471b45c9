/*
 * HandleAuthenticateAsync asks the injected IGetApiKeyQuery whether keys are required and whether
 * the first header value matches, and on success builds a ticket with a single name claim. The
 * framework calls HandleChallengeAsync when a request that needs authentication has none, and
 * HandleForbiddenAsync when an authenticated caller is denied; each sets the status and writes a
 * fixed JSON body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;

namespace Gallerel.Agent.Core.Authentication.XApiKey
{
    /// <summary>
    /// Authenticates requests from the X-ApiKey header and writes problem+json 401 and 403 bodies.
    /// </summary>
    public class XApiKeyAuthenticationMiddleware : AuthenticationHandler<ApiKeyAuthenticationOptions>
    {
        #region Fields

        private const string ProblemDetailsContentType = "application/problem+json";
        private readonly IGetApiKeyQuery _getApiKeyQuery;

        #endregion


        #region Constants

        public const string ApiKeyHeaderName = "X-ApiKey";

        #endregion


        #region Constructors

        public XApiKeyAuthenticationMiddleware(IOptionsMonitor<ApiKeyAuthenticationOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, ISystemClock clock, IGetApiKeyQuery getApiKeyQuery)
        : base(options, logger, encoder, clock)
        {
            _getApiKeyQuery = getApiKeyQuery ?? throw new ArgumentNullException(nameof(getApiKeyQuery));
        }

        #endregion


        #region Protected Methods

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // An unsecured query lets every request through, with or without the header.
            if (!_getApiKeyQuery.IsSecured())
                return AuthenticateResult.Success(GenerateTicket());

            if (!Request.Headers.TryGetValue(ApiKeyHeaderName, out var apiKeyHeaderValues))
            {
                // NoResult rather than Fail leaves the decision to authorization, so an endpoint
                // needing authentication then gets the 401 body below.
                return AuthenticateResult.NoResult();
            }

            // Only the first value counts when the header is repeated, and a blank value is
            // treated like a missing header.
            var apiKeyHeaderValue = apiKeyHeaderValues.FirstOrDefault();

            if (apiKeyHeaderValues.Count == 0 || string.IsNullOrWhiteSpace(apiKeyHeaderValue))
            {
                return AuthenticateResult.NoResult();
            }

            var validApiKey = await _getApiKeyQuery.Execute(apiKeyHeaderValue);

            if (!validApiKey)
            {
                // A wrong key fails, e.g. a configured "abc" and a sent "abd".
                return AuthenticateResult.Fail("Invalid API Key provided.");
            }

            return AuthenticateResult.Success(GenerateTicket());

        }

        private AuthenticationTicket GenerateTicket()
        {
            var claims = new List<Claim> { new Claim(ClaimTypes.Name, "Gallerel") };

            // The identity gets Options.AuthenticationType, which makes it count as authenticated,
            // and is named by the fixed claim.
            var principal = new ClaimsPrincipal(new List<ClaimsIdentity> { new ClaimsIdentity(claims, Options.AuthenticationType) });
            return new AuthenticationTicket(principal, Options.Scheme);
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = 401;
            // The body is a minimal problem details JSON object.
            Response.ContentType = ProblemDetailsContentType;
            const string content = "{\"title\":\"Unauthorized\",\"status\":401}";
            await Response.WriteAsync(content);
        }

        protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
        {
            // Sent when the caller is authenticated but an authorization policy refuses it.
            Response.StatusCode = 403;
            Response.ContentType = ProblemDetailsContentType;
            const string content = "{\"title\":\"Forbidden\",\"status\":403}";
            await Response.WriteAsync(content);
        }

        #endregion Protected Methods
    }
}
