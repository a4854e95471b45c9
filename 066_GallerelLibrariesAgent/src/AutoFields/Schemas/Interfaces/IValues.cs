namespace Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

/// <summary>
/// The option lists a settings form binds to; each property becomes a key under "values" that
/// selects reach as $AutoField.values.X.
/// </summary>
public interface IValues
{
    Dictionary<string, string> LogLevels { get; }

    Dictionary<string, string> EncryptionAlgorithmList { get; }

    Dictionary<string, string> CertificateStoreList { get; }

    Dictionary<int, string> CertificateKeySizeList { get; }
}
