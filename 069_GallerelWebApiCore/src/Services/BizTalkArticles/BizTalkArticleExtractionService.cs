/*
 * Turns a numeric agent identifier into an extracted environment model. The discovery service
 * supplies active environments, and the matching environment's management and DTA server and
 * database names go to BizTalkSqlScopeResolver. The resolved scope then drives
 * BizTalkArticleExtractor. Both the resolver and the extractor share the config-database
 * connection string, which is read once at construction.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

public sealed class BizTalkArticleExtractionService : IBizTalkArticleExtractionService
{
	private readonly IBizTalkDiscoveryService _discovery;
	private readonly string _configConnectionString;
	private readonly Microsoft.Extensions.Logging.ILogger<BizTalkArticleExtractionService> _logger;
	private readonly BizTalkOrchestrationSubscriptionReader _subscriptions;

	public BizTalkArticleExtractionService(
		IBizTalkDiscoveryService discovery,
		IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStrings,
		Microsoft.Extensions.Logging.ILogger<BizTalkArticleExtractionService> logger,
		BizTalkOrchestrationSubscriptionReader subscriptions)
	{
		ArgumentNullException.ThrowIfNull(connectionStrings);
		_discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
		// A missing setting fails construction rather than the first extraction; an empty string
		// still passes this check.
		_configConnectionString = connectionStrings.Value.GallerelConfigDatabaseConnectionString
			?? throw new InvalidOperationException("GallerelConfigDatabaseConnectionString is not configured.");
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_subscriptions = subscriptions ?? throw new ArgumentNullException(nameof(subscriptions));
	}

	public async Task<BizTalkEnvironmentModel> ExtractAsync(
		long logAgentValueId,
		IReadOnlyCollection<string>? extraRedactionNames = null,
		CancellationToken ct = default)
	{
		var environments = await _discovery.GetActiveEnvironmentsAsync(ct);
		// Only the first active environment with this identifier is used, and no match throws
		// before any database work starts.
		var environment = environments.FirstOrDefault(e => e.LogAgentValueId == logAgentValueId)
			?? throw new ArgumentException(
				$"No active BizTalk Log Agent has the Log Agent Value Id {logAgentValueId}.",
				nameof(logAgentValueId));

		// A new resolver and extractor are built on every call, so each extraction resolves its
		// scope afresh.
		var scopeResolver = new BizTalkSqlScopeResolver(_configConnectionString);
		var scope = await scopeResolver.ResolveAsync(
			environment.MgmtServerName,
			environment.MgmtDatabaseName,
			environment.DTAServerName,
			environment.DTADatabaseName,
			ct);

		var extractor = new BizTalkArticleExtractor(_configConnectionString, scope, _logger, _subscriptions);
		// The invariant culture formats 1234 as "1234" whatever the thread culture;
		// extraRedactionNames passes through unchanged, null included.
		return await extractor.ExtractAsync(new BizTalkArticleExtractionRequest
		{
			EnvironmentKey = logAgentValueId.ToString(System.Globalization.CultureInfo.InvariantCulture),
			LogAgentName = environment.LogAgentName,
			ManagementServerName = environment.MgmtServerName,
			ManagementDatabaseName = environment.MgmtDatabaseName,
			ExtraRedactionNames = extraRedactionNames,
		}, ct);
	}
}

/// <summary>
/// Only EnvironmentKey must be set; the other names default to empty strings.
/// </summary>
public sealed class BizTalkArticleExtractionRequest
{
	public required string EnvironmentKey { get; init; }
	public string LogAgentName { get; init; } = string.Empty;
	public string ManagementServerName { get; init; } = string.Empty;
	public string ManagementDatabaseName { get; init; } = string.Empty;
	public IReadOnlyCollection<string>? ExtraRedactionNames { get; init; }
}
