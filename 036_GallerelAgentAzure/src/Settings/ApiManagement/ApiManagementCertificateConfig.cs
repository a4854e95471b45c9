namespace Gallerel.Agent.Azure.Settings.ApiManagement;

public class ApiManagementCertificateConfig
{
    /// <summary>
    /// Disabled configs are treated as if the info point/script does not exist:
    /// nothing is evaluated, nothing is published.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Days before certificate expiry at which a warning is raised; defaults to 14 and should stay
    /// above ErrorLimit, which defaults to 7.
    /// </summary>
    public int WarningLimit { get; set; } = 14;
    public int ErrorLimit { get; set; } = 7;
}
