/*
 * Turns event message bodies into downloads. MessagePackageStream writes a list of bodies into one
 * in-memory ZIP. CreateFileName builds an entry name from the message type, sequence number and
 * local log time. The other helpers work out a content type, an extension or a cleaned-up filename
 * for a single file that is not zipped.
 */
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;

using System.IO;
using System.Linq;

namespace Gallerel.WebClientCore.Processes
{
    public class MessageActions
    {
        /// <summary>
        /// Runs detection twice, once on the header alone and once trusting the body. The two flags
        /// only add hints; the result is always the header-only type.
        /// </summary>
        internal static string GetContentType(MemoryStream stream, out bool isProbablyHtml, out bool isProbablyImage)
        {
            isProbablyHtml = false;
            isProbablyImage = false;

            string headerOnlyContentType = Gallerel.Libraries.Common.MIME.ContentType.Get(stream);
            string mimeSnifferContentType = Gallerel.Libraries.Common.MIME.ContentType.Get(stream, true); // Trust file body

            // HTML is flagged only when both passes agree. An image is flagged from the header
            // pass alone.
            if (headerOnlyContentType == "text/html" && mimeSnifferContentType == "text/html")
            {
                isProbablyHtml = true;
            }
            else if (headerOnlyContentType.StartsWith("image/"))
            {
                isProbablyImage = true;
            }

            return headerOnlyContentType;
        }

        /// <summary>
        /// For each message it copies the body into a temporary buffer and adds one ZIP entry named
        /// and dated from that message. It returns the rewound, still-open buffer, which the caller
        /// must dispose.
        /// </summary>
        public static Stream MessagePackageStream(List<EventMessageBodyStream> messages, bool useOriginalFilenames)
        {
            System.IO.MemoryStream outputMemStream = new System.IO.MemoryStream();
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputMemStream);

            // Zip file names cant have a Vertical bar
            var invalidCharacters = new char[] { '"', '*', ':', '<', '>', '?', '\\', '/', '|', '+', '[', ']' };

            foreach (var message in messages)
            {
                string entryName;

                // A new buffer is made per message, so a missing body gives a zero-length entry.
                var memStreamx = new System.IO.MemoryStream();

                if (message.StreamReader != null)
                {
                    // Copy the message body from the underlying binary stream.
                    var originalstreem = message.StreamReader.BaseStream;
                    // CopyTo reads from the base stream's current position, so anything already
                    // consumed through the reader is not included.
                    originalstreem.CopyTo(memStreamx);

                    entryName = useOriginalFilenames ? message.FileName : CreateFileName(message);

                    // Remove invalid znip chars.
                    foreach (var invalidCharacter in invalidCharacters)
                    {
                        entryName = entryName.Replace(invalidCharacter, '_');
                    }
                }
                else
                {
                    // The bracket characters are in the invalid set, so this prefix is stored as
                    // "_Message Body Not Found_ ".
                    entryName = "[Message Body Not Found] " + CreateFileName(message);

                    // Remove invalid znip chars.
                    foreach (var invalidCharacter in invalidCharacters)
                    {
                        entryName = entryName.Replace(invalidCharacter, '_');
                    }
                }

                // Rewinds the buffer so the copy into the ZIP starts at the first byte.
                memStreamx.Position = 0;

                // Stamps the entry with the event's log time converted to local time.
                DateTime time = message.Event.LogDateTime.LocalDateTime;

                ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(entryName)
                {
                    DateTime = time
                };
                zipStream.PutNextEntry(entry);

                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(memStreamx, zipStream, new byte[4096]);
                zipStream.CloseEntry();
            }

            // Stop ZipStream.Dispose() from also Disposing of the underlying stream.
            // Stream will be closed by the ViewResult handler after sending the response.
            zipStream.IsStreamOwner = false;

            // You must close / finish the zipStream before the outputMemStream includes the ZIP EOF record.
            // Otherwise the unzip failes with error.
            zipStream.Close();

            // Rewinds the buffer so the caller reads the archive from the start, including the end
            // record written by Close.
            outputMemStream.Position = 0;

            return outputMemStream;
        }

        // Extracted as a complement to the MessagePackageStream() to edit a file
        // Not wrapped within a zip file.
        public static string MessageFileName(string? contentType, string fileName)
        {
            // "out" is used when no content type is known. Otherwise the extension is the text
            // after the first slash, so "application/json" with "report" gives "report.json".
            var extension = "out";
            if (contentType != null)
            {
                var content_splitted = contentType.Split('/');
                extension = content_splitted[1];
            }

            return fileName + "." + extension;
        }

        public static string CleanFileName(string fileName)
        {
            // Strips every character the platform forbids in file names. For example "re/port"
            // becomes "report", since '/' is always in that set.
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Uses the message type's name, or falls back to the original type name when MessageType
        /// is null. It then appends the sequence number, the local date with colons dropped and
        /// spaces replaced by underscores, and the milliseconds. The date text follows the current
        /// culture's format.
        /// </summary>
        private static string CreateFileName(EventMessageBodyStream flowEvent)
        {
            var messageType = "";
            if (flowEvent.Event.MessageType != null)
            {
                messageType = flowEvent.Event.MessageType.Name;
            }
            else
            {
                messageType = flowEvent.Event.OriginalMessageTypeName();
            }

            var sequenceNumber = flowEvent.Event.SequenceNo;
            var date = flowEvent.Event.LogDateTime;
            date = date.ToLocalTime();
            return messageType.Replace(":", "_").Replace("/", "-").Replace("\\", "-").Replace(" ", "_") + "_" + sequenceNumber + "_" + date.ToString().Replace(":", "").Replace(' ', '_') + "_" + date.Millisecond.ToString();
        }
    }
}
