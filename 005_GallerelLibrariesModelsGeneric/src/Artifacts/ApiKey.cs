/*
 * Wraps an API key string with implicit conversions both ways, mapping null to null. It can also
 * read the key as semicolon-separated name=value pairs.
 */
namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable]
	public sealed class ApiKey : Base.Abstract.BaseString
	{
		public ApiKey()
		{
			_value = null;
		}

		public ApiKey(string apiKey)
		{
			_value = apiKey;
		}

		public static implicit operator ApiKey(string apiKey)
		{
			if (apiKey == null)
				return null;
			return new ApiKey(apiKey);
		}

		public static implicit operator string(ApiKey apiKey)
		{
			return apiKey?._value;
		}

		public override string ToString()
		{
			return _value;
		}

		public void GenerateNew()
		{
			// Replaces the value with a new GUID in its default hyphenated form.
			_value = System.Guid.NewGuid().ToString();
		}

		// https://learn.microsoft.com/en-us/azure/service-bus-messaging/service-bus-shared-access-signature-authentication#passing-a-shared-access-signature-without-using-the-portal
		public string GetServiceBusRelayAuthenticationValue(string key)
		{
			// Returns the text after the first '=' of the first pair whose name matches key
			// ignoring case, e.g. "A=1;B=x=y" with "b" gives "x=y"; a blank value or no match
			// gives empty. key must not be null.
			if (!string.IsNullOrWhiteSpace(_value))
			{
				var keyValues = _value.Split(';');

				foreach (var q in keyValues)
					if (q.ToLower().StartsWith(key.ToLower() + "="))
						return q.Split(['='], 2)[1];
			}

			return string.Empty;
		}
	}
}
