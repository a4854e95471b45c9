/*
 * Credentials for running scripts, either locally or against a remote address, with the password
 * held as a ProtectedString. DefaultSettings leaves every property at its type default, so the
 * strings are null and IsRemote is false.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class PowerShellAuthentication
{
    #region Public Properties

    public string UserName { get; set; }

    public ProtectedString Password { get; set; }

    public bool IsRemote { get; set; }

    public string Address { get; set; }

    #endregion

    internal static PowerShellAuthentication DefaultSettings()
    {
        var result = new PowerShellAuthentication();

        return result;
    }
}
