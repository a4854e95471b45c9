/*
 * Turns the agent's settings file into monitoring data for each configured broker and serves the
 * web API around it. Source reads the settings, calls each enabled broker's management API for
 * nodes and queues, and rates every node, disk, memory and queue against the specific or default
 * thresholds; the result is cached until a save or import drops the cache. The Edit, Details and
 * Save actions read the settings again, look up the broker by application name and, for queues,
 * may ask the broker for the live queue. Every save writes the file, then removes both cache
 * entries so the next read is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LazyCache;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.RabbitMQ.Utils;
using Gallerel.Libraries.RabbitMQ.Utils.Managers;
using Gallerel.Libraries.RabbitMQ.Utils.Model;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.RabbitMQ.Contracts;
using Gallerel.MonitoringAgent.RabbitMQ.Helpers;
using Gallerel.MonitoringAgent.RabbitMQ.Models;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Data;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;
using Newtonsoft.Json;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.RabbitMQ
{
	/// <summary>
	/// The agent's web API: every call to a broker's management API is made here, one broker
	/// (application) after the other.
	/// </summary>
	public class ServiceApi : MonitoringAgentServiceApiBase, IRabbitMQContract
	{
		/// <summary>
		/// The settings version RefreshToLatestVersion brings a model to.
		/// </summary>
		public const string LatestVersion = "1.7";

		/// <summary>
		/// Holds the built Source and RemoteConfiguration under the two keys below, each for
		/// DefaultCacheTime seconds.
		/// </summary>
		internal readonly IAppCache _cache;
		/// <summary>
		/// A fresh GUID per instance, so the entries of two ServiceApi instances never share a key.
		/// </summary>
		private readonly string _configurationCacheKey;
		private readonly string _sourceCacheKey;
		/// <summary>
		/// Not readonly: SaveConfigToFile passes it by ref so a saved Debug flag takes effect at
		/// once.
		/// </summary>
		private IServiceSettings _settings;

		/// <summary>
		/// The settings are taken by ref but only copied here; later changes go through
		/// UpdateServiceSettingsFromModel.
		/// </summary>
		public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
			: base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
		{
			_settings = settings;
			_cache = new CachingService();
			_configurationCacheKey = Guid.NewGuid().ToString();
			_sourceCacheKey = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Logs only while EnableDebugOutput is set, which follows the Debug value of the last
		/// saved settings.
		/// </summary>
		protected void LogDebug(string msg)
		{
			if (_settings.EnableDebugOutput)
				Log(msg);
		}

		#region Actions

		/// <summary>
		/// Queues get Details and Edit, disks and memory get Edit only; a filter that matches none
		/// of these three categories gets an empty list. All actions take the same three fields,
		/// which every action method below reads.
		/// </summary>
		public static List<Action> GetActions(string filter = "")
		{
			var fields = new List<Field>
			{
				new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" },
				new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" },
				new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" }
			};

			var actions = new List<Action>();

			// The ActionIds are fixed so callers can keep referring to the same action across
			// calls.
			if (Strings.Compare(filter, MessageQueueCategoryName.RabbitMQQueue, true))
			{
				actions.Add(new Action { ActionId = Guid.Parse("5B0E2C7E-8F3A-4C47-9D51-2B8F0E6A1C31"), Name = "Details", DisplayName = "Details", Description = "Show details about the queue", Method = "GET", Fields = fields });
				actions.Add(new Action { ActionId = Guid.Parse("A4D7B1F2-3C6E-4E0B-8A9D-7F1C2E5B6D48"), Name = "Edit", DisplayName = "Edit", Description = "Edit thresholds for the queue", Method = "GET", Fields = fields });
			}
			else if (Strings.Compare(filter, MessageQueueCategoryName.RabbitMQDisk, true))
			{
				actions.Add(new Action { ActionId = Guid.Parse("C2E9F4A1-6B3D-4F8E-9A07-1D5C8B2E3F69"), Name = "Edit", DisplayName = "Edit", Description = "Edit the free disk thresholds of the node", Method = "GET", Fields = fields });
			}
			else if (Strings.Compare(filter, MessageQueueCategoryName.RabbitMQMemory, true))
			{
				actions.Add(new Action { ActionId = Guid.Parse("E7A3C5B9-1D2F-4A6E-8B0C-9F4E3D2A1B57"), Name = "Edit", DisplayName = "Edit", Description = "Edit the free memory thresholds of the node", Method = "GET", Fields = fields });
			}

			return actions;
		}

		/// <summary>
		/// Wraps each action of the category in its own Item, in the order GetActions lists them.
		/// </summary>
		public override ApiCollection Actions(string filter = "")
		{
			if (!IsAuthenticated()) { return Response_Unauthorized(); }

			var collection = new Collection { Version = _version, Items = new List<Item>() };
			foreach (var action in GetActions(filter))
			{
				collection.Items.Add(new Item { Data = action });
			}

			return Response_Ok_WithEtag(collection);
		}

		#endregion

		#region Source

		/// <summary>
		/// The cache runs GetSource only when no entry exists; errors are logged and rethrown to
		/// the caller unchanged.
		/// </summary>
		public override Source Source()
		{
			LogDebug("Request for /Source");
			if (!IsAuthenticated()) { return Source_Unauthorized(); }

			try
			{
				var source = _cache.GetOrAdd(_sourceCacheKey, () => GetSource(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
				return Source_Ok_WithEtag(source);
			}
			catch (Exception err)
			{
				LogError("Problem to get Source", err);
				throw;
			}
		}

		/// <summary>
		/// Reads and refreshes the settings on every cache miss, so a file change shows up once the
		/// cached entry expires or is removed.
		/// </summary>
		private Source GetSource()
		{
			var settingsModel = RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());
			var resourceApplication = GetResources(settingsModel);

			return new Source
			{
				Extensions = SourceExtensions.None,
				Categories = new List<Category>
				{
					CategoriesHelper.CreateCategoryRabbitMQNode(),
					CategoriesHelper.CreateCategoryRabbitMQQueue(),
					CategoriesHelper.CreateCategoryRabbitMQCluster(),
					CategoriesHelper.CreateCategoryRabbitMQDisk(),
					CategoriesHelper.CreateCategoryRabbitMQMemory()
				},
				Applications = resourceApplication.Applications,
				Resources = resourceApplication.Resources
			};
		}

		/// <summary>
		/// Each enabled broker is an application, numbered from 1 in the order of the settings.
		/// </summary>
		private ResourceApplication GetResources(SettingsModel settingsModel)
		{
			// Broker failures never reach this method: GetBrokerResources turns them into an
			// Unavailable resource, so every enabled broker still gets its application.
			var result = new ResourceApplication { Applications = new List<Application>(), Resources = new List<Resource>() };

			// Only enabled brokers take a number; with A enabled, B disabled and C enabled, A is 1
			// and C is 2, so disabling a broker renumbers those after it.
			var applicationId = 0;
			foreach (var broker in settingsModel.Brokers.Where(b => b.Enabled))
			{
				applicationId++;
				result.Applications.Add(new Application { ApplicationId = applicationId, Name = broker.Name, Description = broker.Description });
				result.Resources.AddRange(GetBrokerResources(settingsModel, applicationId, broker));
			}

			return result;
		}

		/// <summary>
		/// The broker resource, then its nodes with their disk and memory, then its queues. When the
		/// management API cannot be read, only the broker resource is returned, Unavailable.
		/// </summary>
		private List<Resource> GetBrokerResources(SettingsModel settingsModel, int applicationId, QueueManager broker)
		{
			// Starts as Ok; the catch below turns it Unavailable and replaces its LogText.
			var brokerResource = new Resource
			{
				ApplicationId = applicationId,
				CategoryId = MessageQueueCategories.RabbitMQBroker,
				Name = broker.Name,
				Description = broker.Description,
				StatusCode = ResourceStatusCode.Ok
			};
			var resources = new List<Resource> { brokerResource };

			try
			{
				// Both lists are read before anything is rated, so if GetQueues fails after
				// GetNodes, no node is reported either.
				List<Node> nodes;
				List<Queue> queues;
				// The connection is disposed once both lists are read; the rating below needs no
				// HTTP.
				using (var connection = Connect(broker))
				{
					var manager = new RabbitMQManager(connection);
					nodes = manager.GetNodes();
					queues = manager.GetQueues();
				}

				brokerResource.LogText = $"{nodes.Count} node(s), {queues.Count} queue(s)";
				NodeResources(applicationId, broker, nodes, resources);
				QueueResources(settingsModel, applicationId, broker, queues, resources);
			}
			catch (Exception err)
			{
				// HttpClient reports its own timeout as a TaskCanceledException, shown with the
				// seconds that applied; any other error shows the innermost exception's message.
				var reason = err is TaskCanceledException ? $"Timeout after {TimeoutSeconds(broker)} seconds" : err.GetBaseException().Message;
				brokerResource.StatusCode = ResourceStatusCode.Unavailable;
				brokerResource.LogText = $"Failed to evaluate the RabbitMQ broker '{broker.Name}' at '{broker.APIUri}': {reason}";
				LogError(brokerResource.LogText, err);
			}

			return resources;
		}

		/// <summary>
		/// A node's disk and memory are rated with its specific entry (matched by node name), else
		/// with the broker's defaults. A stopped node reports no disk or memory.
		/// </summary>
		private static void NodeResources(int applicationId, QueueManager broker, List<Node> nodes, List<Resource> resources)
		{
			// Nodes are listed by name so the order of resources does not depend on the API's
			// order.
			foreach (var node in nodes.OrderBy(n => n.Name))
			{
				resources.Add(new Resource
				{
					ApplicationId = applicationId,
					CategoryId = MessageQueueCategories.RabbitMQNode,
					Name = node.Name,
					StatusCode = node.Running ? ResourceStatusCode.Ok : ResourceStatusCode.Error,
					LogText = node.Running ? string.Empty : "The node is not running"
				});

				// A stopped node gets only its Error node resource; no disk or memory resources
				// are added for it.
				if (!node.Running)
					continue;

				// A specific entry replaces the broker's default disk limit for this node only.
				var specificDisk = broker.SpecificFreeDisk.FirstOrDefault(d => Strings.Compare(d.Name, node.Name, true));
				var diskStatus = FreeDiskHelper.EvaluateFreeDisk(specificDisk ?? broker.FreeDisk, node, out var diskText);
				resources.Add(new Resource
				{
					ApplicationId = applicationId,
					CategoryId = MessageQueueCategories.RabbitMQDisk,
					Name = node.Name,
					Description = specificDisk?.Description,
					StatusCode = diskStatus,
					LogText = diskText
				});

				// Memory follows the same rule with its own list, so a node may have a specific
				// disk entry and default memory limits.
				var specificMemory = broker.SpecificFreeMemory.FirstOrDefault(m => Strings.Compare(m.Name, node.Name, true));
				var memoryStatus = FreeMemoryHelper.EvaluateFreeMemory(specificMemory ?? broker.FreeMemory, node, out var memoryText);
				resources.Add(new Resource
				{
					ApplicationId = applicationId,
					CategoryId = MessageQueueCategories.RabbitMQMemory,
					Name = node.Name,
					Description = specificMemory?.Description,
					StatusCode = memoryStatus,
					LogText = memoryText
				});
			}
		}

		/// <summary>
		/// Adds one resource per monitored queue, then one Unavailable resource per specific entry
		/// whose queue the broker did not list.
		/// </summary>
		private static void QueueResources(SettingsModel settingsModel, int applicationId, QueueManager broker, List<Queue> queues, List<Resource> resources)
		{
			// Sorting by virtual host, then name, decides which of two clashing names keeps the
			// plain name and which gets the [n] suffix.
			foreach (var queue in queues.OrderBy(q => q.VirtualHost).ThenBy(q => q.Name))
			{
				// Filters are tested against the queue name only, not the virtual host, so a
				// filter excludes matching queues in every virtual host.
				if (broker.ExcludeFilters.Where(f => f.Enabled).Any(f => Regex.IsMatch(queue.Name, f.Filter, RegexOptions.IgnoreCase)))
					continue;

				// The specific entry must match virtual host and name exactly; otherwise the
				// broker's QueueQuota applies.
				var specificQueue = FindSpecificQueue(broker, queue.VirtualHost, queue.Name);
				var resource = new Resource
				{
					ApplicationId = applicationId,
					CategoryId = MessageQueueCategories.RabbitMQQueue,
					Name = ResourceName(queue.VirtualHost, queue.Name),
					Description = specificQueue?.Description,
					StatusCode = EvaluateQueue(specificQueue ?? broker.QueueQuota, queue, settingsModel.CultureInfo, out var logText),
					LogText = logText
				};

				// Resources are unique by case-ignored name, so "Orders" beside "orders" becomes
				// "Orders [1]".
				var uniqueName = QueueEvaluationHelper.GetUniqueNameAndCount(resources.Where(r => r.CategoryId == MessageQueueCategories.RabbitMQQueue).Select(r => r.Name), resource.Name, out var nameCount);
				// Null means the name is still free among the queue resources added so far.
				if (uniqueName != null)
				{
					// Appended to any specific description, which keeps its text in front.
					resource.Description += $"Original name is: {resource.Name}. The [{nameCount}] at the end is to handle the fact that Resources in Gallerel are unique by case ignored names";
					resource.Name = uniqueName;
				}

				resources.Add(resource);
			}

			// Matching is exact on both parts; an excluded queue that the broker lists is neither
			// rated above nor reported here.
			foreach (var specificQueue in broker.SpecificQueues.Where(sq => !queues.Any(q => q.VirtualHost == sq.VirtualHostName && q.Name == sq.Name)))
			{
				resources.Add(new Resource
				{
					ApplicationId = applicationId,
					CategoryId = MessageQueueCategories.RabbitMQQueue,
					Name = ResourceName(specificQueue.VirtualHostName, specificQueue.Name),
					Description = specificQueue.Description,
					StatusCode = ResourceStatusCode.Unavailable,
					LogText = "This queue no longer exists or cannot be accessed with the current credentials"
				});
			}
		}

		/// <summary>
		/// Depth is checked for Fixed and ComesFirst, the share of x-max-length for Percent and
		/// ComesFirst, and the age of the first message (its timestamp property) always. A queue
		/// whose first message has no timestamp cannot be too old.
		/// </summary>
		private static ResourceStatusCode EvaluateQueue(QuotaTimeLimit limit, Queue queue, string cultureInfo, out string logText)
		{
			// A missing limit counts as None, so the percent branch below only runs with a
			// non-null limit.
			var evaluationType = limit?.EvaluationType ?? EvaluationType.None;
			// Null depth tells EvaluateMessages not to check the count, as for None and Percent.
			int? depth = evaluationType == EvaluationType.Fixed || evaluationType == EvaluationType.ComesFirst ? queue.Messages : (int?)null;

			// With no messages, or a first message without timestamp, MaxValue keeps the age check
			// from ever tripping.
			var timestamp = DateTime.MaxValue;
			var timeText = string.Empty;
			if (queue.Messages > 0 && queue.OldestMessageDateTime.HasValue)
			{
				timestamp = queue.OldestMessageDateTime.Value;
				// The {0} and {1} placeholders are left in the text passed to EvaluateMessages;
				// the arrival time is shown in local time in the configured culture.
				timeText = "{0}, the first message on the queue arrived at '" + SourceHelper.GetCultureDateTimeFormat(cultureInfo, timestamp.ToLocalTime()) + "' and is older than the threshold of {1}";
			}

			var status = QueueEvaluationHelper.EvaluateMessages(limit, timestamp, depth, out logText, timeText, "{0}, the number of messages on the queue exceeds the threshold of {1}");

			// Skipped when the queue has no positive x-max-length (a null MaxLength compares
			// false) or the status is already Error.
			if ((evaluationType == EvaluationType.Percent || evaluationType == EvaluationType.ComesFirst) && queue.MaxLength > 0 && status != ResourceStatusCode.Error)
			{
				var usagePercentage = MQHelper.GetUsagePercentage(queue.Messages, queue.MaxLength.Value);
				// An error quota overrides a Warn from depth or age; with ErrorQuota 80 and a
				// usage of 85, the result is Error with this text.
				if (limit.ErrorQuota > 0 && usagePercentage > limit.ErrorQuota)
				{
					logText = $"Error, the queue is {usagePercentage:0.#}% full, above the threshold of {limit.ErrorQuota}% of its max length {queue.MaxLength}";
					status = ResourceStatusCode.Error;
				}
				else if (status == ResourceStatusCode.Ok && limit.WarningQuota > 0 && usagePercentage > limit.WarningQuota)
				{
					logText = $"Warning, the queue is {usagePercentage:0.#}% full, above the threshold of {limit.WarningQuota}% of its max length {queue.MaxLength}";
					status = ResourceStatusCode.Warn;
				}
			}

			return status;
		}

		#endregion

		#region Actions on resources

		/// <summary>
		/// Fills the edit form with the specific entry's values, else the broker defaults, else an
		/// empty limit; useBrokerDefaults tells the form which case applies.
		/// </summary>
		public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
		{
			if (!IsAuthenticated()) { return Response_Unauthorized(); }
			// The three names arrive URL-encoded and are decoded in place before any comparison.
			StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			try
			{
				var broker = GetBroker(RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>()), applicationName);
				object data;
				string template;

				if (Strings.Compare(categoryName, MessageQueueCategoryName.RabbitMQQueue, true))
				{
					// Matched by resource name, so "prod/orders" finds the entry with virtual host
					// "prod" and name "orders".
					var specificQueue = broker.SpecificQueues.FirstOrDefault(q => Strings.Compare(ResourceName(q.VirtualHostName, q.Name), resourceName, false));
					// The cast lets ?? join a SpecificQueue with the base QuotaTimeLimit defaults.
					var limit = (QuotaTimeLimit)specificQueue ?? broker.QueueQuota ?? new QuotaTimeLimit();
					data = new
					{
						useBrokerDefaults = specificQueue == null,
						resourceName,
						categoryName,
						applicationName,
						description = specificQueue?.Description,
						evaluationTypes = GetEvaluationTypes(new List<EvaluationType> { EvaluationType.None, EvaluationType.Fixed, EvaluationType.Percent, EvaluationType.ComesFirst }, limit.EvaluationType),
						evaluationType = (int)limit.EvaluationType,
						warningLimit = limit.WarningLimit,
						errorLimit = limit.ErrorLimit,
						warningQuota = limit.WarningQuota,
						errorQuota = limit.ErrorQuota,
						warningTimeSpan = limit.WarningTimeSpan.ToString(),
						errorTimeSpan = limit.ErrorTimeSpan.ToString()
					};
					// Names the embedded template that GetTemplate loads; Disk and Memory use
					// their own.
					template = "QueueEdit";
				}
				else if (Strings.Compare(categoryName, MessageQueueCategoryName.RabbitMQDisk, true))
				{
					var specificDisk = broker.SpecificFreeDisk.FirstOrDefault(d => Strings.Compare(d.Name, resourceName, true));
					var limit = specificDisk ?? broker.FreeDisk ?? new Limit();
					data = new
					{
						useBrokerDefaults = specificDisk == null,
						resourceName,
						categoryName,
						applicationName,
						description = specificDisk?.Description,
						evaluationTypes = GetEvaluationTypes(new List<EvaluationType> { EvaluationType.None, EvaluationType.Fixed }, limit.EvaluationType),
						evaluationType = (int)limit.EvaluationType,
						warningLimit = limit.WarningLimit,
						errorLimit = limit.ErrorLimit
					};
					template = "DiskEdit";
				}
				else if (Strings.Compare(categoryName, MessageQueueCategoryName.RabbitMQMemory, true))
				{
					var specificMemory = broker.SpecificFreeMemory.FirstOrDefault(m => Strings.Compare(m.Name, resourceName, true));
					var limit = (QuotaLimit)specificMemory ?? broker.FreeMemory ?? new QuotaLimit();
					data = new
					{
						useBrokerDefaults = specificMemory == null,
						resourceName,
						categoryName,
						applicationName,
						description = specificMemory?.Description,
						evaluationTypes = GetEvaluationTypes(new List<EvaluationType> { EvaluationType.None, EvaluationType.Fixed, EvaluationType.Percent }, limit.EvaluationType),
						evaluationType = (int)limit.EvaluationType,
						warningLimit = limit.WarningLimit,
						errorLimit = limit.ErrorLimit,
						warningQuota = limit.WarningQuota,
						errorQuota = limit.ErrorQuota
					};
					template = "MemoryEdit";
				}
				else
				{
					// Returned before any template is chosen; an unknown broker instead throws in
					// GetBroker and gets the 500 below.
					return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' does not match any of the Categories implementing the Edit action");
				}

				var collection = new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate(template) };
				return Response_Ok_WithEtag(collection);
			}
			catch (Exception err)
			{
				return Response_InternalServerError("500", "Exception", $"Failed to Edit the thresholds for '{resourceName}'.\r\n{err.Message}");
			}
		}

		/// <summary>
		/// Saves the thresholds as the queue's specific entry, which is created on the first save.
		/// </summary>
		public ApiCollection SaveQueueThresholds(string resourceName, string categoryName, string applicationName, string data)
		{
			// Runs inside SaveThresholds, which writes the file only if this delegate finishes
			// without throwing.
			return SaveThresholds(resourceName, categoryName, applicationName, MessageQueueCategoryName.RabbitMQQueue, (settingsModel, broker) =>
			{
				var thresholds = JsonConvert.DeserializeObject<QueueThresholds>(data);
				var specificQueue = broker.SpecificQueues.FirstOrDefault(q => Strings.Compare(ResourceName(q.VirtualHostName, q.Name), resourceName, false));

				if (specificQueue == null)
				{
					// The virtual host and name are taken from the broker, since a resource name
					// such as "a/b" can be either.
					Queue queue;
					using (var connection = Connect(broker))
					{
						queue = new RabbitMQManager(connection).GetQueues().FirstOrDefault(q => Strings.Compare(ResourceName(q.VirtualHost, q.Name), resourceName, false))
							?? throw new Exception($"The broker has no queue named '{resourceName}'");
					}

					specificQueue = new SpecificQueue { VirtualHostName = queue.VirtualHost, Name = queue.Name };
					broker.SpecificQueues.Add(specificQueue);
					// Kept sorted by virtual host and name, as GetCollectionConfiguration shows
					// them.
					broker.SpecificQueues = broker.SpecificQueues.OrderBy(q => q.VirtualHostName).ThenBy(q => q.Name).ToList();
				}

				specificQueue.Description = thresholds.Description;
				specificQueue.EvaluationType = thresholds.EvaluationType;
				specificQueue.WarningLimit = thresholds.WarningLimit;
				specificQueue.ErrorLimit = thresholds.ErrorLimit;
				specificQueue.WarningQuota = thresholds.WarningQuota;
				specificQueue.ErrorQuota = thresholds.ErrorQuota;
				// A time span the parser rejects throws, which leaves the file unchanged and
				// returns 500.
				specificQueue.WarningTimeSpan = TimeSpan.Parse(thresholds.WarningTimeSpan);
				specificQueue.ErrorTimeSpan = TimeSpan.Parse(thresholds.ErrorTimeSpan);
			});
		}

		public ApiCollection SaveDiskThresholds(string resourceName, string categoryName, string applicationName, string data)
		{
			return SaveThresholds(resourceName, categoryName, applicationName, MessageQueueCategoryName.RabbitMQDisk, (settingsModel, broker) =>
			{
				var thresholds = JsonConvert.DeserializeObject<DiskThresholds>(data);
				var specificDisk = broker.SpecificFreeDisk.FirstOrDefault(d => Strings.Compare(d.Name, resourceName, true));

				if (specificDisk == null)
				{
					// Disk and memory entries are named by the node, so the resource name is used
					// as is and the list is not re-sorted.
					specificDisk = new SpecificFreeDisk { Name = resourceName };
					broker.SpecificFreeDisk.Add(specificDisk);
				}

				specificDisk.Description = thresholds.Description;
				specificDisk.EvaluationType = thresholds.EvaluationType;
				specificDisk.WarningLimit = thresholds.WarningLimit;
				specificDisk.ErrorLimit = thresholds.ErrorLimit;
			});
		}

		public ApiCollection SaveMemoryThresholds(string resourceName, string categoryName, string applicationName, string data)
		{
			return SaveThresholds(resourceName, categoryName, applicationName, MessageQueueCategoryName.RabbitMQMemory, (settingsModel, broker) =>
			{
				var thresholds = JsonConvert.DeserializeObject<MemoryThresholds>(data);
				var specificMemory = broker.SpecificFreeMemory.FirstOrDefault(m => Strings.Compare(m.Name, resourceName, true));

				if (specificMemory == null)
				{
					specificMemory = new SpecificFreeMemory { Name = resourceName };
					broker.SpecificFreeMemory.Add(specificMemory);
				}

				specificMemory.Description = thresholds.Description;
				specificMemory.EvaluationType = thresholds.EvaluationType;
				specificMemory.WarningLimit = thresholds.WarningLimit;
				specificMemory.ErrorLimit = thresholds.ErrorLimit;
				specificMemory.WarningQuota = thresholds.WarningQuota;
				specificMemory.ErrorQuota = thresholds.ErrorQuota;
			});
		}

		/// <summary>
		/// Checks the category before touching the file, so thresholds of one kind can never be
		/// saved under another category.
		/// </summary>
		private ApiCollection SaveThresholds(string resourceName, string categoryName, string applicationName, string expectedCategory, System.Action<SettingsModel, QueueManager> update)
		{
			if (!IsAuthenticated()) { return Response_Unauthorized(); }
			StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			if (!Strings.Compare(categoryName, expectedCategory, true))
			{
				return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' does not match the Category '{expectedCategory}' of these thresholds");
			}

			try
			{
				var settingsModel = RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());
				// The delegate changes the broker object inside settingsModel in place;
				// SaveConfigToFile then writes that whole model.
				update(settingsModel, GetBroker(settingsModel, applicationName));
				SaveConfigToFile(settingsModel);

				var collection = new Collection { Items = new List<Item> { new Item { Data = new ExecutedActionMessage { StatusOk = true } } } };
				return Response_Ok(collection);
			}
			catch (Exception err)
			{
				LogError($"Failed to save the '{categoryName}' thresholds of '{resourceName}'", err);
				return Response_InternalServerError("500", "Exception", $"Failed to save the '{categoryName}' thresholds of '{resourceName}'.\r\n{err.Message}");
			}
		}

		/// <summary>
		/// Reads the broker's full queue list live on each call and picks the queue by resource
		/// name; only the queue category is supported.
		/// </summary>
		public ApiCollection Details(string resourceName, string categoryName, string applicationName)
		{
			if (!IsAuthenticated()) { return Response_Unauthorized(); }
			StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			if (!Strings.Compare(categoryName, MessageQueueCategoryName.RabbitMQQueue, true))
			{
				return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
			}

			try
			{
				var settingsModel = RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());
				var broker = GetBroker(settingsModel, applicationName);

				Queue queue;
				using (var connection = Connect(broker))
				{
					queue = new RabbitMQManager(connection).GetQueues().FirstOrDefault(q => Strings.Compare(ResourceName(q.VirtualHost, q.Name), resourceName, false))
						?? throw new Exception($"The broker has no queue named '{resourceName}'");
				}

				var data = new
				{
					resourceName,
					applicationName,
					virtualHost = queue.VirtualHost,
					name = queue.Name,
					state = queue.State,
					messages = queue.Messages,
					maxLength = queue.MaxLength,
					durable = queue.Durable,
					autoDelete = queue.AutoDelete,
					oldestMessage = queue.OldestMessageDateTime.HasValue ? SourceHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, queue.OldestMessageDateTime.Value.ToLocalTime()) : string.Empty
				};

				var collection = new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate("QueueDetails") };
				return Response_Ok(collection);
			}
			catch (Exception err)
			{
				var errorMessage = $"There is a problem to show the details about the resource: '{resourceName}'.\r\n{err.GetBaseException().Message}";
				LogError(errorMessage, err);
				return Response_InternalServerError("500", "Exception", errorMessage);
			}
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Served from the cache for DefaultCacheTime seconds; any error becomes a 500 with its
		/// message.
		/// </summary>
		public override ApiCollection Configuration()
		{
			try
			{
				if (!IsAuthenticated()) { return Response_Unauthorized(); }

				var configuration = _cache.GetOrAdd(_configurationCacheKey, () => GetCollectionConfiguration(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
				return Response_Ok_WithEtag(CreateCollection_SingleOk(configuration));
			}
			catch (Exception err)
			{
				LogError("There is a problem to fetch the Configuration", err);
				return Response_InternalServerError("500", "Error", "There is a problem to fetch the Configuration. Error: " + err.Message);
			}
		}

		public override ApiCollection SaveConfiguration(string settings)
		{
			try
			{
				if (!IsAuthenticated()) { return Response_Unauthorized(); }

				// The posted settings are refreshed first, so missing lists are filled before they
				// are written.
				var settingsModel = RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(settings));
				SaveConfigToFile(settingsModel);

				// SaveConfigToFile has just removed the entry, so this rebuilds it from the file
				// just written.
				return Response_Ok(CreateCollection_SingleOk(_cache.GetOrAdd(_configurationCacheKey, () => GetCollectionConfiguration(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime))));
			}
			catch (Exception err)
			{
				LogError("There is a problem to save the configuration", err);
				return Response_InternalServerError("500", "Error while saving settings", err.Message);
			}
		}

		/// <summary>
		/// Sorts brokers, specific queues and exclude filters by ordinal comparison so the form
		/// lists them in a stable order; disk and memory entries keep their file order.
		/// </summary>
		private RemoteConfiguration GetCollectionConfiguration()
		{
			var settingsModel = RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

			settingsModel.Brokers.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));
			foreach (var broker in settingsModel.Brokers)
			{
				broker.SpecificQueues.Sort((a, b) => string.Compare(ResourceName(a.VirtualHostName, a.Name), ResourceName(b.VirtualHostName, b.Name), StringComparison.Ordinal));
				broker.ExcludeFilters.Sort((a, b) => string.Compare(a.Filter, b.Filter, StringComparison.Ordinal));
			}

			return new RemoteConfiguration
			{
				Settings = SettingsToJson(settingsModel, Formatting.None, ProtectedStringConverterSettings.Encrypt),
				Schema = RemoteConfigJsonHelper.GetSchema()
			};
		}

		public override ApiCollection ExportConfiguration()
		{
			return ExportConfiguration<RemoteConfigurationSettingsModel>();
		}

		public override ApiCollection ImportConfiguration(string settings)
		{
			// Both entries are removed before the import runs, whether or not it succeeds.
			_cache.Remove(_configurationCacheKey);
			_cache.Remove(_sourceCacheKey);
			return ImportConfiguration<RemoteConfigurationSettingsModel>(settings);
		}

		/// <summary>
		/// Order matters: service settings are updated first, then the file is written, then both
		/// caches are dropped so the next Source or Configuration reads the new file.
		/// </summary>
		private void SaveConfigToFile(SettingsModel settingsModel)
		{
			UpdateServiceSettingsFromModel(ref _settings, settingsModel);
			WriteToSettingsFileJson(settingsModel);

			_cache.Remove(_configurationCacheKey);
			_cache.Remove(_sourceCacheKey);
		}

		/// <summary>
		/// Fills the lists and limits a settings file may lack, so the rest of the agent can walk
		/// them, and stamps the latest version.
		/// </summary>
		public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
		{
			// A file without brokers yields an empty list, so Source then has no applications or
			// resources.
			if (settingsModel.Brokers == null)
			{
				settingsModel.Brokers = new List<QueueManager>();
			}

			// Only the lists are filled; QueueQuota, FreeDisk and FreeMemory may stay null, which
			// the rating and Edit code cover with ?? fallbacks.
			foreach (var broker in settingsModel.Brokers)
			{
				broker.SpecificQueues = broker.SpecificQueues ?? new List<SpecificQueue>();
				broker.SpecificFreeDisk = broker.SpecificFreeDisk ?? new List<SpecificFreeDisk>();
				broker.SpecificFreeMemory = broker.SpecificFreeMemory ?? new List<SpecificFreeMemory>();
				broker.ExcludeFilters = broker.ExcludeFilters ?? new List<ExcludeFilter>();
			}

			// Always overwritten, whatever version the file had; the same instance is returned
			// after these in-place changes.
			settingsModel.Version = LatestVersion;
			return settingsModel;
		}

		public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
		{
			settings.EnableDebugOutput = settingsModel.Debug;
			settings.Environment = settingsModel.Environment;
			// DebugFlag is static, so this switch affects the whole process, not just this
			// instance.
			DebugFlag.DebugMode = settingsModel.Debug;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// A queue in the default virtual host "/" is named by its name alone, any other as
		/// "vhost/name".
		/// </summary>
		private static string ResourceName(string virtualHost, string name)
		{
			// "prod" and "orders" give "prod/orders"; "/" and "a/b" also give "a/b", the clash
			// SaveQueueThresholds resolves through the broker.
			return virtualHost == "/" ? name : virtualHost + "/" + name;
		}

		private static SpecificQueue FindSpecificQueue(QueueManager broker, string virtualHost, string name)
		{
			// Uses ordinal == on both parts, unlike the resource-name lookups in Edit and the save
			// actions.
			return broker.SpecificQueues.FirstOrDefault(q => q.VirtualHostName == virtualHost && q.Name == name);
		}

		private static QueueManager GetBroker(SettingsModel settingsModel, string applicationName)
		{
			// Returns the first broker with the name, whether enabled or not; the exception
			// becomes the 500 answer of the calling action.
			return settingsModel.Brokers.FirstOrDefault(b => Strings.Compare(b.Name, applicationName, false))
				?? throw new Exception($"Could not find a broker named '{applicationName}'. Someone may have recently changed the configuration; wait a while, then retry the operation.");
		}

		/// <summary>
		/// The settings allow 0-300 seconds and default to 10.
		/// </summary>
		private static int TimeoutSeconds(QueueManager broker) => broker.Timeout > 0 ? broker.Timeout : 10;

		private static RabbitMQConnectionManager Connect(QueueManager broker)
		{
			// The caller owns the returned connection; every caller here disposes it with using.
			return new RabbitMQConnectionManager(broker.Username, broker.Password, broker.APIUri, TimeoutSeconds(broker));
		}

		private static List<object> GetEvaluationTypes(List<EvaluationType> evaluationTypes, EvaluationType evaluationType)
		{
			// With Percent selected, the list holds None, Fixed and Percent with Percent marked
			// "selected"; ComesFirst is shown as "Comes First".
			return evaluationTypes.Select(e => (object)new { displayValue = e == EvaluationType.ComesFirst ? "Comes First" : e.ToString(), value = (int)e, selected = evaluationType == e ? "selected" : string.Empty }).ToList();
		}

		private static Template GetTemplate(string name)
		{
			// "QueueEdit" loads the resource
			// "Gallerel.MonitoringAgent.RabbitMQ.Templates.QueueEdit.html" from this assembly.
			return EmbeddedResources.GetTemplate("Gallerel.MonitoringAgent.RabbitMQ.Templates." + name + ".html", Assembly.GetAssembly(typeof(ServiceApi)));
		}

		#endregion
	}
}
