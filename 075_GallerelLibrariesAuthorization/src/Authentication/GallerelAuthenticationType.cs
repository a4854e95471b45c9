/*
 * Names three sign-in kinds, with None as the default zero value.
 */
namespace Gallerel.Libraries.Authorization.Authentication
{
    public enum GallerelAuthenticationType
    {
        None,
        Windows,
        OAuth,
        OpenIdAuth = OAuth,
        WindowsAuth = Windows,
        OpenId = OAuth
    }
}
