/*
 * Extends Resource with an Action string and a constructor that builds one from an existing
 * Resource by assigning each listed property in turn.
 */
namespace Gallerel.Libraries.Model.Config.ControlDynamicValues
{
    public class ControlDynamicValueResource : Resource
    {
        public ControlDynamicValueResource()
        {
        }

        /// <summary>
        /// Every property is read from resource, so a null argument throws NullReferenceException
        /// on the first assignment.
        /// </summary>
        public ControlDynamicValueResource(Resource resource)
        {
            ResourceId = resource.ResourceId;
            Name = resource.Name;
            ArtifactRenaming = resource.ArtifactRenaming;
            Description = resource.Description;
            ErrorCode = resource.ErrorCode;
            StatusCode = resource.StatusCode;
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
        }

        /// <summary>
        /// Neither constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public string Action { get; set; }
    }
}
