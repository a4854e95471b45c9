using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Permissions;

public static class C4NodeEntityPermissions
{
    /// <summary>
    /// Maps a <see cref="C4NodeEntityType"/> to the corresponding <see cref="MapType"/>
    /// so existing Map permission tables can be reused.
    /// </summary>
    public static MapType MapTypeFor(C4NodeEntityType type)
    {
        // Entity types without a Map equivalent fall to None, which CanRead treats as not
        // viewable.
        return type switch
        {
            C4NodeEntityType.System => MapType.System,
            C4NodeEntityType.Service => MapType.Service,
            C4NodeEntityType.Integration => MapType.Integration,
            C4NodeEntityType.Contract => MapType.Contract,
            C4NodeEntityType.MessageType => MapType.MessageType,
            _ => MapType.None,
        };
    }

    /// <summary>
    /// Composite C4 node view check: administrators always pass; everyone else
    /// is allowed when the user holds the corresponding Map view permission.
    /// </summary>
    public static bool CanRead(C4NodeEntityType type, List<Permission> permissions, bool isAdministrator)
    {
        var mapType = MapTypeFor(type);

        // Checked before the administrator flag, so administrators are also refused for unmapped
        // types.
        if (mapType == MapType.None)
            return false;

        return isAdministrator || MapTypePermissions.CanView(mapType, permissions, false);
    }
}
