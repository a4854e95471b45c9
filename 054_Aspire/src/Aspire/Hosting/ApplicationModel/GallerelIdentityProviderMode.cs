namespace Aspire.Hosting.ApplicationModel;

/// <summary>
/// Identifies the authentication provider mode.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Keycloak"/> is the OOTB selector; <see cref="External"/> and <see cref="None"/> are the custom selectors.
/// </para>
/// </remarks>
internal enum GallerelIdentityProviderMode
{
    /// <summary>OOTB Keycloak.</summary>
    Keycloak,

    /// <summary>A custom external identity provider.</summary>
    External,

    /// <summary>A deliberately unauthenticated Gallerel.</summary>
    None,
}
