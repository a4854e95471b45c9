using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Threading.Tasks;

namespace Gallerel.Agent.IBM.Abstractions
{
	public interface IExternalLogManagerFactory
	{
		/// <summary>
		/// Creates and configures an ExternalLogManager instance for Log API integration.
		/// </summary>
		global::Gallerel.Libraries.Core.ExternalLogManager Get(
			string connectionString,
			string domainUser);
	}
}

namespace Gallerel.Agent.IBM.Abstractions
{
	public interface ILogApiService
	{

		/// <summary>
		/// Sends a batch of log events to the Logging API.
		/// </summary>
		Task<List<global::Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto>> SendBatchAsync(
			List<global::Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto> logEvents,
			global::Gallerel.Agent.IBM.Models.Settings.LogApi logApi,
			CancellationToken ct);

		/// <summary>
		/// Tests if the Log API is accessible by calling the /api/log/alive endpoint.
		/// </summary>
		/// <param name="logApiUrl">The base URL of the Log API endpoint.</param>
		/// <returns>True if the Log API responds with success; otherwise, false.</returns>
		Task<bool> IsLogApiAliveAsync(string logApiUrl);
	}
}

namespace Gallerel.Agent.IBM.Abstractions
{
	public interface ILogDatabaseService
	{

		/// <summary>
		/// Sends a batch of log events to the database via stored procedure.
		/// </summary>
		Task<List<global::Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto>> SendBatchAsync(List<global::Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto> logEvents, string connectionString, CancellationToken token);
	}
}

namespace Gallerel.Agent.IBM.Abstractions
{
	public interface ISequenceNumberGeneratorService
	{

		/// <summary>
		/// Gets the next sequence number. Thread-safe.
		/// </summary>
		/// <returns>The next sequence number in the series.</returns>
		/// <exception cref="InvalidOperationException">Thrown when sequence initialization fails.</exception>
		long GetNext();
	}
}

namespace Gallerel.Agent.IBM.DataPipelines
{
	public enum SourceType
	{
		AIDiagnostics = 0,
		MonitoringIBMMQ = 1,
		LoggingIBMMQ = 2,
		QueueManager = 3,
		Queue = 4,
		Channel = 5,
		Topic = 6,
		Listener = 7
	}
}

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Abstractions
{
	public interface IErrorHandler
	{
		SourceType HandledType { get; }

		Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token);
	}
}

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Abstractions
{
	public interface ILogAcknowledgementHandler
	{
		SourceType HandledType { get; }

		Task HandleAckAsync(LogUnionType message, CancellationToken token);
	}
}

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Helpers
{
	/// <summary>
	/// Parses IBM MQ audit messages and converts them to LogEventDto objects.
	/// </summary>
	public interface IIIBMessageParser
	{
		/// <summary>
		/// Parses an XML message from IBM MQ and converts it to a LogEventDto.
		/// </summary>
		/// <param name="xmlMessage">The XML message content.</param>
		/// <param name="defaultLogStatus">The default log status to use.</param>
		/// <param name="defaultMessageType">The default message type if not found in XML.</param>
		/// <returns>A populated LogEventDto instance.</returns>
		global::Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto Parse(string xmlMessage, int defaultLogStatus, string defaultMessageType);

		/// <summary>
		/// Parses an XML message from IBM MQ and converts it to a LogEventDto.
		/// </summary>
		/// <param name="xmlMessage">The XML message content.</param>
		/// <param name="defaultLogStatus">The default log status to use.</param>
		/// <param name="defaultMessageType">The default message type if not found in XML.</param>
		/// <param name="fallbackDateTime">Fallback timestamp from IBM PutDateTime, used when XML LoggedDateTime is absent.</param>
		/// <returns>A populated LogEventDto instance.</returns>
		global::Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto Parse(string xmlMessage, int defaultLogStatus, string defaultMessageType, DateTimeOffset? fallbackDateTime);
	}
}

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models
{
	public enum ResourceType
	{
		/// <summary>Identifies the Queue Manager resource.</summary>
		QueueManager = 0,

		/// <summary>Identifies the Queue resource.</summary>
		LocalQueue = 1,

		/// <summary>Identifies an Alias Queue resource.</summary>
		AliasQueue = 2,

		/// <summary>Identifies the Topic resource.</summary>
		Topic = 3,

		/// <summary>Identifies the Listener resource.</summary>
		Listener = 4,

		/// <summary>Identifies the Channel resource.</summary>
		Channel = 5,

		/// <summary>Identifies a Client Connection instance.</summary>
		ClientConnection = 6,

		/// <summary>Identifies a Cluster Queue resource.</summary>
		ClusterQueue = 7,

		/// <summary>Identifies a Remote Queue resource.</summary>
		RemoteQueue = 8,

		/// <summary>Identifies a Model Queue resource.</summary>
		ModelQueue = 9,
	}
}

namespace Gallerel.Agent.IBM.Extensions
{
	public interface IChatClientFactory
	{
		global::Microsoft.Extensions.AI.IChatClient GetChatClient();
	}
}

namespace Gallerel.Agent.IBM.Models
{
	/// <summary>
	/// Code values named MQRC, MQRCCF, MQIACF, MQCHS and MQOT carry the IBM MQ names they are
	/// compared with.
	/// </summary>
	public static class IBMMQConstants
	{
		public const int DefaultPcfTimeoutSeconds = 110;

		public const int MaxTimeoutSeconds = 1800;

		public const int MinTimeoutSeconds = 1;

		public const int MillisecondsPerSecond = 1000;

		public const int DefaultQueueListCapacity = 4096;

		public const int DefaultNameListCapacity = 8192;

		public const int DefaultStringBuilderCapacity = 128;

		public const int DefaultMaxMessagesToRetrieve = 100;

		/// <summary>
		/// 104857600 bytes is 100 MiB, the largest message length handled.
		/// </summary>
		public const int MaxMessageLengthBytes = 104857600;

		/// <summary>
		/// Message identifiers are 24 bytes, shown as 48 hex characters at two per byte.
		/// </summary>
		public const int MessageIdByteLength = 24;

		public const int ParallelismDivisor = 10;

		/// <summary>
		/// At most 20 missed queues are described in the diagnostic log; the remainder is only
		/// counted.
		/// </summary>
		public const int MissingQueueSampleSize = 20;

		public const int MissingQueueFirstBatchSize = 10;

		public const int ProgressReportingDivisor = 10;

		public const int MinProgressReportingInterval = 10;

		/// <summary>
		/// Used as the instance limit when no limit applies.
		/// </summary>
		public const int UnlimitedMaxInstc = 999999999;

		/// <summary>
		/// The default group size per wildcard pattern passed to LcpWildcardBuilder.Build.
		/// </summary>
		public const int DefaultLcpTargetGroupSize = 400;

		public const int DefaultLcpReconciliationTargetGroupSize = 200;

		/// <summary>
		/// Patterns shorter than three characters before the star are not produced by the wildcard
		/// search.
		/// </summary>
		public const int DefaultLcpMinPrefixLength = 3;

		/// <summary>
		/// The group limit checked after each child in the wildcard search; exact names added later
		/// can push the total past it.
		/// </summary>
		public const int DefaultLcpMaxWildcardGroups = 4000;

		public const int DefaultMaxParallelPcfConnections = 16;

		/// <summary>
		/// A year this far ahead is used as the value that turns resource deletion off.
		/// </summary>
		public const int DisableResourceDeletionYear = 3000;

		public const double PercentageMultiplier = 100d;

		/// <summary>
		/// Smallest divisor used so that a ratio never divides by zero.
		/// </summary>
		public const double MinDivisor = 1E-3;

		/// <summary>
		/// 17 and 31 are the usual seed and multiplier for combining field hash codes.
		/// </summary>
		public const int HashCodeInitialValue = 17;

		public const int HashCodeMultiplier = 31;

		public const int MQRC_NOT_AUTHORIZED = 2035;

		public const int MQRC_Q_MGR_NOT_AVAILABLE = 2059;

		public const int MQRC_UNKNOWN_OBJECT_NAME = 2085;

		public const int MQRC_GET_INHIBITED = 2016;

		public const int MQRC_PUT_INHIBITED = 2051;

		public const int MQRCCF_CFSL_PARM_ID_ERROR = 3033;

		public const int MQRC_NO_MSG_AVAILABLE = 2033;

		public const int MQRC_UNKNOWN_ALIAS_BASE_Q = 2082;

		public const int MQIACF_OLDEST_MSG_AGE = 1227;

		public const int MQCHS_PAUSED = 13;

		public const int MQCHS_STOPPED = 6;

		public const int MQCHS_RETRYING = 5;

		public const int MQCHS_RUNNING = 7;

		public const int MQCHS_INACTIVE = 0;

		public const int MQCHS_BINDING = 3;

		public const int MQCHS_STARTING = 4;

		public const int MQCHS_STOPPING = 8;

		public const int HexBase = 16;

		public const int HexCharsPerByte = 2;

		/// <summary>
		/// The deletion step uses this threshold of three.
		/// </summary>
		public const int DeletionThreshold = 3;

		public const int MQOT_Q = 1;

		public const int MQOT_TOPIC = 2;
	}
}

namespace Gallerel.Agent.IBM.Models
{
	public enum Order
	{
		ASC,
		DESC
	}
}

namespace Gallerel.Agent.IBM.Models.Settings
{
	/// <summary>
	/// The TLS_RSA values start at 100, so they keep stable numbers even if ECDHE entries are added
	/// before them.
	/// </summary>
	public enum CipherSpecEnum
	{
		/// <summary>ECDHE_ECDSA_3DES_EDE_CBC_SHA256</summary>
		ECDHE_ECDSA_3DES_EDE_CBC_SHA256,
		/// <summary>ECDHE_ECDSA_AES_128_CBC_SHA256</summary>
		ECDHE_ECDSA_AES_128_CBC_SHA256,
		/// <summary>ECDHE_ECDSA_AES_128_GCM_SHA256</summary>
		ECDHE_ECDSA_AES_128_GCM_SHA256,
		/// <summary>ECDHE_ECDSA_AES_256_CBC_SHA384</summary>
		ECDHE_ECDSA_AES_256_CBC_SHA384,
		/// <summary>ECDHE_ECDSA_AES_256_GCM_SHA384</summary>
		ECDHE_ECDSA_AES_256_GCM_SHA384,
		/// <summary>ECDHE_ECDSA_NULL_SHA256</summary>
		ECDHE_ECDSA_NULL_SHA256,
		/// <summary>ECDHE_ECDSA_RC4_128_SHA256</summary>
		ECDHE_ECDSA_RC4_128_SHA256,
		/// <summary>ECDHE_RSA_3DES_EDE_CBC_SHA256</summary>
		ECDHE_RSA_3DES_EDE_CBC_SHA256,
		/// <summary>ECDHE_RSA_AES_128_CBC_SHA256</summary>
		ECDHE_RSA_AES_128_CBC_SHA256,
		/// <summary>ECDHE_RSA_AES_128_GCM_SHA256</summary>
		ECDHE_RSA_AES_128_GCM_SHA256,
		/// <summary>ECDHE_RSA_AES_256_CBC_SHA384</summary>
		ECDHE_RSA_AES_256_CBC_SHA384,
		/// <summary>ECDHE_RSA_AES_256_GCM_SHA384</summary>
		ECDHE_RSA_AES_256_GCM_SHA384,
		/// <summary>ECDHE_RSA_NULL_SHA256</summary>
		ECDHE_RSA_NULL_SHA256,
		/// <summary>ECDHE_RSA_RC4_128_SHA256</summary>
		ECDHE_RSA_RC4_128_SHA256,
		/// <summary>TLS_RSA_WITH_AES_128_CBC_SHA256</summary>
		TLS_RSA_WITH_AES_128_CBC_SHA256 = 100,
		/// <summary>TLS_RSA_WITH_AES_128_GCM_SHA256</summary>
		TLS_RSA_WITH_AES_128_GCM_SHA256,
		/// <summary>TLS_RSA_WITH_AES_256_CBC_SHA256</summary>
		TLS_RSA_WITH_AES_256_CBC_SHA256,
		/// <summary>TLS_RSA_WITH_AES_256_GCM_SHA384</summary>
		TLS_RSA_WITH_AES_256_GCM_SHA384,
		/// <summary>TLS_RSA_WITH_DES_CBC_SHA</summary>
		TLS_RSA_WITH_DES_CBC_SHA,
		/// <summary>TLS_RSA_WITH_NULL_SHA256</summary>
		TLS_RSA_WITH_NULL_SHA256,
		/// <summary>TLS_RSA_WITH_RC4_128_SHA256</summary>
		TLS_RSA_WITH_RC4_128_SHA256,
		/// <summary>TLS_AES_128_GCM_SHA256</summary>
		TLS_AES_128_GCM_SHA256,
		/// <summary>TLS_AES_256_GCM_SHA384</summary>
		TLS_AES_256_GCM_SHA384,
		/// <summary>TLS_CHACHA20_POLY1305_SHA256</summary>
		TLS_CHACHA20_POLY1305_SHA256,
		/// <summary>TLS_AES_128_CCM_SHA256</summary>
		TLS_AES_128_CCM_SHA256,
		/// <summary>TLS_AES_128_CCM_8_SHA256</summary>
		TLS_AES_128_CCM_8_SHA256
	}
}

namespace Gallerel.Agent.IBM.Models.Settings
{
	/// <summary>
	/// Specifies the type of evaluation method for connection limits.
	/// </summary>
	public enum EvaluationType
	{
		/// <summary>No evaluation type specified.</summary>
		None,
		/// <summary>Fixed value evaluation.</summary>
		Fixed,
		/// <summary>Percentage-based evaluation.</summary>
		Percent,
		/// <summary>ComesFirst evaluation type.</summary>
		ComesFirst
	}
}

namespace Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit
{
	/// <summary>
	/// Its members keep the same order and numeric values as EvaluationType, so stored values
	/// convert between the two by number.
	/// </summary>
	public enum EvaluationTypeVersion16
	{
		None,
		Fixed,
		Percent,
		ComesFirst
	}
}

namespace Gallerel.Libraries.SettingsProtection
{
	public interface ISaveProtectedSettingsService
	{
		Task SaveAsync(SettingsRoot settingsRoot);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel environmentSettingsModel);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.VersionSettingsModel versionSettingsModel);

		Task SaveAsync(global::Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.SerilogSettingsModel serilogSettingsModel);

		Task SaveAsync(global::Gallerel.Agent.IBM.Settings.UseLazyLoadingSettingsModel useLazyLoadingSettingsModel);

		Task SaveAsync(global::Gallerel.Agent.IBM.Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel);

		Task SaveAsync(global::Gallerel.Agent.IBM.Settings.AgentSettingsModel agentSettingsModel);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings);

		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel allowedHostsSettingsModel);

		/// <summary>
		/// Saves all sections together, taking the same arguments as Serialize.
		/// </summary>
		Task SaveAsync(global::Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel environmentSettingsModel, global::Gallerel.Libraries.Agent.Settings.VersionSettingsModel versionSettingsModel, global::Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel, global::Gallerel.Libraries.Agent.Settings.AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, global::Gallerel.Libraries.Agent.Settings.SerilogSettingsModel serilogSettingsModel, global::Gallerel.Agent.IBM.Settings.UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, global::Gallerel.Agent.IBM.Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel, global::Gallerel.Agent.IBM.Settings.AgentSettingsModel agentSettingsModel, global::Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings, global::Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel allowedHostsSettingsModel);

		string Serialize(global::Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel environmentSettingsModel, global::Gallerel.Libraries.Agent.Settings.VersionSettingsModel versionSettingsModel, global::Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel, global::Gallerel.Libraries.Agent.Settings.AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, global::Gallerel.Libraries.Agent.Settings.SerilogSettingsModel serilogSettingsModel, global::Gallerel.Agent.IBM.Settings.UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, global::Gallerel.Agent.IBM.Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel, global::Gallerel.Agent.IBM.Settings.AgentSettingsModel agentSettingsModel, global::Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings, global::Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel allowedHostsSettingsModel);
	}
}
