/*
 * Models a certificate resource whose properties carry subject, thumbprint and an expiration date.
 */
using System;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class Certificate : AzureResource
{
	[JsonProperty("properties")]
	public CertificateProperties Properties { get; set; }
}

public class CertificateProperties
{
	/// <summary>
	/// Typed as DateTime, so an absent key leaves DateTime.MinValue and a JSON null fails to
	/// deserialize.
	/// </summary>
	[JsonProperty("expirationDate")]
	public DateTime ExpirationDate { get; set; }

	[JsonProperty("subject")]
	public string Subject { get; set; }

	[JsonProperty("thumbprint")]
	public string Thumbprint { get; set; }
}
