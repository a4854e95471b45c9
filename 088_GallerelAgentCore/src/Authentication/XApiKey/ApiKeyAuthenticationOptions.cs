/*
 * Options for the API key scheme, where the scheme name and the default authentication type both
 * equal the DefaultScheme constant.
 */
using Microsoft.AspNetCore.Authentication;

namespace Gallerel.Agent.Core.Authentication.XApiKey
{
    public class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
    {
        public const string DefaultScheme = "API Key";

        public string Scheme => DefaultScheme;

        public string AuthenticationType = DefaultScheme;
    }
}
