using System;
using Gallerel.Libraries.Authorization.Authentication;

namespace Gallerel.Libraries.Authorization.Helpers;

public static class GallerelAuthenticationTypeExtensions
{
    /// <summary>
    /// True when name (an enum name such as "WindowsAuth" or "OpenId") stands for the same type.
    /// </summary>
    public static bool Compare(this GallerelAuthenticationType authenticationType, string name, bool ignoreCase = true) =>
        Enum.TryParse(name, ignoreCase, out GallerelAuthenticationType parsed) && parsed == authenticationType;
}
