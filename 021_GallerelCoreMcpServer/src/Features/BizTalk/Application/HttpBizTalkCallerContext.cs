/*
 * Reads the caller's name from the current HTTP request's user identity. It returns an empty
 * string when there is no request, user, identity or name.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Resolves the caller identity from <see cref="IHttpContextAccessor"/>.
/// </summary>
internal sealed class HttpBizTalkCallerContext : IBizTalkCallerContext
{
    private readonly IHttpContextAccessor _accessor;

    public HttpBizTalkCallerContext(IHttpContextAccessor accessor)
    {
        _accessor = accessor;
    }

    /// <inheritdoc />
    public string DomainUserName => _accessor.HttpContext?.User?.Identity?.Name ?? string.Empty;
}
