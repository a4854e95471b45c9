using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Authorization.Policies
{
    /// <summary>
    /// Body returned when authorization fails, giving the status, a readable explanation and the
    /// permission types the caller lacked.
    /// </summary>
    public class AuthErrorDto
    {
        public int StatusCode { get; set; }

        public string Title { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// List of missing permission enum members required for access.
        /// </summary>
        public List<PermissionObjectTypes> MissingPermissionObjectTypes { get; set; } = new List<PermissionObjectTypes>();
    }
}
