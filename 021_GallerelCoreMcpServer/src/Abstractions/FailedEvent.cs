/*
 * Immutable record holding one logged event's fields, plus the service, system and integration
 * names linked to it.
 */
namespace Gallerel.Core.McpServer.Abstractions;

public sealed record FailedEvent(
	string EventId,
	DateTimeOffset LogDateTimeUtc,
	string? EndPointName,
	string? MessageTypeName,
	long LogStatus,
	string? LogStatusDescription,
	string? LogText,
	IReadOnlyList<string> Services,
	IReadOnlyList<string> Systems,
	IReadOnlyList<string> Integrations);
