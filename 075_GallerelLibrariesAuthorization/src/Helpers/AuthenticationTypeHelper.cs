/*
 * Fixes the authentication type once, at construction, from the configuration value
 * services:identity-provider-discovery-endpoint:http:0. A missing, empty or whitespace value
 * selects Windows, and any other value selects OAuth. The result does not change afterwards and is
 * read through GetAuthenticationType.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.Authorization.Authentication;

namespace Gallerel.Libraries.Authorization.Helpers;

/// <summary>
///     This class is responsible for determining the authentication type based on the presence of specific authentication
///     schemes.
/// </summary>
public class AuthenticationTypeHelper
{
    private readonly GallerelAuthenticationType _authType;

    public AuthenticationTypeHelper(IConfiguration configuration)
    {
        var identityProviderDiscoveryEndpoint = configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        _authType = GallerelAuthenticationType.None;

        // For example, a value made only of spaces still counts as absent and gives Windows.
        _authType = string.IsNullOrWhiteSpace(identityProviderDiscoveryEndpoint)
            ? GallerelAuthenticationType.Windows
            : GallerelAuthenticationType.OAuth;
    }

    public GallerelAuthenticationType GetAuthenticationType()
    {
        try
        {
            return _authType;
        }
        catch (Exception)
        {
            return GallerelAuthenticationType.None;
        }
    }
}
