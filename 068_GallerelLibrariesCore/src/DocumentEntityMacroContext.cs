/*
 * Copies the details of an optional documented entity into the macro context that documentation
 * templates read, then returns that same context instance. When the entity has a component type it
 * also sets the type name and builds the icon HTML through ComponentTypeIconHtml.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Applies entity-specific macro context values to a <see cref="DocumentMacroContext"/>.
/// </summary>
public static class DocumentEntityMacroContext
{
    /// <summary>
    /// Applies an optional entity context to the macro context.
    /// </summary>
    public static DocumentMacroContext Apply(
        DocumentMacroContext context,
        DocumentEntityInfo? entity,
        string iconBasePath,
        string entityUrlBase)
    {
        // A null context throws ArgumentNullException, while a null entity leaves the context
        // unchanged.
        ArgumentNullException.ThrowIfNull(context);

        if (entity == null)
        {
            return context;
        }

        context.EntityName = entity.Name;
        context.EntityType = entity.Kind.ToString();
        context.EntityId = entity.Id;
        context.EntityDescription = entity.Description;
        // Trailing slashes are trimmed from the base before the repository path is appended. A
        // base of "/docs/" with the path "/agents/5" gives "/docs/agents/5", and a null base gives
        // just the path.
        context.EntityUrl = (entityUrlBase ?? string.Empty).TrimEnd('/') + entity.RepositoryPath;

        // The component type and icon are set only for a non-blank type name; otherwise any values
        // already in the context are kept.
        if (!string.IsNullOrWhiteSpace(entity.ComponentTypeName))
        {
            context.EntityComponentType = entity.ComponentTypeName;
            context.EntityIconHtml = ComponentTypeIconHtml.Build(
                entity.ComponentTypeIconSource,
                entity.ComponentTypeIconReference,
                iconBasePath);
        }

        return context;
    }
}
