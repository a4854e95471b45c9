/*
 * Two file formats, RAW and ZIP.
 */
namespace Gallerel.Agent.Core.Models
{
    public enum FileFormat
    {
        RAW,
        ZIP
    }

  
}
