/*
 * Summarises one publication run of a generation source: a correlation id, the source, the start
 * time, and how many documents were created or changed.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// One generation publication: the Articles a source created or changed this run.
/// </summary>
public class ArticleGenerationRun
{
    public Guid CorrelationId { get; set; }
    public string GenerationSource { get; set; }
    public DateTime Started { get; set; }
    public int DocumentsCreated { get; set; }
    public int DocumentsChanged { get; set; }
}
