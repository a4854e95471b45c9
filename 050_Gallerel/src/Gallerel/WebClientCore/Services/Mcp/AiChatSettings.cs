namespace Gallerel.WebClientCore.Services.Mcp;

using Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// The assistant's model settings, with the API key already decrypted.
/// </summary>
/// <param name="Config">The stored settings; their <see cref="AiConfig.ApiKey" /> field may hold the protected form.</param>
/// <param name="ApiKey">The clear-text API key, or null when the provider needs none or the key cannot be read.</param>
/// <param name="KeyProblem">Why the key could not be read, or null.</param>
public sealed record AiChatSettings(AiConfig Config, string? ApiKey, string? KeyProblem);
