/*
 * A WebClient whose Timeout, in milliseconds and 120000 by default, is copied onto each WebRequest
 * it creates. One setting therefore covers every call made through the instance.
 */
using System.Net;

namespace Gallerel.Libraries.Api.Extensions
{
    public class WebClientExtension : WebClient
    {
        public int Timeout
        {
            get; set;
        }

        public WebClientExtension() : this(120000)
        {
        }

        public WebClientExtension(int timeout)
        {
            this.Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            var result = base.GetWebRequest(address);

            if(result != null)
            {
                result.Timeout = this.Timeout;
            }

            return result;
        }
    }
}
