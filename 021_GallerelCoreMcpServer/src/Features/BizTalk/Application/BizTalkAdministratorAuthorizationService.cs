/*
 * Answers whether a domain user is an administrator by asking the database if any user row matches
 * the lower-cased name and holds a role named "Administrators" or carrying AdministratorRoleId.
 * The query runs without change tracking, and the result is only logged at debug level before
 * being returned.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Data;


namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Checks whether an operator is a member of the Gallerel BizTalk Administrators security role.
/// </summary>
internal sealed class BizTalkAdministratorAuthorizationService(
    AppDbContext db,
    ILogger<BizTalkAdministratorAuthorizationService> logger) : IBizTalkAdministratorAuthorizationService
{
    private const int AdministratorRoleId = 0;

    /// <inheritdoc />
    public async Task<bool> IsAdministratorAsync(string domainUserName, CancellationToken ct = default)
    {
        // Null, empty or whitespace names return false before any database call is made.
        if (string.IsNullOrWhiteSpace(domainUserName))
            return false;

        // SecurityRole.Name == "Administrators" (Id = 0); check if user belongs
        // via User_SecurityRole mapping — the seeded Administrator record is the marker.
        bool isAdmin = await db.Users
            .AsNoTracking()
            .AnyAsync(
                u => u.DomainUserName.ToLower() == domainUserName.ToLower()
                     && u.SecurityRoles.Any(sr => sr.Name == "Administrators" || sr.Id == AdministratorRoleId),
                ct);

        logger.LogDebug("Authorization check for '{User}': IsAdmin={IsAdmin}.", domainUserName, isAdmin);
        return isAdmin;
    }
}
