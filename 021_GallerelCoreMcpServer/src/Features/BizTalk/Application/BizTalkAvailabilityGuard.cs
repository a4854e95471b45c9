/*
 * Gates BizTalk operations behind three checks run in order: the BizTalk flag inside the AI system
 * parameter, at least one active environment from discovery, and administrator status for the
 * user. The first failing check returns an unavailable result with a reason message, so later
 * checks never run. Only when all three pass is the result available, with no reason.
 */
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Logging;

using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Implements RULE-BT-002 and RULE-BT-004:
/// checks AISettings.features.EnableAiForBizTalk (default false),
/// that an active BizTalk environment exists and that the user is an administrator
/// before allowing any BizTalk operation.
/// </summary>
internal sealed class BizTalkAvailabilityGuard : IBizTalkAvailabilityGuard
{
    private const string AiParameterKey = "AI";

    private readonly AppDbContext _db;
    private readonly IBizTalkCapabilityDiscoveryService _discoveryService;
    private readonly IBizTalkAdministratorAuthorizationService _authorizationService;
    private readonly ILogger<BizTalkAvailabilityGuard> _logger;

    public BizTalkAvailabilityGuard(
        AppDbContext db,
        IBizTalkCapabilityDiscoveryService discoveryService,
        IBizTalkAdministratorAuthorizationService authorizationService,
        ILogger<BizTalkAvailabilityGuard> logger)
    {
        _db = db;
        _discoveryService = discoveryService;
        _authorizationService = authorizationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<BizTalkAvailabilityResult> CheckAvailabilityAsync(string domainUserName, CancellationToken ct = default)
    {
        // A disabled flag returns before environment discovery or the user lookup is called.
        var featureFlagEnabled = await IsFeatureFlagEnabledAsync(ct);
        if (!featureFlagEnabled)
        {
            return new BizTalkAvailabilityResult(false, "The EnableAiForBizTalk feature flag is not enabled.");
        }

        var activeEnvironments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);
        if (activeEnvironments.Count == 0)
        {
            return new BizTalkAvailabilityResult(false, "No active BizTalk environments are configured.");
        }

        var isAdmin = await _authorizationService.IsAdministratorAsync(domainUserName, ct);
        if (!isAdmin)
        {
            // This message names RoleId 0, so it must stay in step with the role id the
            // authorization check compares against.
            return new BizTalkAvailabilityResult(false, "The current user is not a Gallerel Administrator (RoleId = 0).");
        }

        return new BizTalkAvailabilityResult(true, null);
    }

    /// <inheritdoc />
    public async Task<bool> IsFeatureFlagEnabledAsync(CancellationToken ct = default)
    {
        try
        {
            // Only the first row whose key equals "AI" is read, without change tracking.
            var aiSetting = await _db.SystemParameters
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.Key == AiParameterKey, ct);

            // A missing row and a row with a null value are both treated as the flag being off.
            if (aiSetting?.Value is null)
            {
                _logger.LogDebug("AI system parameter not found; treating EnableAiForBizTalk as false (RULE-BT-002)");
                return false;
            }

            // The whole AI setting is parsed, and only its EnableAiForBizTalk flag is consulted.
            var parsed = AiSettings.Parse(aiSetting.Value);
            if (!parsed.Flags.EnableAiForBizTalk)
            {
                _logger.LogDebug("EnableAiForBizTalk is absent or false in the AI parameter; defaulting to disabled (RULE-BT-002)");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Anything the query or parse throws, including an OperationCanceledException from ct,
            // is logged and turned into false. This method therefore does not throw, and
            // cancellation reads as a disabled flag.
            _logger.LogWarning(ex, "Error reading EnableAiForBizTalk feature flag; defaulting to disabled");
            return false;
        }
    }
}
