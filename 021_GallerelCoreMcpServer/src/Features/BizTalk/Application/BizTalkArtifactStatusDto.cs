/*
 * Immutable positional record holding four status strings for a BizTalk artifact.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public record BizTalkArtifactStatusDto(
    string ConfigurationState,
    string TrackingState,
    string RuntimeState,
    string GallerelPresence
);
