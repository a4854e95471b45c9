/*
 * Holds one event's message body for packaging. MessagePackageStream reads from the reader's base
 * stream and treats a null reader as a missing body.
 */
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;

using System.IO;

namespace Gallerel.WebClientCore.Models
{
    public class EventMessageBodyStream
    {
        public string FileName { get; set; } = string.Empty;

        public string ContentType { get; set; }

        public FlowEventDetailsEvent Event { get; set; }

        public StreamReader StreamReader { get; set; }
    }
}
