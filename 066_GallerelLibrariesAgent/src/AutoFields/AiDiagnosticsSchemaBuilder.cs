/*
 * Builds the settings form for AI diagnostics. It returns a flat list of field schemas keyed by
 * dotted paths under AiDiagnostics, a provider lookup table and an HTML tab caption. Every field
 * except the Enabled checkbox is tied to AiDiagnostics.Enabled through its attribute, so the form
 * shows or requires it only while that box is checked. The provider select reads its options from
 * $AutoField.values.AiProviders. The API key field compares the chosen provider against the
 * literal Ollama, which matches a key in GetAiProviders, so renaming either side breaks that link.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Libraries.Agent.AutoFields
{
	public static class AiDiagnosticsSchemaBuilder
	{
		/// <summary>
		/// Builds a new list on each call, so callers may add to it or reorder it without affecting
		/// later calls.
		/// </summary>
		public static List<ISchema> GetSchema()
		{
			// Each numeric field states its bounds twice: once as the max/min arguments of the
			// attribute and once inside the message texts. Changing a range, such as 60 to 3600
			// seconds for the interval, therefore means editing both places. The last checkbox
			// gets only AttributeShowOnCheckbox, which yields ngShow
			// "$data.AiDiagnostics.Enabled", so that field is shown with Enabled but is never
			// marked required.
			List<ISchema> schema =
			[
				// AI Diagnostics Enabled
				new SchemaCheckboxOverride(
					"AiDiagnostics.Enabled",
					"Enable AI Diagnostics",
					"When checked, AI diagnostics will monitor log files for errors and warnings to provide intelligent analysis"),

				// AI Provider Selection
				new SchemaSelectAttrMsgs(
					"AiDiagnostics.Provider",
					"AI Provider",
					"Select your AI provider",
					"key as value for (key,value) in $AutoField.values.AiProviders",
					new AttributeShowRequiredOnCheckbox("AiDiagnostics.Enabled"),
					new MessageRequired()
					{
						Required = "Please select an AI provider",
					}),

				// Endpoint URL
				new SchemaInputAttrMsgs(
					"AiDiagnostics.Endpoint",
					FieldType.text,
					"Endpoint URL",
					"Azure: https://your-resource.openai.azure.com/ | OpenAI: https://api.openai.com/v1 | Ollama: http://localhost:11434",
					new AttributeShowRequiredOnCheckbox("AiDiagnostics.Enabled"),
					new MessageRequired()
					{
						Required = "Endpoint URL is required",
					}),

				// API Key (optional for Ollama only)
				new SchemaInputAttrMsgs(
					"AiDiagnostics.ApiKey",
					FieldType.password,
					"API Key",
					"Azure OpenAI: from Azure portal | OpenAI: from platform.openai.com | Ollama: optional (leave empty)",
					new AttrShowRequiredExceptValue("AiDiagnostics.Enabled", "AiDiagnostics.Provider", "Ollama"),
					new MessageRequired()
					{
						Required = "API Key is required for Azure OpenAI and OpenAI.com",
					}),

				// Deployment/Model Name
				new SchemaInputAttrMsgs(
					"AiDiagnostics.DeploymentOrModel",
					FieldType.text,
					"Model/Deployment Name",
					"Azure: Deployment name (e.g., gpt-4o) | OpenAI: Model name (e.g., gpt-4o, gpt-3.5-turbo) | Ollama: Model name (e.g., phi3:mini, llama2)",
					new AttributeShowRequiredOnCheckbox("AiDiagnostics.Enabled"),
					new MessageRequired()
					{
						Required = "Model or deployment name is required",
					}),

				// Interval in Seconds
				new SchemaInputAttrMsgs(
					"AiDiagnostics.IntervalInSeconds",
					FieldType.number,
					"Scan Interval (seconds)",
					"How often to scan log files for errors and warnings (60-3600 seconds, recommended: 900)",
					new AttrShowRequiredConditionalMaxMinOnCheckbox("AiDiagnostics.Enabled", max: 3600, min: 60),
					new MessageRequiredMinMax(
						required: "Scan interval is required",
						min: "Minimum is 60 seconds",
						max: "Maximum is 3600 seconds")),

				// Max Tokens
				new SchemaInputAttrMsgs(
					"AiDiagnostics.MaxTokens",
					FieldType.number,
					"Max Tokens",
					"Maximum number of tokens in AI response (128-4096, default: 1024)",
					new AttrShowRequiredConditionalMaxMinOnCheckbox("AiDiagnostics.Enabled", max: 4096, min: 128),
					new MessageRequiredMinMax(
						required: "Max tokens is required",
						min: "Minimum is 128 tokens",
						max: "Maximum is 4096 tokens")),

				// Temperature
				new SchemaInputAttrMsgs(
					"AiDiagnostics.Temperature",
					FieldType.number,
					"Temperature",
					"AI creativity level: 0.0 = focused/deterministic, 1.0 = creative/random (default: 0.2)",
					new AttrShowRequiredConditionalMaxMinOnCheckbox("AiDiagnostics.Enabled", max: 1, min: 0),
					new MessageRequiredMinMax(
						required: "Temperature is required",
						min: "Minimum is 0.0",
						max: "Maximum is 1.0")),

				// Read All Log Files
				new SchemaCheckboxAttr(
					"AiDiagnostics.ReadAllLogFiles",
					FieldType.checkbox,
					"Read All Log Files",
					"When checked, analyzes all diagnostic log files (including rotated files). When unchecked, only analyzes the most recent log file for better performance",
					new AttributeShowOnCheckbox("AiDiagnostics.Enabled"))
			];

			return schema;
		}

		/// <summary>
		/// Keys are the stored provider values and values are the display labels, matching the "key
		/// as value" select expression. The Ollama key is the value the API key rule tests for.
		/// </summary>
		public static Dictionary<string, string> GetAiProviders()
		{
			return new Dictionary<string, string>
			{
				{ "Azure", "Azure OpenAI" },
				{ "OpenAI", "OpenAI.com" },
				{ "Ollama", "Ollama (Local)" },
			};
		}

		public static string GetTabLabel()
		{
			// The ban icon sits inside an ng-show on the negated Enabled flag, so it appears only
			// while diagnostics are off. The sparkles icon and the caption always show.
			return
				@"<span ng-show=""!$AutoField.this.AiDiagnostics.Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> <i class=""far fa-sparkles""></i> AI Diagnostics";
		}
	}
}
