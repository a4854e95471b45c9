using System.Collections.Generic;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Publisher (orchestration) extracted from a BizTalk route certainty detail (RB-007).
/// </summary>
/// <param name="OrchestrationName">Extracted orchestration name segment.</param>
/// <param name="ApplicationName">Optional application name segment.</param>
/// <param name="PortName">Optional inbound port name segment.</param>
/// <param name="ShapeName">Optional shape name segment.</param>
/// <param name="IsCertain">True when the route row carried IsCertain = true.</param>
/// <param name="MatchedProperties">Per-loop matched-property rows on the certainty detail.</param>
public sealed record BizTalkRoutePublisherDto(
    string OrchestrationName,
    string ApplicationName,
    string PortName,
    string ShapeName,
    bool IsCertain,
    IReadOnlyList<string> MatchedProperties);

/// <summary>
/// Source extracted from a BizTalk route source detail (RB-007).
/// </summary>
/// <param name="ReceivePortName">Inbound receive port name.</param>
/// <param name="ApplicationName">Owning BizTalk application.</param>
/// <param name="Kind">Source kind (e.g. File Receive Location).</param>
/// <param name="Exists">True when the receive port still exists in the catalog.</param>
public sealed record BizTalkRouteSourceDto(
    string ReceivePortName,
    string ApplicationName,
    string Kind,
    bool Exists);

/// <summary>
/// Related-article summary returned alongside the route detail.
/// </summary>
/// <param name="ArticleId">Numeric article id surfaced to clients.</param>
/// <param name="Title">Human-readable article title.</param>
/// <param name="Slug">Kebab-case navigation slug.</param>
/// <param name="Identity">Optional stable publishing identity.</param>
public sealed record BizTalkRouteArticleDto(
    int ArticleId,
    string Title,
    string Slug,
    string? Identity = null);

/// <summary>
/// Route-index facet entry with a count (RB-009).
/// </summary>
/// <param name="Value">Facet value.</param>
/// <param name="Count">Number of matching routes.</param>
public sealed record BizTalkRouteFacetDto(
    string Value,
    int Count);
