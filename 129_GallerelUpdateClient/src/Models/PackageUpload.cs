/*
 * Wraps an uploaded package as a raw byte array.
 */
namespace Gallerel.UpdateClient.Models
{
    public class PackageUpload
    {
        public byte[] Data { get; set; }
    }
}
