using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Applies entity-level tokens (name, type, description, URL) **and** the component-type
/// tokens (icon, label) for a C4 entity into a shared <see cref="DocumentMacroContext"/>.
/// </summary>
public static class NodeEntityMacroContext
{
}
