/*
 * Builds the settings-schema entry for a required web client base URL. Create pairs a string field
 * with the shared label and required message, and attaches a WebClientBaseUrlAttribute whose
 * visibility follows the given ngShow expression.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
	public static class WebClientUrlSchema
	{
		public const string Label = "Web Client URL Base Address";
		public const string RequiredMessage = "Web Client URL Base Address is required";

		public static SchemaInputAttrMsgs Create(string property, string description, string ngShow)
		{
			return new SchemaInputAttrMsgs(property, FieldType.text, Label, description,
				new WebClientBaseUrlAttribute(ngShow),
				new MessageRequired() { Required = RequiredMessage });
		}
	}

	public class WebClientBaseUrlAttribute: AttributeShowRequiredOnCheckbox
	{
		/// <summary>
		/// Serialized by Newtonsoft.Json as nWebClientBaseUrl, and starts empty.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "nWebClientBaseUrl")]
		public string NWebClientBaseUrl { get; set; } = "";

		public WebClientBaseUrlAttribute(string ngShow) : base("", false)
		{
			// NgRequired is set to the string "true", so every instance is marked required and
			// only its visibility varies.
			NgRequired = "true";
			NgShow = ngShow;
		}
	}
}
