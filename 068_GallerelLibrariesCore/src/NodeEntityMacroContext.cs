/*
 * Fills the node fields of a documentation macro context from an optional entity and from the
 * node's own component type, then returns the same context. The entity also fills the general
 * entity fields through DocumentEntityMacroContext, but only when the context has no entity
 * context yet.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Applies node-entity macro context values to a <see cref="DocumentMacroContext"/>.
/// </summary>
public static class NodeEntityMacroContext
{
    /// <summary>
    /// Applies optional node entity context and component type metadata.
    /// </summary>
    public static DocumentMacroContext Apply(
        DocumentMacroContext context,
        DocumentEntityInfo? entity,
        string nodeComponentTypeName,
        IconSourceType nodeIconSource,
        string nodeIconReference,
        string iconBasePath,
        string entityUrlBase)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (entity != null)
        {
            context.NodeEntityName = entity.Name;
            context.NodeEntityType = entity.Kind.ToString();
            context.NodeEntityDescription = entity.Description;
            context.NodeEntityUrl = (entityUrlBase ?? string.Empty).TrimEnd('/') + entity.RepositoryPath;

            // Checking HasEntityContext first keeps an entity applied earlier in place. Only the
            // node fields above are always taken from this entity.
            if (!context.HasEntityContext)
            {
                DocumentEntityMacroContext.Apply(context, entity, iconBasePath, entityUrlBase);
            }
        }

        var componentTypeName = nodeComponentTypeName;
        var iconSource = nodeIconSource;
        var iconReference = nodeIconReference;

        // A non-blank component type on the entity wins over the node arguments and replaces all
        // three values. A node typed Queue whose entity names no type keeps Queue and its icon,
        // while an entity typed Service replaces them.
        if (entity != null && !string.IsNullOrWhiteSpace(entity.ComponentTypeName))
        {
            componentTypeName = entity.ComponentTypeName;
            iconSource = entity.ComponentTypeIconSource;
            iconReference = entity.ComponentTypeIconReference;
        }

        // With no type from either source, the node component type and icon are left as they were.
        if (string.IsNullOrWhiteSpace(componentTypeName))
        {
            return context;
        }

        context.NodeComponentType = componentTypeName;
        context.NodeIconHtml = ComponentTypeIconHtml.Build(iconSource, iconReference, iconBasePath);
        return context;
    }
}
