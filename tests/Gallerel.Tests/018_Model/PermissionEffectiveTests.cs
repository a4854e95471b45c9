/*
 * Checks Permission.Effective, which combines a parent node's permission with the role rows for
 * one object type and id.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Tests.Model;

public class PermissionEffectiveTests
{
    // A user's permission node: permitted only when the parent node is and the role rows allow it; a deny row marks DeniedByRole.
    [Fact]
    public void EffectivePermissionNeedsParentAndRowsAndMarksRoleDenials()
    {
        var rows = new List<Permission>
        {
            new() { ObjectType = PermissionObjectTypes.MonitorView, ObjectId = 7, Permitted = true },
            new() { ObjectType = PermissionObjectTypes.MonitorView, ObjectId = 8, Permitted = false },
        };

        var allowed = Permission.Effective(rows, PermissionObjectTypes.MonitorView, true, 7);
        Assert.True(allowed.Permitted);
        Assert.False(allowed.DeniedByRole);
        // With the parent not permitted, object 7 is refused although its row allows it.
        Assert.False(Permission.Effective(rows, PermissionObjectTypes.MonitorView, false, 7).Permitted);

        var denied = Permission.Effective(rows, PermissionObjectTypes.MonitorView, true, 8);
        Assert.False(denied.Permitted);
        Assert.True(denied.DeniedByRole);
        // Object 9 has no row at all, so it is not marked as denied by a role.
        Assert.False(Permission.Effective(rows, PermissionObjectTypes.MonitorView, true, 9).DeniedByRole);
    }
}
