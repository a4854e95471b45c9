/*
 * Wires the X-ApiKey scheme into ASP.NET Core. AddXApiKeyAuthentication makes it the default for
 * authenticating and challenging, registers the handler through AddApiKeySupport, and binds the
 * key lookup to configuration.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Agent.Core.Authentication.XApiKey
{
    public static class XApiKeyAuthenticationExtensions
    {
        public static IServiceCollection AddXApiKeyAuthentication(this IServiceCollection services)
        {
            // With both defaults set, endpoints that only demand authorization run this handler
            // and get its 401 body without naming a scheme.
            services.AddAuthentication(options =>
                    {
                        options.DefaultAuthenticateScheme = ApiKeyAuthenticationOptions.DefaultScheme;
                        options.DefaultChallengeScheme = ApiKeyAuthenticationOptions.DefaultScheme;
                    })
                    .AddApiKeySupport(options => { });

            // Registered as secured with the key of the XApiKey setting (YOUR_API_KEY unless set); a
            // new instance is built on each resolve.
            services.AddTransient<IGetApiKeyQuery, InMemoryGetApiKeyQuery>(imgaq =>
                    new InMemoryGetApiKeyQuery(true, imgaq.GetRequiredService<IConfiguration>().GetValue("XApiKey", "YOUR_API_KEY")));

            return services;
        }

        public static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, 
            System.Action<ApiKeyAuthenticationOptions> options)
        {
            // The scheme is added under DefaultScheme, the same name the defaults above refer to,
            // so they resolve to this handler.
            return authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, XApiKeyAuthenticationMiddleware>(ApiKeyAuthenticationOptions.DefaultScheme, options);
        }
    }
}
