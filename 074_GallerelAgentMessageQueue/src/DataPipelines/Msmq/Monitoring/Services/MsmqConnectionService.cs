/*
 * Gives the monitoring pipeline asynchronous access to MSMQ queue lists, per-queue metrics and
 * machine settings, with each public method wrapping a synchronous call in Task.Run. Queue
 * discovery, message counts, oldest timestamps and size limits go through the injected data
 * service, which builds queue paths and opens queue clients. Byte counts come from WMI performance
 * data, and machine settings come from the registry through the WMI StdRegProv class. All WMI
 * paths share one volatile flag: once an error is classed as permanent, later WMI calls that check
 * it return null or empty results without contacting the host. A lock-guarded set of messages
 * limits each distinct WMI failure to one debug log entry.
 */
using System.Collections.Concurrent;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services
{
    /// <summary>
    /// Handles MSMQ queue discovery and queue/machine metrics, running each call on a background task.
    /// </summary>
    public class MsmqConnectionService : IMsmqConnectionService
    {
        // Dependency injection properties
        private IMsmqDataService _MsmqDataService;
        /// <summary>
        /// Receives WMI failure diagnostics at debug level only; MSMQ call failures are not logged
        /// here and reach the caller through the task.
        /// </summary>
        private ILogger<MsmqConnectionService> _logger;
        /// <summary>
        /// Set by ShouldLogWmiFailure, and nothing in this class clears it, so a single permanent
        /// WMI error disables WMI reads for the life of this instance. It is volatile because the
        /// flag is read and written from thread-pool tasks.
        /// </summary>
        private volatile bool _wmiPermanentError;
        /// <summary>
        /// Holds exception messages already logged. It is guarded by a lock because concurrent
        /// Task.Run bodies may add to it, and it grows by one entry per distinct message.
        /// </summary>
        private readonly HashSet<string> _loggedWmiErrors;

        /// <summary>
        /// MSMQ connection service constructor.
        /// </summary>
        /// <param name="_dataService">The MSMQ data service.</param>
        /// <param name="_logger">The logger.</param>
        public MsmqConnectionService(IMsmqDataService _dataService, ILogger<MsmqConnectionService> _logger)
        {
            this._MsmqDataService = _dataService;
            this._logger = _logger;
            // Starts empty, so the first failure with any given message is always logged.
            this._loggedWmiErrors = new HashSet<string>();
        }

        /// <inheritdoc/>
        public Task<List<MsmqQueueInfo>> GetPrivateQueuesAsync(string hostname, CancellationToken cancellationToken = default)
            => Task.Run(() => this._MsmqDataService.GetPrivateQueues(hostname), cancellationToken);

        /// <inheritdoc/>
        public Task<List<MsmqQueueInfo>> GetPublicQueuesAsync(string hostname, CancellationToken cancellationToken = default)
            => Task.Run(() => this._MsmqDataService.GetPublicQueues(hostname), cancellationToken);

        /// <inheritdoc/>
        public Task<List<MsmqQueueInfo>> GetSystemQueuesAsync(string hostname, CancellationToken cancellationToken = default)
        {
            // The probe loop runs on a thread-pool thread. A cancelled token stops it before it
            // starts, or at the next queue boundary.
            return Task.Run(() =>
            {
                var results = new List<MsmqQueueInfo>();
                MessageQueueException? lastException = null;

                // Each known system queue name is probed in turn. If the name list is empty, the
                // result is an empty list and nothing is thrown, because no exception was
                // recorded.
                foreach (var queueName in MsmqSystemQueueHelper.TechnicalNames)
                {
                    // Checked before each probe, so cancellation raises OperationCanceledException
                    // and discards any partial results.
                    cancellationToken.ThrowIfCancellationRequested();
                    var queuePath = this._MsmqDataService.BuildQueuePath(hostname, queueName, MsmqType.System);

                    try
                    {
                        // The client is disposed when the try block exits, before the catch runs,
                        // so a failed probe does not leak the handle.
                        using var mq = this._MsmqDataService.OpenQueue(queuePath);
                        // Only ArrivedTime is requested, which keeps the probe peek light.
                        mq.MessageReadPropertyFilter.ClearAll();
                        mq.MessageReadPropertyFilter.ArrivedTime = true;

                        try
                        {
                            // A zero-timeout peek proves the queue can be opened and read. Any
                            // MessageQueueException other than the timeout falls to the outer
                            // catch and marks the queue as failed.
                            mq.Peek(TimeSpan.Zero);
                        }
                        catch (MessageQueueException pe) when ((int)pe.MessageQueueErrorCode == -1072824293) // MqError.IOTimeout
                        {
                            // Empty queue: treat as discovered with no peekable messages.
                        }

                        // A queue is listed as accessible whether the peek found a message or
                        // timed out on an empty queue. The transactional flag comes from the
                        // helper's static knowledge rather than from the queue itself.
                        results.Add(new MsmqQueueInfo
                        {
                            Name = queueName,
                            Path = queuePath,
                            QueueType = MsmqType.System,
                            IsTransactional = MsmqSystemQueueHelper.IsTransactional(queueName),
                            UseJournalQueue = false,
                        });
                    }
                    catch (MessageQueueException mqex)
                    {
                        // Only the most recent failure is kept, so when every queue fails, the
                        // exception thrown is the one from the last name probed.
                        lastException = mqex;

                        // System queue not accessible: record the error on the queue info.
                        results.Add(new MsmqQueueInfo
                        {
                            Name = queueName,
                            Path = queuePath,
                            QueueType = MsmqType.System,
                            ErrorContext = mqex.Message,
                        });
                    }
                }

                // Fail when every system queue is inaccessible.
                if (results.All(q => q.ErrorContext != null) && lastException != null)
                {
                    // Rethrowing the stored exception turns total failure into a faulted task. A
                    // mix of reachable and unreachable queues returns normally, with ErrorContext
                    // set on the failed entries.
                    throw lastException;
                }

                // Contains one entry per technical name, in the helper's order.
                return results;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<int?> GetQueueDepthAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            // The depth is found by walking every message, so cost grows with queue length. The
            // nullable return type is never null here, and MSMQ errors fault the task.
            return Task.Run<int?>(() =>
            {
                var queuePath = this._MsmqDataService.BuildQueuePath(hostname, queueName, type);
                using var mq = this._MsmqDataService.OpenQueue(queuePath);
                // Clearing the filter means the enumerator reads no message properties, only
                // positions. That is enough for counting.
                mq.MessageReadPropertyFilter.ClearAll();
                using var enumerator = mq.GetMessageEnumerator2();

                var count = 0;
                // With a zero timeout, MoveNext returns false as soon as no further message is
                // available. For example, a queue holding 3 messages yields three true results and
                // the method returns 3.
                while (enumerator.MoveNext(TimeSpan.Zero))
                {
                    // Checked per message so that a long walk through a deep queue can be
                    // cancelled.
                    cancellationToken.ThrowIfCancellationRequested();
                    count++;
                }

                return count;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<DateTimeOffset?> GetOldestMessageTimestampAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            return Task.Run<DateTimeOffset?>(() =>
            {
                var queuePath = this._MsmqDataService.BuildQueuePath(hostname, queueName, type);
                using var mq = this._MsmqDataService.OpenQueue(queuePath);
                // Errors from reading a message are turned into null by the helper, but failures
                // in building the path or opening the queue still fault the task.
                return ReadOldestMessageTimestamp(mq, type);
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<int> GetJournalQueueDepthAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            return Task.Run<int>(() =>
            {
                // The journal has its own path from the data service, and the counting loop below
                // matches GetQueueDepthAsync.
                var journalPath = this._MsmqDataService.BuildJournalPath(hostname, queueName, type);
                using var mq = this._MsmqDataService.OpenQueue(journalPath);
                mq.MessageReadPropertyFilter.ClearAll();
                using var enumerator = mq.GetMessageEnumerator2();

                var count = 0;
                while (enumerator.MoveNext(TimeSpan.Zero))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    count++;
                }

                // An empty journal gives 0, not null.
                return count;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<DateTimeOffset?> GetJournalOldestTimestampAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            return Task.Run<DateTimeOffset?>(() =>
            {
                var journalPath = this._MsmqDataService.BuildJournalPath(hostname, queueName, type);
                using var mq = this._MsmqDataService.OpenQueue(journalPath);
                // The same reader is used for the main queue, with type still choosing between
                // peek and browse.
                return ReadOldestMessageTimestamp(mq, type);
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<long?> GetMaxQueueSizeKbAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            return Task.Run<long?>(() =>
            {
                // System queues get null without opening the queue.
                if (type == MsmqType.System) return null;

                try
                {
                    var queuePath = this._MsmqDataService.BuildQueuePath(hostname, queueName, type);
                    using var mq = this._MsmqDataService.OpenQueue(queuePath);
                    // The size limit is read from the queue's own properties, not from its
                    // messages.
                    var maximumQueueSize = mq.MaximumQueueSize;
                    // uint.MaxValue is treated as no size limit and reported as null. For example,
                    // a limit of 1024 returns 1024, and 4294967295 returns null.
                    return maximumQueueSize < uint.MaxValue ? maximumQueueSize : null;
                }
                catch (MessageQueueException mqex) when ((int)mqex.MessageQueueErrorCode == -1072824288) // Unsupported format name operation
                {
                    return null;
                }
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<long?> GetMaxJournalQueueSizeKbAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            return Task.Run<long?>(() =>
            {
                if (type == MsmqType.System) return null;

                try
                {
                    // Uses the main queue path, not the journal path, because the journal limit is
                    // read as a property of the queue itself.
                    var queuePath = this._MsmqDataService.BuildQueuePath(hostname, queueName, type);
                    using var mq = this._MsmqDataService.OpenQueue(queuePath);
                    var maximumJournalSize = mq.MaximumJournalSize;
                    // uint.MaxValue is treated as no size limit and reported as null.
                    return maximumJournalSize < uint.MaxValue ? maximumJournalSize : null;
                }
                catch (MessageQueueException mqex) when ((int)mqex.MessageQueueErrorCode == -1072824288) // Unsupported format name operation
                {
                    return null;
                }
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<long?> GetBytesInQueueAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            // The property name must match a column of the MSMQ performance class queried in
            // QueryWmiQueueMetricCore. WMI errors give null instead of a faulted task.
            return Task.Run<long?>(() => QueryWmiQueueMetric(hostname, queueName, type, "BytesinQueue"), cancellationToken);
        }

        /// <inheritdoc/>
        public Task<long?> GetBytesInJournalQueueAsync(string hostname, string queueName, MsmqType type, CancellationToken cancellationToken = default)
        {
            // Same WMI route as GetBytesInQueueAsync, with a different performance column.
            return Task.Run<long?>(() => QueryWmiQueueMetric(hostname, queueName, type, "BytesinJournalQueue"), cancellationToken);
        }

        /// <summary>
        /// Reads the arrived time of the oldest message: peeks on system queues, browses with an enumerator otherwise.
        /// </summary>
        private static DateTimeOffset? ReadOldestMessageTimestamp(IMsmqClient mq, MsmqType type)
        {
            // Both readers below rely on this filter so that each message carries its arrival
            // time.
            mq.MessageReadPropertyFilter.ClearAll();
            mq.MessageReadPropertyFilter.ArrivedTime = true;

            // The queue type alone decides the read strategy: system queues are peeked, and all
            // others are browsed with an enumerator.
            try
            {
                return type == MsmqType.System
                    ? PeekOldestMessageTimestamp(mq)
                    : BrowseOldestMessageTimestamp(mq);
            }
            catch (MessageQueueException)
            {
                // Every MessageQueueException, including the zero-timeout peek on an empty system
                // queue, is reported as no timestamp.
                return null;
            }
        }

        /// <summary>
        /// The first message the enumerator returns is taken as the oldest. The offset comes from
        /// the DateTimeOffset constructor applied to ArrivedTime.
        /// </summary>
        private static DateTimeOffset? BrowseOldestMessageTimestamp(IMsmqClient mq)
        {
            using var enumerator = mq.GetMessageEnumerator2();
            // An empty queue makes MoveNext return false, which gives null without an exception.
            return enumerator.MoveNext(TimeSpan.Zero)
                ? new DateTimeOffset(enumerator.Current.ArrivedTime)
                : null;
        }

        private static DateTimeOffset? PeekOldestMessageTimestamp(IMsmqClient mq)
        {
            // On an empty queue the zero-timeout peek throws rather than returning, and
            // ReadOldestMessageTimestamp catches that. The null check covers a client that returns
            // null.
            var message = mq.Peek(TimeSpan.Zero);
            return message is null ? null : new DateTimeOffset(message.ArrivedTime);
        }

        /// <summary>
        /// Maps local host aliases to the local machine name for WMI queries.
        /// </summary>
        private static string NormalizeWmiHostname(string hostname)
        {
            // Case-insensitive matching covers the dot, localhost and both loopback addresses. Any
            // other value, including a real machine name, is used unchanged.
            if (string.Equals(hostname, ".", StringComparison.OrdinalIgnoreCase)
                || string.Equals(hostname, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(hostname, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(hostname, "::1", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.MachineName;
            }

            return hostname;
        }

        /// <summary>
        /// Wraps the overridable query body so that every failure becomes null. Failures never
        /// reach the caller.
        /// </summary>
        private long? QueryWmiQueueMetric(string hostname, string queueName, MsmqType type, string property)
        {
            // After a permanent error, no WMI connection is attempted at all.
            if (this._wmiPermanentError) return null;

            try
            {
                return QueryWmiQueueMetricCore(hostname, queueName, type, property);
            }
            catch (Exception ex)
            {
                // ShouldLogWmiFailure is called even when the entry will not be logged, because it
                // is also what sets the permanent-error flag. The flag value in the message
                // therefore already reflects this exception.
                if (ShouldLogWmiFailure(ex))
                {
                    this._logger.LogDebug(
                        ex,
                        "MSMQ: Failed to read WMI queue metric '{Property}' for '{QueueName}' on '{ComputerName}'. Permanent error: {PermanentError}",
                        property,
                        queueName,
                        hostname,
                        this._wmiPermanentError);
                }

                // Transient and permanent failures both return null; they differ only in whether
                // later calls still try.
                return null;
            }
        }

        /// <summary>
        /// Virtual WMI query body for <see cref="QueryWmiQueueMetric"/> (overridable for unit tests).
        /// </summary>
        protected virtual long? QueryWmiQueueMetricCore(string hostname, string queueName, MsmqType type, string property)
        {
            // WMI needs a real machine name. For example, "." becomes the local machine name, such
            // as HOST1.
            var wmiTarget = NormalizeWmiHostname(hostname);
            // Convert standard Queue Name to Perf block target
            var wmiQueue = type == MsmqType.Private && !queueName.StartsWith("private$\\", StringComparison.OrdinalIgnoreCase)
                ? "private$\\" + queueName
                : queueName;

            // The instance name combines machine and queue, for example "HOST1\private$\orders".
            var fullName = $"{wmiTarget}\\{wmiQueue}";

            // MSMQ queue performance data is read from the root\cimv2 namespace.
            var scope = new ManagementScope($"\\\\{wmiTarget}\\root\\cimv2");
            // Connect can throw for an unreachable host or a denied connection.
            // QueryWmiQueueMetric catches that, and it may set the permanent-error flag.
            scope.Connect();

            // WQL string literals need backslashes and single quotes escaped. For example,
            // "HOST1\private$\orders" becomes "HOST1\\private$\\orders" and a quote in "o'x"
            // becomes "o\'x".
            var escapedFullName = fullName.Replace("\\", "\\\\").Replace("'", "\\'");
            // Only the requested property is selected, which keeps the result rows small.
            var query = new SelectQuery("Win32_PerfFormattedData_MSMQ_MSMQQueue", $"Name = '{escapedFullName}'", new[] { property });

            using var search = new ManagementObjectSearcher(scope, query);
            using var collection = search.Get();
            // Returns the first matching instance whose property is non-null, converted with
            // Convert.ToInt64. If no instance matches, the result is null.
            foreach (ManagementObject mo in collection)
            {
                var val = mo[property];
                if (val != null)
                {
                    return Convert.ToInt64(val);
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public Task<MsmqMachineProperties> GetMachinePropertiesAsync(string hostname, CancellationToken cancellationToken = default)
        {
            // The token is passed both to Task.Run and into the worker, so cancellation is seen
            // before scheduling and once before connecting.
            return Task.Run(() => QueryMachineProperties(hostname, cancellationToken), cancellationToken);
        }

        private MsmqMachineProperties QueryMachineProperties(string hostname, CancellationToken cancellationToken = default)
        {
            // Returns an object with every property unset instead of failing, once WMI is known to
            // be unavailable.
            if (this._wmiPermanentError)
            {
                return new MsmqMachineProperties();
            }

            cancellationToken.ThrowIfCancellationRequested();

            ManagementClass? registry;
            try
            {
                // Connection failures are handled separately from value reads so that a host that
                // cannot be reached yields one log entry and an empty result.
                registry = ConnectRegistry(hostname);
            }
            catch (Exception ex)
            {
                if (ShouldLogWmiFailure(ex))
                {
                    this._logger.LogDebug(
                        ex,
                        "QueryMachineProperties: Failed to connect to the WMI registry provider on '{ComputerName}'. Permanent error: {PermanentError}",
                        hostname,
                        this._wmiPermanentError);
                }

                // Same empty result as the permanent-error path, so callers cannot tell the two
                // cases apart.
                return new MsmqMachineProperties();
            }

            // Disposes the registry class returned by ConnectRegistry after all reads below have
            // run.
            using (registry)
            {
                const uint hklm = 0x80000002u; // HKEY_LOCAL_MACHINE
                const string machineCacheKey = @"SOFTWARE\Microsoft\MSMQ\Parameters\MachineCache";
                const string securityKey = @"SOFTWARE\Microsoft\MSMQ\Parameters\security";
                const string parametersKey = @"SOFTWARE\Microsoft\MSMQ\Parameters";

                // Each value is read on its own, so one missing value leaves only that property
                // null. If a read marks WMI permanently failed, the reads that follow return null
                // without calling WMI.
                return new MsmqMachineProperties
                {
                    MachineQuota = ReadRegistryDword(registry, hklm, machineCacheKey, "MachineQuota", hostname),
                    MachineJournalQuota = ReadRegistryDword(registry, hklm, machineCacheKey, "MachineJournalQuota", hostname),
                    StoreJournalPath = ReadRegistryString(registry, hklm, parametersKey, "StoreJournalPath", hostname),
                    StoreLogPath = ReadRegistryString(registry, hklm, parametersKey, "StoreLogPath", hostname),
                    StoreXactLogPath = ReadRegistryString(registry, hklm, parametersKey, "StoreXactLogPath", hostname),
                    Hardened_MSMQ = ReadRegistryDwordAsBool(registry, hklm, parametersKey, "Hardened_MSMQ", hostname),
                    DenyOldRemoteRead = ReadRegistryDwordAsBool(registry, hklm, securityKey, "DenyOldRemoteRead", hostname),
                    AllowNonauthenticatedRpc = ReadRegistryDwordAsBool(registry, hklm, securityKey, "AllowNonauthenticatedRpc", hostname),
                    MQS_DepClients = ReadRegistryDwordAsBool(registry, hklm, machineCacheKey, "MQS_DepClients", hostname)
                };
            }
        }

        /// <summary>
        /// Virtual WMI connection for machine registry reads (overridable for unit tests).
        /// </summary>
        protected virtual ManagementClass ConnectRegistry(string hostname)
        {
            var wmiTarget = NormalizeWmiHostname(hostname);
            // The registry provider lives in the root\default namespace, unlike the performance
            // data used for queue metrics.
            var scope = new ManagementScope($"\\\\{wmiTarget}\\root\\default");
            scope.Connect();
            // Ownership of the returned class passes to the caller, which must dispose it.
            return new ManagementClass(scope, new ManagementPath("StdRegProv"), null);
        }

        /// <summary>
        /// Wraps the overridable DWORD read, turning any exception into null after updating the
        /// permanent-error flag and logging.
        /// </summary>
        private long? ReadRegistryDword(ManagementClass registry, uint hive, string keyPath, string valueName, string hostname)
        {
            if (this._wmiPermanentError)
            {
                return null;
            }

            try
            {
                return ReadRegistryDwordCore(registry, hive, keyPath, valueName);
            }
            catch (Exception ex)
            {
                HandleRegistryReadFailure(ex, "DWORD", hive, keyPath, valueName, hostname);
                return null;
            }
        }

        /// <summary>
        /// Same wrapper pattern as ReadRegistryDword, returning a nullable bool.
        /// </summary>
        private bool? ReadRegistryDwordAsBool(ManagementClass registry, uint hive, string keyPath, string valueName, string hostname)
        {
            if (this._wmiPermanentError)
            {
                return null;
            }

            try
            {
                return ReadRegistryDwordAsBoolCore(registry, hive, keyPath, valueName);
            }
            catch (Exception ex)
            {
                HandleRegistryReadFailure(ex, "DWORD", hive, keyPath, valueName, hostname);
                return null;
            }
        }

        /// <summary>
        /// Same wrapper pattern for string values, so a missing path setting is null rather than an
        /// empty string.
        /// </summary>
        private string? ReadRegistryString(ManagementClass registry, uint hive, string keyPath, string valueName, string hostname)
        {
            if (this._wmiPermanentError)
            {
                return null;
            }

            try
            {
                return ReadRegistryStringCore(registry, hive, keyPath, valueName);
            }
            catch (Exception ex)
            {
                HandleRegistryReadFailure(ex, "string", hive, keyPath, valueName, hostname);
                return null;
            }
        }

        /// <summary>
        /// Only logs. The permanent-error flag itself is set inside ShouldLogWmiFailure.
        /// </summary>
        private void HandleRegistryReadFailure(Exception ex, string valueKind, uint hive, string keyPath, string valueName, string hostname)
        {
            if (ShouldLogWmiFailure(ex))
            {
                this._logger.LogDebug(
                    ex,
                    "QueryMachineProperties: Failed to read registry {ValueKind} value '{Hive}\\{KeyPath}\\{ValueName}' on '{ComputerName}' via WMI. Permanent error: {PermanentError}",
                    valueKind,
                    hive,
                    keyPath,
                    valueName,
                    hostname,
                    this._wmiPermanentError);
            }
        }

        /// <summary>
        /// Marks WMI as permanently unavailable on a permanent error, and returns whether this failure message is logged for the first time.
        /// </summary>
        private bool ShouldLogWmiFailure(Exception ex)
        {
            // The flag is set before the dedupe check, so even a failure whose message was already
            // logged still disables WMI when it is permanent.
            if (ExceptionIsPermanentError(ex))
            {
                this._wmiPermanentError = true;
            }

            // Deduplicate diagnostics by message.
            lock (this._loggedWmiErrors)
            {
                // HashSet.Add returns true only for a message not seen before, so repeated
                // identical failures across queues or polls log once.
                return this._loggedWmiErrors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Virtual WMI DWORD read body for <see cref="ReadRegistryDword"/>.
        /// </summary>
        protected virtual long? ReadRegistryDwordCore(ManagementClass registry, uint hive, string keyPath, string valueName)
        {
            // The StdRegProv method takes the hive, subkey and value name as named input
            // parameters.
            using var inParams = registry.GetMethodParameters("GetDWORDValue");
            inParams["hDefKey"] = hive;
            inParams["sSubKeyName"] = keyPath;
            inParams["sValueName"] = valueName;

            using var outParams = registry.InvokeMethod("GetDWORDValue", inParams, null);
            // A non-zero ReturnValue, such as for a missing key or value, is treated as absent and
            // gives null rather than an exception.
            if (outParams is null || Convert.ToUInt32(outParams["ReturnValue"]) != 0u)
            {
                return null;
            }

            var raw = outParams["uValue"];
            // The DWORD is read as unsigned and widened to long, so values above int.MaxValue stay
            // positive.
            return raw is null ? null : (long)Convert.ToUInt32(raw);
        }

        /// <summary>
        /// Virtual WMI DWORD-as-bool read body for <see cref="ReadRegistryDwordAsBool"/>.
        /// </summary>
        protected virtual bool? ReadRegistryDwordAsBoolCore(ManagementClass registry, uint hive, string keyPath, string valueName)
        {
            using var inParams = registry.GetMethodParameters("GetDWORDValue");
            inParams["hDefKey"] = hive;
            inParams["sSubKeyName"] = keyPath;
            inParams["sValueName"] = valueName;

            using var outParams = registry.InvokeMethod("GetDWORDValue", inParams, null);
            // Same error handling as the DWORD reader: a failed call gives null.
            if (outParams is null || Convert.ToUInt32(outParams["ReturnValue"]) != 0u)
            {
                return null;
            }

            var raw = outParams["uValue"];
            // Any non-zero DWORD means true. Unlike ReadRegistryDwordCore, a successful call with
            // no uValue gives false, not null.
            return raw is not null && Convert.ToUInt32(raw) != 0u;
        }

        /// <summary>
        /// Virtual WMI string read body for <see cref="ReadRegistryString"/>.
        /// </summary>
        protected virtual string? ReadRegistryStringCore(ManagementClass registry, uint hive, string keyPath, string valueName)
        {
            using var inParams = registry.GetMethodParameters("GetStringValue");
            inParams["hDefKey"] = hive;
            inParams["sSubKeyName"] = keyPath;
            inParams["sValueName"] = valueName;

            using var outParams = registry.InvokeMethod("GetStringValue", inParams, null);
            // A missing key or value returns a non-zero ReturnValue and gives null.
            if (outParams is null || Convert.ToUInt32(outParams["ReturnValue"]) != 0u)
            {
                return null;
            }

            return outParams["sValue"]?.ToString();
        }

        /// <summary>
        /// Determines if a WMI/COM error code represents a permanent error.
        /// </summary>
        public static bool ExceptionIsPermanentError(Exception ex)
        {
            // ManagementException carries its WMI status in ErrorCode. For other exceptions, a
            // COMException HResult, directly or as the inner exception, is preferred over the
            // outer exception's own HResult.
            int hresult = ex is ManagementException me 
                ? (int)me.ErrorCode 
                : (ex as COMException)?.HResult 
                  ?? (ex.InnerException as COMException)?.HResult 
                  ?? ex.HResult;
                  
            // The unchecked cast lets negative HRESULTs match the unsigned constants. Only the
            // three listed codes count as permanent, so every other failure leaves WMI enabled for
            // later attempts.
            switch (unchecked((uint)hresult))
            {
                case 0x80041086: // WMI error
                case 0x80070035: // Network path not found
                case 0x800706BA: // RPC server unavailable
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc/>
        public Task<bool> VerifyMsmqServiceAsync(string hostname, CancellationToken cancellationToken = default)
        {
            // Delegates the check to the data service, and any exception it throws faults the
            // returned task.
            return Task.Run(() => this._MsmqDataService.VerifyMsmqService(hostname), cancellationToken);
        }
    }
}
