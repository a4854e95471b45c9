using System.Collections.Generic;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// One route of a BizTalk article, as structured data.
/// </summary>
public sealed record BizTalkRouteDto(
    string Id,
    string SubscriberKind,
    string SubscriberName,
    string SubscriberFullName,
    string SubscriberApplicationName,
    int? FilterGroupIndex,
    string PortName,
    string FilterText,
    IReadOnlyList<BizTalkRouteSourceDto> Sources,
    IReadOnlyList<string> MessageTypes,
    IReadOnlyList<string> FilterProperties,
    string TargetAddress,
    string TargetAdapterName,
    string Status,
    string ContinuesInReceivePortName,
    string IntegrationKey,
    bool IsMessageTypeOnly,
    bool IsDirectBound,
    bool IsPublisherUnresolved,
    bool ActivationFilterKnown,
    string ActivationFilterNotReadReason,
    IReadOnlyList<string> ActivatingReceiveShapes,
    IReadOnlyList<BizTalkRoutePublisherDto> PublishedBy,
    IReadOnlyList<string> ActivationFilterBranches,
    IReadOnlyList<string> WaitsFor,
    bool IsDynamicSendPort,
    bool HasStaleReceivePortName,
    bool CrossesApplications,
    IReadOnlyList<BizTalkRouteArticleDto> AlsoIn);
