/*
 * Copies a request header into a display form that also carries its position, which the web
 * service view model sets.
 */
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices.ViewModels
{
    public class Header : RequestHeader
    {
        public Header(RequestHeader header)
        {
            Name = header.Name;
            Value = header.Value;
        }

        public int Index { get; internal set; }
    }
}
