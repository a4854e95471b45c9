using Microsoft.AspNetCore.Authorization;
using Gallerel.WebClientCore.Authorization;

namespace Gallerel.WebClientCore.Filters;

/// <summary>Pages that <see cref="ProtectPageAttribute" /> guards.</summary>
public enum ApplicationPage
{
    SystemAdministration
}

/// <summary>Lets only the role that owns the page through (system administration: the Administrator policy).</summary>
public sealed class ProtectPageAttribute : AuthorizeAttribute
{
    public ProtectPageAttribute(ApplicationPage page)
    {
        Policy = page switch
        {
            ApplicationPage.SystemAdministration => nameof(UserRoleOption.Administrator),
            _ => throw new ArgumentOutOfRangeException(nameof(page))
        };
    }
}
