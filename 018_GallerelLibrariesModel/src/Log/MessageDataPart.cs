using System;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains Message Data or just a part of it
    /// </summary>
    [Serializable()]
    public class MessageDataPart
    {

        /// <summary>
        /// MessageGUID is left as Guid.Empty here.
        /// </summary>
        public MessageDataPart()
        { }

        /// <summary>
        /// BodyId and PartIndex still have to be set for each part.
        /// </summary>
        public MessageDataPart(Guid messageGUID)
        {
            MessageGUID = messageGUID;
        }
        /// <summary>
        /// Unique ID for this Event
        /// </summary>
        public Guid MessageGUID { get; set; }

        /// <summary>
        /// The ID of the data part.
        /// </summary>
        public int BodyId { get; set; }

        /// <summary>
        /// A number representing where in the data that it starts.
        /// </summary>
        public int PartIndex { get; set; }

        /// <summary>
        /// The actual binary Message Body - a part or all of the data.
        /// </summary>
        public Byte[] MessageBody { get; set; }

        /// <summary>
        /// The size of the MessageBody, if any.
        /// </summary>
        public Nullable<long> Size { get; set; }

        /// <summary>
        /// Datetimeoffset when this event was created on the machine or server. 
        /// </summary>
        public DateTimeOffset LogDateTime { get; set; }

        public bool IsFragmented { get; set; }
        public long LogAgentSourceId { get; set; }
    }
}
