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

    /// <summary>
    /// Stamps <paramref name="context"/> with the entity's tokens plus the component-type
    /// icon and label. When <paramref name="entity"/> is <c>null</c> the entity-level
    /// tokens are left as set by the caller; the component-type tokens still fall back to
    /// the explicit <paramref name="nodeComponentTypeName"/>/<paramref name="nodeIconSource"/>/
    /// <paramref name="nodeIconReference"/> values.
    /// Returns the same <paramref name="context"/> instance for fluent chaining.
    /// </summary>
    public static DocumentMacroContext Apply(
        DocumentMacroContext context,
        NodeEntityInfo? entity,
        string? nodeComponentTypeName,
        IconSourceType nodeIconSource,
        string? nodeIconReference,
        string? iconBasePath,
        string? entityUrlBase)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Without an entity, the entity-level tokens keep whatever values the caller already set
        // on the context.
        if (entity is not null)
        {
            context.NodeEntityName = entity.Name;
            // The enum name is used, so the type token reads e.g. "Service", the same segment
            // RepositoryPath uses.
            context.NodeEntityType = entity.Type.ToString();
            context.NodeEntityDescription = entity.Description;
            context.NodeEntityUrl = (entityUrlBase ?? string.Empty).TrimEnd('/') + entity.RepositoryPath;
        }

        // Resolve component-type source: entity first (when it carries one), else explicit fallback.
        string? effectiveName = nodeComponentTypeName;
        IconSourceType effectiveSource = nodeIconSource;
        string? effectiveReference = nodeIconReference;
        // The entity wins only when it has a non-blank component type name. Then name, source and
        // reference are all taken from it together, so the entity's values are never mixed with
        // the fallback arguments.
        if (entity is not null && !string.IsNullOrWhiteSpace(entity.ComponentTypeName))
        {
            effectiveName = entity.ComponentTypeName;
            effectiveSource = entity.ComponentTypeIconSource;
            effectiveReference = entity.ComponentTypeIconReference;
        }

        // With no usable component type name, neither the component type nor the icon token is
        // written, even if an icon source or reference was supplied.
        if (string.IsNullOrWhiteSpace(effectiveName))
        {
            return context;
        }

        context.NodeComponentType = effectiveName;
        context.NodeIconHtml = ComponentTypeIconHtml.Build(effectiveSource, effectiveReference, iconBasePath);

        return context;
    }
}
