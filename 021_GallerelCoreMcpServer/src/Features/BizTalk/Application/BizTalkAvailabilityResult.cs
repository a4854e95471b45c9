/*
 * Carries whether BizTalk is available and, if not, an optional reason.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public record BizTalkAvailabilityResult(bool IsAvailable, string? UnavailableReason);
