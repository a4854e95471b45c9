/*
 * Consumes text messages from an ActiveMQ queue, turns each single or batched cloud event into an
 * Event record and writes it through an ExternalLogManager, counting every record written.
 * StartWaitForMessages opens the connection and session and picks the queue from the event type
 * given to the constructor. GetQueueData then attaches OnMessage or OnBatchMessage as the listener
 * and blocks on the shared AutoResetEvent until Stop, a connection exception or the interruption
 * timer releases it. Messages that fail parsing, validation or logging are copied to a dead-letter
 * queue by PutMessageOnDLQ, which needs the session stored by StartWaitForMessages. After the wait
 * ends, ResultWaitForMessages returns the count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;

using log4net;

using Gallerel.Service.CloudLoggerService.Models;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;

using Newtonsoft.Json;

namespace Gallerel.Service.CloudLoggerService.Helpers
{
	/// <summary>
	/// One instance serves one event type: call StartWaitForMessages on a thread that may block for
	/// a long time, and call Stop from another thread to end it.
	/// </summary>
	class ActiveMqHelper
	{
		internal static readonly ILog log = LogManager.GetLogger("ActiveMQHelper");

		private ActiveMQOption activeMQOption;
		/// <summary>
		/// Per instance: one Set from Stop, a connection error or the interruption timer releases
		/// only this instance's waiting consumer.
		/// </summary>
		private readonly AutoResetEvent semaphore = new AutoResetEvent(false);
		/// <summary>
		/// Delay handed to the TimeoutCommand on interruption: if the connection stays interrupted
		/// this long, the consumer wait is released.
		/// </summary>
		private static TimeSpan receiveTimeout = TimeSpan.FromSeconds(15);
		/// <summary>
		/// Reset at each start and incremented by the listeners only after a Log call returns, so
		/// it counts stored events, not received messages.
		/// </summary>
		private long _count;
		private readonly object _timeoutCommandLock = new object();

		private ExtendedServiceSettings _settings;
		/// <summary>
		/// Set in StartWaitForMessages; PutMessageOnDLQ and OnBatchMessage use it to create
		/// producers and messages, so they only work while that session is open.
		/// </summary>
		private ISession _session;
		/// <summary>
		/// Written by the exception listener before it signals, then rethrown by GetQueueData to
		/// the caller of StartWaitForMessages.
		/// </summary>
		private Exception _connectionError;
		private TimeoutCommand _timeoutCommand;
		private ExternalLogManager logManager;
		private ExternalLogManager _logManager;
		private bool _timeOut = false;

		private object thisLock = new object();

		private string _destinationName;
		private Type _eventType;
		private IConnection _connection;

		/// <summary>
		/// Only CloudEvent and BatchCloudEvents are consumed; for any other eventType
		/// StartWaitForMessages opens and closes the connection without reading a queue.
		/// </summary>
		public ActiveMqHelper(ref ExtendedServiceSettings settings, Type eventType, ActiveMQOption options, string currentUser)
		{
			_settings = settings;
			_eventType = eventType;
			activeMQOption = options;
			_logManager = new ExternalLogManager(settings.ConnectionString, currentUser);
		}

		/// <summary>
		/// A malformed ConnectionString makes the Uri constructor throw here, before any connection
		/// exists.
		/// </summary>
		private ConnectionFactory CreateConnectionFactory()
		{
			var fac = new ConnectionFactory(new Uri(activeMQOption.ConnectionString));
			fac.UserName = activeMQOption.Username;
			fac.Password = activeMQOption.Password;
			return fac;
		}

		/// <summary>
		/// Runs on its own thread so StartWaitForMessages can bound Start with Join; the
		/// ThreadAbortException raised by Abort on a hung Start is caught here.
		/// </summary>
		private void TryToStartConnection()
		{
			try
			{
				_connection.Start();
			}
			catch (ThreadAbortException) // connection is broken, catch this exception somewhere
			{
				// do nothing
			}
		}

		internal void StartWaitForMessages()
		{
			_count = 0;

			using (var connection = CreateConnectionFactory().CreateConnection())
			{
				_connection = connection;
				// Listeners are attached before Start so that interruptions and errors raised
				// while connecting are also seen.
				connection.ConnectionInterruptedListener += OnConnectionInterruptedListener;
				connection.ConnectionResumedListener += OnConnectionResumedListener;
				connection.ExceptionListener += OnExceptionListener;
				connection.RequestTimeout = TimeSpan.FromSeconds(15);
				var t = new Thread(TryToStartConnection);
				t.Start();
				// Join returns false when Start has not finished after 15 seconds; no session is
				// then created and the method returns with a count of 0.
				var inTime = t.Join(TimeSpan.FromSeconds(15));
				// we try to start the connection for some time,
				// because connection can stuck in Start method during connect
				// and we can't give timeout there
				if (!inTime)
				{
					// do cleanup here, connection is broken
					t.Abort();
				}
				else
				{
					using (var session = connection.CreateSession())
					{
						// Kept in a field so DLQ handling inside the listeners can reach the
						// session that owns the consumer.
						_session = session;

						if (typeof(CloudEvent) == _eventType)
						{
							this.GetQueueData(session, activeMQOption.GetEventQueueName());
						}
						else if (typeof(BatchCloudEvents) == _eventType)
						{
							this.GetQueueData(session, activeMQOption.GetBatchQueueName());

						}
					}
				}

				// Reached only after the wait has ended or the start timed out; the using block
				// then disposes the connection.
				connection.Close();
			}
		}

		private void OnConnectionInterruptedListener()
		{
			// When the TimeoutCommand raises its elapsed handler, _timer_Elapsed signals the wait
			// and consumption ends.
			_timeoutCommand = new TimeoutCommand(receiveTimeout, _timer_Elapsed);
		}

		private void OnConnectionResumedListener()
		{
			// Resumption stops and discards the pending timer under the lock, so a short outage
			// does not end the wait.
			lock (_timeoutCommandLock)
			{
				if (_timeoutCommand != null)
				{
					_timeoutCommand.Stop();
					_timeoutCommand = null;
				}
			}
		}

		private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			semaphore.Set();
		}

		private void OnExceptionListener(Exception ex)
		{
			_connectionError = ex;
			// The error is stored before the signal so GetQueueData finds it as soon as it wakes.
			semaphore.Set();
		}

		internal long ResultWaitForMessages()
		{
			return _count;
		}

		/// <summary>
		/// Also called by the listeners when writing to the log database fails, so one database
		/// failure ends the whole run.
		/// </summary>
		internal void Stop()
		{
			semaphore.Set();
		}

		/// <summary>
		/// The listener runs on NMS threads while this thread blocks; the consumer is closed before
		/// any stored connection error is rethrown.
		/// </summary>
		private void GetQueueData(ISession session, string destinationName)
		{
			IDestination destination = SessionUtil.GetDestination(session, destinationName);
			using (IMessageConsumer consumer = session.CreateConsumer(destination))
			{
				if (_eventType == typeof(CloudEvent))
				{
					consumer.Listener += OnMessage;
				}
				else if (_eventType == typeof(BatchCloudEvents))
				{
					consumer.Listener += OnBatchMessage;
				}
				else
				{
					throw new Exception("Missing data type from queue");
				}
				
				// An AutoResetEvent stays signalled until a waiter takes it, so a Stop issued
				// before this point makes the wait return at once.
				semaphore.WaitOne();
				try
				{
					// Close errors are ignored so the stored connection error is still checked and
					// rethrown.
					consumer.Close();
				}
				catch (Exception)
				{
					// Do nothing
				}
				if (_connectionError != null)
					throw _connectionError;
			}
		}

		private void OnMessage(IMessage receivedMsg)
		{
			#region Convert

			// Non-text messages are only logged; they are not sent to the DLQ.
			var receivedMessage = receivedMsg as ITextMessage;
			if (receivedMessage == null)
			{
				log.Error($"Received a message that is not a text message, CRID '{receivedMsg?.NMSCorrelationID}', it will not be logged");
				return;
			}
			// The culture is switched to sv-SE while deserializing and restored in finally,
			// including on the early returns.
			var tempCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				CloudEvent eventContract;
				try
				{
					Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("sv-SE");
					eventContract = JsonConvert.DeserializeObject<CloudEvent>(receivedMessage.Text);
				}
				catch (Exception exception)
				{
					log.Error($"Could not convert JSON to object, moved to DLQ '{receivedMessage.Text}'", exception);
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"Could not convert JSON to object, Error: {exception.Message}");
					return;
				}

				// DeserializeObject can succeed yet return null, for example for the JSON text
				// null, so this is checked separately from the parse error.
				if (eventContract == null)
				{
					if (_settings.EnableDebugOutput)
						log.Debug($"string to Convert to CloudEvent: '{receivedMessage.Text}'");
					log.Error($"The data could not be converted to a CloudEvent, check the input!");
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"The data could not be converted to a CloudEvent, check the input!");
					return;
				}

				try
				{
					IDictionary<string, string> context;
					Event eventModel = GetModelFromContract(eventContract, out context, "Event");

					if (eventModel.LogDateTime > DateTimeOffset.MinValue)
					{
						//Setup the default values to that of the agent value.
						eventModel.AgentSourceId = activeMQOption.LogAgentValueId;

						// An empty context is passed as null; only the single-event path does
						// this, and batched events pass the empty dictionary.
						if (context != null && context.Count == 0) context = null;

						var recordId = _logManager.Log(eventModel, null, context);
						_count++;

						log.Debug($"Logged event with id '{recordId}'. LogDateTime='{eventModel.LogDateTime}'");
					}
					else
					{
						this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"LogDateTime is not accepted update event with a correct LogDateTime");
						log.Error($"CloudEvent could not be logged to Gallerel log database, moved to DLQ, Invalid conversion ,LogDateTime is not accepted. The event will not be logged to IM");
					}
				}
				catch (Exception exception)
				{
					log.Error($"Could not log event tom Gallerel log database", exception);
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"CloudEvent could not be logged to Gallerel log database, error: {exception.Message}");
					// A database failure sends the message to the DLQ and also ends consumption
					// through Stop.
					this.Stop();
				}
			}
			catch (Exception exception)
			{
				// If all else fails
				{
					// Catches anything thrown outside the inner handlers, including a failure
					// inside PutMessageOnDLQ's setup.
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, "Overall error");
					log.Error($"Overall error, moved to DLQ '{receivedMessage.Text}'", exception);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = tempCulture;
			}
			#endregion
		}

		private void OnBatchMessage(IMessage receivedMsg)
		{
			#region Convert

			var receivedMessage = receivedMsg as ITextMessage;
			if (receivedMessage == null)
			{
				log.Error($"Received a message that is not a text message, CRID '{receivedMsg?.NMSCorrelationID}', it will not be logged");
				return;
			}
			var tempCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				BatchCloudEvents batchEvent;
				try
				{
					Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("sv-SE");
					batchEvent = JsonConvert.DeserializeObject<BatchCloudEvents>(receivedMessage.Text);
				}
				catch (Exception exception)
				{
					log.Error($"Could not convert JSON to object, moved to DLQ '{receivedMessage.Text}'", exception);
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"Could not convert JSON to object, Error: {exception.Message}");
					return;
				}

				if (batchEvent == null)
				{
					if (_settings.EnableDebugOutput)
						log.Debug($"string to Convert to BatchedCloudEvent: '{receivedMessage.Text}'");
					log.Error($"The data could not be converted to a BatchedCloudEvent, check the input!");
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"The data could not be converted to a BatchedCloudEvent, check the input!");
					return;
				}

				// A batch whose logs list is null or empty is sent whole to the batch DLQ and
				// counts nothing.
				if (batchEvent.logs == null)
				{
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"The Batch array was null, check the input!");
					return;
				}

				if (batchEvent.logs.Count == 0)
				{
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"The Batch array was empty, check the input!");
					return;
				}

				// The two lists are filled together, so failedEventList[i] pairs with
				// detailedErrors[i] when the failures are sent on.
				var failedEventList = new List<CloudEvent>();
				var detailedErrors = new List<Exception>();
				foreach (CloudEvent eventContract in batchEvent.logs)
				{
					try
					{
						IDictionary<string, string> context;
						Event eventModel = GetModelFromContract(eventContract, out context, "Batched Event");

						if (eventModel.LogDateTime > DateTimeOffset.MinValue)
						{
							var recordId = _logManager.Log(eventModel, null, context);
							_count++;

							log.Debug($"Logged batched event with id '{recordId}'. LogDateTime='{eventModel.LogDateTime}'");
						}
						else
						{
							log.Error($"BatchedCloudEvent could not be logged to the Gallerel log database, moved to DLQ, Invalid conversion ,LogDateTime is not accepted.");
							// Thrown so that the catch below records an invalid timestamp as a
							// failed item, like a database error.
							throw new Exception($"BatchedCloudEvent could not be logged to the Gallerel log database, moved to DLQ, Invalid conversion ,LogDateTime is not accepted.");
						}
					}
					catch (Exception exception)
					{
						detailedErrors.Add(exception);
						failedEventList.Add(eventContract);
						log.Error($"Could not log event to Gallerel log database", exception);						
					}
				}

				if (failedEventList.Count > 0)
				{
					// If 3 of 3 events fail, the original batch goes to the batch DLQ with the
					// first error and the consumer stops. If 1 of 3 fails, two are counted and the
					// failed one is re-sent alone to the event DLQ.
					if (failedEventList.Count == batchEvent.logs.Count)
					{
						log.Error($"No events could be logged to Gallerel log database");
						this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, $"No events could be logged to Gallerel log database, first error: {detailedErrors[0].Message}");
						this.Stop();
					}
					else
					{
						for (int loopIndex = 0; loopIndex < failedEventList.Count; loopIndex++)
						{
							// Each failed event is re-serialized into a new message; the batch's
							// correlation id is passed on but PutMessageOnDLQ uses it only for
							// console output.
							var failedMessage = _session.CreateTextMessage(JsonConvert.SerializeObject(failedEventList[loopIndex]));							
							this.PutMessageOnDLQ(failedMessage, receivedMessage.NMSCorrelationID, $"CloudEvent from batch could not be logged to Gallerel log database, error: {detailedErrors[loopIndex].Message}", true);
						}
					}
				}
			}
			catch (Exception exception)
			{
				// If all else fails
				{					
					this.PutMessageOnDLQ(receivedMessage, receivedMessage.NMSCorrelationID, "Overall error");
					log.Error($"Overall error, moved to DLQ '{receivedMessage.Text}'", exception);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = tempCulture;
			}
			#endregion
		}

		/// <summary>
		/// The context holds the non-blank CloudEvent# fields rebuilt in key order, followed by
		/// LogicalId and the LogicalId#key entries from logicalIds sorted by key.
		/// </summary>
		private Event GetModelFromContract(CloudEvent e, out IDictionary<string, string> context, String processingModuleName)
		{
			context = new Dictionary<String, String>();

			this.AddIfNotEmpty(context, "CloudEvent#MessageId", e.messageId);
			this.AddIfNotEmpty(context, "CloudEvent#InitialMessageId", e.initialMessageId);
			this.AddIfNotEmpty(context, "CloudEvent#InitialTimestamp", e.initialTimestamp);
			this.AddIfNotEmpty(context, "CloudEvent#CorrelationId", e.correlationId);
			this.AddIfNotEmpty(context, "CloudEvent#ContractId", e.contractId);
			this.AddIfNotEmpty(context, "CloudEvent#IntegrationId", e.integrationId);
			this.AddIfNotEmpty(context, "CloudEvent#PhysicalId", e.physicalId);
			this.AddIfNotEmpty(context, "CloudEvent#MessageSize", e.messageSize);
			this.AddIfNotEmpty(context, "CloudEvent#TransactionStatus", e.transactionStatus);
			this.AddIfNotEmpty(context, "CloudEvent#TransactionId", e.transactionId);
			this.AddIfNotEmpty(context, "CloudEvent#ApplicationId", e.applicationId);
			this.AddIfNotEmpty(context, "CloudEvent#Sequence", e.sequence);

			context = context.OrderBy(c => c.Key).ToDictionary(x => x.Key, x => x.Value);
			
			this.AddIfNotEmpty(context, "LogicalId", e.logicalId);

			if (e.logicalIds != null)
			{
				foreach (var kvp in e.logicalIds.OrderBy(l => l.Key))
				{
					context.Add($"LogicalId#{kvp.Key}", kvp.Value);
				}
			}

			Guid? parsedCorrelationId = null;
			Guid localCorrelationId;
			// A correlationId that is not a GUID leaves LocalInterchangeId null, though the raw
			// text is still kept in the context.
			if (Guid.TryParse(e.correlationId, out localCorrelationId))
			{
				parsedCorrelationId = localCorrelationId;
			}

			long? parsedMessageSize = null;
			long localMessageSize;
			// A messageSize that does not parse, or does not fit in an int, becomes null.
			if (long.TryParse(e.messageSize, out localMessageSize) && localMessageSize >= int.MinValue && localMessageSize <= int.MaxValue)
			{
				// For example "2147483648" parses as a long but exceeds int.MaxValue, so Size
				// stays null.
				parsedMessageSize = localMessageSize;
			}

			DateTime timestampBeforeEdit = e.timestamp;

			// Gallerel handle DateTime as UTC.
			if (e.timestamp.Kind == DateTimeKind.Local)
			{
				timestampBeforeEdit = timestampBeforeEdit.ToUniversalTime();
			}
			else if (e.timestamp.Kind == DateTimeKind.Unspecified)
			{
				if (_settings.AdjustUnspecifiedLogDateTimeToUtc)
				{
					// The clock value is kept and only relabelled as UTC, so 12:00 stays 12:00
					// UTC.
					timestampBeforeEdit = new DateTime(timestampBeforeEdit.Ticks, DateTimeKind.Utc);
				}
				else
				{
					// Unspecified is treated as machine-local time here, so 12:00 on a UTC+1 host
					// becomes 11:00 UTC.
					timestampBeforeEdit = timestampBeforeEdit.ToUniversalTime();
				}
			}

			var result = new Event()
			{
				LogDateTime = timestampBeforeEdit,

				AgentSourceId = activeMQOption.LogAgentValueId,
				EndpointName = e.GetEndPointName(),
				EndpointUri = e.GetEndPointUri(),
				EndpointTypeId = activeMQOption.EndPointTypeId,
				EndpointDirection = e.GetEndPointDirection(),
				OriginalMessageTypeName = activeMQOption.OriginalMessageTypeName,
				LogText = e.text,
				LogStatusId = e.GetLevel(),
				ProcessingMachineName = this.GetHostName(e),
				ProcessName = e.GetProcessName(),
				ProcessingModuleName = processingModuleName,
				ProcessingModuleType = "Cloud Logger",

				Size = (int?)parsedMessageSize,
				ApplicationInterchangeId = e.transactionId,
				LocalInterchangeId = parsedCorrelationId

			};

			// Every event built here is marked Processed.
			result.ProcessingState = ProcessingState.Processed;

			return result;
		}

		/// <summary>
		/// "web" with a blank IP gives "web"; both set gives "web (ip)"; if both are blank,
		/// hostName is returned as is, null included.
		/// </summary>
		private string GetHostName(CloudEvent e)
		{
			if (String.IsNullOrWhiteSpace(e.hostIp))
				return e.hostName;
			else if (String.IsNullOrWhiteSpace(e.hostName))
				return e.hostIp;
			else
				return $"{e.hostName} ({e.hostIp})";
		}

		/// <summary>
		/// Null, empty and whitespace values are skipped; a repeated key would make Add throw.
		/// </summary>
		private void AddIfNotEmpty(IDictionary<string, string> context, string key, string value)
		{
			if (!String.IsNullOrWhiteSpace(value))
				context.Add(key, value);
		}

		/// <summary>
		/// Only the text body is copied into a new message, with the reason as a string property.
		/// The queue is the event DLQ when forceSingleEvent is set or for CloudEvent, the batch DLQ
		/// for BatchCloudEvents, and otherwise the fixed name. Send failures are logged and
		/// swallowed so the listener continues.
		/// </summary>
		protected void PutMessageOnDLQ(ITextMessage receivedMsg, String crid, String reason, Boolean forceSingleEvent = false)
		{
			string destinationName = "BASELINE.LOGGING.EVENT.DLQ";
			if (forceSingleEvent || typeof(CloudEvent) == _eventType)
			{
				destinationName = $"{activeMQOption.GetEventQueueName()}.DLQ";
			}
			else if (typeof(BatchCloudEvents) == _eventType)
			{
				destinationName = $"{activeMQOption.GetBatchQueueName()}.DLQ";
			}
			
			IDestination destination = SessionUtil.GetDestination(_session, destinationName, DestinationType.Queue);
			using (IMessageProducer producer = _session.CreateProducer(destination))
			{
				ITextMessage MessagetoPutOnDLQ = _session.CreateTextMessage(receivedMsg.Text);				

				if (_settings.IsUserInteractive)
				{
					// A null correlation id is printed as the word null.
					if (crid == null) crid = "null";
					Console.WriteLine("Sending message back to ActiveMQ DLQ, with CRID of '" + crid + "' to " + destinationName + "'");
				}

				try
				{
					if (reason != null)
						MessagetoPutOnDLQ.Properties.SetString("PickupService DLQ reason", reason);

					producer.Send(destination, MessagetoPutOnDLQ);

				}
				catch (Exception ex)
				{
					log.Error("Could not place message on DLQ", ex);
					// Send failures are also shown on the console when running interactively.
					if (_settings.IsUserInteractive)
						Console.Error.WriteLine("Could not place message on DLQ error: " + ex.Message);
				}
			}
		}
	}
}
