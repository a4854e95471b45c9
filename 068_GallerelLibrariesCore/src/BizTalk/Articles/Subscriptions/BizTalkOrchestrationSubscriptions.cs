namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

/// <summary>The subscriptions one orchestration's designer model declares.</summary>
public sealed class BizTalkOrchestrationSubscriptions
{
    public string? OrchestrationFullName { get; set; }

    public List<BizTalkOrchestrationActivatingReceiveModel> ActivatingReceives { get; } = new();

    public List<BizTalkOrchestrationCorrelatedReceiveModel> CorrelatedReceives { get; } = new();

    public List<BizTalkOrchestrationPublishModel> Publishes { get; } = new();

    /// <summary>The .odx designer model the subscriptions were parsed from.</summary>
    public string? DesignerModel { get; set; }
}
