using System;

namespace Gallerel.ServiceDefaults.Constants {
	/// <summary>
	/// Members are const or static readonly. Const values are copied into calling assemblies at
	/// build time, so changing one means rebuilding every project that uses it.
	/// </summary>
	public static class ProjectConstants {
		public static class WebApiCore {
			/// <summary>
			/// Must match the host in BaseAddressUri below, because service discovery resolves that
			/// host by resource name. Rename both together.
			/// </summary>
			public const string Name = "gallerel-webapicore";
			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-webapicore");
		}

		public static class WebClientCore {
			public const string Name = "gallerel-webclientcore";
			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-webclientcore");
		}

		public static class LogApiCore {
			public const string Name = "gallerel-logapicore";
			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-logapicore");
		}

		public static class MonitoringServiceCore {
			public const string Name = "gallerel-monitoringservicecore";
			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-monitoringservicecore");
		}

		public static class LoggingServiceCore {
			public const string Name = "gallerel-loggingservicecore";
			/// <summary>
			/// Only this service fixes a port here. Changing it moves its endpoint for every
			/// caller.
			/// </summary>
			public const int Port = 8080;
			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-loggingservicecore");
		}

		/// <summary>
		/// Defines development environment constants used across Aspire and AppHost projects.
		/// </summary>
		public class GallerelEnvironment
		{
			/// <summary>
			/// Environment name constant. Must match appsettings.Development.json and Azure Container Apps GALLEREL_ENVIRONMENT env var.
			/// Values: "DEV", "TEST".
			/// </summary>
			public const string Name = "DEV";

			/// <summary>
			/// SQL database name constant. Must match Azure SQL database name pattern: Gallerel_{GALLEREL_ENVIRONMENT}_{DbType}.
			/// </summary>
			public const string ConfigurationDatabaseName = "Gallerel_DEV_Config";
		}

		public static class McpServer
        {
			public const string Name = "gallerel-mcpserver";
			/// <summary>
			/// HTTP request header used to identify who originated an <c>/mcp</c> request (or similar).
			/// Internal Gallerel clients (e.g. WebClient) set this so the MCP server can label <c>User-Agent</c>
			/// (e.g. <c>Gallerel WebClient MCP/7.11.3.0</c>) when forwarding to Log API. External Visual Studio Code
			/// still reports its normal <c>vscode/...</c> agent.
			/// </summary>
			public const string ClientHeader = "X-Gallerel-Mcp-Client";
			/// <summary>Value for <see cref="ClientHeader"/> when the request comes from the Gallerel WebClient SPA</summary>
			public const string WebClientHeaderValue = "webclient";

			// Use https+http for service-to-service communication so Aspire resolves to HTTPS first, HTTP fallback
			public static readonly Uri BaseAddressUri = new Uri("https+http://gallerel-mcpserver");
		}

		public static class ConfigDatabase {
			public const string Name = "GallerelConfig";
			/// <summary>
			/// This path is relative, so it resolves against the running process's directory. It
			/// climbs four levels before entering the database project's Debug output.
			/// </summary>
			public const string LocalDacpacRelativePath = @"..\..\..\..\Gallerel.ConfigDatabase.Core\bin\Debug\Gallerel.ConfigDatabase.dacpac";
			/// <summary>
			/// This is a parameter key, not a checksum value. The stored value is compared to
			/// decide whether the dacpac changed.
			/// </summary>
			public const string DacpacChecksumParameterKey = "ConfigDatabaseDacpacChecksum";
			public const string DbInitParametersChecksumParameterKey = "DbInitParametersChecksum";
		}

		/// <summary>
		/// Standard mount points inside container deployment images.
		/// </summary>
		public static class ContainerPaths {
			public const string ConfigDacpacPath = "/dacpac/Gallerel.ConfigDatabase.dacpac";
			/// <summary>
			/// This is a directory with a trailing slash, unlike ConfigDacpacPath, which names a
			/// file. Append a file name to this one before use.
			/// </summary>
			public const string LogDacpacPath = "/app/dacpac/";
			public const string SqlPackagePath = "/opt/sqlpackage/sqlpackage";
			public const string CertificatesPath = "/certificates";
		}

		/// <summary>
		/// Customer name constant used for Configuration Database initialization parameters.
		/// This constant defines the default customer name stored in the Configuration Database.
		/// </summary>
		public static class CustomerName {
			public const string Default = "VALRITO";
		}

		public static class IdentityProvider {
			public const string Name = "identity-provider-discovery-endpoint";
			public const int Port = 8080;
		}

		/// <summary>
		/// MailDev SMTP + Web UI sink container name and wire port.
		/// </summary>
		public static class MailDev
		{
			public const string Name = "gallerel-maildev";
			/// <summary>
			/// Port 25 is the standard SMTP port that senders connect to. The web UI is served
			/// separately.
			/// </summary>
			public const int Port = 25; // https://github.com/maildev/maildev#web-server-maildev-web
		}

		/// <summary>
		/// Defines Ollama container constants used in VALRITO.AppHost for local AI development.
		/// </summary>
		public static class Ollama
		{
			public const string Name = "gallerel-ollama";
			public const string ModelResourceName = "gallerel-ollama-model";
			public const string DataVolumeName = "GallerelOllamaData";
			/// <summary>
			/// These names are AppHost parameter keys. Changing them breaks any existing parameter
			/// values stored under the old keys.
			/// </summary>
			public const string EnableParameter = "enable-ollama";
			public const string ModelParameter = "ollama-model";
			/// <summary>
			/// Uses the Ollama name:tag form. It applies only when ModelParameter supplies no other
			/// model.
			/// </summary>
			public const string DefaultModel = "qwen2.5:7b";
			/// <summary>
			/// This key holds the AI setting that was in effect before local Ollama was enabled, so
			/// that setting can be restored.
			/// </summary>
			public const string AiBackupParameterKey = "AiBeforeLocalOllama";
			/// <summary>
			/// Kept as a string so it can be passed directly as an environment or parameter value.
			/// The model's context window is 32768 tokens.
			/// </summary>
			public const string ContextLength = "32768";
		}

		public static class SqlServer
		{
			public const string Name = "gallerelsqlserver";
			/// <summary>
			/// Must match the host port the SQL container is published on. Connection strings built
			/// from it depend on this value.
			/// </summary>
			public const int Port = 1234;
		}

		/// <summary>
		/// Webhook.site .NET container name and wire port (HTTP).
		/// </summary>
		public static class WebhookDump
		{
			public const string Name = "gallerel-webhookdump";
			public const int Port = 5000;
		}
	}
}
