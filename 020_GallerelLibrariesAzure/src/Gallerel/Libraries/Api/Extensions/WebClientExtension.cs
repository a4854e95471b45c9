/*
 * Extends WebClient so that every request it creates uses a settable timeout in milliseconds,
 * 120000 (two minutes) by default.
 */
using System.Net;

namespace Gallerel.Libraries.Api.Extensions;

public class WebClientExtension : WebClient
{
    public int Timeout { get; set; }

    public WebClientExtension() : this(120000) { }

    public WebClientExtension(int timeout)
    {
        this.Timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
        WebRequest request = base.GetWebRequest(address);
        if (request != null)
        {
            request.Timeout = this.Timeout;
        }
        return request;
    }
}
