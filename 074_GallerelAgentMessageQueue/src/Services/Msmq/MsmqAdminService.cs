/*
 * Administers queues on the MSMQ computers listed in the current settings: it lists, reads, posts,
 * deletes and downloads messages, purges a queue and reads queue properties. Each public method
 * runs its blocking work inside Task.Run. It resolves the computer by name, builds a queue path
 * through the data service, then opens a disposable client for that one call. Reads walk the queue
 * with a message enumerator using a zero timeout, so they only see what is present and never wait;
 * deletes receive by id, which removes messages. Some methods turn failures into a false or
 * message result, while others let them fault the returned task.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Logging;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System.Text;

namespace Gallerel.Agent.MessageQueue.Services.Msmq;

/// <summary>
/// Service implementation for MSMQ (Microsoft Message Queuing) administration operations.
/// </summary>
public class MsmqAdminService(
		IOptionsMonitor<AgentSettingsModel> _settings,
		ILogger<MsmqAdminService> _logger,
		IMsmqDataService _msmqDataService) : IMsmqAdminService
{
	/// <summary>
	/// Settings are read through CurrentValue on every ResolveComputer call, so configuration
	/// changes apply to the next call without rebuilding the service.
	/// </summary>
	private readonly IOptionsMonitor<AgentSettingsModel> _settings = _settings;
	private readonly ILogger<MsmqAdminService> _logger = _logger;
	private readonly IMsmqDataService _msmqDataService = _msmqDataService;

	/// <inheritdoc />
	public Task<(PaginationViewModel pagination, List<ListQueueMessagesRowViewModel> messages)> ListMessagesAsync(
		string computerName, string queueName, string categoryName, int page, int pageSize,
		CancellationToken ct = default)
	{
		// The token is checked once before the work starts and again per message; a blocking queue
		// call already in progress is not interrupted by it.
		return Task.Run(() =>
		{
			var computer = ResolveComputer(computerName);
			var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);
				using var mq = _msmqDataService.OpenQueue(queuePath);
				// Clearing the filter and then enabling only Id, Label, SentTime and Body limits
				// what each enumerated message carries; Body is needed so BodyStream has a length
				// for Size.
				mq.MessageReadPropertyFilter.ClearAll();
				mq.MessageReadPropertyFilter.Id = true;
				mq.MessageReadPropertyFilter.Label = true;
				mq.MessageReadPropertyFilter.SentTime = true;
				mq.MessageReadPropertyFilter.Body = true;
				using var peekEnumerator = mq.GetMessageEnumerator2();
				var all = new List<ListQueueMessagesRowViewModel>();

			// MoveNext with a zero timeout returns false at the current end of the queue instead
			// of waiting for new arrivals.
			while (peekEnumerator.MoveNext(TimeSpan.Zero))
			{
				ct.ThrowIfCancellationRequested();
				// A message that throws while being read is logged and skipped, so it is also left
				// out of totalAvailable.
				try
				{
					var msg = peekEnumerator.Current;
					all.Add(new ListQueueMessagesRowViewModel
					{
						MessageId = msg.Id,
						Label = msg.Label,
						DateTime = msg.SentTime,
						Size = msg.BodyStream != null
							? Doubles.ConvertByteSizeToString(msg.BodyStream.Length, 1)
							: "0"
					});
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "Failed to read message during list on queue '{Queue}'.", queuePath);
				}
			}

			// Every message is collected before paging, so the cost grows with the queue length
			// whatever page is asked for.
			var totalAvailable = all.Count;

			// In-memory pagination — MSMQ has no native skip/take
			var pageSkip = (page - 1) * pageSize;
			// Example: page 3 with pageSize 20 gives a skip of 40 and returns rows 41 to 60; a
			// page of 0 or less gives a negative skip, which Skip treats as zero.
			var paginated = all.Skip(pageSkip).Take(pageSize).ToList();

			PaginationViewModel paginationViewModel = new PaginationViewModel
			{
				Page = page,
				NumberOfItems = pageSize,
				TotalNumberOfItemsAvailable = totalAvailable
			};
			paginationViewModel.GeneratePages();

				return (paginationViewModel, paginated);
			}, ct);
	}

	/// <inheritdoc />
	public Task<QueueMessage?> GetMessageAsync(string computerName, string queueName, string categoryName,
		string messageId, CancellationToken ct = default)
	{
		// A linear search that returns the first message whose id matches case-insensitively, or
		// null.
		return Task.Run<QueueMessage?>(() =>
		{
			var computer = ResolveComputer(computerName);
			var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);

				using var mq = _msmqDataService.OpenQueue(queuePath);
				mq.MessageReadPropertyFilter.ClearAll();
				mq.MessageReadPropertyFilter.Id = true;
				mq.MessageReadPropertyFilter.Label = true;
				mq.MessageReadPropertyFilter.Body = true;
				mq.MessageReadPropertyFilter.SentTime = true;
				// CorrelationId, Priority and Recoverable are enabled here because the returned
				// QueueMessage maps them.
				mq.MessageReadPropertyFilter.CorrelationId = true;
				mq.MessageReadPropertyFilter.Priority = true;
				mq.MessageReadPropertyFilter.Recoverable = true;

				using var enumerator = mq.GetMessageEnumerator2();

			while (enumerator.MoveNext(TimeSpan.Zero))
			{
				ct.ThrowIfCancellationRequested();
				try
				{
					var msg = enumerator.Current;

					if (!string.Equals(msg.Id, messageId, StringComparison.OrdinalIgnoreCase))
						continue;

					// Read body with NoneMessageFormatter to avoid deserialization failures.
					mq.MessageReadPropertyFilter.Body = true;
					msg.Formatter = new Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.MessageFormatters.NoneMessageFormatter();
					// The body is copied as raw bytes rather than deserialized, so it is returned
					// whatever format it was sent in.
					var bodyBytes = ReadRawBodyStream(msg);

					return new QueueMessage
					{
						MessageId = msg.Id,
						CorrelationId = msg.CorrelationId,
						ForcePersistence = msg.Recoverable,
						Subject = msg.Label,
						Priority = (int)msg.Priority,
						Timestamp = msg.SentTime,
						Body = bodyBytes
					};
				}
				catch (Exception ex)
				{
					// If the matching message throws, the loop keeps going, and the method ends
					// with null unless a later message matches.
					_logger.LogWarning(ex, "Failed to read message '{MessageId}' on queue '{Queue}'.",
						LogSanitizer.SanitizeForHtmlLogging(messageId), LogSanitizer.SanitizeForHtmlLogging(queuePath));
				}
			}

			// Reached both when no id matches and when reading the match failed.
			return null;
			}, ct);
	}

	/// <inheritdoc />
	public Task<bool> PostMessageAsync(string computerName, string queueName, string categoryName,
		string? label, byte[] body, bool isTransactional, string? formatterName, string? encoding,
		CancellationToken ct = default)
	{
		// Every failure, including an unknown computer name, is caught and reported as false, with
		// the error only in the log.
		return Task.Run(() =>
		{
			try
			{
				var computer = ResolveComputer(computerName);
				// Unlike the other methods, posting opens the queue through BuildDirectQueuePath.
				var queuePath = _msmqDataService.BuildDirectQueuePath(computer.ConnectionString, queueName, categoryName);
				using var mq = _msmqDataService.OpenQueue(queuePath);

				var enc = EncodingHelper.ResolveEncoding(encoding);
				var formatter = MsmqFormatterRegistry.ResolveFormatter(formatterName, enc);
				var msg = new Message
				{
					Label = label ?? string.Empty,
					Formatter = formatter
				};

				// The bytes are decoded to a string with the resolved encoding, and that string,
				// not the bytes, becomes Body for the chosen formatter to serialize.
				var bodyString = enc.GetString(body);
				msg.Body = bodyString;

				// The caller decides whether the send is transactional; the queue's own
				// Transactional flag is not consulted here.
				if (isTransactional)
				{
					using var tx = new MessageQueueTransaction();
					// The message is committed only after Send returns.
					tx.Begin();
					mq.Send(msg, tx);
					tx.Commit();
				}
				else
				{
					mq.Send(msg);
				}

				return true;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to post message to computer '{Computer}' queue '{Queue}'.",
					computerName, queueName);
				return false;
			}
		}, ct);
	}

	/// <inheritdoc />
	public Task<(bool success, string? message)> DeleteMessagesAsync(string computerName, string queueName,
		string categoryName, string[] messageIds, bool? isTransactional = null, CancellationToken ct = default)
	{
		// Resolving the computer and opening the queue are outside any try, so those failures
		// fault the task instead of returning a result.
		return Task.Run(() =>
		{
			var computer = ResolveComputer(computerName);
			var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);

				using var mq = _msmqDataService.OpenQueue(queuePath);
				mq.MessageReadPropertyFilter.ClearAll();
				mq.MessageReadPropertyFilter.Id = true;
				bool useTransaction;
				// An explicit flag from the caller wins; otherwise the queue's own flag is read,
				// and when that is unavailable the method falls back to non-transactional
				// receives.
				if (isTransactional.HasValue)
				{
					useTransaction = isTransactional.Value;
				}
				else
				{
					try { useTransaction = mq.Transactional; }
					catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.UnsupportedFormatNameOperation)
					{
						_logger.LogWarning(ex, "MSMQ: Cannot read Transactional flag for queue '{Queue}' on '{Computer}' via Direct format; falling back to non-transactional. Pass isTransactional from the caller to avoid this guess.", queuePath, computerName);
						useTransaction = false;
					}
				}

			var notFoundIds = new List<string>();
			var successCount = 0;

			// Ids are received one at a time. A transactional receive runs as its own Single
			// transaction, while a non-transactional receive uses a zero timeout, so a missing id
			// fails at once. A duplicated id fails the second time because the first receive
			// removed it.
			foreach (var messageId in messageIds)
			{
				ct.ThrowIfCancellationRequested();
				try
				{
					if (useTransaction)
						mq.ReceiveById(messageId, MessageQueueTransactionType.Single);
					else
						mq.ReceiveById(messageId, TimeSpan.Zero);

					successCount++;
				}
				catch (InvalidOperationException)
				{
					notFoundIds.Add(messageId);
					_logger.LogWarning("Message '{MessageId}' not found on queue '{Queue}' during delete.", messageId, queuePath);
				}
				catch (Exception ex)
				{
					notFoundIds.Add(messageId);
					_logger.LogError(ex, "Error deleting message '{MessageId}' from queue '{Queue}'.", messageId, queuePath);
				}
			}

			// Example: ids a, b and c with b missing return (false, "Deleted 2 message(s). Not
			// found: b."); an empty array returns (true, "Deleted 0 message(s).").
			if (notFoundIds.Count == 0)
				return (true, $"Deleted {successCount} message(s).");

			return (false, $"Deleted {successCount} message(s). Not found: {string.Join(", ", notFoundIds)}.");
			}, ct);
	}

	/// <inheritdoc />
	public Task<byte[]?> DownloadMessageAsync(string computerName, string queueName, string categoryName,
		string messageId, string? formatterName, string? encoding, CancellationToken ct = default)
	{
		// Same search as GetMessageAsync, but the body goes through the caller's formatter and
		// encoding. No try surrounds the read, so a formatter failure faults the task instead of
		// moving on.
		return Task.Run<byte[]?>(() =>
		{
			var computer = ResolveComputer(computerName);
			var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);
			var enc = EncodingHelper.ResolveEncoding(encoding);

				using var mq = _msmqDataService.OpenQueue(queuePath);
				mq.MessageReadPropertyFilter.ClearAll();
				mq.MessageReadPropertyFilter.Id = true;
				mq.MessageReadPropertyFilter.Body = true;

				using var peekEnumerator = mq.GetMessageEnumerator2();

			while (peekEnumerator.MoveNext(TimeSpan.Zero))
			{
				ct.ThrowIfCancellationRequested();
				var msg = peekEnumerator.Current;
				if (!string.Equals(msg.Id, messageId, StringComparison.OrdinalIgnoreCase))
					continue;

				msg.Formatter = MsmqFormatterRegistry.ResolveFormatter(formatterName, enc);
				return MsmqMessageBodyReader.ReadBody(msg, enc, formatterName);
			}

				// Reached only when no message id matched.
				_logger.LogWarning("Message '{MessageId}' not found on queue '{Queue}' during download.", LogSanitizer.SanitizeForHtmlLogging(messageId), LogSanitizer.SanitizeForHtmlLogging(queuePath));

				return null;
			}, ct);
	}

	/// <inheritdoc />
	public Task<(bool success, string? message)> PurgeQueueAsync(string computerName, string queueName,
		string categoryName, CancellationToken ct = default)
	{
		// Every exception becomes (false, message). QueueNotFound and AccessDenied get fixed
		// texts, while other errors include the exception message.
		return Task.Run(() =>
		{
			try
			{
				var computer = ResolveComputer(computerName);
				var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);
				using var mq = _msmqDataService.OpenQueue(queuePath);
				mq.Purge();
				return (true, $"All messages purged from queue '{queueName}'.");
			}
			catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.QueueNotFound)
			{
				_logger.LogWarning(ex, "Queue '{Queue}' not found during purge.", queueName);
				return (false, $"Queue '{queueName}' was not found.");
			}
			catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.AccessDenied)
			{
				_logger.LogWarning(ex, "Access denied when purging queue '{Queue}'.", queueName);
				return (false, $"Access denied when purging queue '{queueName}'.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to purge queue '{Queue}' on computer '{Computer}'.", queueName, computerName);
				return (false, $"Failed to purge queue '{queueName}': {ex.Message}");
			}
		}, ct);
	}

	/// <inheritdoc />
	public Task<QueuePropertiesViewModel> GetQueuePropertiesAsync(string computerName, string queueName,
		string categoryName, CancellationToken ct = default)
	{
			return Task.Run(() =>
			{
				var computer = ResolveComputer(computerName);
				var queuePath = _msmqDataService.BuildQueuePath(computer.ConnectionString, queueName, categoryName);

				using var mq = _msmqDataService.OpenQueue(queuePath);
				// Clearing the read filter before counting means each step of the count
				// enumeration fetches no message properties.
				mq.MessageReadPropertyFilter.ClearAll();
				int count = ReadMessageCount(mq, categoryName);

				return CreateQueuePropertiesViewModel(mq, queueName, categoryName, count);
			}, ct);
		}

		private static QueuePropertiesViewModel CreateQueuePropertiesViewModel(
			IMsmqClient mq,
			string queueName,
			string categoryName,
			int count)
		{
			// Starts from defaults, with IsTransactional guessed from the queue name, so a system
			// queue or an unsupported read still returns a usable model.
			var vm = new QueuePropertiesViewModel
			{
				AccessMode = GetAccessMode(mq),
				CanRead = mq.CanRead,
				CanWrite = mq.CanWrite,
				Count = count,
				CurrentFormatter = mq.Formatter?.GetType().Name ?? "Unknown",
				FormatName = mq.FormatName,
				Path = mq.Path,
				Authenticate = false,
				BasePriority = 0,
				Category = Guid.Empty,
				Created = DateTime.MinValue,
				EncryptionRequired = string.Empty,
				HasQueueLimit = false,
				IsTransactional = MsmqSystemQueueHelper.IsTransactional(queueName),
				JournalLimit = string.Empty,
				LastModified = DateTime.MinValue,
				MulticastAddress = string.Empty,
				Name = queueName,
				QueueLimit = string.Empty,
				Subject = string.Empty,
				TypeId = Guid.Empty,
				UseJournalQueue = false
			};

			// System queue categories keep the defaults and skip the detailed property reads.
			if (MsmqSystemQueueHelper.IsSystemQueueCategory(categoryName))
				return vm;

			// If UnsupportedFormatNameOperation is thrown, properties assigned before the failing
			// read keep their values and the rest stay at their defaults, so the order of these
			// assignments decides what survives.
			try
			{
				long maxQueueSize = mq.MaximumQueueSize;
				// uint.MaxValue means no limit: 1024 becomes "1024 KB" with HasQueueLimit true,
				// while 4294967295 becomes "Unlimited".
				vm.HasQueueLimit = maxQueueSize < uint.MaxValue;
				vm.QueueLimit = vm.HasQueueLimit ? $"{maxQueueSize} KB" : "Unlimited";

				long maxJournalSize = mq.MaximumJournalSize;
				vm.JournalLimit = maxJournalSize < uint.MaxValue ? $"{maxJournalSize} KB" : "Unlimited";

				vm.Authenticate = mq.Authenticate;
				vm.BasePriority = mq.BasePriority;
				vm.Category = mq.Category;
				vm.Created = mq.CreateTime;
				vm.EncryptionRequired = mq.EncryptionRequired.ToString();
				vm.IsTransactional = mq.Transactional;
				vm.LastModified = mq.LastModifyTime;
				vm.MulticastAddress = mq.MulticastAddress ?? string.Empty;
				vm.Name = mq.QueueName ?? queueName;
				vm.Subject = mq.Label ?? string.Empty;
				vm.TypeId = mq.Id;
				vm.UseJournalQueue = mq.UseJournalQueue;
			}
			catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.UnsupportedFormatNameOperation)
			{
			}

			return vm;
		}

	private static string GetAccessMode(IMsmqClient mq)
	{
		return mq.AccessMode.ToString();
	}

	/// <summary>
	/// Count errors are rethrown except on system queue categories, where
	/// UnsupportedFormatNameOperation or AccessDenied yield 0.
	/// </summary>
	private static int ReadMessageCount(IMsmqClient mq, string categoryName)
	{
		try
		{
			return mq.CountMessages();
		}
		catch (MessageQueueException ex)
			when (MsmqSystemQueueHelper.IsSystemQueueCategory(categoryName) && IsSystemQueueCountUnavailable(ex))
		{
			return 0;
		}
	}

	private static bool IsSystemQueueCountUnavailable(MessageQueueException ex)
	{
		MessageQueueErrorCode code = ex.MessageQueueErrorCode;

		return code == MessageQueueErrorCode.UnsupportedFormatNameOperation
			|| code == MessageQueueErrorCode.AccessDenied;
	}

	/// <summary>
	/// Matches the configured name case-insensitively and takes the first match. The
	/// InvalidOperationException it throws is caught by PostMessageAsync and PurgeQueueAsync but
	/// faults the task in the other methods.
	/// </summary>
	private MsmqComputer ResolveComputer(string computerName)
	{
		var computer = _settings.CurrentValue.Monitoring.Msmqs
			.FirstOrDefault(c => string.Equals(c.Name, computerName, StringComparison.OrdinalIgnoreCase));
		if (computer == null)
			throw new InvalidOperationException($"No MSMQ server configuration found with name '{computerName}'.");
		return computer;
	}

	/// <summary>
	/// Reads the raw body bytes from a message's BodyStream without requiring a formatter.
	/// </summary>
	private static byte[] ReadRawBodyStream(Message msg)
	{
		var stream = msg.BodyStream;
		if (stream == null || stream.Length == 0)
			return Array.Empty<byte>();

		// Rewinding first makes sure the copy starts at the first byte even if the stream was
		// already read; a null or zero-length stream yields an empty array.
		stream.Position = 0;
		using var ms = new MemoryStream();
		stream.CopyTo(ms);
		return ms.ToArray();
	}
}
