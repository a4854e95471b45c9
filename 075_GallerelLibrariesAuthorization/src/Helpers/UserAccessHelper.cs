using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Authorization.Helpers;

public class UserAccessHelper : AuthenticationTypeHelper
{
    // Module-level cache: SID string → NTAccount name.
    // A 'null' name means the SID was looked up and was un-mappable (IdentityNotMappedException).
    private static readonly ConcurrentDictionary<string, (string? Name, DateTime CachedAt)> _sidToNameCache = new();
    private static readonly TimeSpan _sidCacheTtl = TimeSpan.FromMinutes(10);

    private readonly ActiveDirectoryGroupManager _activeDirectoryGroupManager;

    private readonly SystemParameterManager _systemParameterManager;

    public UserAccessHelper(
        SystemParameterManager systemParameterManager,
        ActiveDirectoryGroupManager activeDirectoryGroupManager,
        IConfiguration configuration,
        IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot) : base(
        configuration)
    {
        _systemParameterManager = systemParameterManager;
        _activeDirectoryGroupManager = activeDirectoryGroupManager;
    }

    /// <summary>
    ///     Returns all Groups assigned to the current Windows User
    /// </summary>
    public List<string> GetCurrentWindowsUserRoleGroups(IIdentity identity)
    {
        var output = new List<string>();

        if (identity is null) return output;

        if (identity is not WindowsIdentity iw) return output;

        // Unmappable SIDs are dropped, so the list holds only resolved account names.
        output = iw.Groups
            ?.Select(s => TranslateSidCached(s))
            .Where(name => name is not null)
            .ToList()!;

        return output ?? new List<string>();
    }

    private static string? TranslateSidCached(System.Security.Principal.IdentityReference sid)
    {
        var sidValue = sid.Value;
        // An expired entry is treated as a miss and looked up again.
        if (_sidToNameCache.TryGetValue(sidValue, out var cached) &&
            DateTime.UtcNow - cached.CachedAt < _sidCacheTtl)
            return cached.Name;
        try
        {
            // Other translation exceptions are not caught and reach the caller.
            var name = sid.Translate(typeof(NTAccount)).Value;
            _sidToNameCache[sidValue] = (name, DateTime.UtcNow);
            return name;
        }
        catch (IdentityNotMappedException)
        {
            // Cache the failure with a null name (but do NOT throw on future lookups)
            _sidToNameCache[sidValue] = (null, DateTime.UtcNow);
            return null;
        }
    }

    /// <summary>
    ///     Browsing Hangfire uses a relay standard login which do not have Windows AD access. Use boolean switch as workaround
    /// </summary>
    public bool UseActiveDirectoryGroupSystemParameterKey()
    {
        try
        {
            // A missing parameter, a null value or text other than true or false all give false.
            return bool.Parse(
                ((Parameter)_systemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups))?.Value!);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    ///     Is AD NODS Groups configured?
    /// </summary>
    /// <param name="contextUserIdentity"></param>
    /// <returns></returns>
    internal bool IsAuthenticatedWithAdGroups(IIdentity contextUserIdentity)
    {
        if (contextUserIdentity is null) return false;

        var activeDirectoryGroups = GetMatchedActiveDirectoryGroupFromDb(contextUserIdentity);

        // True only when at least one active configured group matches one of the user's Windows
        // groups.
        return activeDirectoryGroups.Count > 0;
    }

    /// <summary>
    ///     Browsing Hangfire uses a relay standard login which do not have Windows AD access. Uses boolean switch as
    ///     workaround.
    /// </summary>
    /// <param name="contextUserIdentity"></param>
    /// <returns></returns>
    internal List<ActiveDirectoryGroup> GetMatchedActiveDirectoryGroupFromDb(IIdentity contextUserIdentity)
    {
        var output = new List<ActiveDirectoryGroup>();

        if (contextUserIdentity is null) return output;
        // Matching is skipped when the switch is off or the process is not on Windows, giving an
        // empty list.
        if (!UseActiveDirectoryGroupSystemParameterKey() ||
            !System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform
                .Windows)) return output;

        if (contextUserIdentity is not WindowsIdentity iw) return output;

        var currentUserIdentityGroups = iw.Groups?.Select(s => TranslateSidCached(s)).Where(name => name is not null)
            .ToList()!;
        if (currentUserIdentityGroups is not null)
            output = _activeDirectoryGroupManager.GetAllActive().Where(a =>
                currentUserIdentityGroups.Any(w =>
                    Strings.Compare(w!, a.DomainGroupName.Replace(".\\", ""), true))).ToList();

        return output;
    }
}
