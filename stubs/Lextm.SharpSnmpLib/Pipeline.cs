// Stands in for Lextm.SharpSnmpLib.Pipeline: the engine that hands received traps and informs to their handlers.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib.Pipeline
{
    /// <summary>The agent's object store; a trap receiver answers no get requests, so it holds nothing.</summary>
    public sealed class ObjectStore
    {
    }

    /// <summary>The engine's boot counters and time (used by SNMPv3, which this stand-in refuses).</summary>
    public sealed class EngineGroup
    {
    }

    public interface IMembershipProvider
    {
        bool IsMemberOf(ISnmpMessage message);
    }

    /// <summary>Lets in a message of its version whose community is the read or the write community.</summary>
    public abstract class CommunityMembershipProvider : IMembershipProvider
    {
        private readonly VersionCode _version;
        private readonly OctetString _read;
        private readonly OctetString _write;

        protected CommunityMembershipProvider(VersionCode version, OctetString read, OctetString write)
        {
            _version = version;
            _read = read;
            _write = write;
        }

        public bool IsMemberOf(ISnmpMessage message) =>
            message.Version == _version && message is CommunityMessage community &&
            (community.Community.SameAs(_read) || community.Community.SameAs(_write));
    }

    public sealed class Version1MembershipProvider : CommunityMembershipProvider
    {
        public Version1MembershipProvider(OctetString read, OctetString write) : base(VersionCode.V1, read, write)
        {
        }
    }

    public sealed class Version2MembershipProvider : CommunityMembershipProvider
    {
        public Version2MembershipProvider(OctetString read, OctetString write) : base(VersionCode.V2, read, write)
        {
        }
    }

    /// <summary>SNMPv3 members are users proven by USM, which this stand-in does not have: none is let in.</summary>
    public sealed class Version3MembershipProvider : IMembershipProvider
    {
        public bool IsMemberOf(ISnmpMessage message) => false;
    }

    public sealed class ComposedMembershipProvider : IMembershipProvider
    {
        private readonly IMembershipProvider[] _providers;

        public ComposedMembershipProvider(IMembershipProvider[] providers)
        {
            _providers = providers;
        }

        public bool IsMemberOf(ISnmpMessage message) => _providers.Any(p => p.IsMemberOf(message));
    }

    public sealed class SnmpContext
    {
        internal SnmpContext(ISnmpMessage request, IPEndPoint sender, UdpClient binding)
        {
            Request = request;
            Sender = sender;
            Binding = binding;
        }

        public ISnmpMessage Request { get; }

        public IPEndPoint Sender { get; }

        internal UdpClient Binding { get; }
    }

    public interface IMessageHandler
    {
        void Handle(SnmpContext context);
    }

    public sealed class TrapV1MessageReceivedEventArgs : EventArgs
    {
        internal TrapV1MessageReceivedEventArgs(IPEndPoint sender, TrapV1Message message)
        {
            Sender = sender;
            TrapV1Message = message;
        }

        public IPEndPoint Sender { get; }
        public TrapV1Message TrapV1Message { get; }
    }

    public sealed class TrapV2MessageReceivedEventArgs : EventArgs
    {
        internal TrapV2MessageReceivedEventArgs(IPEndPoint sender, TrapV2Message message)
        {
            Sender = sender;
            TrapV2Message = message;
        }

        public IPEndPoint Sender { get; }
        public TrapV2Message TrapV2Message { get; }
    }

    public sealed class InformRequestMessageReceivedEventArgs : EventArgs
    {
        internal InformRequestMessageReceivedEventArgs(IPEndPoint sender, InformRequestMessage message)
        {
            Sender = sender;
            InformRequestMessage = message;
        }

        public IPEndPoint Sender { get; }
        public InformRequestMessage InformRequestMessage { get; }
    }

    public sealed class TrapV1MessageHandler : IMessageHandler
    {
        public event EventHandler<TrapV1MessageReceivedEventArgs> MessageReceived;

        public void Handle(SnmpContext context) =>
            MessageReceived?.Invoke(this, new TrapV1MessageReceivedEventArgs(context.Sender, (TrapV1Message)context.Request));
    }

    public sealed class TrapV2MessageHandler : IMessageHandler
    {
        public event EventHandler<TrapV2MessageReceivedEventArgs> MessageReceived;

        public void Handle(SnmpContext context) =>
            MessageReceived?.Invoke(this, new TrapV2MessageReceivedEventArgs(context.Sender, (TrapV2Message)context.Request));
    }

    /// <summary>Acknowledges an inform with a response that carries its request id and variables, then raises the event.</summary>
    public sealed class InformRequestMessageHandler : IMessageHandler
    {
        public event EventHandler<InformRequestMessageReceivedEventArgs> MessageReceived;

        public void Handle(SnmpContext context)
        {
            var inform = (InformRequestMessage)context.Request;
            var response = new Pdu { TypeCode = SnmpType.ResponsePdu, RequestId = inform.RequestPdu.RequestId, Variables = inform.RequestPdu.Variables };
            var bytes = new CommunityMessage(inform.Version, inform.Community, response).ToBytes();
            context.Binding.Send(bytes, bytes.Length, context.Sender);
            MessageReceived?.Invoke(this, new InformRequestMessageReceivedEventArgs(context.Sender, inform));
        }
    }

    /// <summary>
    /// Ties a handler to the versions ("v1", "v2,v3") and the command (TRAPV1, TRAPV2, INFORM, GET,
    /// GETNEXT, SET, GETBULK, RESPONSE, REPORT) of the messages it takes.
    /// </summary>
    public sealed class HandlerMapping
    {
        private readonly string[] _versions;
        private readonly string _command;

        public HandlerMapping(string version, string command, IMessageHandler handler)
        {
            _versions = version.Split(',').Select(v => v.Trim().ToUpperInvariant()).ToArray();
            _command = command.ToUpperInvariant();
            Handler = handler;
        }

        public IMessageHandler Handler { get; }

        internal bool CanHandle(ISnmpMessage message) =>
            _versions.Contains(message.Version.ToString()) && _command == Command(message.Pdu().TypeCode);

        private static string Command(SnmpType type)
        {
            switch ((int)type)
            {
                case 0xA0: return "GET";
                case 0xA1: return "GETNEXT";
                case 0xA2: return "RESPONSE";
                case 0xA3: return "SET";
                case 0xA4: return "TRAPV1";
                case 0xA5: return "GETBULK";
                case 0xA6: return "INFORM";
                case 0xA7: return "TRAPV2";
                default: return "REPORT";
            }
        }
    }

    /// <summary>Gives a message the handler of the first mapping that takes it.</summary>
    public sealed class MessageHandlerFactory
    {
        private readonly HandlerMapping[] _mappings;

        public MessageHandlerFactory(HandlerMapping[] mappings)
        {
            _mappings = mappings;
        }

        internal IMessageHandler GetHandler(ISnmpMessage message) => _mappings.FirstOrDefault(m => m.CanHandle(message))?.Handler;
    }

    public sealed class SnmpApplicationFactory
    {
        public SnmpApplicationFactory(ObjectStore store, IMembershipProvider membershipProvider, MessageHandlerFactory factory)
        {
            Store = store;
            Membership = membershipProvider;
            Factory = factory;
        }

        internal ObjectStore Store { get; }
        internal IMembershipProvider Membership { get; }
        internal MessageHandlerFactory Factory { get; }
    }

    /// <summary>
    /// Runs the listener and hands each message that the membership lets in to its handler; a
    /// message that cannot be read or handled raises ExceptionRaised.
    /// </summary>
    public sealed class SnmpEngine
    {
        private readonly SnmpApplicationFactory _factory;

        public SnmpEngine(SnmpApplicationFactory factory, Listener listener, EngineGroup group)
        {
            // The group argument is dropped here, whereas SharpSnmpLib's engine keeps it for the
            // SNMPv3 engine boots and time that it reports.
            _factory = factory;
            Listener = listener;
            Listener.MessageReceived += OnMessage;
            Listener.ExceptionRaised += (sender, e) => ExceptionRaised?.Invoke(this, e);
        }

        public Listener Listener { get; }

        public event EventHandler<ExceptionRaisedEventArgs> ExceptionRaised;

        public void Start() => Listener.Start();

        public void Stop() => Listener.Stop();

        private void OnMessage(CommunityMessage message, IPEndPoint sender, UdpClient binding)
        {
            if (_factory.Membership.IsMemberOf(message))
                _factory.Factory.GetHandler(message)?.Handle(new SnmpContext(message, sender, binding));
        }
    }
}
