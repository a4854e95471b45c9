// Stand-in for Microsoft.Azure.EventHubs (not served): one event read from an event hub, its body as bytes.
using System;

namespace Microsoft.Azure.EventHubs
{
    public class EventData
    {
        public EventData(byte[] array)
        {
            Body = new ArraySegment<byte>(array);
        }

        public ArraySegment<byte> Body { get; }
    }
}
