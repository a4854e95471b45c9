/*
 * Models an API Management operation resource. Its properties hold the HTTP method, a URL
 * template, policies as plain text, and request and response contracts. ParameterContract is
 * shared: operations use it for template parameters, requests for headers and query parameters,
 * responses for headers, and representations for form parameters. Representations describe each
 * content type with a sample, schema id and type name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class Operation : AzureResource
{
	[JsonProperty("properties")]
	public OperationProperties Properties { get; set; }
}

public class OperationProperties : BaseProperties
{
	[JsonProperty("method")]
	public string Method { get; set; }

	/// <summary>
	/// Held as one string, not parsed.
	/// </summary>
	[JsonProperty("policies")]
	public string Policies { get; set; }

    [JsonProperty("request")]
    public RequestContract Request { get; set; }

	[JsonProperty("responses")]
	public List<ResponseContract> Responses { get; set; }

    [JsonProperty("templateParameters")]
    public List<ParameterContract> TemplateParameters { get; set; }

	/// <summary>
	/// The property name starts in lower case, unlike its siblings, but JsonProperty binds it to
	/// urlTemplate all the same.
	/// </summary>
	[JsonProperty("urlTemplate")]
	public string urlTemplate { get; set; }
}

public class RequestContract
{
	[JsonProperty("description")]
	public string Description { get; set; }

    [JsonProperty("headers")]
    public List<ParameterContract> Headers { get; set; }

    [JsonProperty("queryParameters")]
    public List<ParameterContract> QueryParameters { get; set; }

    [JsonProperty("representations")]
    public List<RepresentationContract> Representations { get; set; }
}

public class ParameterContract
{
	[JsonProperty("defaultValue")]
	public string DefaultValue { get; set; }

	[JsonProperty("description")]
	public string Description { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	/// <summary>
	/// False when the key is absent.
	/// </summary>
	[JsonProperty("required")]
	public bool Required { get; set; }

	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>
	/// Stays null when the key is absent.
	/// </summary>
	[JsonProperty("values")]
	public List<string> Values { get; set; }
}

public class RepresentationContract
{
	[JsonProperty("contentType")]
	public string ContentType { get; set; }

    [JsonProperty("formParameters")]
    public List<ParameterContract> FormParameters { get; set; }

	[JsonProperty("sample")]
	public string Sample { get; set; }

	[JsonProperty("schemaId")]
	public string SchemaId { get; set; }

	[JsonProperty("typeName")]
	public string TypeName { get; set; }
}

public class ResponseContract
{
	[JsonProperty("description")]
	public string Description { get; set; }

    [JsonProperty("headers")]
    public List<ParameterContract> Headers { get; set; }

    [JsonProperty("representations")]
    public List<RepresentationContract> Representations { get; set; }

	/// <summary>
	/// An int, so an absent key gives 0 and a JSON null fails to deserialize.
	/// </summary>
	[JsonProperty("statusCode")]
	public int StatusCode { get; set; }
}
