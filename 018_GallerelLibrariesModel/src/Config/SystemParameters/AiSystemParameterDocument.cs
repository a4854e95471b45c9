/*
 * Reads and rewrites a JSON object of AI system parameters, touching only its "mcp" child property
 * and passing the rest through unchanged. Each public method parses its input with ParseRoot,
 * which rejects blank or non-object JSON. It then finds the child by a case-insensitive name,
 * edits the tree and serializes it back compactly. McpSystemParameterSettings is the typed view
 * read from and written into that child. No state is kept between calls, and each call works on a
 * freshly parsed tree.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
	/// <summary>
	/// MCP configuration inside the type-specific parameter object.
	/// </summary>
	public sealed class McpSystemParameterSettings
	{
		/// <summary>
		/// Gets or sets the public MCP endpoint path.
		/// </summary>
		[JsonProperty("mcpEndpointPath")]
		public string McpEndpointPath { get; set; }

		/// <summary>
		/// Gets or sets the configured AI provider.
		/// </summary>
		[JsonProperty("provider")]
		public string Provider { get; set; }

		/// <summary>
		/// Gets or sets the configured model name.
		/// </summary>
		[JsonProperty("model")]
		public string Model { get; set; }

		/// <summary>
		/// Gets or sets the configured endpoint URL.
		/// </summary>
		[JsonProperty("endpoint")]
		public string Endpoint { get; set; }

		/// <summary>
		/// Gets or sets the configured API key.
		/// </summary>
		[JsonProperty("apiKey")]
		public string ApiKey { get; set; }

		/// <summary>
		/// Gets or sets the configured deployment name.
		/// </summary>
		[JsonProperty("deploymentName")]
		public string DeploymentName { get; set; }

		/// <summary>
		/// Gets or sets the configured system prompt.
		/// </summary>
		[JsonProperty("systemPrompt")]
		public string SystemPrompt { get; set; }
	}

	/// <summary>
	/// Preserves MCP configuration inside the type-specific AI parameter object.
	/// </summary>
	public static class AiSystemParameterDocument
	{
		public const string McpPropertyName = "mcp";

		/// <summary>
		/// Only the property's presence is checked, so this returns true even when the mcp value is
		/// JSON null or not an object.
		/// </summary>
		public static bool ContainsMcp(string json)
		{
			return FindMcpProperty(ParseRoot(json)) != null;
		}

		public static bool TryGetMcpSettings(string json, out McpSystemParameterSettings settings)
		{
			var root = ParseRoot(json);
			var property = FindMcpProperty(root);
			// A missing property and an explicit null both mean no settings rather than an error,
			// while a string, array or number value throws below.
			if (property == null || property.Value.Type == JTokenType.Null)
			{
				settings = null;
				return false;
			}

			if (property.Value.Type != JTokenType.Object)
			{
				throw new JsonSerializationException("The AI.mcp value must be a JSON object.");
			}

			settings = property.Value.ToObject<McpSystemParameterSettings>()
				?? throw new JsonSerializationException("The AI.mcp value could not be read.");
			return true;
		}

		public static string SetMcpSettings(string json, McpSystemParameterSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			var root = ParseRoot(json);
			// Starting from the stored object keeps any extra keys already inside it. If the
			// stored value is null or not an object, a new empty object is used instead.
			var existing = FindMcpProperty(root)?.Value as JObject ?? new JObject();

			SetProperty(existing, "mcpEndpointPath", settings.McpEndpointPath);
			SetProperty(existing, "provider", settings.Provider);
			SetProperty(existing, "model", settings.Model);
			SetProperty(existing, "endpoint", settings.Endpoint);
			SetProperty(existing, "apiKey", settings.ApiKey);
			SetProperty(existing, "deploymentName", settings.DeploymentName);
			SetProperty(existing, "systemPrompt", settings.SystemPrompt);

			// These two keys are dropped on every write, so they never survive a save through this
			// method.
			RemoveProperty(existing, "mcpServerScope");
			RemoveProperty(existing, "resourceUrl");

			// Removing every case variant first leaves exactly one lowercase "mcp" key, which is
			// appended at the end of the root.
			RemoveProperty(root, McpPropertyName);
			root.Add(McpPropertyName, existing);
			return Serialize(root);
		}

		public static string RemoveMcpSettings(string json)
		{
			var root = ParseRoot(json);
			RemoveProperty(root, McpPropertyName);
			return Serialize(root);
		}

		/// <summary>
		/// Both inputs must be JSON objects. Any mcp in publicJson is discarded, and the current
		/// one, if any, is deep-cloned so the two trees share no nodes. Example: current
		/// {"mcp":{"model":"x"},"a":1} and public {"b":2,"MCP":5} give {"b":2,"mcp":{"model":"x"}}.
		/// </summary>
		public static string ReplacePublicSettingsPreservingMcp(string currentJson, string publicJson)
		{
			var currentRoot = ParseRoot(currentJson);
			var publicRoot = ParseRoot(publicJson);
			var currentMcp = FindMcpProperty(currentRoot);

			RemoveProperty(publicRoot, McpPropertyName);
			if (currentMcp != null)
			{
				publicRoot.Add(McpPropertyName, currentMcp.Value.DeepClone());
			}

			return Serialize(publicRoot);
		}

		private static readonly JsonSerializerSettings SerializationSettings = new JsonSerializerSettings
		{
			Formatting = Formatting.None,
			StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
		};

		private static JObject ParseRoot(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				throw new JsonSerializationException("The AI System Parameter must be a JSON object.");
			}

			var token = JToken.Parse(json);
			if (token.Type != JTokenType.Object)
			{
				throw new JsonSerializationException("The AI System Parameter must be a JSON object.");
			}

			return (JObject)token;
		}

		private static JProperty FindMcpProperty(JObject root)
		{
			return root.Properties()
				.FirstOrDefault(property => string.Equals(property.Name, McpPropertyName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Replaces a key whose name matches in any letter case. A null value is written as an
		/// explicit JSON null rather than omitted.
		/// </summary>
		private static void SetProperty(JObject target, string name, string value)
		{
			target.Properties()
				.FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
				?.Remove();
			target.Add(name, value == null ? JValue.CreateNull() : new JValue(value));
		}

		private static void RemoveProperty(JObject target, string name)
		{
			// ToList snapshots the matches so that removing them does not alter the sequence being
			// enumerated.
			foreach (var property in target.Properties().Where(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)).ToList())
			{
				property.Remove();
			}
		}

		private static string Serialize(JObject value)
		{
			return JsonConvert.SerializeObject(value, SerializationSettings);
		}
	}
}
