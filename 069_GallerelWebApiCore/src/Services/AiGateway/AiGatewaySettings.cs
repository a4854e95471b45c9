/*
 * Reads the stored AI settings, keeps the API key apart from the rest, and turns that key into one
 * the chat model can use. Read parses the system parameter and returns the settings with the key
 * cleared from Config and held only in StoredKey. DecryptKeyAsync then takes that result and
 * returns no key, the stored key unchanged, or the decrypted key. A key the certificate cannot
 * decrypt is reported as a message the user can act on, not thrown.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Exceptions;

namespace Gallerel.WebAPICore.Services.AiGateway;

/// <summary>
/// The AI settings as <see cref="AiGatewayManager"/> stores them. The stored key may be protected with this
/// Web API's SecretManagement certificate, which the ASP.NET Core process has no business holding, so it is
/// decrypted here rather than by anything that would otherwise have to carry the certificate.
/// </summary>
public sealed class AiGatewaySettings(
	SystemParameterManager systemParameters,
	SecretManager secretManager,
	ILogger<AiGatewaySettings> logger)
{
	/// <summary>Problem reported when the stored key cannot be read, after the certificate was replaced or the database moved.</summary>
	public const string KeyUndecryptableMessage = "The API key cannot be decrypted with the Web API's SecretManagement certificate; restore that certificate or re-enter the key on the AI settings page.";

	/// <summary>Reads the stored settings, except the key itself.</summary>
	public AiGatewayStoredSettings Read()
	{
		var aiSettings = AiSettings.Parse(systemParameters.GetByKey(SystemParameterKeys.AI)?.Value);
		var storedKey = aiSettings.Config.ApiKey;
		// The key is cleared from Config so the config can be handed on without it; from here on
		// only StoredKey carries it.
		aiSettings.Config.ApiKey = null;

		return new AiGatewayStoredSettings(
			ChatEnabled: aiSettings.Flags.EnableMcpChat,
			Config: aiSettings.Config,
			StoredKey: storedKey);
	}

	/// <summary>The key as the chat model can use it, or why there is none.</summary>
	public async Task<AiGatewayKey> DecryptKeyAsync(AiGatewayStoredSettings stored)
	{
		var storedKey = stored.StoredKey;
		// Null and empty both give None, which has no Problem, so callers can tell "no key stored"
		// apart from "key unreadable".
		if (string.IsNullOrEmpty(storedKey))
		{
			return AiGatewayKey.None;
		}

		// A key that is not protected is returned as stored, and the certificate is never touched.
		if (!AiSettings.IsProtected(storedKey))
		{
			return AiGatewayKey.Plain(storedKey);
		}

		try
		{
			return AiGatewayKey.Plain(await secretManager.DecryptAsync(storedKey));
		}
		catch (DecryptionFailedException exception)
		{
			logger.LogWarning(exception, "The AI API key cannot be decrypted with this Web API's SecretManagement certificate");
			return AiGatewayKey.Undecryptable(KeyUndecryptableMessage);
		}
	}
}

/// <summary>The AI settings as <see cref="AiGatewaySettings.Read"/> returns them, the key still stored as such.</summary>
/// <param name="ChatEnabled">Whether the chat is switched on.</param>
/// <param name="Config">The provider settings.</param>
/// <param name="StoredKey">The key as stored, possibly certificate-protected. Never out over an endpoint.</param>
public sealed record AiGatewayStoredSettings(bool ChatEnabled, AiConfig Config, string? StoredKey)
{
	/// <summary>True when a key is stored, decryptable or not.</summary>
	public bool HasApiKey => !string.IsNullOrEmpty(StoredKey);

	/// <summary>Describes the settings without the stored key.</summary>
	public override string ToString()
		=> $"AiGatewayStoredSettings {{ ChatEnabled = {ChatEnabled}, Provider = {Config.Provider}, HasApiKey = {HasApiKey} }}";
}

/// <summary>The API key as the chat model can use it.</summary>
public sealed class AiGatewayKey
{
	/// <summary>
	/// The constructor is private, so the factories allow only three shapes: a value without a
	/// problem, a problem without a value, or neither.
	/// </summary>
	private AiGatewayKey(string? value, string? problem)
	{
		Value = value;
		Problem = problem;
	}

	/// <summary>The key in plain text, or null when there is none to use - see <see cref="Problem"/>.</summary>
	public string? Value { get; }

	/// <summary>Why there is no key to use, or null when there is one, or when there is simply none stored.</summary>
	public string? Problem { get; }

	/// <summary>A key to use as is.</summary>
	public static AiGatewayKey Plain(string value) => new(value, null);

	/// <summary>No key to use, but for a reason the user can act on.</summary>
	public static AiGatewayKey Undecryptable(string problem) => new(null, problem);

	/// <summary>No key is stored at all - not necessarily a problem, a local model needs none.</summary>
	public static AiGatewayKey None { get; } = new(null, null);
}
