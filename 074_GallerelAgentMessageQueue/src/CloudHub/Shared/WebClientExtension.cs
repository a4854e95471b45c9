/*
 * WebClient subclass whose Timeout, in milliseconds, is copied onto each WebRequest it creates.
 * The parameterless constructor uses 120000 ms, which is two minutes.
 */
using System;
using System.Net;

namespace Gallerel.Agent.MessageQueue.CloudHub.Shared;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "S106:Standard outputs should not be used directly to log anything",
    Justification = "<Pending>")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "S4454:\"IDisposable\" should be disposed")]
public class WebClientExtension : WebClient
{
    public WebClientExtension() : this(120000)
    {
    }

    public WebClientExtension(int timeout) => Timeout = timeout;

    public int Timeout { get; set; }

    protected override WebRequest GetWebRequest(Uri address)
    {
        WebRequest result = base.GetWebRequest(address);
        if (result != null)
        {
            // Read when each request is built, so a changed Timeout affects only later requests.
            result.Timeout = this.Timeout;
        }

        return result;
    }
}
