using System;

namespace Gallerel.Libraries.Authorization.Model;

/// <summary>
///     Azure AD B2C, Azure Active Directory B2C (Azure AD B2C) is a customer identity access management (CIAM) solution
///     capable of securing any mobile, desktop, and web application, which we use for securing our WebAPI.
/// </summary>
public class WebAPI
{
    public string? WebAPIScopes { get; set; }

    public string? WebAPIBaseAddressADFS { get; set; }
    public string? WebAPIBaseAddressAzureAD { get; set; }
    public string? WebAPIBaseAddressWindoesAuth { get; set; }

    /// <summary>
    /// Splits on single spaces and drops empties, so "a  b" gives two scopes; null when no scopes
    /// are set.
    /// </summary>
    public string[]? SplittedWebAPISopces => WebAPIScopes?.Split(" ", StringSplitOptions.RemoveEmptyEntries);
}
