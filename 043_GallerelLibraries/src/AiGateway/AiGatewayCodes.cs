/*
 * Defines the string codes that mark an AI call as refused or failed, so every caller compares
 * against the same constants.
 */
namespace Gallerel.AiGateway;

/// <summary>
/// Error codes for a refused or failed AI call.
/// </summary>
public static class AiGatewayCodes
{
    public const string ModelUnreachable = "model-unreachable";
    public const string KeyUndecryptable = "key-undecryptable";
    public const string NotConfigured = "not-configured";
    public const string NotEnabled = "not-enabled";
    public const string Failed = "failed";
}
