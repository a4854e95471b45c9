/*
 * Carries a file for transfer: its name, content type, byte size, bytes and format.
 */
using System;
using Gallerel.Agent.Core.Models;

#nullable enable
[Serializable]
public class Transfer
{
    public string? Name { get; set; }
    public string? ContentType { get; set; }
    public long Size { get; set; }
    public byte[]? Content { get; set; }
    public FileFormat Format { get; set; }
}
#nullable disable
