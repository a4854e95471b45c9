/*
 * Presents a message's body parts as one readable stream on top of MultiStream. ReadDataPart
 * fetches one part by index from the message manager and copies it into memory. Each copy adds its
 * length to Size. GetMessageBodyStream reads this stream to its end into a single buffer that can
 * be read as text.
 */
using System.IO;
using Gallerel.Libraries.Common.Streams;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// To lazy load body data parts as streams as they are needed
    /// </summary>
    public class MessageDataPartStream : MultiStream
    {
        private readonly System.Guid messageId;
        private readonly MessageManager messageManager;
        private readonly LogDatabase logDatabase;

        /// <summary>
        /// Grows as ReadFully copies parts, so it covers only the parts fetched so far.
        /// </summary>
        public long Size { get; private set; }

        public MessageDataPartStream(
            string connectionString,
            System.Guid messageId, string domainUser,
            LogDatabase logDatabase)
        {
            this.messageId = messageId;
            this.messageManager = new MessageManager(connectionString, domainUser);
            this.logDatabase = logDatabase;
        }

        public StreamReader GetMessageBodyStream()
        {
            var outStream = new MemoryStream();
            var data = new byte[1024];

            int readCount;

            do
            {
                // Reads in 1024-byte chunks until Read returns 0, the end-of-stream signal. Only
                // readCount bytes are written, so a short last chunk adds no stale bytes.
                readCount = this.Read(data, 0, 1024);
                outStream.Write(data, 0, readCount);
            } while (readCount != 0);

            // Rewinds so the returned reader starts at the first byte and not at the end of the
            // buffer.
            outStream.Seek(0, SeekOrigin.Begin);

            return new StreamReader(outStream);
        }

        public override StreamReader ReadDataPart(int dataPartIndex)
        {
            var stream = this.messageManager.GetMessageBody(this.messageId, dataPartIndex, this.logDatabase);

            // Returns null when the message manager has no body for this index.
            if (stream is null) return null;

            return new StreamReader(this.ReadFully(stream.BaseStream));
        }

        private MemoryStream ReadFully(Stream input)
        {
            var buffer = new byte[1024];
            int read;

            var result = new MemoryStream();

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                result.Write(buffer, 0, read);
            }

            // Adds this part's byte count to Size.
            this.Size = this.Size + result.Length;

            return result;
        }
    }
}
