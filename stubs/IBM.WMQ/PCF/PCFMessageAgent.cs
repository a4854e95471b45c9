// Stand-in for IBM.WMQ.PCF (IBM MQ .NET client, not served): a PCF message holds its command and parameters in
// memory; an agent sends it to a queue manager's command server, and as no queue manager connects here
// (see MQQueueManager), Send fails as on a connection that is not open.
using System.Collections.Generic;

namespace IBM.WMQ.PCF
{
    public class PCFMessage
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        public PCFMessage(int command) => Command = command;

        public int Command { get; }

        public void AddParameter(int parameter, string value) => _parameters[parameter] = value;

        public void AddParameter(int parameter, int value) => _parameters[parameter] = value;

        public void AddParameter(int parameter, int[] values) => _parameters[parameter] = values;

        public string GetStringParameterValue(int parameter) => (string)Get(parameter);

        public int GetIntParameterValue(int parameter) => (int)Get(parameter);

        public string[] GetStringListParameterValue(int parameter) => (string[])Get(parameter);

        private object Get(int parameter) =>
            _parameters.TryGetValue(parameter, out var value) ? value : throw new PCFException(MQC.MQCC_FAILED, MQC.MQRC_PROPERTY_NOT_AVAILABLE);
    }

    public class PCFException : MQException
    {
        public PCFException(int completionCode, int reasonCode) : base(completionCode, reasonCode)
        {
        }
    }

    public class PCFAgent
    {
        protected readonly MQQueueManager QueueManager;

        public PCFAgent(MQQueueManager queueManager) => QueueManager = queueManager;

        public int WaitInterval { get; private set; } = 120000;

        public void SetWaitInterval(int milliseconds) => WaitInterval = milliseconds;

        public void Disconnect()
        {
        }
    }

    public class PCFMessageAgent : PCFAgent
    {
        public PCFMessageAgent(MQQueueManager queueManager) : base(queueManager)
        {
        }

        public PCFMessage[] Send(PCFMessage request) => throw MQQueueManager.NotConnected();
    }
}
