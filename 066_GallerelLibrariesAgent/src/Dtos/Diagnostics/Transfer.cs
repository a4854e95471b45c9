/*
 * Describes a transferable file by its name, content type, a size, raw byte content and a format.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Agent.Dtos.Diagnostics;

[ExcludeFromCodeCoverage(Justification = "This is a data transfer object")]
public class Transfer
{
    public string Name { get; set; }
    public string ContentType { get; set; }
    public long Size { get; set; }
    public byte[] Content { get; set; }
    public FileFormat Format { get; set; }
}
