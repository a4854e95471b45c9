/*
 * Pairs a certificate with its chain so both are released together through the standard dispose
 * pattern.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Represents an X509Certificate with its associated chain for proper disposal and tracking.
/// </summary>
public class X509CertificateWithChain : IDisposable
{
    public X509Chain Chain { get; set; }
    public X509Certificate2 X509Certificate { get; set; }

    private bool disposed = false;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag makes repeated calls do nothing. When the finalizer passes false, this
    /// only sets the flag and leaves the chain and certificate objects untouched.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                Chain?.Dispose();
                X509Certificate?.Dispose();
            }

            disposed = true;
        }
    }

    ~X509CertificateWithChain()
    {
        Dispose(false);
    }
}
