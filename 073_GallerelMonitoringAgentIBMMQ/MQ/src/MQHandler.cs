using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.IBM.MQ.Models;
using IBM.WMQ;
using IBM.WMQ.PCF;

namespace Gallerel.Libraries.IBM.MQ
{
    /// <summary>
    /// One connection to an IBM MQ queue manager and what the agents do over it: open queues, get,
    /// browse, put and purge messages, read queue depths, and list the queues, topics, channels and
    /// listeners through the queue manager's command server (PCF). Disposing it disconnects.
    /// </summary>
    public class MQHandler : IDisposable
    {
        private MQQueueManager _queueManager;
        private PCFMessageAgent _agent;

        /// <summary>
        /// Connects as a client over the channel on hostName(port), or, with useCCDT, with the host,
        /// port and channel the client channel definition table gives. Credentials are passed when
        /// userName is set, the TLS settings when useSSL is.
        /// </summary>
        public void Connect(string queueManagerName, string channelInfo, bool useXAClient, bool useSSL, bool useCCDT, int port, string channelName, string hostName,
            string userName, string password, string sslCipherSpec = null, string sslKeyRepository = null, string sslPeerName = null, string sslCertificateLabel = null)
        {
            Disconnect();

            var properties = new Hashtable
            {
                { MQC.TRANSPORT_PROPERTY, useXAClient ? MQC.TRANSPORT_MQSERIES_XACLIENT : MQC.TRANSPORT_MQSERIES_MANAGED }
            };

            if (!useCCDT)
            {
                properties.Add(MQC.HOST_NAME_PROPERTY, hostName);
                properties.Add(MQC.PORT_PROPERTY, port);
                properties.Add(MQC.CHANNEL_PROPERTY, channelName);

                // A connection name list ("host(port),host(port)") takes the place of host and port.
                if (!string.IsNullOrEmpty(channelInfo))
                    properties.Add(MQC.CONNECTION_NAME_PROPERTY, channelInfo);
            }

            if (userName != null)
            {
                properties.Add(MQC.USER_ID_PROPERTY, userName);
                properties.Add(MQC.PASSWORD_PROPERTY, password);
            }

            if (useSSL)
            {
                properties.Add(MQC.SSL_CIPHER_SPEC_PROPERTY, sslCipherSpec);
                properties.Add(MQC.SSL_CERT_STORE_PROPERTY, sslKeyRepository);
                if (!string.IsNullOrEmpty(sslPeerName))
                    properties.Add(MQC.SSL_PEER_NAME_PROPERTY, sslPeerName);
                if (!string.IsNullOrEmpty(sslCertificateLabel))
                    properties.Add(MQC.CERT_LABEL_PROPERTY, sslCertificateLabel);
            }

            _queueManager = new MQQueueManager(queueManagerName, properties);
        }

        public void Disconnect()
        {
            _agent?.Disconnect();
            _agent = null;
            _queueManager?.Disconnect();
            _queueManager = null;
        }

        public void Dispose() => Disconnect();

        /// <summary>
        /// The connected queue manager, for what the handler does not wrap.
        /// </summary>
        public MQQueueManager AdvancedQueueManager() => _queueManager ?? throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HCONN_ERROR);

        public MQQueue GetAccessQueueForGet(string queueName) => Access(queueName, MQC.MQOO_INPUT_AS_Q_DEF);

        public MQQueue GetAccessQueueForBrowse(string queueName) => Access(queueName, MQC.MQOO_BROWSE);

        public MQQueue GetAccessQueueForInquiry(string queueName) => Access(queueName, MQC.MQOO_INQUIRE);

        public MQQueue GetAccessQueueForPut(string queueName) => Access(queueName, MQC.MQOO_OUTPUT);

        private MQQueue Access(string queueName, int options) => AdvancedQueueManager().AccessQueue(queueName, options | MQC.MQOO_FAIL_IF_QUIESCING);

        /// <summary>
        /// Gets (removes) the next message from a queue opened for get, kept open for the next call.
        /// </summary>
        public MQMessage GetMessage(string queueName, MQQueue queue) => GetMessage(queueName, null, null, queue, true);

        /// <summary>
        /// Gets (removes) the next message, or the one with messageId, without waiting; throws
        /// MQException MQRC_NO_MSG_AVAILABLE when there is none. Without a queue the handler opens
        /// one for get; unless keepQueueOpen, the queue is closed after the get.
        /// </summary>
        public MQMessage GetMessage(string queueName, MQGetMessageOptions getMessageOptions, byte[] messageId = null, MQQueue queue = null, bool keepQueueOpen = false)
        {
            var options = getMessageOptions ?? new MQGetMessageOptions { Options = MQC.MQGMO_NO_WAIT | MQC.MQGMO_FAIL_IF_QUIESCING };
            var message = new MQMessage();
            options.MatchOptions = MQC.MQMO_NONE;
            if (messageId != null)
            {
                options.MatchOptions = MQC.MQMO_MATCH_MSG_ID;
                message.MessageId = messageId;
            }

            queue = queue ?? GetAccessQueueForGet(queueName);
            try
            {
                queue.Get(message, options);
            }
            finally
            {
                if (!keepQueueOpen)
                    queue.Close();
            }

            return message;
        }

        /// <summary>
        /// The body of the message with messageId, browsed so that it stays on the queue.
        /// </summary>
        public byte[] DownloadMessage(string queueName, byte[] messageId, MQQueue browseQueue)
        {
            var message = GetMessage(queueName, new MQGetMessageOptions { Options = MQC.MQGMO_BROWSE_FIRST | MQC.MQGMO_NO_WAIT | MQC.MQGMO_FAIL_IF_QUIESCING },
                messageId, browseQueue ?? GetAccessQueueForBrowse(queueName), browseQueue != null);
            return message.ReadBytes(message.MessageLength);
        }

        /// <summary>
        /// Puts a text message, persistent when forcePersistence, else as the queue defines.
        /// </summary>
        public void PutMessage(string queueName, string message, bool forcePersistence, MQQueue queue)
        {
            var mqMessage = new MQMessage
            {
                Format = MQC.MQFMT_STRING,
                Persistence = forcePersistence ? MQC.MQPER_PERSISTENT : MQC.MQPER_PERSISTENCE_AS_Q_DEF
            };
            mqMessage.WriteString(message);
            PutMessage(queueName, mqMessage, queue);
        }

        /// <summary>
        /// Puts the message on the queue (opened for put here when none is given) and closes the queue.
        /// </summary>
        public void PutMessage(string queueName, MQMessage message, MQQueue queue)
        {
            queue = queue ?? GetAccessQueueForPut(queueName);
            try
            {
                queue.Put(message, new MQPutMessageOptions { Options = MQC.MQPMO_FAIL_IF_QUIESCING });
            }
            finally
            {
                queue.Close();
            }
        }

        /// <summary>
        /// Removes every message on the queue.
        /// </summary>
        public void Purge(string queueName)
        {
            using (var queue = GetAccessQueueForGet(queueName))
            {
                try
                {
                    while (true)
                        GetMessage(queueName, null, null, queue, true);
                }
                catch (MQException ex) when (ex.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                }
            }
        }

        public int QueueDepth(string queueName)
        {
            using (var queue = GetAccessQueueForInquiry(queueName))
                return QueueDepth(queueName, queue);
        }

        public int QueueDepth(string queueName, MQQueue inquiryQueue) => inquiryQueue.CurrentDepth;

        /// <summary>
        /// The message's named properties, each value as text.
        /// </summary>
        public List<MessageProperty> GetMessageProperties(MQMessage message)
        {
            var properties = new List<MessageProperty>();
            var names = message.GetPropertyNames("%");
            while (names.MoveNext())
            {
                var name = (string)names.Current;
                properties.Add(new MessageProperty { Key = name, Value = message.GetStringProperty(name) });
            }

            return properties;
        }

        public List<QueueInformation> GetQueues(bool filterSystemObjects) => GetQueues(0, filterSystemObjects);

        /// <summary>
        /// Every queue of the queue manager; waitIntervalSeconds bounds the wait for the command
        /// server's answer (0: the client's default). With filterSystemObjects the SYSTEM.* queues are
        /// left out.
        /// </summary>
        public List<QueueInformation> GetQueues(int waitIntervalSeconds, bool filterSystemObjects)
        {
            var request = new PCFMessage(MQC.MQCMD_INQUIRE_Q);
            request.AddParameter(MQC.MQCA_Q_NAME, "*");
            request.AddParameter(MQC.MQIA_Q_TYPE, MQC.MQQT_ALL);

            var queues = new List<QueueInformation>();
            foreach (var response in Send(request, waitIntervalSeconds))
            {
                var queue = new QueueInformation
                {
                    Name = Text(response, MQC.MQCA_Q_NAME),
                    Description = Text(response, MQC.MQCA_Q_DESC),
                    QueueType = (QueueType)response.GetIntParameterValue(MQC.MQIA_Q_TYPE)
                };

                if (queue.QueueType == QueueType.Alias)
                    queue.Properties = new AliasQueueProperties
                    {
                        BaseQueueName = Text(response, MQC.MQCA_BASE_Q_NAME),
                        BaseQueueType = (BaseQueueTypeEnum)(Number(response, MQC.MQIA_BASE_TYPE) ?? (int)BaseQueueTypeEnum.Queue)
                    };
                else
                    queue.Properties = new LocalQueueProperties { MaxDepth = Number(response, MQC.MQIA_MAX_Q_DEPTH) };

                queue.Properties.AllowGetMessages = Number(response, MQC.MQIA_INHIBIT_GET) != MQC.MQQA_GET_INHIBITED;
                queue.Properties.AllowPutMessages = Number(response, MQC.MQIA_INHIBIT_PUT) != MQC.MQQA_PUT_INHIBITED;

                if (!(filterSystemObjects && IsSystemObject(queue.Name)))
                    queues.Add(queue);
            }

            return queues;
        }

        /// <summary>
        /// Every topic object, with whether publishing is allowed and its subscription count.
        /// </summary>
        public List<Topic> GetTopics(bool filterSystemObjects)
        {
            var request = new PCFMessage(MQC.MQCMD_INQUIRE_TOPIC);
            request.AddParameter(MQC.MQCA_TOPIC_NAME, "*");

            var topics = new List<Topic>();
            foreach (var response in Send(request))
            {
                var topic = new Topic { Name = Text(response, MQC.MQCA_TOPIC_NAME), Description = Text(response, MQC.MQCA_TOPIC_DESC) };
                if (filterSystemObjects && IsSystemObject(topic.Name))
                    continue;

                topic.Properties.AllowPutMessages = Number(response, MQC.MQIA_INHIBIT_PUB) != MQC.MQTA_PUB_INHIBITED;

                var status = new PCFMessage(MQC.MQCMD_INQUIRE_TOPIC_STATUS);
                status.AddParameter(MQC.MQCA_TOPIC_STRING, Text(response, MQC.MQCA_TOPIC_STRING) ?? string.Empty);
                topic.Properties.SubscriptionCount = Send(status).Select(s => Number(s, MQC.MQIA_SUB_COUNT) ?? 0).FirstOrDefault();

                topics.Add(topic);
            }

            return topics;
        }

        /// <summary>
        /// Every channel with its type and current status (Inactive when it has none).
        /// </summary>
        public List<ChannelInformation> GetChannels(bool filterSystemObjects)
        {
            var request = new PCFMessage(MQC.MQCMD_INQUIRE_CHANNEL);
            request.AddParameter(MQC.MQCACH_CHANNEL_NAME, "*");

            var statusRequest = new PCFMessage(MQC.MQCMD_INQUIRE_CHANNEL_STATUS);
            statusRequest.AddParameter(MQC.MQCACH_CHANNEL_NAME, "*");
            var statuses = new Dictionary<string, int>();
            try
            {
                foreach (var status in Send(statusRequest))
                {
                    var name = Text(status, MQC.MQCACH_CHANNEL_NAME);
                    if (!statuses.ContainsKey(name))
                        statuses.Add(name, Number(status, MQC.MQIACH_CHANNEL_STATUS) ?? MQC.MQCHS_INACTIVE);
                }
            }
            catch (PCFException ex) when (ex.ReasonCode == MQC.MQRCCF_CHL_STATUS_NOT_FOUND)
            {
                // No channel has a status
            }

            return Send(request)
                .Select(r => new ChannelInformation
                {
                    Name = Text(r, MQC.MQCACH_CHANNEL_NAME),
                    ChannelType = (ChannelType)r.GetIntParameterValue(MQC.MQIACH_CHANNEL_TYPE)
                })
                .Where(c => !(filterSystemObjects && IsSystemObject(c.Name)))
                .Select(c =>
                {
                    c.Status = statuses.TryGetValue(c.Name, out var status) ? (ChannelInformationStatus)status : ChannelInformationStatus.Inactive;
                    return c;
                })
                .ToList();
        }

        /// <summary>
        /// Every listener and whether it runs.
        /// </summary>
        public List<ListenerInformation> GetListeners(bool filterSystemObjects)
        {
            var request = new PCFMessage(MQC.MQCMD_INQUIRE_LISTENER);
            request.AddParameter(MQC.MQCACH_LISTENER_NAME, "*");
            var statusRequest = new PCFMessage(MQC.MQCMD_INQUIRE_LISTENER_STATUS);
            statusRequest.AddParameter(MQC.MQCACH_LISTENER_NAME, "*");

            var running = new HashSet<string>(Send(statusRequest)
                .Where(s => Number(s, MQC.MQIACH_LISTENER_STATUS) == MQC.MQSVC_STATUS_RUNNING)
                .Select(s => Text(s, MQC.MQCACH_LISTENER_NAME)));

            return Send(request)
                .Select(r => new ListenerInformation { Name = Text(r, MQC.MQCACH_LISTENER_NAME), Description = Text(r, MQC.MQCACH_LISTENER_DESC) })
                .Where(l => !(filterSystemObjects && IsSystemObject(l.Name)))
                .Select(l =>
                {
                    l.IsRunning = running.Contains(l.Name);
                    return l;
                })
                .ToList();
        }

        private PCFMessage[] Send(PCFMessage request, int waitIntervalSeconds = 0)
        {
            _agent = _agent ?? new PCFMessageAgent(AdvancedQueueManager());
            if (waitIntervalSeconds > 0)
                _agent.SetWaitInterval(waitIntervalSeconds * 1000);
            return _agent.Send(request);
        }

        private static bool IsSystemObject(string name) => name != null && name.StartsWith("SYSTEM.", StringComparison.Ordinal);

        // PCF strings come padded with blanks; a missing parameter gives null.
        private static string Text(PCFMessage response, int parameter)
        {
            try
            {
                return response.GetStringParameterValue(parameter)?.Trim();
            }
            catch (PCFException)
            {
                return null;
            }
        }

        private static int? Number(PCFMessage response, int parameter)
        {
            try
            {
                return response.GetIntParameterValue(parameter);
            }
            catch (PCFException)
            {
                return null;
            }
        }
    }
}
