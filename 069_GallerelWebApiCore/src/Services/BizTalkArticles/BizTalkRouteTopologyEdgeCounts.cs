using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Topology edge counts: activation filters, certain publishers and likely publishers.
/// </summary>
public sealed record BizTalkRouteTopologyEdgeCounts(int ActivationFilters, int CertainPublishers, int LikelyPublishers)
{
    /// <summary>No edges at all.</summary>
    public static readonly BizTalkRouteTopologyEdgeCounts None = new(0, 0, 0);

    /// <summary>Total edge count.</summary>
    public int Total => ActivationFilters + CertainPublishers + LikelyPublishers;

    /// <summary>Pointwise sum of two edge counts.</summary>
    public BizTalkRouteTopologyEdgeCounts Plus(BizTalkRouteTopologyEdgeCounts other) =>
        new(ActivationFilters + other.ActivationFilters,
            CertainPublishers + other.CertainPublishers,
            LikelyPublishers + other.LikelyPublishers);
}
