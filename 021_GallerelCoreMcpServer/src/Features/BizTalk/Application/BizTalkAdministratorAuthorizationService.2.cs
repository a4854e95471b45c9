/*
 * Decides whether a domain user name belongs to an administrator by loading the first user row
 * with that exact user name, read-only, and comparing its role id with a fixed value.
 */
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Logging;

using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Determines whether a domain user is authorized for BizTalk MCP operations.
/// </summary>
internal sealed class BizTalkAdministratorAuthorizationService : IBizTalkAdministratorAuthorizationService
{
    private const int AdministratorRoleId = 0;

    private readonly AppDbContext _db;
    private readonly ILogger<BizTalkAdministratorAuthorizationService> _logger;

    public BizTalkAdministratorAuthorizationService(AppDbContext db, ILogger<BizTalkAdministratorAuthorizationService> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task<bool> IsAdministratorAsync(string domainUserName, CancellationToken ct = default)
    {
        var user = await _db.Users
            .AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Username == domainUserName, ct);

        // An unknown user makes the left side null, and null never equals 0, so a missing row
        // returns false rather than throwing.
        return user?.RoleId == AdministratorRoleId;
    }
}
