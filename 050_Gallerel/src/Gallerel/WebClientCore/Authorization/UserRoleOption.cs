namespace Gallerel.WebClientCore.Authorization;

/// <summary>Role names the admin pages name their policy after (nameof).</summary>
public enum UserRoleOption
{
    Administrator
}
