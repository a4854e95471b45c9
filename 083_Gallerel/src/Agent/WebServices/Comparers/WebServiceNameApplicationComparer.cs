using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.Comparers;

/// <summary>
/// Two configurations are equal when their names match ignoring case and their ApplicationId values
/// are equal.
/// </summary>
public class WebServiceNameApplicationComparer : IEqualityComparer<WebServiceConfiguration>
{
	public bool Equals(WebServiceConfiguration? x, WebServiceConfiguration? y)
	{
		// Handle nulls
		if (x == null && y == null)
			return true;

		if (x == null || y == null)
			return false;

		// Compare by Name first
		if (!string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase))
			return false;

		// Then compare by Application
		return x.ApplicationId == y.ApplicationId;
	}

	public int GetHashCode(WebServiceConfiguration obj)
	{
		if (obj == null)
			return 0;

		// Generate hash code from both properties
		var messageTypeHash = obj.Name?.GetHashCode(StringComparison.OrdinalIgnoreCase) ?? 0;
		// The name hash ignores case to agree with Equals. A null name or ApplicationId hashes to
		// 0.
		var messageApplicationHash = obj.ApplicationId?.GetHashCode() ?? 0;

		// Combine them using XOR
		return messageTypeHash ^ messageApplicationHash;
	}
}
