/*
 * Describes one blob with full and short names, a type string, nullable modified and created
 * dates, its address and a 64-bit length.
 */
namespace Gallerel.Libraries.Azure.Models.Storage;

using System;

public class StorageBlob
{
    public string FullName { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public DateTimeOffset? LastModifiedDate { get; set; }

    public DateTimeOffset? CreateDate { get; set; }

    public Uri Uri { get; set; }

    public long Length { get; set; }
}
