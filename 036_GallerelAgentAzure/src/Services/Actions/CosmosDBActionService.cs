/*
 * Serves the view models and actions for Cosmos DB databases, containers and monitoring scripts
 * kept in the agent's settings. Every public method first turns its breadcrumb into a
 * CosmosContext through ResolveContext, which throws when the configuration is missing. Data-plane
 * work (containers, documents, queries, throughput reads) then goes through a CosmosClient shared
 * per proxy and connection string. Management-plane work (keys, resource group, account limits,
 * throughput writes) goes through ARM with the subscription's service-principal credentials. Read
 * views mostly catch failures and return a reduced payload with the error text, while actions
 * return a CosmosDBActionResult. Edits change the current settings object in place and then
 * persist it through the protected settings service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.CosmosDB;
using Azure.ResourceManager.CosmosDB.Models;
using Azure.ResourceManager.Models;
using Azure.ResourceManager.Resources;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.SettingsProtection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using Gallerel.Agent.Azure.Settings.CosmosDB;

namespace Gallerel.Agent.Azure.Services.Actions
{
	/// <summary>
	/// Implements Cosmos DB resource actions and detail/edit view models.
	/// </summary>
	public class CosmosDBActionService : ICosmosDBActionService
	{
		/// <summary>
		/// The resource connections (client instances) are cached and reused, keyed by proxy address and connection string
		/// (TC-23761).
		/// </summary>
		private static readonly ConcurrentDictionary<string, Lazy<CosmosClient>> ClientCache = new();

		private readonly ILogger<CosmosDBActionService> _logger;
		/// <summary>
		/// Read through CurrentValue on every call, so a reloaded configuration is picked up
		/// without recreating the service. The save methods edit objects reached from this same
		/// CurrentValue before handing it to SaveAsync.
		/// </summary>
		private readonly IOptionsMonitor<AgentSettingsModel> _settings;
		/// <summary>
		/// Persists the whole settings model after SaveScriptAsync or SaveDescriptionAsync has
		/// changed a single configuration entry in place.
		/// </summary>
		private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;
		/// <summary>
		/// Upper bound on the documents read for one container details request. Paging happens in
		/// memory over this set, so with a page size of 25 at most 20 pages (500 / 25) can be
		/// reached.
		/// </summary>
		private const int ContainerDocumentScanCap = 500;
		/// <summary>
		/// Documents per page in the container details view. It is used both to slice the scanned
		/// set and to compute TotalPages.
		/// </summary>
		private const int ContainerDocumentPageSize = 25;
		/// <summary>
		/// Used twice: as MaxItemCount for each query page request, and as the most rows kept
		/// across all pages of a saved-query result.
		/// </summary>
		private const int MaxQueryRows = 100;
		/// <summary>
		/// Base portal address. Most views use it as their link as-is, and BuildPortalLink uses it
		/// as the prefix for an account-specific link.
		/// </summary>
		private const string PortalUrl = "https://portal.azure.com/";

		/// <summary>
		/// Only stores its dependencies. No Cosmos or ARM call is made until one of the view or
		/// action methods runs.
		/// </summary>
		public CosmosDBActionService(ILogger<CosmosDBActionService> logger, IOptionsMonitor<AgentSettingsModel> settings, ISaveProtectedSettingsService saveProtectedSettingsService)
		{
			_logger = logger;
			_settings = settings;
			_saveProtectedSettingsService = saveProtectedSettingsService;
		}

		/// <summary>
		/// Builds the database details page. The resource group comes from ARM and the container
		/// list from the data plane. A failure in the data-plane part returns TopologyOnly with the
		/// error instead of throwing. ResolveContext runs before the try, so a missing
		/// configuration still surfaces as an exception.
		/// </summary>
		public async Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			// With isContainer false, resourceName is the database name and the breadcrumb only
			// needs the subscription and configuration segments.
			var ctx = ResolveContext(resourceName, applicationName, false);
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			// Deletion is offered only when the configuration is found and opts in. A null
			// configuration reads as false.
			var canDelete = config?.EnableContainerDeletion ?? false;

			try
			{
				var client = GetClient(ctx);
				// Each container costs one extra throughput read inside ReadContainersAsync, and
				// any exception here falls through to the TopologyOnly fallback.
				var containers = await ReadContainersAsync(client, ctx.DatabaseName, cancellationToken);

				// Kind, ProvisioningState, PublicNetworkAccess, the empty endpoint and location
				// lists and Zones are fixed literals, not read from the account. Location comes
				// from ReadAccountLocationAsync, which yields an empty string instead of throwing.
				return new
				{
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ConfigName = ctx.ConfigName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					SubscriptionDisplayName = ctx.SubscriptionDisplayName,
					TenantId = ctx.TenantId,
					SubscriptionId = ctx.SubscriptionId,
					Location = await ReadAccountLocationAsync(ctx),
					Kind = "Sql",
					ProvisioningState = "Succeeded",
					DocumentEndpoint = string.Empty,
					EnableSubNetworkDiscovery = false,
					PublicNetworkAccess = "Disabled",
					Endpoint = ctx.Endpoint,
					ReadLocations = new List<string>(),
					WriteLocations = new List<string>(),
					Configuration = string.Empty,
					PortalLink = PortalUrl,
					Zones = Array.Empty<object>(),
					CanDelete = canDelete,
					Containers = containers
				};
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to load Cosmos DB details for '{Database}' (config '{Config}')", ctx.DatabaseName, ctx.ConfigName);
				// canDelete is passed through so the fallback page still reflects the
				// configuration's deletion flag even though no containers could be listed.
				return TopologyOnly(ctx, ex, resourceGroup, canDelete);
			}
		}

		/// <summary>
		/// Builds the edit form for a configuration. It makes no container or throughput calls, and
		/// the only service calls are the resource-group lookup and the location read, both of
		/// which return empty on failure.
		/// </summary>
		public async Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			// The fallbacks below (configuration name from the breadcrumb, empty description,
			// Enabled true) apply only when this lookup returns null.
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);

			return new
			{
				DatabaseName = ctx.DatabaseName,
				AccountName = ctx.AccountName,
				ConfigName = ctx.ConfigName,
				ResourceGroup = resourceGroup,
				Subscription = ctx.SubscriptionDisplayName,
				SubscriptionDisplayName = ctx.SubscriptionDisplayName,
				TenantId = ctx.TenantId,
				SubscriptionId = ctx.SubscriptionId,
				Location = await ReadAccountLocationAsync(ctx),
				PortalLink = PortalUrl,
				Endpoint = ctx.Endpoint,
				EditConfigName = config?.Name ?? ctx.ConfigName,
				Description = config?.Description ?? string.Empty,
				Enabled = config?.Enabled ?? true
			};
		}

		/// <summary>
		/// Builds the create-container form together with the account's throughput budget. When the
		/// reads fail, the form is still returned with zeros and the flags that could be computed.
		/// </summary>
		public async Task<object> GetCreateContainerViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			var ruLimits = BuildRuLimits(config);
			// Support for the SQL API is inferred only from the connection string yielding an
			// AccountEndpoint. CanCreate then also needs the configuration's creation flag, and
			// AdminDenied marks the case where an endpoint exists but creation is turned off.
			var sqlApiSupported = !string.IsNullOrEmpty(ctx.Endpoint);
			var creationEnabled = config?.EnableContainerCreation ?? false;
			var canCreate = sqlApiSupported && creationEnabled;

			int? databaseProvisioned = null;
			int? accountProvisioned = null;
			int? throughputLimit = null;
			var resourceGroup = string.Empty;

			if (sqlApiSupported)
			{
				try
				{
					var client = GetClient(ctx);
					// Sum of the database's shared throughput plus every container's own
					// throughput. Shown so the user can see what this database already consumes.
					databaseProvisioned = await SumDatabaseProvisionedThroughputAsync(client, ctx.DatabaseName, cancellationToken);

					// The account's total-throughput limit is only visible through ARM. The
					// account lookup also supplies the resource group, which saves a second search
					// below.
					var account = await GetAccountAsync(ctx, cancellationToken);
					resourceGroup = ResourceGroupOf(account);
					var limit = TryGet(() => account?.Data.CapacityTotalThroughputLimit);
					// The account-wide sum reads the throughput of every database and container,
					// so it runs only when a positive limit exists to compare against.
					if (limit is > 0)
					{
						throughputLimit = limit;
						accountProvisioned = await SumAccountProvisionedThroughputAsync(client, cancellationToken);
					}
				}
				catch (Exception ex)
				{
					// Values computed before the failure are kept. For example, if ARM fails after
					// the database sum succeeded, HasDatabaseProvisionedThroughput is still true.
					_logger.LogWarning(ex, "Unable to read Cosmos DB throughput budget for '{Database}'", ctx.DatabaseName);
				}
			}

			// Falls back to the cross-subscription search only when the ARM account read above did
			// not produce a resource group.
			if (string.IsNullOrEmpty(resourceGroup))
			{
				resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
			}

			var isLimited = throughputLimit is > 0;
			// Worked example: a limit of 10000 with 8400 provisioned gives remaining 1600 and 84
			// percent used. With 12000 provisioned, remaining is clamped to 0 and the percentage
			// (120) is clamped to 100.
			var remaining = isLimited && accountProvisioned.HasValue ? Math.Max(0, throughputLimit!.Value - accountProvisioned.Value) : (int?)null;
			var usedPercent = isLimited && accountProvisioned.HasValue ? Math.Clamp((int)Math.Round(100d * accountProvisioned.Value / throughputLimit!.Value), 0, 100) : 0;

			return new
			{
				DatabaseName = ctx.DatabaseName,
				AccountName = ctx.AccountName,
				ResourceGroup = resourceGroup,
				Subscription = ctx.SubscriptionDisplayName,
				SubscriptionDisplayName = ctx.SubscriptionDisplayName,
				TenantId = ctx.TenantId,
				SubscriptionId = ctx.SubscriptionId,
				Location = await ReadAccountLocationAsync(ctx),
				PortalLink = PortalUrl,
				Endpoint = ctx.Endpoint,
				CanCreate = canCreate,
				AdminDenied = sqlApiSupported && !creationEnabled,
				ManualMinThroughput = ruLimits.ManualMin,
				HasManualMax = ruLimits.HasManualMax,
				ManualMaxThroughput = ruLimits.ManualMax,
				HasManualLimits = ruLimits.HasManualLimits,
				ManualLimits = ruLimits.ManualLimits,
				AutoscaleMinThroughput = ruLimits.AutoscaleMin,
				HasAutoscaleMax = ruLimits.HasAutoscaleMax,
				AutoscaleMaxThroughput = ruLimits.AutoscaleMax,
				HasAutoscaleLimits = ruLimits.HasAutoscaleLimits,
				AutoscaleLimits = ruLimits.AutoscaleLimits,
				HasDatabaseProvisionedThroughput = databaseProvisioned.HasValue,
				DatabaseProvisionedThroughput = databaseProvisioned ?? 0,
				IsAccountThroughputLimited = isLimited,
				AccountThroughputLimit = throughputLimit ?? 0,
				AccountProvisionedThroughput = accountProvisioned ?? 0,
				RemainingThroughput = remaining ?? 0,
				AccountThroughputUsedPercent = usedPercent
			};
		}

		/// <summary>Sums the provisioned throughput of the database itself plus all of its containers.</summary>
		private static async Task<int> SumDatabaseProvisionedThroughputAsync(CosmosClient client, string databaseName, CancellationToken cancellationToken)
		{
			// Getting a Database handle makes no request. The reads below are what touch the
			// service.
			var database = client.GetDatabase(databaseName);
			var total = 0;

			// Shared database throughput counts once. ReadThroughputAsync turns any read failure
			// into (null, null), which adds nothing.
			var databaseThroughput = await ReadThroughputAsync(() => database.ReadThroughputAsync(null, cancellationToken));
			// When both values are reported, the autoscale maximum is counted instead of the
			// manual figure. A resource with neither adds 0.
			total += databaseThroughput.Autoscale ?? databaseThroughput.Manual ?? 0;

			// Lists every container and reads each one's throughput separately, so the number of
			// requests grows with the container count.
			var iterator = database.GetContainerQueryIterator<ContainerProperties>();
			using (iterator)
			{
				while (iterator.HasMoreResults)
				{
					foreach (var properties in await iterator.ReadNextAsync(cancellationToken))
					{
						var container = database.GetContainer(properties.Id);
						var throughput = await ReadThroughputAsync(() => container.ReadThroughputAsync(null, cancellationToken));
						total += throughput.Autoscale ?? throughput.Manual ?? 0;
					}
				}
			}

			return total;
		}

		/// <summary>
		/// Total throughput provisioned across every database and container in the account — what the
		/// account's configured total throughput limit counts.
		/// </summary>
		private static async Task<int> SumAccountProvisionedThroughputAsync(CosmosClient client, CancellationToken cancellationToken)
		{
			// Reuses the per-database sum for every database the client lists. The cost is one
			// throughput read per database and per container in the account.
			var total = 0;
			var iterator = client.GetDatabaseQueryIterator<DatabaseProperties>();
			using (iterator)
			{
				while (iterator.HasMoreResults)
				{
					foreach (var database in await iterator.ReadNextAsync(cancellationToken))
					{
						total += await SumDatabaseProvisionedThroughputAsync(client, database.Id, cancellationToken);
					}
				}
			}

			return total;
		}

		/// <summary>
		/// Builds the throughput page: the database's shared throughput, the administrator's RU/s
		/// bounds and every container's throughput. A data-plane failure returns TopologyOnly, in
		/// which CanDelete is false.
		/// </summary>
		public async Task<object> GetThroughputViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);

			// The configuration's administrator RU/s bounds. These are opt-in: a bound is only
			// enforced (and shown) when the administrator set it.
			var ruLimits = BuildRuLimits(config);

			try
			{
				var client = GetClient(ctx);
				var database = client.GetDatabase(ctx.DatabaseName);

				// Database-level throughput. Both values are null when the database has no shared
				// throughput or the read fails, and HasDatabaseDefaults then becomes false.
				var dbThroughput = await ReadThroughputAsync(() => database.ReadThroughputAsync(null, cancellationToken));
				var dbManual = dbThroughput.Manual;
				var dbAuto = dbThroughput.Autoscale;
				// DescribeThroughput prefers autoscale, so a database with an autoscale maximum
				// shows type Autoscale with that maximum as its value.
				var (dbType, dbValue) = DescribeThroughput(dbManual, dbAuto);

				return new
				{
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					SubscriptionDisplayName = ctx.SubscriptionDisplayName,
					TenantId = ctx.TenantId,
					SubscriptionId = ctx.SubscriptionId,
					Location = await ReadAccountLocationAsync(ctx),
					PortalLink = PortalUrl,
					Endpoint = ctx.Endpoint,
					DatabaseManualThroughput = dbManual,
					DatabaseAutoscaleMaxThroughput = dbAuto,
					HasDatabaseDefaults = dbManual.HasValue || dbAuto.HasValue,
					DatabaseThroughputType = dbType,
					DatabaseThroughputValue = dbValue,
					CanUpdateThroughput = config?.EnableThroughputUpdate ?? false,
					ManualMinThroughput = ruLimits.ManualMin,
					HasManualMax = ruLimits.HasManualMax,
					ManualMaxThroughput = ruLimits.ManualMax,
					HasManualLimits = ruLimits.HasManualLimits,
					ManualLimits = ruLimits.ManualLimits,
					AutoscaleMinThroughput = ruLimits.AutoscaleMin,
					HasAutoscaleMax = ruLimits.HasAutoscaleMax,
					AutoscaleMaxThroughput = ruLimits.AutoscaleMax,
					HasAutoscaleLimits = ruLimits.HasAutoscaleLimits,
					AutoscaleLimits = ruLimits.AutoscaleLimits,
					Containers = await ReadContainersAsync(client, ctx.DatabaseName, cancellationToken)
				};
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to read Cosmos DB throughput for '{Database}'", ctx.DatabaseName);
				return TopologyOnly(ctx, ex, resourceGroup);
			}
		}

		/// <summary>
		/// Builds the keys page. Every key and connection string is passed through Mask before it
		/// is placed in the model, so full secrets never reach the view.
		/// </summary>
		public async Task<object> GetKeysViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			var keys = new List<object>();
			var connectionStrings = new List<object>();
			var location = string.Empty;
			var portalLink = PortalUrl;
			var resourceGroup = string.Empty;

			// Account keys come from ARM (management plane); the connection string is the fallback.
			try
			{
				// GetAccountAsync returns null when the subscription lacks credentials. The lists
				// then stay empty and the connection-string fallbacks below apply.
				var account = await GetAccountAsync(ctx, cancellationToken);
				resourceGroup = ResourceGroupOf(account);
				if (account != null)
				{
					location = TryGet(() => account.Data.Location.ToString()) ?? string.Empty;
					portalLink = BuildPortalLink(account) ?? PortalUrl;

					var keyList = await account.GetKeysAsync(cancellationToken);
					// The Kind strings match the selections TryMapKeyKind accepts after
					// lower-casing. In this list only the read-write keys are marked as
					// regenerable.
					keys.Add(new { Index = 0, Name = "Primary Read-Write", Value = Mask(keyList.Value.PrimaryMasterKey), Kind = "primary", CanRegenerate = true });
					keys.Add(new { Index = 1, Name = "Secondary Read-Write", Value = Mask(keyList.Value.SecondaryMasterKey), Kind = "secondary", CanRegenerate = true });
					keys.Add(new { Index = 2, Name = "Primary Read-Only", Value = Mask(keyList.Value.PrimaryReadonlyMasterKey), Kind = "primaryReadonly", CanRegenerate = false });
					keys.Add(new { Index = 3, Name = "Secondary Read-Only", Value = Mask(keyList.Value.SecondaryReadonlyMasterKey), Kind = "secondaryReadonly", CanRegenerate = false });

					var connectionStringIndex = 0;
					// Connection strings are numbered in the order ARM returns them.
					await foreach (var connectionString in account.GetConnectionStringsAsync(cancellationToken))
					{
						connectionStrings.Add(new { Index = connectionStringIndex++, connectionString.Description, Value = Mask(connectionString.ConnectionString) });
					}
				}
			}
			catch (Exception ex)
			{
				// Entries added before the failure are kept. The fallbacks below fill only a list
				// that stayed empty.
				_logger.LogWarning(ex, "Unable to read Cosmos DB keys via ARM for account '{Account}' — falling back to the connection string", ctx.AccountName);
			}

			if (keys.Count == 0)
			{
				// Without ARM only the key parsed from the configured connection string is known.
				// It is marked non-regenerable because regeneration itself needs ARM.
				keys.Add(new { Index = 0, Name = "Account Key", Value = Mask(ctx.Key), Kind = "primary", CanRegenerate = false });
			}

			if (connectionStrings.Count == 0)
			{
				connectionStrings.Add(new { Index = 0, Description = "Connection string", Value = Mask(ctx.ConnectionString) });
			}

			// The ARM location is preferred. The data-plane read is tried only when ARM gave
			// nothing.
			if (string.IsNullOrEmpty(location))
			{
				location = await ReadAccountLocationAsync(ctx);
			}

			// Reuses the resource group from the ARM account when available. Otherwise it searches
			// all monitored subscriptions.
			if (string.IsNullOrEmpty(resourceGroup))
			{
				resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
			}

			return new
			{
				DatabaseName = ctx.DatabaseName,
				AccountName = ctx.AccountName,
				ResourceGroup = resourceGroup,
				Subscription = ctx.SubscriptionDisplayName,
				SubscriptionDisplayName = ctx.SubscriptionDisplayName,
				TenantId = ctx.TenantId,
				SubscriptionId = ctx.SubscriptionId,
				Location = location,
				PortalLink = portalLink,
				Endpoint = ctx.Endpoint,
				Keys = keys,
				ConnectionStrings = connectionStrings
			};
		}

		/// <summary>Portal link to the account's overview blade.</summary>
		private static string? BuildPortalLink(CosmosDBAccountResource account) =>
			TryGet(() => $"{PortalUrl}#@/resource{account.Id}/overview");

		/// <summary>
		/// Builds the saved-query page. Only configured queries that are visible and have a display
		/// name are listed, and the container list is empty when it cannot be read.
		/// </summary>
		public async Task<object> GetQueryViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);

			// A configuration without a Queries list yields an empty list, so HasQueries becomes
			// false.
			var queries = (config?.Queries ?? new List<CosmosDBQuery>())
				.Where(q => q.Visible && !string.IsNullOrWhiteSpace(q.DisplayName))
				.Select(q => new { DisplayName = q.DisplayName, ContainerName = q.ContainerName ?? string.Empty, Description = q.Description ?? string.Empty })
				.ToList();

			var containers = new List<object>();
			try
			{
				var client = GetClient(ctx);
				containers = await ReadContainersAsync(client, ctx.DatabaseName, cancellationToken);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to load Cosmos DB containers for the query view '{Database}'", ctx.DatabaseName);
			}

			return new
			{
				DatabaseName = ctx.DatabaseName,
				AccountName = ctx.AccountName,
				ResourceGroup = resourceGroup,
				Subscription = ctx.SubscriptionDisplayName,
				SubscriptionDisplayName = ctx.SubscriptionDisplayName,
				TenantId = ctx.TenantId,
				SubscriptionId = ctx.SubscriptionId,
				Location = await ReadAccountLocationAsync(ctx),
				PortalLink = PortalUrl,
				Endpoint = ctx.Endpoint,
				Kind = "Sql",
				CanExecuteQueries = true,
				Containers = containers,
				Queries = queries,
				HasQueries = queries.Count > 0
			};
		}

		/// <summary>
		/// Runs a saved query by name. The caller never supplies query text: the text and the
		/// container always come from the matching configured entry.
		/// </summary>
		public async Task<CosmosDBQueryResult> ExecuteSavedQueryAsync(string resourceName, string applicationName, string queryName, string? containerName = null, CancellationToken cancellationToken = default)
		{
			// Resolved before the empty-name check, so a missing configuration throws even when no
			// query is selected.
			var ctx = ResolveContext(resourceName, applicationName, false);

			if (string.IsNullOrWhiteSpace(queryName))
			{
				return CosmosDBQueryResult.Failed("No query selected.");
			}

			// Only queries the administrator pre-configured are allowed — the caller supplies just a name.
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			// A supplied container narrows the match — the same name can exist on several containers.
			var query = config?.Queries?.FirstOrDefault(q => q.Visible
				&& string.Equals(q.DisplayName?.Trim(), queryName.Trim(), StringComparison.OrdinalIgnoreCase)
				&& (string.IsNullOrWhiteSpace(containerName) || string.Equals(q.ContainerName?.Trim(), containerName.Trim(), StringComparison.OrdinalIgnoreCase)));

			// Also reached when the name matches only a hidden query, or when the supplied
			// container differs from the one configured for that name.
			if (query == null)
			{
				return CosmosDBQueryResult.Failed($"'{queryName}' is not an available query. Only queries configured by your administrator can be run.");
			}

			if (string.IsNullOrWhiteSpace(query.ContainerName))
			{
				return CosmosDBQueryResult.Failed($"The query '{query.DisplayName}' has no container configured. Ask your administrator to set its container.");
			}

			// Passes the breadcrumb through again, so ExecuteQueryAsync resolves the context a
			// second time.
			return await ExecuteQueryAsync(resourceName, applicationName, query.ContainerName, query.Query, cancellationToken);
		}

		/// <summary>
		/// Runs query text against one container and shapes the result as a table plus indented
		/// JSON, capped at MaxQueryRows. Errors become a failed result carrying a short message
		/// instead of an exception.
		/// </summary>
		private async Task<CosmosDBQueryResult> ExecuteQueryAsync(string resourceName, string applicationName, string containerName, string queryText, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			// A null query text becomes empty and is rejected by the next check.
			var query = (queryText ?? string.Empty).Trim();

			if (string.IsNullOrWhiteSpace(query))
			{
				return CosmosDBQueryResult.Failed("Enter a query to run.");
			}

			// Read-only view: only SELECT statements are allowed — no writes or DDL.
			if (!query.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
			{
				// The check looks only at the leading keyword after trimming, so lower-case
				// "select" passes too.
				return CosmosDBQueryResult.Failed("Only read-only SELECT queries are allowed.");
			}

			if (string.IsNullOrWhiteSpace(containerName))
			{
				return CosmosDBQueryResult.Failed("Select a container to query.");
			}

			try
			{
				var client = GetClient(ctx);
				// Getting a container handle makes no request. A missing container only surfaces
				// when the iterator reads and throws.
				var container = client.GetContainer(ctx.DatabaseName, containerName);

				// Build the table from the rows actually returned (rows can have differing fields) and
				// keep the full documents for the JSON view — both capped at the row limit.
				var records = new List<Dictionary<string, string>>();
				// Columns appear in order of first appearance across rows. For example, rows {a,
				// b} then {b, c} give columns a, b, c, and the first row gets an empty cell for c.
				var columns = new List<string>();
				var seenColumns = new HashSet<string>(StringComparer.Ordinal);
				var rawDocuments = new JArray();

				// MaxItemCount limits each page to 100, so in most cases a single round trip fills
				// the cap.
				var options = new QueryRequestOptions { MaxItemCount = MaxQueryRows };
				using var iterator = container.GetItemQueryIterator<JObject>(new QueryDefinition(query), requestOptions: options);
				// The outer condition stops further pages once the cap is reached. The break below
				// stops partway through a page.
				while (iterator.HasMoreResults && records.Count < MaxQueryRows)
				{
					foreach (var document in await iterator.ReadNextAsync(cancellationToken))
					{
						var values = new Dictionary<string, string>(StringComparer.Ordinal);
						foreach (var property in document.Properties())
						{
							if (seenColumns.Add(property.Name))
							{
								columns.Add(property.Name);
							}

							// FormatJsonValue shows strings without quotes and nested objects or
							// arrays as compact JSON.
							values[property.Name] = FormatJsonValue(property.Value);
						}

						records.Add(values);
						rawDocuments.Add(document);
						if (records.Count >= MaxQueryRows)
						{
							break;
						}
					}
				}

				// Every row is projected onto the full column list, so all rows have the same
				// length.
				var rows = records.Select(record => columns.Select(c => record.TryGetValue(c, out var v) ? v : string.Empty).ToList()).ToList();
				var jsonBody = ((JToken)rawDocuments).ToString(Formatting.Indented);
				// The wording depends on the count alone: exactly 100 rows gives "Showing the
				// first 100 row(s)."
				var message = records.Count >= MaxQueryRows ? $"Showing the first {MaxQueryRows} row(s)." : $"Returned {rows.Count} row(s).";
				return CosmosDBQueryResult.Ok(columns, rows, jsonBody, message);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error running Cosmos DB query on container '{Container}' in database '{Database}'", containerName, ctx.DatabaseName);
				// BuildFriendlyErrorMessage pulls the first service error line out of the response
				// body when one is present.
				return CosmosDBQueryResult.Failed(BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// Builds one page of the container details view. Container properties and throughput are
		/// read, up to ContainerDocumentScanCap documents are scanned, and the requested page is
		/// sliced from that set in memory.
		/// </summary>
		public async Task<object> GetContainerDetailsViewModelAsync(string resourceName, string applicationName, int page = 1, CancellationToken cancellationToken = default)
		{
			// With isContainer true, resourceName is the container and the database is the
			// breadcrumb's third segment.
			var ctx = ResolveContext(resourceName, applicationName, true);
			var containerName = ctx.ContainerName ?? string.Empty;
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);

			try
			{
				var client = GetClient(ctx);
				var container = client.GetContainer(ctx.DatabaseName, containerName);
				// Throws when the container does not exist. The catch below then returns a reduced
				// payload with the error.
				var properties = (await container.ReadContainerAsync(cancellationToken: cancellationToken)).Resource;
				var (manual, auto) = await ReadThroughputAsync(() => container.ReadThroughputAsync(null, cancellationToken));
				var partitionKeyPaths = ContainerPartitionKeyPaths(properties);

				// The full scan of up to 500 documents runs on every request, whatever page is
				// asked for.
				var (partitionKeyLabel, documents, docMessage, docError) = await ReadContainerDocumentsAsync(client, ctx.DatabaseName, containerName, partitionKeyPaths, ContainerDocumentScanCap, cancellationToken);
				var totalDocuments = documents.Count;
				// Pages below 1 are treated as page 1. A page beyond the end is not clamped and
				// simply yields an empty list.
				if (page < 1)
				{
					page = 1;
				}

				// Page 3 skips 50 and takes the next 25 documents. With 37 documents in total,
				// page 2 holds 12 of them.
				var pageDocuments = documents.Skip((page - 1) * ContainerDocumentPageSize).Take(ContainerDocumentPageSize).ToList();
				// Only replace the message with the "first N" cap notice; otherwise the "N item(s)" summary is the message.
				var docMessageAdjusted = totalDocuments == 0
					? "No documents found in this container."
					: (totalDocuments >= ContainerDocumentScanCap ? $"Showing the first {ContainerDocumentScanCap} item(s)." : $"{totalDocuments} item(s).");

				// The message is chosen from the total count: 0 gives the empty notice, 37 gives
				// "37 item(s).", and 500 or more gives the cap notice. A failed document read
				// leaves the count at 0 and sets DocumentError.
				return new
				{
					ContainerName = containerName,
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					SubscriptionDisplayName = ctx.SubscriptionDisplayName,
					TenantId = ctx.TenantId,
					SubscriptionId = ctx.SubscriptionId,
					Location = await ReadAccountLocationAsync(ctx),
					PortalLink = PortalUrl,
					Endpoint = ctx.Endpoint,
					PartitionKeyPath = partitionKeyPaths.Count > 0 ? string.Join(", ", partitionKeyPaths) : null,
					DefaultTimeToLive = properties.DefaultTimeToLive,
					ManualThroughput = manual,
					AutoscaleMaxThroughput = auto,
					PartitionKeyLabel = partitionKeyLabel,
					Documents = pageDocuments,
					HasDocuments = pageDocuments.Count > 0,
					DocumentMessage = docMessageAdjusted,
					DocumentError = docError,
					DocumentScanCapped = totalDocuments >= ContainerDocumentScanCap,
					DocumentScanCap = ContainerDocumentScanCap,
					DocumentPagination = BuildDocumentPagination(totalDocuments, page, ContainerDocumentPageSize, pageDocuments.Count)
				};
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to load Cosmos DB container details for '{Container}'", containerName);
				// This reduced payload carries only the identifying fields and the error, not the
				// location, the endpoint or the document fields.
				return new
				{
					ContainerName = containerName,
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					Error = ex.Message
				};
			}
		}

		/// <summary>
		/// Builds the post-document form. The container read supplies the partition key paths the
		/// user must include in the document.
		/// </summary>
		public async Task<object> GetContainerPostViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, true);
			var containerName = ctx.ContainerName ?? string.Empty;
			var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);

			try
			{
				var client = GetClient(ctx);
				var container = client.GetContainer(ctx.DatabaseName, containerName);
				var properties = (await container.ReadContainerAsync(cancellationToken: cancellationToken)).Resource;
				var partitionKeyPaths = ContainerPartitionKeyPaths(properties);

				return new
				{
					ContainerName = containerName,
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					SubscriptionDisplayName = ctx.SubscriptionDisplayName,
					TenantId = ctx.TenantId,
					SubscriptionId = ctx.SubscriptionId,
					Location = await ReadAccountLocationAsync(ctx),
					PortalLink = PortalUrl,
					Endpoint = ctx.Endpoint,
					PartitionKeyPath = partitionKeyPaths.Count > 0 ? string.Join(", ", partitionKeyPaths) : null,
					CanPostDocument = !string.IsNullOrEmpty(ctx.Endpoint)
				};
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to load Cosmos DB container post view for '{Container}'", containerName);
				return new
				{
					ContainerName = containerName,
					DatabaseName = ctx.DatabaseName,
					AccountName = ctx.AccountName,
					ResourceGroup = resourceGroup,
					Subscription = ctx.SubscriptionDisplayName,
					CanPostDocument = false,
					Error = ex.Message
				};
			}
		}
        /// <summary>
        /// The details and edit views of a monitoring script share one model builder.
        /// </summary>
        public Task<object> GetScriptDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) => BuildScriptViewModelAsync(resourceName, applicationName, cancellationToken);

        public Task<object> GetScriptEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) => BuildScriptViewModelAsync(resourceName, applicationName, cancellationToken);
        /// <summary>
        /// Looks up the monitoring script whose display name equals resourceName in the
        /// configuration from the breadcrumb. The returned model uses the script's own database and
        /// container, not the breadcrumb's database segment.
        /// </summary>
        private async Task<object> BuildScriptViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken)
        {
            var ctx = ResolveContext(resourceName, applicationName, true);
            var resourceGroup = await ResolveResourceGroupAsync(ctx, cancellationToken);
            // A script removed from the settings since the page was linked gives the HasScript
            // false payload below instead of an exception.
            var script = FindScript(ctx, resourceName);

            if (script == null)
            {
                return new
                {
                    ScriptName = resourceName,
                    DatabaseName = ctx.DatabaseName,
                    AccountName = ctx.AccountName,
                    ResourceGroup = resourceGroup,
                    Subscription = ctx.SubscriptionDisplayName,
                    SubscriptionDisplayName = ctx.SubscriptionDisplayName,
                    TenantId = ctx.TenantId,
                    SubscriptionId = ctx.SubscriptionId,
                    PortalLink = PortalUrl,
                    Endpoint = ctx.Endpoint,
                    HasScript = false,
                    Error = $"The monitoring script '{resourceName}' is no longer configured."
                };
            }

            // The stored evaluation is normalized to a key of EvaluationNames. First then expects
            // that key to be present to pick its display name.
            var evaluation = CosmosDBMonitoringScript.NormalizeEvaluation(script.Evaluation);

            return new
            {
                ScriptName = script.DisplayName,
                DatabaseName = script.DatabaseName,
                ContainerName = script.ContainerName,
                AccountName = ctx.AccountName,
                ResourceGroup = resourceGroup,
                Subscription = ctx.SubscriptionDisplayName,
                SubscriptionDisplayName = ctx.SubscriptionDisplayName,
                TenantId = ctx.TenantId,
                SubscriptionId = ctx.SubscriptionId,
                PortalLink = PortalUrl,
                Endpoint = ctx.Endpoint,
                HasScript = true,
                Evaluation = CosmosDBMonitoringScript.EvaluationNames.First(e => e.Key == evaluation).Value,
                EvaluationOptions = CosmosDBMonitoringScript.EvaluationNames.Select(e => new { e.Key, e.Value, Selected = e.Key == evaluation }).ToList(),
                IsThresholdEvaluation = evaluation == "Thresholds",
                WarningThreshold = script.WarningThreshold?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                ErrorThreshold = script.ErrorThreshold?.ToString(CultureInfo.InvariantCulture) ?? string.Empty
            };
        }

        /// <summary>
        /// Matches on the display name, trimmed and case-insensitive. When several scripts share a
        /// name, the first one wins.
        /// </summary>
        private CosmosDBMonitoringScript? FindScript(CosmosDBActionService.CosmosContext ctx, string scriptName)
        {
            var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
            return config?.MonitoringScripts?.FirstOrDefault(s => string.Equals(s.DisplayName?.Trim(), scriptName?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Saves the Edit form for an existing monitoring script (TC-23220). Only the Container, the
        /// threshold values and the Evaluation type are changeable — the Script name and database are fixed.
        /// </summary>
        public async Task<CosmosDBActionResult> SaveScriptAsync(string resourceName, string applicationName, string containerName, string evaluation, string? warningThreshold, string? errorThreshold, CancellationToken cancellationToken = default)
        {
            // Resolves the context before the lookup, so a missing configuration throws instead of
            // returning a failed result.
            var ctx = ResolveContext(resourceName, applicationName, true);
            // This is the object later handed to SaveAsync. The script edited below is reached
            // through CurrentValue as well.
            var settings = _settings.CurrentValue;
            var script = FindScript(ctx, resourceName);
            if (script == null)
            {
                return CosmosDBActionResult.Failed("Script not found", $"The monitoring script '{resourceName}' was not found in the settings.");
            }

            // The database is never taken from the form. Only the script's stored database name is
            // used, for the container check.
            var database = (script.DatabaseName ?? string.Empty).Trim();
            var container = (containerName ?? string.Empty).Trim();
            if (container.Length == 0)
            {
                return CosmosDBActionResult.Failed("Container required", "The Container is required.");
            }

            // Match the Evaluation case-insensitively.
            if (!CosmosDBMonitoringScript.EvaluationNames.Any(e => string.Equals(e.Key, evaluation?.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                // Evaluation matching trims and ignores case, so " health " passes if
                // EvaluationNames has a Health key.
                return CosmosDBActionResult.Failed("Invalid evaluation", "The Evaluation must be Thresholds, Health or Return code.");
            }

            // Empty input means no threshold. "12" parses to 12, while "-5" and "1.5" are
            // rejected.
            if (!TryParseThreshold(warningThreshold, out var warning))
            {
                return CosmosDBActionResult.Failed("Invalid threshold", "The Warning Threshold must be a whole number of 0 or more, or empty.");
            }

            if (!TryParseThreshold(errorThreshold, out var error))
            {
                return CosmosDBActionResult.Failed("Invalid threshold", "The Error Threshold must be a whole number of 0 or more, or empty.");
            }

            // Thresholds mode only has any effect through its values, so both can't be left out.
            var normalizedEvaluation = CosmosDBMonitoringScript.NormalizeEvaluation(evaluation);
            // Example: Thresholds with both values empty fails, while Health with both empty
            // passes because thresholds are unused there.
            if (normalizedEvaluation == "Thresholds" && warning == null && error == null)
            {
                return CosmosDBActionResult.Failed("Threshold required", "The script is evaluated against thresholds, so a Warning Threshold or an Error Threshold is required.");
            }

            // A warning of 80 with an error of 50 is rejected. Equal values are allowed.
            if (warning != null && error != null && warning.Value > error.Value)
            {
                return CosmosDBActionResult.Failed("Invalid thresholds", $"The Warning Threshold ({warning!.Value}) cannot be greater than the Error Threshold ({error.Value}).");
            }

            // Only re-checked when the Container actually changed — it's already known-good otherwise.
            if (!string.Equals(container, script.ContainerName?.Trim(), StringComparison.Ordinal))
            {
                // The check compares the trimmed new name ordinally, so a change in case alone
                // also triggers a re-read.
                try
                {
                    // Only existence matters here. The read result is discarded.
                    await GetClient(ctx).GetContainer(database, container).ReadContainerAsync(cancellationToken: cancellationToken);
                }
                catch (CosmosException cex) when (cex.StatusCode == HttpStatusCode.NotFound)
                {
                    // Only a 404 blocks the save. Cosmos names are case-sensitive, so "Orders" and
                    // "orders" are different containers.
                    return CosmosDBActionResult.Failed("Container not found", $"The container '{container}' does not exist in database '{database}'. Names are case-sensitive.");
                }
                catch (Exception ex)
                {
                    // Other failures, such as network or auth errors, are logged and the save goes
                    // ahead without confirming the container.
                    _logger.LogWarning(ex, "Unable to verify container '{Container}' in database '{Database}' for Cosmos monitoring script '{Script}' — saving without the check.", container, database, script.DisplayName);
                }
            }

            // The script is changed only after every validation has passed, so a rejected request
            // leaves the in-memory settings untouched.
            script.ContainerName = container;
            script.Evaluation = normalizedEvaluation;
            script.WarningThreshold = warning;
            script.ErrorThreshold = error;

            try
            {
                await _saveProtectedSettingsService.SaveAsync(settings);
                return CosmosDBActionResult.Succeeded($"Saved the monitoring script '{script.DisplayName}'.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving the Cosmos DB monitoring script '{Script}' (config '{Config}')", script.DisplayName, ctx.ConfigName);
                // Only the first line of the exception message is shown to the user. The full
                // exception goes to the log.
                return CosmosDBActionResult.Failed("Save failed", FirstLine(ex.Message));
            }
        }

        /// <summary>
        /// Returns true for empty input with a null threshold, true with the value for a whole
        /// number of 0 or more, and false otherwise.
        /// </summary>
        private static bool TryParseThreshold(string? text, out int? threshold)
        {
            threshold = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            // The assignment inside the expression runs only after parsing and the non-negative
            // check succeed, and comparing an assigned int to null is always true. So this line
            // stores the value and returns true in one step, leaving threshold null on failure.
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) && value >= 0 && (threshold = value) != null;
        }

        /// <summary>
        /// Replaces the configuration's description and persists the settings. A null description
        /// is stored as an empty string.
        /// </summary>
        public async Task<CosmosDBActionResult> SaveDescriptionAsync(string resourceName, string applicationName, string? description, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);
			var settings = _settings.CurrentValue;
			// Same lookup ResolveContext just performed. A null here can only come from a settings
			// change between the two reads.
			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);

			if (config == null)
			{
				return CosmosDBActionResult.Failed("Configuration not found", $"Cosmos DB configuration '{ctx.ConfigName}' was not found in the settings.");
			}

			config.Description = description ?? string.Empty;

			try
			{
				await _saveProtectedSettingsService.SaveAsync(settings);
				return CosmosDBActionResult.Succeeded($"Saved the description for configuration '{ctx.ConfigName}'.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error saving the description for Cosmos DB configuration '{Config}'", ctx.ConfigName);
				return CosmosDBActionResult.Failed("Save failed", FirstLine(ex.Message));
			}
		}

		/// <summary>
		/// Creates a Cosmos DB item in the container selected via the "Post" action. The document is sent as
		/// the raw JSON body; an "id" (and any partition key field) must be included by the caller. If the
		/// document lacks an "id" a unique one is generated.
		/// </summary>
		public async Task<CosmosDBActionResult> PostDocumentAsync(string resourceName, string applicationName, string? documentJson, CancellationToken cancellationToken = default)
		{
			// The container comes from the breadcrumb: resourceName is the container and the third
			// segment is the database.
			var ctx = ResolveContext(resourceName, applicationName, true);
			var containerName = ctx.ContainerName ?? string.Empty;

			if (string.IsNullOrWhiteSpace(documentJson))
			{
				return CosmosDBActionResult.Failed("No document supplied", "Provide a JSON document to post to the container.");
			}

			JObject document;
			try
			{
				// JObject.Parse accepts only a JSON object, so an array or a bare value is
				// reported as invalid JSON as well.
				document = JObject.Parse(documentJson);
			}
			catch (Exception ex)
			{
				return CosmosDBActionResult.Failed("Invalid JSON", "The document is not valid JSON: " + FirstLine(ex.Message));
			}

			// Cosmos requires an "id" on every item; generate one when missing/empty.
			if (document["id"] == null || string.IsNullOrWhiteSpace(document["id"]!.ToString()))
			{
				// A missing id, a null token or a whitespace-only value all get a fresh GUID
				// string. An existing id is kept as given.
				document["id"] = Guid.NewGuid().ToString();
			}

			try
			{
				// No partition key is passed to CreateItemAsync, so the SDK takes the routing
				// value from the document's partition key field.
				var client = GetClient(ctx);
				var container = client.GetContainer(ctx.DatabaseName, containerName);
				// The container defines the partition key; the one in the document is used to route the item.
				await container.CreateItemAsync(document, cancellationToken: cancellationToken);

				// The success message quotes the id actually used, including a generated one.
				return CosmosDBActionResult.Succeeded($"Document '{document["id"]}' was posted to container '{containerName}'.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error posting document to Cosmos container '{Container}' in database '{Database}'", containerName, ctx.DatabaseName);
				return CosmosDBActionResult.Failed($"Error posting document to container '{containerName}'", BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// Creates a container. Input, the RU/s step rules, the configuration flag and the
		/// administrator bounds are all checked before any service call, then the account budget is
		/// checked, and only then is the container created.
		/// </summary>
		public async Task<CosmosDBActionResult> CreateContainerAsync(string resourceName, string applicationName, string containerName, string? partitionKeyPath, int? throughput, int? autoscaleMaxThroughput, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);

			if (string.IsNullOrWhiteSpace(containerName))
			{
				return CosmosDBActionResult.Failed("Container name is required", "Enter a name for the new container.");
			}

			if (string.IsNullOrWhiteSpace(partitionKeyPath))
			{
				return CosmosDBActionResult.Failed("Partition key is required", "Enter a partition key path, for example /id.");
			}

			// At least one mode must be given. When both are given, the autoscale maximum wins for
			// creation and for the budget check.
			if (throughput == null && autoscaleMaxThroughput == null)
			{
				return CosmosDBActionResult.Failed("No throughput value supplied", "Provide either a manual RU/s value or an autoscale maximum.");
			}

			// Cosmos only accepts empty or a multiple of 100 RU/s (minimum 400 for manual, 1000 for autoscale max).
			if (CheckRuStep(throughput, autoscaleMaxThroughput) is { } stepError)
			{
				return CosmosDBActionResult.Failed("Invalid throughput", stepError);
			}

			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			// A null configuration and a disabled flag are rejected alike.
			if (config?.EnableContainerCreation != true)
			{
				return CosmosDBActionResult.Failed("Container creation is not allowed", "Creating containers is not allowed for this database. Ask your administrator to enable it.");
			}

			// Enforce the administrator-defined RU/s floor/ceiling. See CheckAdminRuLimit.
			if (CheckAdminRuLimit(config, throughput, autoscaleMaxThroughput) is { } adminError)
			{
				return CosmosDBActionResult.Failed("Throughput not allowed", adminError);
			}

			// A missing leading slash is added, so "id" becomes "/id". Surrounding spaces are
			// trimmed first.
			var partitionKey = partitionKeyPath.Trim();
			if (!partitionKey.StartsWith('/'))
			{
				partitionKey = "/" + partitionKey;
			}

			// Validate explicitly up front — like CheckRuStep — rather than letting the Cosmos SDK throw
			// for a malformed path.
			if (ValidatePartitionKeyPath(partitionKey) is { } pathError)
			{
				return CosmosDBActionResult.Failed("Invalid partition key", pathError);
			}

			try
			{
				var client = GetClient(ctx);
				var database = client.GetDatabase(ctx.DatabaseName);

				// Pre-check the account's throughput budget so an over-budget request gets a clear
				// "not enough throughput" message instead of an opaque service error.
				var requested = autoscaleMaxThroughput ?? throughput!.Value;
				// With autoscale, the maximum is the amount counted against the budget. For
				// example, an autoscale maximum of 4000 needs 4000 RU/s of headroom.
				if (await CheckAccountBudgetAsync(ctx, client, requested, cancellationToken) is { } budgetError)
				{
					return CosmosDBActionResult.Failed("Not enough throughput available", budgetError);
				}

				var properties = new ContainerProperties(containerName.Trim(), partitionKey);
				var throughputProperties = autoscaleMaxThroughput != null
					? ThroughputProperties.CreateAutoscaleThroughput(autoscaleMaxThroughput.Value)
					: ThroughputProperties.CreateManualThroughput(throughput!.Value);

				// Creating a container whose name already exists throws here and is reported
				// through BuildFriendlyErrorMessage.
				await database.CreateContainerAsync(properties, throughputProperties, cancellationToken: cancellationToken);

				var throughputLabel = autoscaleMaxThroughput != null ? $"autoscale max {autoscaleMaxThroughput} RU/s" : $"{throughput} RU/s";
				return CosmosDBActionResult.Succeeded($"Container '{containerName}' was created in database '{ctx.DatabaseName}' ({throughputLabel}).");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error creating Cosmos container '{Container}' in database '{Database}'", containerName, ctx.DatabaseName);
				return CosmosDBActionResult.Failed($"Error creating container '{containerName}'", BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// Deletes a container named in the request, not in the breadcrumb. That is why the context
		/// is resolved as a database and containerName is a separate parameter.
		/// </summary>
		public async Task<CosmosDBActionResult> DeleteContainerAsync(string resourceName, string applicationName, string? containerName, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);

			if (string.IsNullOrWhiteSpace(containerName))
			{
				return CosmosDBActionResult.Failed("Container name is required", "No container was specified to delete.");
			}

			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			// Deletion needs the configuration's explicit opt-in. A missing configuration is
			// treated as not allowed.
			if (config?.EnableContainerDeletion != true)
			{
				return CosmosDBActionResult.Failed("Container deletion is not allowed", "Deleting containers is not allowed for this database. Ask your administrator to enable it.");
			}

			try
			{
				var client = GetClient(ctx);
				var container = client.GetContainer(ctx.DatabaseName, containerName);
				// Deletion has no confirmation step here. Once this call succeeds the container
				// and its items are removed by the service.
				await container.DeleteContainerAsync(cancellationToken: cancellationToken);

				return CosmosDBActionResult.Succeeded($"Container '{containerName}' was deleted from database '{ctx.DatabaseName}'.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error deleting Cosmos container '{Container}' in database '{Database}'", containerName, ctx.DatabaseName);
				return CosmosDBActionResult.Failed($"Error deleting container '{containerName}'", BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// Starts regeneration of one of the four account keys through ARM. The user's selection is
		/// validated against the fixed list before any call.
		/// </summary>
		public async Task<CosmosDBActionResult> RegenerateKeyAsync(string resourceName, string applicationName, string keyKind, CancellationToken cancellationToken = default)
		{
			var ctx = ResolveContext(resourceName, applicationName, false);

			// Cosmos offers four keys; the selection is mapped to the ARM key kind.
			if (!TryMapKeyKind(keyKind, out var mappedKind, out var friendly))
			{
				// Selections are compared after trimming and lower-casing, so "PrimaryReadonly" is
				// accepted.
				return CosmosDBActionResult.Failed("Invalid key kind", $"'{keyKind}' is not one of primary, secondary, primaryReadonly, secondaryReadonly.");
			}

			try
			{
				var account = await GetAccountAsync(ctx, cancellationToken);
				// A null account means the subscription lacks ARM credentials or the account was
				// not found in it.
				if (account == null)
				{
					return CosmosDBActionResult.Failed("Azure credentials required", "Regenerating a key needs the subscription's Azure service-principal credentials, which could not resolve this Cosmos account.");
				}

				// WaitUntil.Started returns once the operation is accepted, not once the new key
				// is active. That is why the success message says the regeneration was started.
				await account.RegenerateKeyAsync(WaitUntil.Started, new CosmosDBAccountRegenerateKeyContent(mappedKind), cancellationToken);
				return CosmosDBActionResult.Succeeded($"Started regenerating the {friendly} key for account '{ctx.AccountName}'. The new key becomes active within a moment.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error regenerating key '{KeyKind}' for Cosmos account '{Account}'", keyKind, ctx.AccountName);
				return CosmosDBActionResult.Failed($"Error regenerating the {friendly} key for account '{ctx.AccountName}'", BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// Rewrites a database or container's throughput through the Azure management plane, then reads it
		/// back to confirm.
		/// <paramref name="autoscaleMaxThroughput"/> set means autoscale; otherwise <paramref name="throughput"/>
		/// is set as manual RU/s.
		/// </summary>
		public async Task<CosmosDBActionResult> SaveThroughputAsync(string resourceName, string applicationName, string? containerName, int? throughput, int? autoscaleMaxThroughput, CancellationToken cancellationToken = default)
		{
			// Resolved as a database context. The target container, if any, comes from the
			// containerName parameter.
			var ctx = ResolveContext(resourceName, applicationName, false);

			// Mirrors CreateContainerAsync: a value is required, the step rules are checked, then
			// the configuration flag, then the administrator bounds.
			if (throughput == null && autoscaleMaxThroughput == null)
			{
				return CosmosDBActionResult.Failed("No throughput value supplied", "Provide either a manual RU/s value or an autoscale maximum.");
			}

			// Cosmos only accepts empty or a multiple of 100 RU/s (floor 400 manual / 1000 autoscale).
			if (CheckRuStep(throughput, autoscaleMaxThroughput) is { } stepError)
			{
				return CosmosDBActionResult.Failed("Invalid throughput", stepError);
			}

			var config = FindConfig(ctx.SubscriptionDisplayName, ctx.ConfigName);
			// Throughput changes need the configuration's explicit opt-in. A missing configuration
			// is rejected.
			if (config?.EnableThroughputUpdate != true)
			{
				return CosmosDBActionResult.Failed("Throughput updates are not allowed", "Updating throughput is not allowed for this database. Ask your administrator to enable it.");
			}

			// Same administrator RU/s floor/ceiling the Create Container form enforces.
			if (CheckAdminRuLimit(config, throughput, autoscaleMaxThroughput) is { } adminError)
			{
				return CosmosDBActionResult.Failed("Throughput not allowed", adminError);
			}

			// A blank containerName targets the database's shared throughput instead of a
			// container.
			var targetingContainer = !string.IsNullOrWhiteSpace(containerName);
			var targetName = targetingContainer ? $"container '{containerName}'" : $"database '{ctx.DatabaseName}'";
			var throughputLabel = autoscaleMaxThroughput != null ? $"autoscale max {autoscaleMaxThroughput} RU/s" : $"{throughput} RU/s";

			try
			{
				// Autoscale is sent as AutoscaleSettings with its maximum. Otherwise the manual
				// value goes into Throughput.
				var resource = autoscaleMaxThroughput != null
					? new ThroughputSettingsResourceInfo { AutoscaleSettings = new AutoscaleSettingsResourceInfo(autoscaleMaxThroughput.Value) }
					: new ThroughputSettingsResourceInfo { Throughput = throughput };

				var account = await GetAccountAsync(ctx, cancellationToken);
				if (account == null)
				{
					// No ARM credentials for this account.
					return CosmosDBActionResult.Failed("Azure credentials required", "Changing throughput needs the subscription's Azure service-principal credentials, which could not resolve this Cosmos account. Configure TenantId / ClientId / ClientSecret / SubscriptionId on the monitoring subscription.");
				}

				// The update payload carries the account's location.
				var data = new ThroughputSettingsUpdateData(account.Data.Location, resource);
				int? confirmedAutoscale;

				if (targetingContainer)
				{
					// These lookups throw when the database or container does not exist. The catch
					// below reports it.
					var db = (await account.GetCosmosDBSqlDatabaseAsync(ctx.DatabaseName, cancellationToken)).Value;
					var container = (await db.GetCosmosDBSqlContainerAsync(containerName!, cancellationToken)).Value;
					// WaitUntil.Completed waits for the update to finish before the value is read
					// back.
					var setting = (await container.GetCosmosDBSqlContainerThroughputSetting().CreateOrUpdateAsync(WaitUntil.Completed, data, cancellationToken)).Value;
					// Read it back to confirm the value actually changed.
					confirmedAutoscale = TryGet(() => setting.Get(cancellationToken).Value.Data.Resource?.AutoscaleSettings?.MaxThroughput);
				}
				else
				{
					var db = (await account.GetCosmosDBSqlDatabaseAsync(ctx.DatabaseName, cancellationToken)).Value;
					var setting = (await db.GetCosmosDBSqlDatabaseThroughputSetting().CreateOrUpdateAsync(WaitUntil.Completed, data, cancellationToken)).Value;
					confirmedAutoscale = TryGet(() => setting.Get(cancellationToken).Value.Data.Resource?.AutoscaleSettings?.MaxThroughput);
				}

				// Worked cases: requesting autoscale 4000 and reading back 4000 counts as applied.
				// A manual request counts as applied when no autoscale maximum is read back, so
				// the manual value itself is not compared, and a failed read-back counts only for
				// manual.
				var applied = autoscaleMaxThroughput != null ? confirmedAutoscale == autoscaleMaxThroughput : confirmedAutoscale == null;
				if (!applied)
				{
					return CosmosDBActionResult.Failed("Throughput was not applied", $"Azure did not confirm the throughput change for {targetName}.");
				}

				return CosmosDBActionResult.Succeeded($"Saved throughput for {targetName} ({throughputLabel}).");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error saving throughput for {Target} ({Database})", targetName, ctx.DatabaseName);
				return CosmosDBActionResult.Failed($"Error saving throughput for {targetName}", BuildFriendlyErrorMessage(ex));
			}
		}

		#region Support

		/// <summary>
		/// Turns the breadcrumb into a CosmosContext. For example, "Prod/orders/salesdb" with
		/// isContainer true and resourceName "items" gives subscription Prod, configuration orders,
		/// database salesdb and container items. Throws InvalidOperationException when the
		/// subscription or configuration is not found.
		/// </summary>
		private CosmosContext ResolveContext(string resourceName, string applicationName, bool isContainer)
		{
			// applicationName is the breadcrumb chain "subscription/cosmosDBConfig".
			var parts = (applicationName ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
			// Missing segments become empty strings, which then fail the configuration lookup and
			// make this method throw.
			var subscriptionDisplayName = parts.ElementAtOrDefault(0) ?? string.Empty;
			var configName = parts.ElementAtOrDefault(1) ?? string.Empty;

			string databaseName;
			string? containerName = null;

			if (isContainer)
			{
				// For a container the breadcrumb also carries the database as its third segment.
				databaseName = parts.ElementAtOrDefault(2) ?? string.Empty;
				containerName = resourceName;
			}
			else
			{
				databaseName = resourceName;
			}

			// Subscription and configuration names are matched case-insensitively, and the first
			// match wins.
			var subscription = _settings.CurrentValue.Monitoring.Subscriptions
				.FirstOrDefault(s => string.Equals(s.DisplayName, subscriptionDisplayName, StringComparison.OrdinalIgnoreCase));

			var cosmosDBConfiguration = subscription?.CosmosDBs.FirstOrDefault(c => string.Equals(c.Name, configName, StringComparison.OrdinalIgnoreCase));
			if (cosmosDBConfiguration == null)
			{
				throw new InvalidOperationException($"Cosmos DB configuration '{configName}' not found in subscription '{subscriptionDisplayName}'.");
			}

			// Either value is null when the connection string lacks that part. An empty endpoint
			// later turns off SQL-only features such as CanCreate and CanPostDocument.
			var (endpoint, key) = ParseConnectionString(cosmosDBConfiguration.ConnectionString);

			// The account name is the first label of the endpoint's host, and the proxy address
			// comes from the global monitoring settings.
			return new CosmosContext(
				cosmosDBConfiguration.Name,
				subscriptionDisplayName,
				databaseName,
				containerName,
				cosmosDBConfiguration.ConnectionString,
				endpoint,
				key,
				ParseAccountName(endpoint),
				subscription?.TenantId ?? string.Empty,
				subscription?.SubscriptionId ?? string.Empty,
				_settings.CurrentValue.Monitoring.Proxy);
		}

		/// <summary>
		/// Lazy makes sure only one CosmosClient is built per key even when two threads race in
		/// GetOrAdd. The proxy is trimmed in the key, so addresses differing only in spaces share a
		/// client.
		/// </summary>
		private static CosmosClient GetClient(CosmosContext ctx) => ClientCache.GetOrAdd(ctx.ProxyAddress?.Trim() + "|" + ctx.ConnectionString, _ => new Lazy<CosmosClient>(() => new CosmosClient(ctx.ConnectionString, OutboundProxy.CreateCosmosClientOptions(ctx.ProxyAddress)))).Value;

		/// <summary>
		/// Reads the region name from the data plane: the first writable region, else the first
		/// readable one. Any failure gives an empty string, so the callers never need a try block.
		/// </summary>
		private static async Task<string> ReadAccountLocationAsync(CosmosContext ctx)
		{
			try
			{
				var client = GetClient(ctx);
				var account = await client.ReadAccountAsync();
				var region = account.WritableRegions.FirstOrDefault() ?? account.ReadableRegions.FirstOrDefault();
				return region?.Name ?? string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Same subscription and configuration lookup as ResolveContext, except that it returns
		/// null instead of throwing.
		/// </summary>
		private CosmosDBConfiguration? FindConfig(string subscriptionDisplayName, string configName)
		{
			var subscription = _settings.CurrentValue.Monitoring.Subscriptions
				.FirstOrDefault(s => string.Equals(s.DisplayName, subscriptionDisplayName, StringComparison.OrdinalIgnoreCase));

			return subscription?.CosmosDBs.FirstOrDefault(c => string.Equals(c.Name, configName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>An administrator RU/s bound is only enforced when set to a positive value.</summary>
		private static int? Positive(int? value) => value is > 0 ? value : (int?)null;

		/// <summary>
		/// Everything the throughput forms need about the administrator's per-database RU/s bounds:
		/// the effective minimum and the maximum in each throughput mode, whether a maximum was set,
		/// whether any bound was set, and a ready-made display label for each mode. The minimum is lifted
		/// to the Cosmos floor (400 RU/s manual, 1000 RU/s autoscale) because Cosmos enforces that floor anyway.
		/// </summary>
		private static (int ManualMin, bool HasManualMax, int ManualMax, bool HasManualLimits, string ManualLimits, int AutoscaleMin, bool HasAutoscaleMax, int AutoscaleMax, bool HasAutoscaleLimits, string AutoscaleLimits)
			BuildRuLimits(CosmosDBConfiguration? config)
		{
			// Zero or negative administrator values count as unset. For example, a
			// ManualMinThroughput of 0 becomes null and adds no bound.
			var manualMin = Positive(config?.ManualMinThroughput);
			var manualMax = Positive(config?.ManualMaxThroughput);
			var autoscaleMin = Positive(config?.AutoscaleMinThroughput);
			var autoscaleMax = Positive(config?.AutoscaleMaxThroughput);

			// The effective minimum never goes below the Cosmos floor. An administrator minimum of
			// 600 gives 600, and none gives 400 (manual) or 1000 (autoscale).
			var effectiveManualMin = Math.Max(400, manualMin ?? 0);
			var effectiveAutoscaleMin = Math.Max(1000, autoscaleMin ?? 0);

			// HasManualLimits is true when either bound is set, while the label uses the raw
			// administrator values. For example, only a maximum of 4000 yields "can be at most
			// 4000 RU/s".
			return (effectiveManualMin, manualMax != null, manualMax ?? 0,
				manualMin != null || manualMax != null, BuildRuLimitText("manual", manualMin, manualMax),
				effectiveAutoscaleMin, autoscaleMax != null, autoscaleMax ?? 0,
				autoscaleMin != null || autoscaleMax != null, BuildRuLimitText("autoscale", autoscaleMin, autoscaleMax));
		}

		/// <summary>
		/// A human-readable summary of an administrator RU/s bound, stated in terms of what the database
		/// owner can do rather than the raw limits — the headline "MIN/MAX" fields are easy to misread.
		/// </summary>
		private static string BuildRuLimitText(string mode, int? min, int? max)
		{
			// Returns an empty string when neither bound is set, so the view can hide the notice.
			if (min != null && max != null)
			{
				return $"Administrator limit: {mode} throughput must be between {min} and {max} RU/s — you can't go below or above this.";
			}

			if (min != null)
			{
				return $"Administrator limit: {mode} throughput must be at least {min} RU/s — you can't go below this.";
			}

			if (max != null)
			{
				return $"Administrator limit: {mode} throughput can be at most {max} RU/s — you can't go above this.";
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns a user-facing error message when the requested RU/s fall outside the administrator's
		/// allowed bounds, or null when there is no bound or the value is within it.
		/// </summary>
		private static string? CheckAdminRuLimit(CosmosDBConfiguration? config, int? throughput, int? autoscaleMaxThroughput)
		{
			// Without a configuration there are no administrator bounds to enforce.
			if (config == null)
			{
				return null;
			}

			// The manual value is checked before the autoscale value, so when both are out of
			// bounds the manual error is returned. For example, with a manual minimum of 1000,
			// entering 800 is rejected.
			if (throughput != null)
			{
				var value = throughput.Value;
				if (Positive(config.ManualMinThroughput) is { } min && value < min)
				{
					return $"Your administrator requires at least {min} RU/s for manual throughput on this database — you entered {value}.";
				}

				if (Positive(config.ManualMaxThroughput) is { } max && value > max)
				{
					return $"Your administrator limits manual throughput to at most {max} RU/s on this database — you entered {value}.";
				}
			}

			if (autoscaleMaxThroughput != null)
			{
				var value = autoscaleMaxThroughput.Value;
				if (Positive(config.AutoscaleMinThroughput) is { } min && value < min)
				{
					return $"Your administrator requires at least {min} RU/s for autoscale throughput on this database — you entered {value}.";
				}

				if (Positive(config.AutoscaleMaxThroughput) is { } max && value > max)
				{
					return $"Your administrator limits autoscale throughput to at most {max} RU/s on this database — you entered {value}.";
				}
			}

			return null;
		}

		/// <summary>
		/// Checks the RU/s steps Cosmos accepts: a manual value must be at least 400 and a multiple of 100,
		/// an autoscale maximum at least 1000 and a multiple of 1000. Rejecting here avoids an opaque
		/// BadRequest from Cosmos. Returns a user-facing error message for the first non-conforming value,
		/// or null when both are valid.
		/// </summary>
		private static string? CheckRuStep(int? throughput, int? autoscaleMaxThroughput)
		{
			// Examples: manual 450 fails the step check and 300 fails the floor, while 500 passes.
			// For autoscale, 1500 fails the step and 2000 passes.
			if (throughput != null)
			{
				var value = throughput.Value;
				// Floor AND step.
				if (value < 400 || value % 100 != 0)
				{
					return $"Manual RU/s must be at least 400 and a multiple of 100 (400, 500, 600, …) — you entered {value}.";
				}
			}

			if (autoscaleMaxThroughput != null)
			{
				var value = autoscaleMaxThroughput.Value;
				// Floor AND step — a sub-step value (e.g. 1500) must be rejected, not
				// silently accepted and rejected later by Cosmos.
				if (value < 1000 || value % 1000 != 0)
				{
					return $"Autoscale maximum RU/s must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …) — you entered {value}.";
				}
			}

			return null;
		}

		/// <summary>
		/// Pre-checks the Cosmos account's total provisioned-throughput budget before a new container is
		/// created: <paramref name="requested"/> is compared against what remains of the account's
		/// <c>capacityTotalThroughputLimit</c> after every database and container already provisioned.
		/// Returns a user-facing error message when the request would exceed the limit, or null when it
		/// fits — or when no limit is configured, in which case Cosmos decides.
		/// </summary>
		private async Task<string?> CheckAccountBudgetAsync(CosmosContext ctx, CosmosClient client, int requested, CancellationToken cancellationToken)
		{
			// Any failure, including a failed account-wide sum, is logged and ends in null, so the
			// create request continues and Cosmos makes the final call.
			try
			{
				var account = await GetAccountAsync(ctx, cancellationToken);
				var limit = TryGet(() => account?.Data.CapacityTotalThroughputLimit);
				// A null or zero limit means no total-throughput limit is set on the account.
				if (limit is not > 0)
				{
					return null; // no configured limit -> unlimited, nothing to verify
				}

				var provisioned = await SumAccountProvisionedThroughputAsync(client, cancellationToken);
				// Clamped at 0, so an account already over its limit reports 0 remaining instead
				// of a negative number.
				var remaining = Math.Max(0, limit.Value - provisioned);
				// Example: a limit of 20000 with 18000 provisioned leaves 2000, so a request for
				// 4000 is rejected here.
				if (requested > remaining)
				{
					return $"Not enough account throughput available. The account allows {limit} RU/s in total and {provisioned} RU/s is already provisioned, leaving only {remaining} RU/s — but this container needs {requested} RU/s. Reduce the RU/s, free up throughput elsewhere, or ask your administrator to raise the account's total throughput limit.";
				}
			}
			catch (Exception ex)
			{
				// The limit is unreadable (e.g. no management-plane credentials) — skip the check and
				// let Cosmos enforce the budget.
				_logger.LogWarning(ex, "Unable to pre-check the Cosmos account throughput budget for '{Database}'", ctx.DatabaseName);
			}

			return null;
		}

		/// <summary>
		/// First monitored subscription whose display name matches, ignoring case. It returns null
		/// when none matches.
		/// </summary>
		private SubscriptionSettings? FindSubscription(string subscriptionDisplayName) =>
			_settings.CurrentValue.Monitoring.Subscriptions
				.FirstOrDefault(s => string.Equals(s.DisplayName, subscriptionDisplayName, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// Resolves a Cosmos DB account via ARM using the subscription's Service Principal credentials
		/// (TenantId/ClientId/ClientSecret/SubscriptionId). Returns null when the subscription lacks the
		/// credentials or the account can't be found.
		/// </summary>
		private async Task<CosmosDBAccountResource?> GetAccountAsync(CosmosContext ctx, CancellationToken cancellationToken) =>
			await FindCosmosAccountAsync(FindSubscription(ctx.SubscriptionDisplayName), ctx.AccountName, cancellationToken);

		/// <summary>
		/// Finds an account by listing every Cosmos DB account in the subscription and matching the
		/// name case-insensitively. A new credential and ARM client are built on each call, and
		/// errors from ARM propagate to the caller.
		/// </summary>
		private static async Task<CosmosDBAccountResource?> FindCosmosAccountAsync(SubscriptionSettings? subscription, string accountName, CancellationToken cancellationToken)
		{
			// Returns null without calling ARM when the subscription, its ids or the account name
			// are missing. The client secret is passed on unchecked.
			if (subscription == null || string.IsNullOrWhiteSpace(subscription.SubscriptionId) ||
				string.IsNullOrWhiteSpace(subscription.TenantId) || string.IsNullOrWhiteSpace(subscription.ClientId) ||
				string.IsNullOrWhiteSpace(accountName))
			{
				return null;
			}

			ClientSecretCredential credential = AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
			ArmClient armClient = AzureCredentialHelper.CreateArmClient(credential);
			SubscriptionResource subscriptionResource = armClient.GetSubscriptionResource(SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId));

			// The account list is paged lazily, and enumeration stops at the first name match.
			await foreach (var account in subscriptionResource.GetCosmosDBAccountsAsync(cancellationToken))
			{
				if (string.Equals(account.Data.Name, accountName, StringComparison.OrdinalIgnoreCase))
				{
					return account;
				}
			}

			return null;
		}

		/// <summary>
		/// Resolves the account's resource group, looking in the configuration's own subscription first and
		/// then in the other monitored subscriptions.
		/// </summary>
		private async Task<string> ResolveResourceGroupAsync(CosmosContext ctx, CancellationToken cancellationToken)
		{
			// No account name (an endpoint that could not be parsed) means there is nothing to
			// look up.
			if (string.IsNullOrEmpty(ctx.AccountName))
			{
				return string.Empty;
			}

			var ownSubscription = FindSubscription(ctx.SubscriptionDisplayName);
			// The configuration's own subscription is tried first. Errors there are logged and
			// treated as not found, so the search continues.
			var account = await TryFindAccountAsync(ownSubscription, ctx.AccountName, cancellationToken);
			if (account == null)
			{
				foreach (var subscription in _settings.CurrentValue.Monitoring.Subscriptions)
				{
					// ReferenceEquals skips the subscription already tried. A null own
					// subscription excludes nothing, so every subscription is then searched.
					if (!ReferenceEquals(subscription, ownSubscription))
					{
						account = await TryFindAccountAsync(subscription, ctx.AccountName, cancellationToken);
						if (account != null)
						{
							break;
						}
					}
				}
			}

			// An empty string is returned when no subscription contains the account.
			return ResourceGroupOf(account);
		}

		/// <summary>
		/// Unlike GetAccountAsync, which lets ARM errors reach the caller, this wrapper logs them
		/// and returns null so a lookup across several subscriptions can continue.
		/// </summary>
		private async Task<CosmosDBAccountResource?> TryFindAccountAsync(SubscriptionSettings? subscription, string accountName, CancellationToken cancellationToken)
		{
			try
			{
				return await FindCosmosAccountAsync(subscription, accountName, cancellationToken);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to look up Cosmos account '{Account}' in subscription '{Subscription}'", accountName, subscription?.DisplayName);
				return null;
			}
		}

		/// <summary>Account resource group, taken from the ARM resource id.</summary>
		private static string ResourceGroupOf(CosmosDBAccountResource? account) =>
			TryGet(() => account?.Id.ResourceGroupName) ?? string.Empty;

		/// <summary>
		/// Per-request bundle built by ResolveContext. It carries the breadcrumb names, the parsed
		/// connection string parts and the subscription ids that every other helper takes from one
		/// place.
		/// </summary>
		private sealed record CosmosContext(
			string ConfigName,
			string SubscriptionDisplayName,
			string DatabaseName,
			string? ContainerName,
			string ConnectionString,
			string Endpoint,
			string Key,
			string AccountName,
			string TenantId,
			string SubscriptionId,
			string? ProxyAddress);

		/// <summary>Maps a "Regenerate key" selection to the ARM key kind and a friendly label.</summary>
		private static bool TryMapKeyKind(string? keyKind, out CosmosDBAccountKeyKind mapped, out string friendly)
		{
			// Trimming and lower-casing make the match tolerant: "Secondary", " secondary " and
			// "SECONDARY" all map to the secondary read-write key.
			switch ((keyKind ?? string.Empty).Trim().ToLowerInvariant())
			{
				case "primary":
					mapped = CosmosDBAccountKeyKind.Primary;
					friendly = "primary read-write";
					return true;
				case "secondary":
					mapped = CosmosDBAccountKeyKind.Secondary;
					friendly = "secondary read-write";
					return true;
				case "primaryreadonly":
					mapped = CosmosDBAccountKeyKind.PrimaryReadonly;
					friendly = "primary read-only";
					return true;
				case "secondaryreadonly":
					mapped = CosmosDBAccountKeyKind.SecondaryReadonly;
					friendly = "secondary read-only";
					return true;
				default:
					mapped = default;
					friendly = string.Empty;
					return false;
			}
		}

		/// <summary>
		/// Lists a database's containers with their partition key and throughput. Each container
		/// costs one extra throughput read, and a failed read shows as no throughput rather than an
		/// error.
		/// </summary>
		private static async Task<List<object>> ReadContainersAsync(CosmosClient client, string databaseName, CancellationToken cancellationToken)
		{
			var containers = new List<object>();
			var database = client.GetDatabase(databaseName);
			var iterator = database.GetContainerQueryIterator<ContainerProperties>();

			using (iterator)
				while (iterator.HasMoreResults)
				{
					foreach (var properties in await iterator.ReadNextAsync(cancellationToken))
					{
						var container = database.GetContainer(properties.Id);
						// Reads the container's dedicated throughput only. A container drawing on
						// shared database throughput shows no type or value here.
						var (manual, auto) = await ReadThroughputAsync(() => container.ReadThroughputAsync(null, cancellationToken));
						var (type, value) = DescribeThroughput(manual, auto);
						var partitionKeyPaths = ContainerPartitionKeyPaths(properties);

						containers.Add(new
						{
							properties.Id,
							PartitionKeyPath = partitionKeyPaths.Count > 0 ? string.Join(", ", partitionKeyPaths) : null,
							properties.DefaultTimeToLive,
							ManualThroughput = manual,
							AutoscaleMaxThroughput = auto,
							ThroughputType = type,
							ThroughputValue = value
						});
					}
				}

			return containers;
		}

		/// <summary>Reads a resource's provisioned throughput, returning null values when none is set.</summary>
		private static async Task<(int? Manual, int? Autoscale)> ReadThroughputAsync(Func<Task<ThroughputResponse>> reader)
		{
			// Every failure is reported the same way as no throughput being set, whatever the
			// cause.
			try
			{
				var throughput = (await reader()).Resource;
				return (throughput.Throughput, throughput.AutoscaleMaxThroughput);
			}
			catch
			{
				return (null, null);
			}
		}

		/// <summary>
		/// Autoscale wins when both are present. With neither present, the view gets a null type
		/// and value.
		/// </summary>
		private static (string? Type, int? Value) DescribeThroughput(int? manual, int? autoMax)
		{
			if (autoMax != null)
			{
				return ("Autoscale", autoMax);
			}

			if (manual != null)
			{
				return ("Manual", manual);
			}

			return (null, null);
		}

		/// <summary>
		/// Every partition key path of a container, in order — one element for a single-path container,
		/// more for hierarchical partition key containers, for which <c>PartitionKeyPath</c> throws.
		/// </summary>
		private static IReadOnlyList<string> ContainerPartitionKeyPaths(ContainerProperties properties)
		{
			// Tries the multi-path list first because the single PartitionKeyPath property throws
			// for hierarchical keys. A throw here falls back to the single-path read.
			try
			{
				if (properties.PartitionKeyPaths is { Count: > 0 } paths)
				{
					return paths.ToList();
				}
			}
			catch
			{
				// fall through to the single-path read below
			}

			// A container with no readable path yields an empty list, which callers render as a
			// null path or the "Partition key" label.
			var single = TryGet(() => properties.PartitionKeyPath);
			return string.IsNullOrEmpty(single) ? Array.Empty<string>() : new[] { single! };
		}

		/// <summary>
		/// Scans up to maxRows documents with a fixed SELECT * query. It returns a display row per
		/// document with id, partition key and compact JSON. Failures are logged and come back as
		/// an empty list with a short error message instead of an exception.
		/// </summary>
		private async Task<(string PartitionKeyLabel, List<object> Documents, string Message, string? Error)> ReadContainerDocumentsAsync(
			CosmosClient client, string databaseName, string containerName, IReadOnlyList<string> partitionKeyPaths, int maxRows, CancellationToken cancellationToken)
		{
			// Hierarchical paths are joined with commas for the column header, for example
			// "/tenant, /region".
			var partitionKeyLabel = partitionKeyPaths.Count > 0 ? string.Join(", ", partitionKeyPaths) : "Partition key";

			try
			{
				var container = client.GetContainer(databaseName, containerName);
				var documents = new List<object>();

				var options = new QueryRequestOptions { MaxItemCount = maxRows };
				// No ORDER BY is used, so documents arrive in the order the service returns them.
				using var iterator = container.GetItemQueryIterator<JObject>(new QueryDefinition("SELECT * FROM c"), requestOptions: options);
				while (iterator.HasMoreResults && documents.Count < maxRows)
				{
					foreach (var document in await iterator.ReadNextAsync(cancellationToken))
					{
						// Documents without an id show an empty id instead of failing the row.
						var id = TryGet(() => document["id"]?.ToString()) ?? string.Empty;
						var pkValue = ExtractPartitionKeyValue(document, partitionKeyPaths);
						// Only the first path's raw token is kept as JSON, while the display value
						// above covers every level.
						var pkToken = ExtractPartitionKeyToken(document, partitionKeyPaths);

						documents.Add(new
						{
							Id = id,
							PartitionKeyValue = pkValue,
							PartitionKeyJsonValue = pkToken is null or { Type: JTokenType.Null } ? string.Empty : pkToken.ToString(Formatting.None),
							Json = document.ToString(Formatting.None)
						});

						if (documents.Count >= maxRows)
						{
							break;
						}
					}
				}

				// The caller replaces this message with its own wording, so here it only matters
				// for callers that use it directly.
				var message = documents.Count == 0
					? "No documents found in this container."
					: (documents.Count >= maxRows ? $"Showing the first {maxRows} item(s)." : $"Showing {documents.Count} item(s).");

				return (partitionKeyLabel, documents, message, null);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unable to read documents for Cosmos container '{Container}' in database '{Database}'", containerName, databaseName);
				// The label is still returned so the view can show the column header alongside the
				// error.
				return (partitionKeyLabel, new List<object>(), string.Empty, BuildFriendlyErrorMessage(ex));
			}
		}

		/// <summary>
		/// The view's paginator contract: ShowingItems/TotalItems counters, the current Page, TotalPages,
		/// and a Pages list whose ends use the «/» glyphs as Titles.
		/// </summary>
		private static object BuildDocumentPagination(int totalItems, int page, int pageSize, int showingItems)
		{
			// 37 items at 25 per page give 2 pages, and 0 items give 0 pages.
			var totalPages = pageSize > 0 ? (int)Math.Ceiling((double)totalItems / pageSize) : 0;
			return new { TotalItems = totalItems, ShowingItems = showingItems, Page = page, TotalPages = totalPages, Pages = BuildDocumentPaginationPages(page, totalPages) };
		}

		/// <summary>
		/// Builds the page links: previous, page 1, an optional gap, up to ten pages either side of
		/// the current one, another optional gap, the last page and next. Page -1 marks a disabled
		/// gap. Example with current 15 of 20: «, 1, .., 5–19, 20, ».
		/// </summary>
		private static List<object> BuildDocumentPaginationPages(int currentPage, int totalPages)
		{
			// The previous link targets currentPage - 1, which is 0 on the first page, so it is
			// marked disabled there.
			List<object> pages = [new { Page = currentPage - 1, Title = "«", CSSClass = currentPage <= 1 ? "disabled" : string.Empty }, new { Page = 1, Title = "1", CSSClass = currentPage == 1 ? "active" : string.Empty }];
			var pagingLimit = currentPage - 10;
			var uppperPagingLimit = currentPage + 10;

			if (pagingLimit > 2)
			{
				// A gap is shown only when the window starts past page 3, since pages 1 and 2
				// would otherwise be adjacent.
				pages.Add(new { Page = -1, Title = "..", CSSClass = "disabled" });
			}

			// A window starting at 1 or below begins at 2 because page 1 is already listed.
			// Otherwise it begins ten pages back.
			var pageBegin = pagingLimit <= 0 ? 2 : pagingLimit == 1 ? 2 : pagingLimit;

			for (var i = pageBegin; i <= currentPage; i++)
			{
				// Skips page 1 (already added) and the last page (added once at the end).
				if (i > 1 && i != totalPages)
				{
					pages.Add(new { Page = i, Title = Convert.ToString(i), CSSClass = i == currentPage ? "active" : string.Empty });
				}
			}

			if (currentPage != totalPages)
			{
				// The forward window stops one short of the last page, which gets its own link
				// below.
				var pageEnd = uppperPagingLimit >= totalPages ? totalPages - 1 : uppperPagingLimit;
				for (var i = currentPage + 1; i <= pageEnd; i++)
				{
					pages.Add(new { Page = i, Title = Convert.ToString(i), CSSClass = i == currentPage ? "active" : string.Empty });
				}
			}

			// A trailing gap appears only when the window ends more than one page before the last
			// page.
			if (uppperPagingLimit < totalPages - 1)
			{
				pages.Add(new { Page = -1, Title = "..", CSSClass = "disabled" });
			}

			// A single page is already covered by the fixed page 1 link, so the last-page link is
			// added only for two or more pages.
			if (totalPages > 1)
			{
				pages.Add(new { Page = totalPages, Title = Convert.ToString(totalPages), CSSClass = currentPage == totalPages ? "active" : string.Empty });
			}

			// Next is disabled on the last page and also when there are no pages at all.
			pages.Add(new { Page = currentPage + 1, Title = "»", CSSClass = currentPage >= totalPages || totalPages == 0 ? "disabled" : string.Empty });
			return pages;
		}

		/// <summary>Resolves a slash-delimited JSON path such as "address/city" against a document.</summary>
		private static JToken? ResolvePath(JObject document, string path)
		{
			// "address/city" resolves to document["address"]["city"]. The leading slash of a
			// partition key path is dropped by RemoveEmptyEntries.
			JToken? current = document;

			foreach (var segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				// Descending into a value that is not an object gives null, which ends the walk.
				current = (current as JObject)?[segment];
				if (current == null)
				{
					break;
				}
			}

			return current;
		}

		/// <summary>
		/// Builds the partition-key value for display. For a single-path container this is just that value; for a
		/// multi-level (hierarchical, e.g. /emailAddress then /lastName) partition key it joins every level's
		/// value with " | " rather than only showing the first level.
		/// </summary>
		private static string ExtractPartitionKeyValue(JObject document, IReadOnlyList<string> partitionKeyPaths)
		{
			// For a container with no partition key, an empty value is shown.
			if (partitionKeyPaths.Count == 0)
			{
				return string.Empty;
			}

			var values = new List<string>();
			foreach (var path in partitionKeyPaths)
			{
				var token = ResolvePath(document, path);
				// Missing or JSON-null levels show as empty. With paths /tenant and /region, a
				// document lacking region gives "t1 | ".
				values.Add(token is null or { Type: JTokenType.Null } ? string.Empty : FormatJsonValue(token));
			}

			return string.Join(" | ", values);
		}

		/// <summary>
		/// The token at the container's first partition key path, or null for a container with no
		/// partition key defined.
		/// </summary>
		private static JToken? ExtractPartitionKeyToken(JObject document, IReadOnlyList<string> partitionKeyPaths)
		{
			// Only the first level is returned. For hierarchical keys the remaining levels are
			// available only through ExtractPartitionKeyValue.
			if (partitionKeyPaths.Count == 0)
			{
				return null;
			}

			return ResolvePath(document, partitionKeyPaths[0]);
		}

		/// <summary>Formats a JSON value for display; strings show their raw content without quotes.</summary>
		private static string FormatJsonValue(JToken token)
		{
			// Nested objects and arrays become compact JSON, strings lose their quotes, JSON null
			// becomes empty, and other values use the token's own ToString.
			return token.Type switch
			{
				JTokenType.Object or JTokenType.Array => token.ToString(Formatting.None),
				JTokenType.String => token.Value<string>() ?? string.Empty,
				JTokenType.Null => string.Empty,
				_ => token.ToString()
			};
		}

		/// <summary>Masks a key or connection string, keeping only the first and last 4 characters.</summary>
		private static string Mask(string value)
		{
			// Values longer than eight characters keep four characters at each end around a fixed
			// run of eight dots, so the real length is not revealed. Shorter values show only four
			// dots.
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			return value.Length > 8
				? value[..4] + "••••••••" + value[^4..]
				: "••••";
		}

		/// <summary>Fallback payload when ARM and container reads are unavailable.</summary>
		private static object TopologyOnly(CosmosContext ctx, Exception ex, string resourceGroup, bool canDelete = false) => new
		{
			DatabaseName = ctx.DatabaseName,
			AccountName = ctx.AccountName,
			ResourceGroup = resourceGroup,
			Subscription = ctx.SubscriptionDisplayName,
			SubscriptionDisplayName = ctx.SubscriptionDisplayName,
			TenantId = ctx.TenantId,
			SubscriptionId = ctx.SubscriptionId,
			Kind = "Sql",
			ProvisioningState = "Succeeded",
			EnableSubNetworkDiscovery = false,
			PublicNetworkAccess = "Disabled",
			Endpoint = ctx.Endpoint,
			CanDelete = canDelete,
			Containers = new List<object>(),
			Error = ex.Message
		};

		/// <summary>Parses "AccountEndpoint=https://host:443/;AccountKey=...".</summary>
		private static (string Endpoint, string Key) ParseConnectionString(string? connectionString)
		{
			// Both values stay null when their part is absent. Prefixes match case-insensitively,
			// and a repeated part overrides the earlier one.
			string? endpoint = null;
			string? key = null;

			if (!string.IsNullOrWhiteSpace(connectionString))
			{
				foreach (var part in connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries))
				{
					var trimmed = part.Trim();
					if (trimmed.StartsWith("AccountEndpoint=", StringComparison.OrdinalIgnoreCase))
					{
						// Only the prefix is cut, so '=' characters inside the value are
						// preserved.
						endpoint = trimmed["AccountEndpoint=".Length..];
					}
					else if (trimmed.StartsWith("AccountKey=", StringComparison.OrdinalIgnoreCase))
					{
						key = trimmed["AccountKey=".Length..];
					}
				}
			}

			return (endpoint!, key!);
		}

		/// <summary>Derives the account name from "https://{account}.documents.azure.com:443".</summary>
		private static string? ParseAccountName(string? endpoint)
		{
			// Takes the first label of the endpoint host as the account name. An empty or
			// unparsable endpoint gives null.
			if (string.IsNullOrWhiteSpace(endpoint))
			{
				return null;
			}

			try
			{
				var host = new Uri(endpoint).Host;
				return host.Split('.').FirstOrDefault();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Validates a Cosmos DB partition key path. Rejecting a malformed path here gives a clear message
		/// instead of an error from the Cosmos SDK or the service. Returns a user-facing message, or null
		/// when the path is valid.
		/// </summary>
		private static string? ValidatePartitionKeyPath(string path)
		{
			// A lone "/" or an empty path is rejected first, so the caller's prefixing of "/"
			// cannot sneak an empty path through.
			if (string.IsNullOrWhiteSpace(path) || path == "/")
			{
				return "Enter a partition key path (for example /id, /userId or /address/city).";
			}

			// Checked separately so "/address/" gets the specific trailing-slash message instead
			// of the general pattern error.
			if (path.EndsWith('/'))
			{
				return "The partition key path can't end with a '/'. Enter a valid path (for example /id, /userId or /address/city).";
			}

			// Each segment must start with a letter or underscore. "/id" and "/address/city" pass,
			// while "/1st", "/user id" and "/a-b" fail.
			if (!Regex.IsMatch(path, @"^(/[A-Za-z_][A-Za-z0-9_]*)+$"))
			{
				return $"'{path}' is not a valid partition key path. Each part must start with a letter or underscore and use only letters, digits and underscores — it can't start with a digit or contain spaces or special characters (for example /id, /userId or /address/city).";
			}

			return null;
		}

		/// <summary>Returns the value or the default when the getter throws (e.g. the SDK cannot fetch the resource group).</summary>
		private static T? TryGet<T>(Func<T> getter)
		{
			// Any exception from the getter is swallowed, giving null for reference and nullable
			// results and the type's default otherwise.
			try
			{
				return getter();
			}
			catch
			{
				return default;
			}
		}

		/// <summary>
		/// Builds a short user-facing error message: the concise detail from the error body of an Azure
		/// RequestFailedException or a CosmosException (or the exception message), falling back to the
		/// status code or the first line of the exception message.
		/// </summary>
		private static string BuildFriendlyErrorMessage(Exception ex)
		{
			// Tries the richest source first: the raw ARM body or the Cosmos response body, since
			// ex.Message can be long and multi-line.
			var content = ex switch
			{
				RequestFailedException rfe => TryGet(() => rfe.GetRawResponse()?.Content?.ToString()),
				CosmosException cosmos => cosmos.ResponseBody,
				_ => null
			};
			// The Errors array is looked for in the body first, then in the exception message,
			// because some Cosmos errors embed the body inside the message text.
			var concise = ExtractCosmosErrorsText(content) ?? ExtractCosmosErrorsText(ex.Message);
			if (!string.IsNullOrWhiteSpace(concise))
			{
				return concise!;
			}

			// Otherwise the standard Azure error shape is tried, either a top-level message or
			// error.message.
			var message = TryReadAzureErrorMessage(content);
			if (!string.IsNullOrWhiteSpace(message))
			{
				return message!;
			}

			if (ex is RequestFailedException rfe2)
			{
				// With no readable body, for example "Azure returned status 409." when no error
				// code is present.
				return $"Azure returned status {rfe2.Status}{(string.IsNullOrEmpty(rfe2.ErrorCode) ? string.Empty : " (" + rfe2.ErrorCode + ")")}.";
			}

			if (ex is CosmosException cex)
			{
				// For example, a missing container gives "Cosmos returned status 404 (NotFound)."
				return $"Cosmos returned status {(int)cex.StatusCode} ({cex.StatusCode}).";
			}

			return FirstLine(ex.Message);
		}

		/// <summary>
		/// Extracts the inner Cosmos/Azure error from an error body: the first string in the "Errors"
		/// array (e.g. "Setting up autoscale must be spaced at least 1 minute apart."). The array may be
		/// embedded as a JSON-escaped string, so escaped quotes are unescaped first. Returns null when there
		/// is no Errors array.
		/// </summary>
		private static string? ExtractCosmosErrorsText(string? text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}

			// Unescape JSON-embedded quotes/newlines so \"Errors\":[\"...\"] becomes "Errors":["...".
			var unescaped = text!.Replace("\\\"", "\"").Replace("\\r", " ").Replace("\\n", " ");
			// Quotes around Errors are optional. Only the first string in the array is captured,
			// and escaped characters inside it are allowed.
			var match = Regex.Match(unescaped, @"""?Errors""?\s*:\s*\[\s*""((?:[^""\\]|\\.)*)""");
			if (!match.Success)
			{
				return null;
			}

			try
			{
				// Regex.Unescape turns remaining escape sequences into characters. It throws on an
				// invalid escape, in which case the raw capture is used.
				return FirstLine(Regex.Unescape(match.Groups[1].Value));
			}
			catch
			{
				return FirstLine(match.Groups[1].Value);
			}
		}

		/// <summary>Reads top-level message or error.message from an Azure error JSON body.</summary>
		private static string? TryReadAzureErrorMessage(string? content)
		{
			if (string.IsNullOrWhiteSpace(content))
			{
				return null;
			}

			try
			{
				// Bodies that are not a JSON object make Parse throw, which returns null so the
				// caller moves on to its next fallback.
				var root = JObject.Parse(content);
				var message = root["message"]?.ToString() ?? root["error"]?["message"]?.ToString();
				return string.IsNullOrWhiteSpace(message) ? null : FirstLine(message);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>Returns the first line of a message, stripped of CR.</summary>
		private static string FirstLine(string? text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return string.Empty;
			}

			// "Line one\r\nLine two" becomes "Line one". The CR is removed and the result is
			// trimmed.
			var newline = text!.IndexOf('\n');
			var line = newline >= 0 ? text[..newline] : text;
			return line.Replace("\r", string.Empty).Trim();
		}
		#endregion
	}
}
