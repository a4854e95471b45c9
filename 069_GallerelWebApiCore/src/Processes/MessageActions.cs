/*
 * Delivers one message per call to a file, an MSMQ queue, an ActiveMQ broker or an HTTP webhook.
 * Each static method starts from a successful RequestStatus and catches any exception, turning it
 * into StatusOk false with the exception message, so callers read the outcome from the returned
 * status rather than from exceptions. The ActiveMQ and webhook paths reject a null body before any
 * I/O and also log failures, while the file and MSMQ paths report only through the status.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.WebAPICore.Helper;
using System.Net;
using System.Transactions;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.StaticLoggerFactory;
using ISession = Apache.NMS.ISession;

#nullable disable

namespace Gallerel.WebAPICore.Processes
{
    internal class MessageActions
    {
        internal static RequestStatus SaveMessageToFile(MessageToFile messageToFile, Encoding encoding)
        {
            var result = new RequestStatus() { StatusOk = true };

            try
            {
                var filenameAndPath = Path.Combine(messageToFile.Path, messageToFile.Filename);

                // With CreateNew the write fails with an IOException when the file already exists,
                // which becomes a failed status. Create, chosen when Overwrite is set, truncates
                // an existing file instead.
                var mode = FileMode.CreateNew;

                if (messageToFile.Overwrite)
                {
                    mode = FileMode.Create;
                }


                using FileStream fileStream = new FileStream(filenameAndPath, mode);
                using BinaryWriter bw = new BinaryWriter(fileStream, encoding);
                // The using declarations dispose the writer and then the stream at the end of the
                // try block, after the success message is set. A failure while flushing there
                // still lands in the catch and turns the status to failed.
                bw.Write(messageToFile.Body);

                result.Message = $"The file is successfully written to {filenameAndPath}";
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
                result.StatusOk = false;
            }

            return result;
        }

        internal static RequestStatus SendMessageToMSMQ(MessageToMsmq messageToMsmq)
        {
            var result = new RequestStatus() { StatusOk = true };
            string destination;
            // A null or whitespace label is sent as an empty string.
            string label = "";

            if (!string.IsNullOrWhiteSpace(messageToMsmq.Label))
            {
                label = messageToMsmq.Label;
            }

            // The destination is trimmed and forward slashes become backslashes, then a leading
            // localhost in any casing is replaced by '.'; for example "LocalHost/private$/orders"
            // becomes ".\private$\orders".
            destination = messageToMsmq.Destination.Trim().Replace("/", "\\");

            if (destination.ToLower().StartsWith("localhost"))
            {
                destination = "." + destination.Substring("localhost".Length);
            }

            try
            {
                if (messageToMsmq.Transactional)
                {
                    // With TransactionScopeOption.Required the send joins an ambient transaction
                    // if one exists. Otherwise it starts a new one with serializable isolation and
                    // a 60-second timeout.
                    var transactionOptions = new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.Serializable,
                        Timeout = new TimeSpan(0, 0, 60)
                    };

                    using var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, EnterpriseServicesInteropOption.Full);

                    MSMQHandler.SendMessage(destination, messageToMsmq.Body, label);
                    // Complete marks the transaction to commit when the scope is disposed. If
                    // SendMessage throws, Complete is skipped, disposal rolls the transaction
                    // back, and the catch reports the error.
                    transactionScope.Complete();
                }
                else
                {
                    MSMQHandler.SendMessage(destination, messageToMsmq.Body, label);
                }


                result.Message = $"Message successfully sent to MSMQ {destination}";
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
                result.StatusOk = false;
            }

            return result;
        }

        internal static RequestStatus SendMessageToActiveMq(MessageToActiveMq messageToActiveMq, Encoding encoding)
        {
            var result = new RequestStatus() { StatusOk = true };

            if (messageToActiveMq.Body == null)
            {
                result.StatusOk = false;
                result.Message = "Could not send the message to ActiveMQ since there is no body for the Event";
                return result;
            }

            try
            {

                // The connection string must parse as a Uri; otherwise the UriFormatException is
                // reported as a failed status.
                var uri = new Uri(messageToActiveMq.ConnectionString);
                var connectionFactory = new ConnectionFactory(uri);

                // Username and Password are applied only when basic authentication is enabled.
                if (messageToActiveMq.EnabledBasicAuthentication)
                {
                    connectionFactory.UserName = messageToActiveMq.Username;
                    connectionFactory.Password = messageToActiveMq.Password;
                }

                using var connection = connectionFactory.CreateConnection();
                // Broker requests time out after 10 seconds, and the resulting exception is
                // reported through the catch.
                connection.RequestTimeout = TimeSpan.FromSeconds(10);
                connection.Start();
                using ISession session = connection.CreateSession();
                // The caller's numeric DestinationType is cast to the NMS enum and decides which
                // kind of destination the name resolves to.
                IDestination destination = SessionUtil.GetDestination(session, messageToActiveMq.Destination, (DestinationType)messageToActiveMq.DestinationType);
                using (IMessageProducer producer = session.CreateProducer(destination))
                {
                    // Messages read from SQL Server files usually have a Byte Order Mark (BOM) in the beginning of the Body
                    ITextMessage textMessage = session.CreateTextMessage(encoding.GetString(messageToActiveMq.Body).TrimStart('\uFEFF'));

                    // Add CorrelationId?
                    if (!string.IsNullOrWhiteSpace(messageToActiveMq.CorrelationId))
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        textMessage.NMSCorrelationID = messageToActiveMq.CorrelationId;
                    }

                    // Add Context Dictionary typed as String
                    if (messageToActiveMq.Context != null)
                    {
                        foreach (var context in messageToActiveMq.Context)
                        {
                            // Each context value is formatted through string interpolation, so a
                            // null value becomes an empty string property instead of throwing.
                            textMessage.Properties.SetString(context.Key, $"{context.Value}");
                        }
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    producer.Send(destination, textMessage);
                }

                // Close the connection
                connection.Close();

                result.Message = $"Message successfully sent to ActiveMQ Broker: {messageToActiveMq.ConnectionString}, Queue: {messageToActiveMq.Destination}";
            }
            catch (Exception ex)
            {
                // The returned message points to the diagnostics file, where the full exception is
                // logged just below.
                result.Message = $"{ex.Message} Please review the diagnostics file for additional information.";
                result.StatusOk = false;

                ILogger logger = GallerelLoggerFactory.CreateLogger(typeof(MessageActions));
                logger.LogError(ex, "result.Message: {result.Message}", result.Message);
            }

            return result;
        }

        internal static async Task<RequestStatus> SendMessageToWebhook(MessageToWebhook messageToWebhook)
        {
            var result = new RequestStatus() { StatusOk = true };

            if (messageToWebhook.Body == null)
            {
                result.StatusOk = false;
                result.Message = "Could not send the message to Webhook since there is no body for the Event";
                return result;
            }

            try
            {

                // Serialize Body to a JSON string for Output
                string bodyAsSerializedObject = JsonConvert.SerializeObject(messageToWebhook.Body);

                // The request is a POST of Body serialized to JSON by Newtonsoft and encoded as
                // UTF-8, which matches the charset given in ContentType.
                var request = WebRequest.CreateHttp(messageToWebhook.Uri);
                request.Method = "POST";
                request.ContentType = "application/json;charset=utf-8";

                // Add Context Dictionary typed as String
                if (messageToWebhook.Context != null)
                {
                    foreach (var context in messageToWebhook.Context)
                    {
                        // Context entries become request headers. A null value makes ToString
                        // throw, which ends as a failed status.
                        request.Headers.Add(context.Key, context.Value.ToString());
                    }
                }

                // POST to the Webhook
                byte[] requestData = Encoding.UTF8.GetBytes(bodyAsSerializedObject);
                // ContentLength has to be set before the request stream is opened, and it must
                // equal the number of bytes written below.
                request.ContentLength = requestData.Length;

                Stream stream = await request.GetRequestStreamAsync();

                // The request stream is closed before GetResponseAsync, which completes the
                // upload. A non-success HTTP status then surfaces as a WebException in the catch.
                using (stream) // http://stackoverflow.com/questions/1405268/what-is-the-difference-between-using-and-dispose-in-c
                {
                    stream.Write(requestData, 0, requestData.Length);
                }

                // Async result
                var response = await request.GetResponseAsync();
                var stream2 = response.GetResponseStream();
                string result2;

                using (var sr = new StreamReader(stream2))
                {
                    result2 = sr.ReadToEnd();
                    stream2.Close();
                }

                var asyncPostResponse = (HttpWebResponse)response;

                result.Message = $"Message successfully sent to Webhook: {messageToWebhook.Uri}";
            }
            catch (Exception ex)
            {
                ILogger logger = GallerelLoggerFactory.CreateLogger(typeof(MessageActions));
                logger.LogError(ex, "Could not send the message to Webhook");

                result.Message = ex.Message;
                result.StatusOk = false;
            }

            return result;
        }
    }
}
