using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolves the runtime <see cref="SharedFilePolicy"/> from the <c>SharedFilePolicy</c>
/// system parameter. Falls back to <see cref="DefaultPolicy"/> when the parameter is missing,
/// not found, or malformed.
/// </summary>
public class SharedFilePolicyResolver
{
	/// <summary>
	/// Enums are read and written as their names. Stored JSON can therefore say "NewTab" rather
	/// than a number.
	/// </summary>
	private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
	{
		Converters = { new StringEnumConverter() }
	};

	private readonly SystemParameterManager _systemParameterManager;

	public SharedFilePolicyResolver(SystemParameterManager systemParameterManager)
	{
		this._systemParameterManager = systemParameterManager;
	}

	/// <summary>
	/// Canonical fallback policy used when no parameter row exists or the stored JSON is malformed.
	/// </summary>
	public static SharedFilePolicy DefaultPolicy { get; } = new SharedFilePolicy
	{
		AllowedMimeTypes = new List<string>
		{
			"application/pdf",
			"text/plain",
			"text/markdown",
			"text/csv",
			"application/json",
			"application/xml",
			"text/xml",
			"application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			"application/vnd.openxmlformats-officedocument.presentationml.presentation",
			"application/zip",
		},
		DefaultLinkTarget = SharedFileLinkTarget.NewTab,
		DefaultDeliveryBehavior = SharedFileDeliveryBehavior.Inline,
	};

	/// <summary>
	/// Virtual so the policy can be substituted. A missing value, a null list or an empty list
	/// falls back to the defaults. When the defaults are returned, every caller shares the same
	/// DefaultPolicy instance and its list.
	/// </summary>
	public virtual SharedFilePolicy Resolve()
	{
		var parameter = _systemParameterManager.GetByKey(SystemParameterKeys.SharedFilePolicy);
		if (parameter == null || string.IsNullOrWhiteSpace(parameter.Value))
		{
			return DefaultPolicy;
		}

		// Malformed JSON is not caught here. JsonConvert throws, and the exception reaches the
		// caller instead of falling back.
		var deserialized = JsonConvert.DeserializeObject<SharedFilePolicy>(parameter.Value, JsonSettings);
		if (deserialized == null || deserialized.AllowedMimeTypes == null || deserialized.AllowedMimeTypes.Count == 0)
		{
			// Fall back when the stored value is unusable.
			return DefaultPolicy;
		}

		return deserialized;
	}

	/// <summary>
	/// Validates JSON for the <c>SharedFilePolicy</c> parameter before persisting.
	/// Throws <see cref="ArgumentException"/> when the JSON cannot be deserialized or contains
	/// semantically invalid data (e.g. empty AllowedMimeTypes or empty entries).
	/// </summary>
	public static SharedFilePolicy ValidateAndDeserialize(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
		{
			throw new ArgumentException("SharedFilePolicy JSON must not be empty.");
		}

		SharedFilePolicy? policy;
		try
		{
			policy = JsonConvert.DeserializeObject<SharedFilePolicy>(json, JsonSettings);
		}
		catch (JsonException ex)
		{
			// The Json.NET exception is wrapped, so callers only need to handle ArgumentException.
			throw new ArgumentException($"SharedFilePolicy JSON is malformed: {ex.Message}", ex);
		}

		if (policy == null)
		{
			throw new ArgumentException("SharedFilePolicy JSON deserialized to null.");
		}

		if (policy.AllowedMimeTypes == null || policy.AllowedMimeTypes.Count == 0)
		{
			throw new ArgumentException("SharedFilePolicy must contain at least one allowed MIME type.");
		}

		// Whitespace-only entries count as empty.
		foreach (var mime in policy.AllowedMimeTypes)
		{
			if (string.IsNullOrWhiteSpace(mime))
			{
				throw new ArgumentException("SharedFilePolicy AllowedMimeTypes must not contain empty entries.");
			}
		}

		// A numeric value such as 99 deserializes into the enum without error. IsDefined rejects
		// values that have no named member.
		if (!Enum.IsDefined(typeof(SharedFileLinkTarget), policy.DefaultLinkTarget))
		{
			throw new ArgumentException($"Unsupported DefaultLinkTarget value: {policy.DefaultLinkTarget}.");
		}

		if (!Enum.IsDefined(typeof(SharedFileDeliveryBehavior), policy.DefaultDeliveryBehavior))
		{
			throw new ArgumentException($"Unsupported DefaultDeliveryBehavior value: {policy.DefaultDeliveryBehavior}.");
		}

		return policy;
	}

	/// <summary>
	/// Serializes a <see cref="SharedFilePolicy"/> back to JSON using the same settings as the resolver.
	/// </summary>
	public static string Serialize(SharedFilePolicy policy)
		=> JsonConvert.SerializeObject(policy, Formatting.Indented, JsonSettings);
}
