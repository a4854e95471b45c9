using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Utils.Helpers;

public static class DomainUserNameHelper
{
    public static string GetCurrentDomainUserName(IServiceProvider sp)
    {
        // GetRequiredService throws if no accessor is registered. With no request or identity
        // name, the process account is used instead.
        return sp.GetRequiredService<IHttpContextAccessor>()?.HttpContext?.User?.Identity?.Name
               ?? Environment.UserDomainName + @"\" + Environment.UserName;
    }

    private const string UnknownUser = "UNKNOWN";

    public static string EnsureQualified(string userName, string domainName = null)
    {
        // Trimmed blanks become null, so the ?? falls back to the process account.
        string effectiveUserName = NormalizeValue(userName) ?? GetCurrentUserName();
        if (string.IsNullOrWhiteSpace(effectiveUserName))
        {
            return UnknownUser;
        }

        if (IsQualified(effectiveUserName))
        {
            return effectiveUserName;
        }

        string effectiveDomainName = NormalizeValue(domainName) ?? GetCurrentDomainName();
        if (string.IsNullOrWhiteSpace(effectiveDomainName))
        {
            return effectiveUserName;
        }

        // For user " bob " and domain "CORP", this yields "CORP\bob" if the check accepts "CORP",
        // otherwise "bob@CORP".
        if (User.IsDomainNetBIOS(effectiveDomainName))
        {
            return $"{effectiveDomainName}\\{effectiveUserName}";
        }

        return $"{effectiveUserName}@{effectiveDomainName}";
    }

    public static string GetCurrentDomainQualifiedUser(string preferredUserName = null)
        => EnsureQualified(preferredUserName, GetCurrentDomainName());

    public static bool IsQualified(string userName)
    {
        if (string.IsNullOrWhiteSpace(userName))
        {
            return false;
        }

        return User.ParseDomainUserName(userName, out string domain, out string user) && !string.IsNullOrWhiteSpace(domain) && !string.IsNullOrWhiteSpace(user);
    }

    private static string GetCurrentDomainName()
    {
        // Any exception becomes null, so callers fall through to their next fallback.
        try
        {
            return NormalizeValue(Environment.UserDomainName);
        }
        catch
        {
            return null;
        }
    }

    private static string GetCurrentUserName()
    {
        try
        {
            return NormalizeValue(Environment.UserName);
        }
        catch
        {
            return null;
        }
    }

    private static string NormalizeValue(string value)
    {
        string normalized = value?.Trim();
        // Null stands for both missing and blank input, so every ?? fallback above works the same
        // way.
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }
}
