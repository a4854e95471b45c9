namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Captured TLS server certificate details: subject, issuer, thumbprint, validity window and chain subjects.
/// </summary>
public sealed record RabbitMqCertificateSnapshot(
    string Subject,
    string Issuer,
    string Thumbprint,
    DateTime ValidFrom,
    DateTime ValidTo,
    IReadOnlyList<string>? CertificateChainSubjects = null);
