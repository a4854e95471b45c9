/*
 * Serves the ActiveMQ queue actions and the threshold edit forms for ActiveMQ and Anypoint MQ
 * queues. Each ActiveMQ action finds the broker option by application name through
 * GetActiveMQOption, then reads or changes the queue through ActiveMQHelper. Listing pages through
 * all browsed messages, deletion consumes messages by id, and downloads turn browsed messages into
 * one file or a zip. Downloaded bodies pass through Body, which re-encodes them, and FileName,
 * which builds the file name from the message id. Both edit forms go through EditThresholds, which
 * shows either a queue's own thresholds or the configuration's defaults.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// The ActiveMQ and Anypoint MQ actions that the other parts of ServiceApi hand on to.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Matches the configuration name case-insensitively and throws ArgumentException when none
        /// matches, so an action for an unknown application fails before any broker is contacted.
        /// </summary>
        private static ActiveMQOption GetActiveMQOption(SettingsModel settingsModel, string applicationName)
        {
            return settingsModel.ActiveMQs.FirstOrDefault(o => Strings.Compare(o.Name, applicationName, true))
                   ?? throw new ArgumentException($"There is no ActiveMQ configuration named '{applicationName}'");
        }

        /// <summary>
        /// The StandardMonitors section of the settings, or empty defaults when the file has none.
        /// </summary>
        public static StandardMonitors GetStandardMonitorSettings(SettingsModel settingsModel)
        {
            // A settings file without the section gets a new StandardMonitors with a null
            // AlertingFormat rather than null.
            return settingsModel.StandardMonitors ?? new StandardMonitors();
        }

        /// <summary>
        /// Every message is browsed first and then paged in memory; page counts from 1.
        /// </summary>
        private ApiCollection ActiveMQ_ListMessages(string resourceName, string applicationName, int page, int numberOfItems, RemoteConfigurationSettingsModel settings, Collection collection)
        {
            var messages = ActiveMQHelper.GetQueueMessages(GetActiveMQOption(settings, applicationName), resourceName);
            // Pages rounds up: 25 messages at 10 per page give (25 + 9) / 10 = 3 pages, and page 2
            // skips 10 messages and takes messages 11 to 20.
            collection.Items.Add(new Item
            {
                Data = new
                {
                    ApplicationName = applicationName,
                    ResourceName = resourceName,
                    Page = page,
                    NumberOfItems = numberOfItems,
                    Count = messages.Count,
                    Pages = (messages.Count + numberOfItems - 1) / numberOfItems,
                    Messages = messages.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList()
                }
            });
            // The common scripts template is listed first, then the list template.
            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "ActiveMQListMessages" });

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// IsDefault is true when the queue has no SpecificQueues entry; the form then shows the
        /// broker option's thresholds and no description.
        /// </summary>
        private ApiCollection EditActiveMQ(string resourceName, string categoryName, string applicationName)
        {
            var option = GetActiveMQOption(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>(), applicationName);
            var specificQueue = option.SpecificQueues?.FirstOrDefault(q => Strings.Compare(q.Name, resourceName, true));
            return EditThresholds(resourceName, categoryName, applicationName, specificQueue ?? (QuotaTimeLimit)option, specificQueue?.Description, specificQueue == null, "ActiveMQEdit");
        }

        /// <summary>
        /// The same lookup as for ActiveMQ, run against the Anypoint MQ configurations, with its
        /// own ArgumentException for an unknown name.
        /// </summary>
        private ApiCollection EditAnypointMQ(string resourceName, string categoryName, string applicationName)
        {
            var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();
            var configuration = settings.AnypointMQs.FirstOrDefault(c => Strings.Compare(c.Name, applicationName, true))
                                ?? throw new ArgumentException($"There is no Anypoint MQ configuration named '{applicationName}'");
            var specificQueue = configuration.SpecificQueues?.FirstOrDefault(q => Strings.Compare(q.Name, resourceName, true));
            return EditThresholds(resourceName, categoryName, applicationName, specificQueue ?? (QuotaTimeLimit)configuration, specificQueue?.Description, specificQueue == null, "AnypointMQEdit");
        }

        /// <summary>
        /// Only None and Fixed are offered as evaluation types, with the limit's current type
        /// passed as the selection.
        /// </summary>
        private ApiCollection EditThresholds(string resourceName, string categoryName, string applicationName, QuotaTimeLimit limit, string description, bool isDefault, string template)
        {
            var result = CreateCollection_SingleOk(new
            {
                ApplicationName = applicationName,
                CategoryName = categoryName,
                ResourceName = resourceName,
                IsDefault = isDefault,
                Description = description,
                Thresholds = new
                {
                    limit.WarningTimeSpan,
                    limit.ErrorTimeSpan,
                    limit.WarningLimit,
                    limit.ErrorLimit,
                    EvaluationTypes = GetEvaluationTypes(new List<EvaluationType> { EvaluationType.None, EvaluationType.Fixed }, limit.EvaluationType)
                }
            });
            result.Template = GetTemplates(new List<string> { "_CommonScripts", template });

            return Response_Ok_WithEtag(result);
        }

        /// <summary>
        /// The data is a JSON array of message ids, as for MSMQ.
        /// </summary>
        private static void ActiveMqQueueDeleteMessages(string resourceName, string applicationName, string data, ExecutedActionMessage status, RemoteConfigurationSettingsModel settings)
        {
            // Each id in the JSON array passes through UrlEncodedToString before deletion. The
            // status reports how many messages DeleteMessages consumed, which can be fewer than
            // the ids sent.
            var ids = JsonConvert.DeserializeObject<List<string>>(data).Select(UrlEncodedToString).ToList();
            var removed = ActiveMQHelper.DeleteMessages(GetActiveMQOption(settings, applicationName), resourceName, ids);

            status.StatusOk = true;
            status.Message = $"Deleted '{removed}' messages.";
        }

        private ApiCollection DownloadActiveMQMessages(string resourceName, string categoryName, string applicationName, string identifier)
        {
            // Normalises the three names in place through StandardUrlEncoded before they are used.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            // The identifier is decoded and read as EditMessageProperties; a null result gives no
            // ids and no encoding, which downloads every message in UTF-8.
            var properties = JsonConvert.DeserializeObject<Models.Downloads.EditMessageProperties>(UrlEncodedToString(identifier));
            var settings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();
            // Each identifier is turned into its string form to compare with the broker message
            // ids.
            var ids = properties?.Identifiers?.Select(i => i.ToString()).ToList() ?? new List<string>();

            return Response_Ok(CreateCollection_SingleOk(ActionGetAllFilesAsZip(settings, resourceName, applicationName, ids, properties?.Encoding)));
        }

        /// <summary>
        /// All messages of the queue, or those with the given ids, one file each in a zip.
        /// </summary>
        private static Transfer ActionGetAllFilesAsZip(RemoteConfigurationSettingsModel settings, string resourceName, string applicationName, List<string> identifiers, string encoding)
        {
            // An empty id list keeps every browsed message; otherwise only the messages whose id
            // is listed are kept.
            var messages = ActiveMQHelper.GetQueueMessages(GetActiveMQOption(settings, applicationName), resourceName)
                .Where(m => identifiers.Count == 0 || identifiers.Contains(m.MessageId)).ToList();

            using (var zipStream = new MemoryStream())
            {
                // The archive is opened with leaveOpen true and disposed before ToArray, so its
                // closing records are written while the memory stream stays readable.
                using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
                {
                    foreach (var message in messages)
                    {
                        using (var entry = zip.CreateEntry(FileName(message)).Open())
                        {
                            var body = Body(message, encoding);
                            entry.Write(body, 0, body.Length);
                        }
                    }
                }

                // Size is the stream length after the archive has closed, which equals the length
                // of Content.
                return new Transfer { Name = resourceName + ".zip", ContentType = "application/zip", Format = FileFormat.Zip, Content = zipStream.ToArray(), Size = zipStream.Length };
            }
        }

        private static Transfer ActionGetFile(RemoteConfigurationSettingsModel settings, string resourceName, string applicationName, string identifier, string encoding)
        {
            // The id filter runs inside GetQueueMessages; a message that is not found raises
            // FileNotFoundException naming the id and the queue.
            var message = ActiveMQHelper.GetQueueMessages(GetActiveMQOption(settings, applicationName), resourceName, identifier).FirstOrDefault()
                          ?? throw new FileNotFoundException($"Message with id='{identifier}' could not be fetched from queue '{resourceName}'");
            var body = Body(message, encoding);

            return new Transfer { Name = FileName(message), ContentType = "application/octet-stream", Content = body, Size = body.Length };
        }

        /// <summary>
        /// Each character the platform rejects in file names becomes an underscore, and .out is
        /// appended; on Windows, an id such as ID:host-1:1:1:1 becomes ID_host-1_1_1_1.out.
        /// </summary>
        private static string FileName(QueueMessage message) =>
            Path.GetInvalidFileNameChars().Aggregate(message.MessageId, (name, c) => name.Replace(c, '_')) + ".out";

        /// <summary>
        /// The body re-encoded in the requested encoding (UTF-8 when none or an unknown one is named).
        /// </summary>
        private static byte[] Body(QueueMessage message, string encoding)
        {
            Encoding target;
            // A null or empty name means UTF-8, and a name that Encoding.GetEncoding rejects with
            // ArgumentException also falls back to UTF-8.
            try { target = string.IsNullOrEmpty(encoding) ? Encoding.UTF8 : Encoding.GetEncoding(encoding); }
            catch (ArgumentException) { target = Encoding.UTF8; }

            // The stored bytes are read as UTF-8 text and written again in the target encoding, so
            // é stored as two UTF-8 bytes comes out as one byte in ISO-8859-1; a null body gives
            // an empty array.
            return target.GetBytes(Encoding.UTF8.GetString(message.Body ?? new byte[0]));
        }
    }
}
