/*
 * Describes one database deployment target: its Order, default data and log paths, custom data,
 * image data and index paths, and source and target encryption and certificate-trust settings held
 * as strings.
 */
namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class DatabaseConfiguration
{
    public int Order { get; set; }

    public string DefaultPath { get; set; }
    public string DefaultPathLog { get; set; }

    public string CustomPathData { get; set; }
    public string CustomPathImagedata { get; set; }
    public string CustomPathIndex { get; set; }

    public string SourceEncryptConnection { get; set; }
    public string TargetEncryptConnection { get; set; }
    public string SourceTrustServerCertificate { get; set; }
    public string TargetTrustServerCertificate { get; set; }
}
