using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Libraries.Utils.Helpers;

/// <summary>
/// Helper class for domain username retrieval
/// </summary>
public static class DomainUserNameHelper
{
    /// <summary>
    /// Get domain user name
    /// </summary>
    public static string GetCurrentDomainUserName(IServiceProvider sp)
    {
        return sp.GetRequiredService<IHttpContextAccessor>().HttpContext?.User?.Identity?.Name ??
               Environment.UserDomainName + "\\" + Environment.UserName;
    }
}
