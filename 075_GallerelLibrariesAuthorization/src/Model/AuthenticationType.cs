/*
 * Four independent flags, one per sign-in scheme; several may be true at once.
 */
namespace Gallerel.Libraries.Authorization.Model;

public class AuthenticationType
{
    public bool AzureAd { get; set; }
    public bool ADFS { get; set; }
    public bool KeyCloak { get; set; }
    public bool Windows { get; set; }
}
