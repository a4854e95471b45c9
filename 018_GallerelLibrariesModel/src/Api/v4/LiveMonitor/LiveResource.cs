/*
 * Extends Resource with data for the live monitor: dynamic values, their per-value counts, and
 * untyped action and metric lists. The copy constructor moves an existing Resource's members onto
 * a new LiveResource so these extras can be attached to it; the parameterless constructor leaves
 * every member at its default.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.LiveMonitor;

public partial class LiveResource : Resource
{
    public LiveResource()
    {

    }

    /// <summary>
    /// Assigns each listed member from the source one by one; a Resource member not assigned here
    /// keeps its default on the new instance. A null resource throws NullReferenceException on the
    /// first read.
    /// </summary>
    public LiveResource(Resource resource)
    {
        ResourceId = resource.ResourceId;
        Name = resource.Name;
        ArtifactRenaming = resource.ArtifactRenaming;
        Description = resource.Description;
        ErrorCode = resource.ErrorCode;
        StatusCode = resource.StatusCode;
        PreviousStatusCode = resource.PreviousStatusCode;
        LogText = resource.LogText;
        WebSite = resource.WebSite;
        IsDeleted = resource.IsDeleted;

        ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
        ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
        ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
        ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;

        CreatedBy = resource.CreatedBy;
        Created = resource.Created;
        ChangedBy = resource.ChangedBy;
        Changed = resource.Changed;

        AutoHealings = resource.AutoHealings;

        ArticleCount = resource.ArticleCount;
        Articles = resource.Articles;
        MonitorAgent = resource.MonitorAgent;
        Category = resource.Category;
        Application = resource.Application;

        CustomMetaDatas = resource.CustomMetaDatas;
    }


    public List<LiveDynamicValuesCount> DynamicValuesCount { get; set; }

    public List<LiveDynamicValue> DynamicValues { get; set; }

    /// <summary>
    /// Typed as object, so actions and metrics of any shape can be attached.
    /// </summary>
    public List<object> Actions { get; set; }

    public List<object> Metrics { get; set; }
}
