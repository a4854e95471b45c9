/*
 * Row shape Dapper maps certificate stored-procedure results onto; Pfx holds the raw certificate
 * bytes, and UpsertAsync sends every property except Created and Changed.
 */
namespace Gallerel.Libraries.DAL.Config
{
    public class SecretManagementCertificate
    {
        public Guid UniqueId { get; set; }
        public string Thumbprint { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public byte[] Pfx { get; set; } = [];
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public DateTime Created { get; set; }
        public DateTime Changed { get; set; }
    }
}
