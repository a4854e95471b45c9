/*
 * WebClient subclass that puts a timeout in milliseconds, 120000 (two minutes) by default, on
 * every request it creates.
 */
using System;
using System.Net;

namespace Gallerel.Libraries.Utils.Extensions
{
    public class WebClientExtension : WebClient
    {
        public int Timeout { get; set; }

        public WebClientExtension() : this(120000)
        {
        }

        public WebClientExtension(int timeout)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Timeout is read as each request is created, so changing it only affects later requests.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if (result != null)
            {
                result.Timeout = this.Timeout;
            }

            return result;
        }
    }
}
