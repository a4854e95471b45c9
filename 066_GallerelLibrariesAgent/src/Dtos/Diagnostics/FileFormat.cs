/*
 * Diagnostic file formats; RAW is the default value 0.
 */
namespace Gallerel.Libraries.Agent.Dtos.Diagnostics;

public enum FileFormat
{
    RAW,
    ZIP
}
