/*
 * Creates IMsmqClient instances for queue paths. It rejects blank or syntactically invalid paths
 * before any queue object is constructed, then wraps the new queue in a private adapter that
 * forwards each member to it. CountMessages is the only member with logic of its own.
 */
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

namespace Gallerel.Agent.MessageQueue.Services.Msmq;

public sealed class MsmqClientFactory : IMsmqClientFactory
{
	/// <inheritdoc />
	public IMsmqClient Create(string path)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(path);
		// Validation runs before construction, so a bad path throws ArgumentException and no queue
		// object is ever created.
		if (!MsmqPathValidator.IsValid(path))
			throw new ArgumentException("Invalid MSMQ queue path syntax", nameof(path));
		return new MsmqClientWrapper(new Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging.MessageQueue(path));
	}

	/// <summary>
	/// Wraps a message queue as <see cref="IMsmqClient"/>.
	/// </summary>
	private sealed class MsmqClientWrapper : IMsmqClient
	{
		/// <summary>
		/// The wrapper owns the queue built in Create and releases it in Dispose.
		/// </summary>
		private Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging.MessageQueue _mq;
		public MsmqClientWrapper(Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging.MessageQueue _mq) => this._mq = _mq;

		public MessagePropertyFilter MessageReadPropertyFilter => _mq.MessageReadPropertyFilter;

		public MessageEnumerator GetMessageEnumerator2() => _mq.GetMessageEnumerator2();

		/// <summary>
		/// Counts by walking the whole queue with a zero timeout, so it costs one step per message
		/// and counts only what is present during the walk. Each step uses whatever read filter the
		/// queue currently has.
		/// </summary>
		public int CountMessages()
		{
			using var enumerator = GetMessageEnumerator2();
			int count = 0;
			while (enumerator.MoveNext(TimeSpan.Zero))
			{
				count++;
			}

			return count;
		}

		public Message? Peek(TimeSpan timeout) => _mq.Peek(timeout);

		public void Send(Message message) => _mq.Send(message);

		public void Send(Message message, MessageQueueTransaction? transaction) => _mq.Send(message, transaction);

		public void Purge() => _mq.Purge();

		public Message? ReceiveById(string id, TimeSpan timeout) => _mq.ReceiveById(id, timeout);

		public Message? ReceiveById(string id, MessageQueueTransactionType transactionType) => _mq.ReceiveById(id, transactionType);

		public bool Transactional => _mq.Transactional;

		public bool UseJournalQueue => _mq.UseJournalQueue;

		public long MaximumQueueSize => _mq.MaximumQueueSize;

		public long MaximumJournalSize => _mq.MaximumJournalSize;

		public QueueAccessMode AccessMode => _mq.AccessMode;

		public bool CanRead => _mq.CanRead;

		public bool CanWrite => _mq.CanWrite;

		public bool Authenticate => _mq.Authenticate;

		public int BasePriority => _mq.BasePriority;

		public Guid Category => _mq.Category;

		public DateTime CreateTime => _mq.CreateTime;

		public DateTime LastModifyTime => _mq.LastModifyTime;

		public string MulticastAddress => _mq.MulticastAddress;

		public string QueueName => _mq.QueueName;

		public string FormatName => _mq.FormatName;

		public string Path => _mq.Path;

		public Guid Id => _mq.Id;

		public EncryptionRequired EncryptionRequired => _mq.EncryptionRequired;

		public string Label => _mq.Label;

		public IMessageFormatter? Formatter
		{
			get => _mq.Formatter;
			set => _mq.Formatter = value;
		}

		public void Dispose() => _mq.Dispose();
	}
}
