namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    /// <summary>
    /// Credentials are used only when EnabledBasicAuthentication is true.
    /// </summary>
    public interface IBasicAuthentication
    {
        /// <summary>
        /// The flag to use basic authentication
        /// </summary>
        bool EnabledBasicAuthentication { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        string Password { get; set; }
    }
}
