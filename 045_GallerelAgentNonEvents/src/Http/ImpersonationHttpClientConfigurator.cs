using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Http;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.Http;

/// <summary>
/// Shapes impersonated Log API clients (names starting with <c>NonEvents.LogApi.Impersonation.</c>): their primary handler is built
/// with the credentials held in the <see cref="ImpersonationCredentialRegistry"/> under the client's name, and resilience handlers are
/// removed from their chain. All other client names are left untouched.
/// </summary>
internal sealed class ImpersonationHttpClientConfigurator(ImpersonationCredentialRegistry credentials) : IConfigureNamedOptions<HttpClientFactoryOptions>
{
    /// <summary>
    /// Bounds how long a handler built with a set of held credentials is reused before the factory
    /// builds a new one.
    /// </summary>
    public static readonly TimeSpan HandlerLifetime = TimeSpan.FromMinutes(5);

    /// <inheritdoc/>
    public void Configure(string? name, HttpClientFactoryOptions options)
    {
        // Ordinal prefix match; names without the exact prefix, and a null name, keep the default
        // configuration.
        if (name is null || !name.StartsWith("NonEvents.LogApi.Impersonation.", StringComparison.Ordinal))
        {
            return;
        }

        options.HandlerLifetime = HandlerLifetime;

        options.HttpMessageHandlerBuilderActions.Add(builder =>
        {
            // The credentials are looked up when the handler is built, not when a request is sent,
            // so a hold must be current at that moment.
            builder.PrimaryHandler = credentials.TryGet(builder.Name, out var impersonationCredentials)
                ? LogApiClientFactory.CreateHandler(impersonationCredentials)
                : new MissingCredentialsHandler();

            // Iterates backwards so RemoveAt does not shift handlers that have not yet been
            // checked.
            for (var index = builder.AdditionalHandlers.Count - 1; index >= 0; index--)
            {
                if (builder.AdditionalHandlers[index] is ResilienceHandler)
                {
                    builder.AdditionalHandlers.RemoveAt(index);
                }
            }
        });
    }

    /// <inheritdoc/>
    public void Configure(HttpClientFactoryOptions options) => Configure(Options.DefaultName, options);

    /// <summary>
    /// Substituted for a client built with no credentials held; every request on it fails.
    /// </summary>
    private sealed class MissingCredentialsHandler : HttpMessageHandler
    {
        /// <summary>
        /// Throwing on every send turns a client built without held credentials into an explicit
        /// error instead of one running without the impersonated identity.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => throw new InvalidOperationException(
                "No Windows impersonation credentials were held when this Log API client's handler was built.");
    }
}
