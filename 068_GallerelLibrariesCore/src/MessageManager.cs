/*
 * Reads logged message data from one log database. A body is stored either as a single compressed
 * blob, which is decompressed here, or as a set of parts, which MessageDataPartStream joins into
 * one reader. Each body method first asks the data context whether the message is fragmented and
 * picks its path from that. Context values are decompressed the same way and then go through
 * ProtectContextValues, which overwrites protected keys with display values taken from a system
 * parameter.
 */
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Packager;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

namespace Gallerel.Libraries.Core
{
    public class MessageManager : Interfaces.BaseManager
    {
        private readonly EventManager eventManager;
        private readonly MessageData messageDataContext;

        public MessageManager(string connectionString, string _currentUser) : base (connectionString, _currentUser)
        {
            eventManager = new EventManager(connectionString, _currentUser);
            messageDataContext = new MessageData(connectionString, _currentUser);
        }

        /// <summary>
        /// Gets the message body.
        /// </summary>
        /// <param name="messageGUID">The message GUID.</param>
        /// <param name="logDatabase">The log database.</param>
        /// <returns>System.String.</returns>
        public virtual string GetMessageBody(Guid messageGUID, LogDatabase logDatabase)
        {
            // Fragmented messages are stored as parts, so the single-body read in the else branch
            // would not return their whole content.
            if (this.messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase))
            {
                var multipartContentStream = new MessageDataPartStream(_connectionString, messageGUID, _currentUser, logDatabase);
                using (var body = multipartContentStream.GetMessageBodyStream())
                {
                    // ReadToEnd pulls every part into one string in memory, while GetMessageBodyStream
                    // hands back the same reader without buffering it.
                    return body.ReadToEnd();
                }
            }
            else
            {
                var decompressor = new DTASpyDecompressor();
                // Body id 0 is always read here, whereas GetMessageBodyStream takes the body id as
                // a parameter.
                return decompressor.DecompressMessage(this.messageDataContext.SelectMessageBody(messageGUID, logDatabase, 0));
            }
        }

        /// <summary>
        /// Message Body Exists in database?
        /// </summary>
        /// <param name="messageGuid"></param>
        /// <param name="server">Server name not used.. yet..</param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        public virtual bool MessageBodyExists(Guid messageGuid, string server, LogDatabase logDatabase)
        {
            // Reads the whole body row only to test it for null. It looks at body id 0 alone, does
            // not check whether the message is fragmented, and does not pass server on.
            return this.messageDataContext.SelectMessageBody(messageGuid, logDatabase, 0) != null;
        }

        /// <summary>
        /// Gets a fragment of the message body.
        /// </summary>
        /// <param name="messageGUID"></param>
        /// <param name="partIndex"></param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        public virtual StreamReader GetMessageBody(Guid messageGUID, int partIndex, LogDatabase logDatabase)
        {
            // This overload takes the part index before the log database, so it selects one part
            // rather than a body id. It does not check the fragmented flag, so the caller has to
            // know which index exists.
            var body = this.messageDataContext.SelectMessageBody(messageGUID, partIndex, logDatabase);

            // A missing part gives null rather than an empty reader.
            if (body == null) return null;

            var decompressor = new DTASpyDecompressor();
            return decompressor.DecompressMessageStreamReader(body);
        }

        /// <summary>
        /// Gets the message body as a StreamReader
        /// </summary>
        /// <param name="messageGUID"></param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        public virtual StreamReader GetMessageBodyStream(Guid messageGUID, LogDatabase logDatabase, Int32 bodyId = 0)
        {
            if (this.messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase))
            {
                var multipartContentStream = new MessageDataPartStream(_connectionString, messageGUID, _currentUser, logDatabase);
                var messageBody = multipartContentStream.GetMessageBodyStream();

                // The caller owns the returned reader and disposes it. bodyId has no effect on
                // this path.
                return messageBody;
            }
            else
            {
                var body = this.messageDataContext.SelectMessageBody(messageGUID, logDatabase, bodyId);

                // Returns null when no body row exists for that id, so callers must check the
                // result before reading from it.
                if (body == null) return null;

                var decompressor = new DTASpyDecompressor();
                return decompressor.DecompressMessageStreamReader(body);
            }
        }

        /// <summary>
        /// Gets the context of a messageBody.
        /// </summary>
        /// <param name="messageGUID">The message GUID.</param>
        /// <returns>The context values of the message.</returns>
        public Dictionary<string, string> GetMessageContext(Guid messageGUID, LogDatabase logDatabase)
        {
            // The data context also reports whether the message is fragmented, because the
            // decompressor needs that flag to read the context bytes.
            var contextData = this.messageDataContext.SelectMessageContext(messageGUID, logDatabase, out bool isMessageFragmented);

            var decompressor = new DTASpyDecompressor();
            var messageContext = decompressor.DecompressContext((SqlBinary)contextData, isMessageFragmented); //Kan returnera null..

            // Redact sensitive values...
            return ProtectContextValues(messageContext);
        }

        /// <summary>
        /// Redacts sensitive context values from the message context.
        /// </summary>
        /// <param name="messageContext">The message context.</param>
        /// <returns>Redacted message context.</returns>
        public Dictionary<string, string> ProtectContextValues(Dictionary<string, string> messageContext)
        {
            // A null or empty context is returned as it is, without reading the system parameter.
            if (messageContext != null && messageContext.Count > 0)
            {
                var systemParameter = new SystemParameterManager(_connectionString, _currentUser).GetByKey(SystemParameterKeys.ProtectedContextValues);
                // The parameter value is a JSON array of entries with Key and DisplayValue, and it
                // is read again on every call.
                var protectedValues = string.IsNullOrEmpty(systemParameter?.Value)
                    ? null
                    : Newtonsoft.Json.JsonConvert.DeserializeObject<List<SystemParameterProtectedContextValuesObject>>(systemParameter.Value);

                if (protectedValues != null && protectedValues.Count > 0)
                {
                    foreach (var protectedValue in protectedValues)
                    {
                        // Keys are matched with the comparer the dictionary was built with.
                        // Protected keys that are absent from this context are skipped.
                        if (messageContext.ContainsKey(protectedValue.Key))
                        {
                            // The dictionary is changed in place: each protected key gets its
                            // DisplayValue, or eight asterisks when none is set.
                            messageContext[protectedValue.Key] = protectedValue.DisplayValue ?? "********";
                        }
                    }
                }
            }

            // The same instance that was passed in is returned, so any other holder of that
            // dictionary also sees the masked values.
            return messageContext;
        }
    }
}
