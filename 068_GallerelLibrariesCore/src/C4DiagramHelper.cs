using Gallerel.Libraries.Model.Config;
using Types = Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Shared helper methods for C4 diagram operations (display names, Mermaid escaping, level filtering).
    /// </summary>
    public static class C4DiagramHelper
    {
        /// <summary>
        /// Gets a display name for a node, preferring the explicit DisplayName, then EntityName, then a typed fallback.
        /// </summary>
        /// <param name="node">The node model.</param>
        /// <returns>The display name.</returns>
        public static string NodeDisplayName(C4DiagramNodeModel node)
        {
            // IsNullOrEmpty lets an empty DisplayName fall through to the next choice, while a
            // name of only spaces is returned as it is.
            if (!string.IsNullOrEmpty(node.DisplayName))
                return node.DisplayName;

            if (!string.IsNullOrEmpty(node.EntityName))
                return node.EntityName;

            // The typed fallback needs both an id and a real entity type; with a type of None, the
            // id alone is not enough, and the name falls back to the node id, e.g. "Node_42".
            if (node.RepositoryEntityId.HasValue && node.RepositoryEntityType != Types.C4NodeEntityType.None)
                return $"{node.RepositoryEntityType}_{node.RepositoryEntityId}";

            return $"Node_{node.C4DiagramNodeId}";
        }

        /// <summary>
        /// Gets a display name for a boundary, preferring explicit DisplayName, then EntityName, then a typed fallback.
        /// </summary>
        /// <param name="boundary">The boundary model.</param>
        /// <returns>The display name.</returns>
        public static string BoundaryDisplayName(C4DiagramBoundaryModel boundary)
        {
            if (!string.IsNullOrEmpty(boundary.DisplayName))
                return boundary.DisplayName;

            // With no DisplayName, a boundary tied to domain 7 shows as "Domain_7"; there is no
            // EntityName step as there is for nodes.
            if (boundary.DomainId.HasValue)
                return $"Domain_{boundary.DomainId}";

            return $"Boundary_{boundary.C4DiagramBoundaryId}";
        }

        /// <summary>
        /// Escapes string values for safe usage in Mermaid syntax.
        /// Replaces double quotes with '#quot;' to prevent breaking generated C4 declarations.
        /// </summary>
        /// <param name="value">The raw string to escape.</param>
        /// <returns>The escaped string.</returns>
        public static string EscapeMermaid(string? value)
        {
            // Null becomes an empty string, so callers can put the result straight into generated
            // text.
            if (value is null)
                return string.Empty;

            // CRLF is replaced first so it turns into one space rather than two; every line break
            // is flattened because a newline would end the Mermaid statement early. For example
            // "a\r\nb" becomes "a b".
            return value
                .Replace("\r\n", " ")
                .Replace('\r', ' ')
                .Replace('\n', ' ')
                .Replace("\"", "#quot;");
        }

        /// <summary>
        /// Determines whether a connector should be skipped for a given diagram level.
        /// On System Landscape and Context diagrams, connectors are skipped when an endpoint is unknown
        /// or when either endpoint is a container-level or deeper element. Other levels skip nothing.
        /// </summary>
        /// <param name="connector">The connector model.</param>
        /// <param name="level">The diagram type being rendered.</param>
        /// <param name="nodesById">Dictionary mapping node IDs to node models for target type lookup.</param>
        /// <returns>True if the connector should be skipped in the generated Mermaid output.</returns>
        public static bool IsContextLevelConnectorSkipped(C4DiagramConnectorModel connector, Types.C4DiagramType level,
            IReadOnlyDictionary<int, C4DiagramNodeModel> nodesById)
        {
            // Only the Context and System Landscape levels filter connectors; every other level
            // keeps all of them, even ones whose endpoints are missing.
            if (level != Types.C4DiagramType.System && level != Types.C4DiagramType.SystemLandscape)
                return false;

            // Connectors with an unknown endpoint are skipped.
            if (!nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out var source) ||
                !nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out var target))
                return true;

            // Relies on the enum order: every kind from WebApp upward is container level or
            // deeper, so one comparison per endpoint hides both container and component elements
            // on the two overview levels.
            return source.C4ElementKind >= Types.C4ElementKind.WebApp || target.C4ElementKind >= Types.C4ElementKind.WebApp;
        }

        /// <summary>
        /// Gets the human-readable display name for a diagram type (e.g. "System Landscape", "Context").
        /// </summary>
        /// <param name="diagramType">The diagram type.</param>
        /// <returns>The display name string.</returns>
        public static string GetDisplayName(Types.C4DiagramType diagramType) => diagramType switch
        {
            Types.C4DiagramType.SystemLandscape => "System Landscape",
            Types.C4DiagramType.System => "Context",
            Types.C4DiagramType.Container => "Container",
            Types.C4DiagramType.Component => "Component",
            Types.C4DiagramType.Dynamic => "Dynamic",
            Types.C4DiagramType.Deployment => "Deployment",
            _ => diagramType.ToString()
        };

        /// <summary>
        /// Gets the human-readable display name for an optional diagram type, falling back to a provided default.
        /// </summary>
        /// <param name="diagramType">The nullable diagram type.</param>
        /// <param name="fallback">The fallback string to return when diagramType is null.</param>
        /// <returns>The display name string, or fallback if diagramType is null.</returns>
        public static string GetDisplayName(Types.C4DiagramType? diagramType, string fallback)
            => diagramType is null ? fallback : GetDisplayName(diagramType.Value);

        /// <summary>
        /// Gets the human-readable display name for a C4 element type (e.g. "Person", "System DB").
        /// </summary>
        /// <param name="c4Type">The C4 element type.</param>
        /// <returns>The display name string.</returns>
        public static string GetDisplayName(Types.C4Type c4Type) => c4Type switch
        {
            Types.C4Type.None => "None",
            Types.C4Type.InternalSystem => "Internal System",
            Types.C4Type.ExternalSystem => "External System",
            Types.C4Type.Person => "Person",
            Types.C4Type.PersonExt => "Person (Ext)",
            Types.C4Type.SystemDb => "System DB",
            Types.C4Type.SystemDbExt => "System DB (Ext)",
            Types.C4Type.SystemQueue => "System Queue",
            Types.C4Type.SystemQueueExt => "System Queue (Ext)",
            _ => c4Type.ToString()
        };

        /// <summary>
        /// Gets the human-readable display name for a C4 boundary type.
        /// </summary>
        /// <param name="boundaryType">The boundary type.</param>
        /// <returns>The display name string.</returns>
        public static string GetDisplayName(Types.C4BoundaryType boundaryType) => boundaryType switch
        {
            Types.C4BoundaryType.None => "None",
            Types.C4BoundaryType.Boundary => "Boundary",
            Types.C4BoundaryType.SystemBoundary => "System Boundary",
            Types.C4BoundaryType.EnterpriseBoundary => "Enterprise Boundary",
            Types.C4BoundaryType.ContainerBoundary => "Container Boundary",
            Types.C4BoundaryType.DeploymentNode => "Deployment Node",
            _ => boundaryType.ToString()
        };

        /// <summary>
        /// Gets the human-readable display name for a C4 container type (e.g. "Web App", "Database").
        /// </summary>
        /// <param name="containerType">The container type.</param>
        /// <returns>The display name string.</returns>
        public static string GetDisplayName(Types.C4ContainerType containerType) => containerType switch
        {
            Types.C4ContainerType.None => "None",
            Types.C4ContainerType.WebApp => "Web App",
            Types.C4ContainerType.MobileApp => "Mobile App",
            Types.C4ContainerType.API => "API",
            Types.C4ContainerType.Database => "Database",
            Types.C4ContainerType.MessageBus => "Message Bus",
            Types.C4ContainerType.Microservice => "Microservice",
            Types.C4ContainerType.Function => "Function",
            Types.C4ContainerType.EventStream => "Event Stream",
            Types.C4ContainerType.FileStore => "File Store",
            Types.C4ContainerType.SinglePageApp => "Single-Page App",
            Types.C4ContainerType.Queue => "Queue",
            Types.C4ContainerType.Cache => "Cache",
            _ => containerType.ToString()
        };

        /// <summary>
        /// Returns <c>true</c> when the element kind is an actor-level element first introduced in the
        /// Context diagram (Person, ExternalSystem, SystemDb, SystemQueue).
        /// </summary>
        /// <param name="kind">The element kind to test.</param>
        /// <returns><c>true</c> when the kind is an actor-level element.</returns>
        public static bool IsActorLevel(Types.C4ElementKind kind) =>
            (int)kind >= (int)Types.C4ElementKind.Person &&
            (int)kind <= (int)Types.C4ElementKind.SystemQueueExt;

        /// <summary>
        /// Returns <c>true</c> when the element kind is a container-level element first introduced in
        /// the Container diagram (WebApp, API, MessageBus, Microservice).
        /// </summary>
        /// <param name="kind">The element kind to test.</param>
        /// <returns><c>true</c> when the kind is a container-level element.</returns>
        public static bool IsContainerLevel(Types.C4ElementKind kind) =>
            (int)kind >= (int)Types.C4ElementKind.WebApp &&
            (int)kind <= (int)Types.C4ElementKind.EventStream;

        /// <summary>
        /// Returns <c>true</c> when the element kind is a component-level element first introduced in
        /// the Component diagram (CatalogService, IntegrationService, ResourceGroup, Artifact).
        /// </summary>
        /// <param name="kind">The element kind to test.</param>
        /// <returns><c>true</c> when the kind is a component-level element.</returns>
        public static bool IsComponentLevel(Types.C4ElementKind kind) =>
            (int)kind >= (int)Types.C4ElementKind.CatalogService &&
            (int)kind <= (int)Types.C4ElementKind.Artifact;
    }
}
