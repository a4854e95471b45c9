using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Libraries.Utils.Helpers;

public static class DomainUserNameHelper
{
    public static string GetCurrentDomainUserName(IServiceProvider sp)
    {
        return sp.GetRequiredService<IHttpContextAccessor>()?.HttpContext?.User?.Identity?.Name
               ?? Environment.UserDomainName + @"\" + Environment.UserName;
    }
}
