/*
 * Holds one C4 diagram with its metadata, scope and subject entities, audit fields and the
 * children it owns: boundaries, nodes, links, connectors, runtime steps, tags and custom metadata.
 * It implements IConfigItem directly and reports itself as a C4Diagram item. A new instance starts
 * as an active container diagram with empty child lists, so children can be added without creating
 * the lists first.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4DiagramModel : IConfigItem
    {
        public int C4DiagramId { get; set; }
        public int C4DiagramSetId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string? Description { get; set; }

        public C4DiagramType DiagramType { get; set; } = C4DiagramType.Container;

        public C4DiagramState DiagramState { get; set; } = C4DiagramState.Active;

        public C4DiagramMode DiagramMode { get; set; }

        public bool IsShared { get; set; }

        public int? OwnerId { get; set; } = null;

        public string? WebSite { get; set; }

        public int? ScopeEntityType { get; set; }
        public  int? ScopeEntityId { get; set; }
        /// <summary>
        /// Unlike the other scope fields, ScopeEntityName is declared non-nullable but has no
        /// default, so it is null until set.
        /// </summary>
        public string ScopeEntityName { get; set; }

        public C4NodeEntityType? SubjectEntityType { get; set; }
        public int? SubjectEntityId { get; set; }
        public string? SubjectEntityName { get; set; }

        public string? VersionBranch { get; set; }
        public int? VersionNumber { get; set; }
        public bool IsLatestVersion { get; set; }

        public int? ClonedFromC4DiagramId { get; set; }

        public string? C4DiagramSetName { get; set; }

        public string? GenerationKey { get; set; }

        public bool IsGenerated { get; set; }

        public string CreatedBy { get; set; } = string.Empty;

        public string ChangedBy { get; set; } = string.Empty;

        public DateTime Created { get; set; }

        public DateTime Changed { get; set; }

        public List<C4DiagramBoundaryModel> Boundaries { get; set; } = [];
        public List<C4DiagramNodeModel> Nodes { get; set; } = [];
        public List<C4DiagramLinkModel> Links { get; set; } = [];
        public List<C4DiagramConnectorModel> Connectors { get; set; } = [];
        public List<C4RuntimeStepModel> RuntimeSteps { get; set; } = [];

        public List<Tag> Tags { get; set; } = [];

        /// <summary>
        /// List of tags applied to this diagram for categorization and selective exposure.
        /// </summary>
        public List<ArticleTag> ArticleTags { get; set; } = new List<ArticleTag>();
        /// <summary>
        /// Has no default and stays null until assigned, unlike Tags.
        /// </summary>
        public List<CustomMetaData>? CustomMetaDatas { get; set; }

        public Gallerel.Libraries.Model.Config.Types.ConfigItemTypes GetConfigItemType()
        {
            return Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.C4Diagram;
        }

        public int? GetItemId()
        {
            // Always returns a value because C4DiagramId is a plain int; an unsaved diagram
            // returns 0.
            return C4DiagramId;
        }
    }
}
