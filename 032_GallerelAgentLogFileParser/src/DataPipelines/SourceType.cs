/*
 * Lists three source kinds whose numeric values are explicit, so reordering members keeps them.
 */
namespace Gallerel.Agent.LogFileParser.DataPipelines;

public enum SourceType
{
    AIDiagnostics = 0,
    LogFileEvent = 1,
    ContentFile = 2
}
