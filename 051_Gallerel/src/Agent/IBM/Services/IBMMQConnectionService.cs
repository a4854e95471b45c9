using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IBM.WMQ;
using IBM.WMQ.PCF;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;

namespace Gallerel.Agent.IBM.Services
{
  /// <summary>
  /// Manages IBM MQ connections and provides queue information retrieval
  /// </summary>
  public partial class IBMMQConnectionService : IDisposable
  {
    // Cache connection attempts per policy Queue Manager configuration
    // Lazy<T> prevents duplicate connection attempts when multiple threads request same connection simultaneously
    private readonly ConcurrentDictionary<QmConnectionKey, Lazy<MQQueueManager>> _connections = new();
    private readonly ILogger<IBMMQConnectionService> _logger;
    private bool _disposed;

    public IBMMQConnectionService(ILogger<IBMMQConnectionService> logger)
    {
      this._logger = logger;
    }

    /// <summary>
    /// Get user-friendly error details for common MQ reason codes
    /// </summary>
    private static string GetMqErrorDetails(int reasonCode) => reasonCode switch
    {
      2035 => "MQRC_NOT_AUTHORIZED - User lacks required permissions. Run setmqaut commands to grant access.",
      2059 => "MQRC_Q_MGR_NOT_AVAILABLE - Connection limit exceeded or QM unavailable. Check MAXINSTC on channel.",
      2085 => "MQRC_UNKNOWN_OBJECT_NAME - Object not found. Verify name spelling (case-sensitive).",
      2016 => "MQRC_GET_INHIBITED - GET operations disabled on queue. Run ALTER QLOCAL(qname) GET(ENABLED).",
      2051 => "MQRC_PUT_INHIBITED - PUT operations disabled on queue. Run ALTER QLOCAL(qname) PUT(ENABLED).",
      3033 => "MQRCCF_CFSL_PARM_ID_ERROR - PCF response too large. Increase MAXMSGL or reduce batch size.",
      2033 => "MQRC_NO_MSG_AVAILABLE - No messages in queue (expected for browse/purge operations).",
      2082 => "MQRC_UNKNOWN_ALIAS_BASE_Q - Alias queue points to non-existent base queue.",
      _ => $"MQ Error {reasonCode} - Check IBM MQ documentation for details."
    };

    /// <summary>
    /// Get one-line remediation steps for common MQ permission errors
    /// </summary>
    private static string[] GetPermissionRemediationForError(int reasonCode, string manager,
      string? username = null, string? channel = null, string? objectName = null)
    {
      // Use wildcard or specific username for remediation commands
      var user = username ?? "<username>";
      // Placeholders are inserted when a value is null so the printed commands still show where
      // the operator must fill in a name.
      var ch = channel ?? "<channel-name>";

      // Each branch returns lines meant to be logged one by one; blank strings act as spacer lines
      // between command groups.
      return reasonCode switch
      {
        2035 => // MQRC_NOT_AUTHORIZED
[
          "PERMISSION DENIED - Run these commands to fix:",
          "",
          $"# Queue Manager access",
          $"setmqaut -m {manager} -t qmgr -p {user} +connect +inq +dsp",
          "",
          $"# PCF command permissions",
          $"setmqaut -m {manager} -n SYSTEM.ADMIN.COMMAND.QUEUE -t queue -p {user} +put +inq +dsp",
          $"setmqaut -m {manager} -n SYSTEM.DEFAULT.MODEL.QUEUE -t queue -p {user} +get +inq +dsp",
          "",
          $"# Queue permissions",
          $"setmqaut -m {manager} -n '**' -t queue -p {user} +inq +dsp +browse",
          "",
          $"# Channel permissions",
          $"setmqaut -m {manager} -n '**' -t channel -p {user} +dsp",
          "",
          $"# Then refresh security",
          $"REFRESH SECURITY TYPE(AUTHSERV)"
      ],

  2059 => // MQRC_Q_MGR_NOT_AVAILABLE - Connection limit exceeded or QM unavailable
      [
          "CONNECTION LIMIT OR UNAVAILABLE - Check these:",
          "",
          "# 1. Verify QM is running",
          "dspmq",
          "",
          "# 2. Check channel connection limit",
          $"DISPLAY CHANNEL({ch}) MAXINSTC",
          "",
          "# 3. Increase if needed",
          $"ALTER CHANNEL({ch}) CHLTYPE(SVRCONN) MAXINSTC({999999999})",
          "",
          "# 4. Or reduce worker count in appsettings.json",
      "\"MaxParallelPcfConnections\": 4"
      ],

  2016 => // MQRC_GET_INHIBITED - Queue has GET(DISABLED)
      objectName != null
          ? [
              "GET INHIBITED - Enable with:",
              $"ALTER QLOCAL({objectName}) GET(ENABLED)"
          ]
          : [
              "GET INHIBITED - Enable with:",
              "ALTER QLOCAL(<qname>) GET(ENABLED)"
          ],

  2051 => // MQRC_PUT_INHIBITED - Queue has PUT(DISABLED)
      objectName != null
          ? [
              "PUT INHIBITED - Enable with:",
              $"ALTER QLOCAL({objectName}) PUT(ENABLED)"
          ]
          : [
              "PUT INHIBITED - Enable with:",
              $"ALTER QLOCAL(<qname>) PUT(ENABLED)"
          ],

  3033 => // MQRCCF_CFSL_PARM_ID_ERROR - Response too large
      [
          "RESPONSE TOO LARGE - Fix with:",
          "",
          "# 1. Increase channel message length",
          $"ALTER CHANNEL({ch}) CHLTYPE(SVRCONN) MAXMSGL({100 * 1024 * 1024})",
          "",
          "# 2. Or reduce LcpTargetGroupSize in appsettings.json",
      ],

  _ => [
          $"Check IBM MQ documentation and AMQERR01.LOG for details.",
      ]
      };
    }

    /// <summary>
    /// Connects to a Queue Manager with retry logic and connection reuse.
    /// Attempts up to 3 times with a growing delay between attempts.
    /// </summary>
    public async Task<MQQueueManager> ConnectAsync(QueueManager config, CancellationToken ct)
    {
      // All connection reuse is keyed on this value, so two configs that map to the same key share
      // one MQQueueManager and its state.
      var key = QmConnectionKey.FromConfig(config);

      this._logger.LogDebug(
          "Attempting to connect to Queue Manager: {Manager} at {Server}:{Port} (Channel: {Channel}, SSL: {UseSSL}, Auth: {Auth})",
          config.Manager, config.Server, config.Port, config.Channel, config.UseSSL, config.AuthenticationEnabled);

      // Retry logic: up to 3 attempts with linear backoff
      int maxRetries = 3;
      // Each pass either returns a live connection, rethrows a creation failure, or evicts a dead
      // cached one and loops so that GetOrAdd builds a new Lazy on the next pass.
      for (int i = 0; i < maxRetries; i++)
      {
        // Checked before each attempt so a cancelled caller does not open a new connection.
        ct.ThrowIfCancellationRequested();

        // GetOrAdd: reuse existing connection or create new one atomically
        // Lazy<T> ensures only one thread creates the connection even if multiple threads call GetOrAdd concurrently
        var lazyConnection = this._connections.GetOrAdd(key, _ => new Lazy<MQQueueManager>(() =>
        {
          this._logger.LogInformation(
               "Creating new connection to Queue Manager: {Manager} via {Channel}",
               config.Manager, config.Channel);
          // Runs at most once per Lazy instance, on whichever thread reads Value first; other
          // threads reading the same instance wait for its result.
          return this.CreateConnectionSync(config);
        }));

        MQQueueManager qm;
        try
        {
          // Reading Value runs the factory on first access; if it throws, the Lazy caches that
          // exception, so the entry must be evicted or every later call for this key would rethrow
          // the same failure without trying to connect again.
          qm = lazyConnection.Value;
        }
        catch
        {
          // Do not keep a failed connection attempt cached
          this._connections.TryRemove(new KeyValuePair<QmConnectionKey, Lazy<MQQueueManager>>(key, lazyConnection));
          throw;
        }

        // Check if cached connection is still alive
        if (qm.IsConnected)
        {
          this._logger.LogDebug(
                  "Reusing connection to Queue Manager: {Manager} via {Channel}",
                  config.Manager, config.Channel);
          return qm;
        }

        // Stale connection detected - remove and recreate
        this._logger.LogWarning(
                   "Removing stale connection to Queue Manager: {Manager} via {Channel} (attempt {Attempt}/{Max})",
                   config.Manager, config.Channel, i + 1, maxRetries);

        // Removing by key and value only succeeds if the dictionary still holds this exact Lazy,
        // so a fresh connection another thread has already put under the same key is neither
        // removed nor disconnected here.
        if (this._connections.TryRemove(new KeyValuePair<QmConnectionKey, Lazy<MQQueueManager>>(key, lazyConnection)))
        {
          try
          {
            // Only the thread that won the removal disconnects, so a stale connection is
            // disconnected once even when several callers detect it together.
            qm.Disconnect();
          }
          catch (Exception disposeEx)
          {
            this._logger.LogWarning(disposeEx,
                       "Failed to disconnect stale connection: {Manager}", config.Manager);
          }
        }

        // Linear backoff before retry (skip delay on last attempt)
        if (i < maxRetries - 1)
        {
          // Delays are 100 ms after the first attempt and 200 ms after the second; the delay
          // honours cancellation and throws if the token fires.
          await Task.Delay(100 * (i + 1), ct); // 100ms, 200ms
        }
      }

      // Reached only when every attempt found a cached connection that was no longer connected; a
      // connect failure inside the factory escapes on its first attempt through the rethrow above
      // and is not retried by this loop.
      throw new Exception($"Failed to establish connection to '{config.Manager}' after {maxRetries} attempts");
    }

    /// <summary>
    /// Synchronous connection creation (invoked lazily from ConnectAsync)
    /// </summary>
    private MQQueueManager CreateConnectionSync(QueueManager config)
    {
      try
      {
        // Build MQ connection properties using Hashtable
        var properties = new Hashtable
          {
            { "hostname", config.Server },
            { "port", config.Port },
            { "channel", config.Channel }
          };

        // Add SSL configuration if enabled
        if (config.UseSSL)
        {
          this._logger.LogInformation(
              "Configuring SSL for {Manager} CipherSpec={CipherSpec}",
              config.Manager, config.SSLCipherSpec);

          // The cipher spec and key repository are passed through as given; nothing here checks
          // that they are set when SSL is enabled.
          properties.Add("SSL Cipher Spec", config.SSLCipherSpec);
          properties.Add("SSL CertStores", config.SSLKeyRepository);

          // Optional: server DN match
          if (!string.IsNullOrEmpty(config.SSLPeerNameProperty))
          {
            properties.Add("SSL Peer Name", config.SSLPeerNameProperty);
          }

          // Optional: client certificate label for mTLS
          if (!string.IsNullOrEmpty(config.SSLCertificateLabel))
          {
            properties.Add("CertificateLabel", config.SSLCertificateLabel);
          }
        }

        // Add authentication if enabled
        if (config.AuthenticationEnabled)
        {
          this._logger.LogInformation(
              "Configuring auth for {Manager} Username={Username}",
              config.Manager, config.Username);

          properties.Add("userID", config.Username);
          properties.Add("password", config.Password);
          // Sends the credentials in an MQCSP structure instead of only as the user identifier, so
          // the queue manager can authenticate the password.
          properties.Add("Use MQCSP authentication", true);
        }

        // This is the blocking network call; any failure in it is logged below and rethrown, which
        // makes ConnectAsync drop the cached Lazy.
        var queueManager = new MQQueueManager(config.Manager, properties);

        this._logger.LogInformation(
            "Connected to {Manager} on {Server}:{Port} (Channel={Channel}, SSL={UseSSL})",
            config.Manager, config.Server, config.Port, config.Channel, config.UseSSL);

        return queueManager;
      }
      catch (MQException mqEx)
      {
        // User-friendly error logging with remediation guidance
        if (mqEx.ReasonCode == MQC.MQRC_NOT_AUTHORIZED)
        {
          this._logger.LogError("╔═══ ERROR: Authentication Failed (2035) ═══");
          this._logger.LogError("║ Manager: {Manager}", config.Manager);
          this._logger.LogError("║ Server: {Server}:{Port}", config.Server, config.Port);
          this._logger.LogError("║ Channel: {Channel}", config.Channel);
          this._logger.LogError("║ User: {User}", config.Username);
          this._logger.LogError("║");
          this._logger.LogError("║ WHY:");
          this._logger.LogError("║   MQRC_NOT_AUTHORIZED - Permission denied");
          this._logger.LogError("║   User lacks required permissions on Queue Manager");
          this._logger.LogError("║");
          this._logger.LogError("║ REQUIRED PERMISSIONS:");
          this._logger.LogError("║   • QMGR: +connect +inq +dsp");
          this._logger.LogError("║   • SYSTEM.ADMIN.COMMAND.QUEUE: +put +inq +dsp");
          this._logger.LogError("║   • SYSTEM.DEFAULT.MODEL.QUEUE: +get +inq +dsp");
          this._logger.LogError("║   • All Queues: +inq +dsp +browse");
          this._logger.LogError("║");
          this._logger.LogError("║ FIX:");
          // The channel is left out, so the channel placeholder appears in the commands; the 2035
          // commands do not use it anyway.
          var remediation = GetPermissionRemediationForError(2035, config.Manager, config.Username, objectName: null);
          foreach (var line in remediation)
          {
            this._logger.LogError("║   {Line}", line);
          }
          this._logger.LogError("║");
          this._logger.LogError("║   Check AMQERR01.LOG for details");
          this._logger.LogError("╚═════════════════════════════════════════════");
        }
        else
        {
          this._logger.LogError("╔═══ ERROR: Connection Failed ({Reason}) ═══", mqEx.ReasonCode);
          this._logger.LogError("║ Manager: {Manager}", config.Manager);
          this._logger.LogError("║ Server: {Server}:{Port}", config.Server, config.Port);
          this._logger.LogError("║ Channel: {Channel}", config.Channel);
          this._logger.LogError("║ MQ Error: {Message}", mqEx.Message);
          this._logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
          this._logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
          this._logger.LogError("║");
          this._logger.LogError("║ Details: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
          this._logger.LogError("╚═════════════════════════════════════════════");
        }

        // Wrapping in a plain Exception keeps the MQException as InnerException, so callers
        // matching on MQException must look at the inner exception.
        throw new Exception($"Failed to connect to '{config.Manager}': {mqEx.Message} (Reason {mqEx.ReasonCode})", mqEx);
      }
      catch (Exception ex)
      {
        this._logger.LogError("╔═══ ERROR: Unexpected Connection Failure ═══");
        this._logger.LogError("║ Manager: {Manager}", config.Manager);
        this._logger.LogError("║ Server: {Server}:{Port}", config.Server, config.Port);
        this._logger.LogError("║ Error: {Message}", ex.Message);
        this._logger.LogError("╚═════════════════════════════════════════════");
        this._logger.LogError(ex, "Exception details");

        // A bare rethrow keeps the original stack trace; this handler is not reached for the
        // Exception thrown by the MQException handler above.
        throw;
      }
    }

    /// <summary>
    /// Gets information for a single queue by name using PCF Inquire Queue command.
    /// Optimized for discovery scenarios where only one queue needs to be monitored.
    /// Returns null if queue not found or permission denied.
    /// </summary>
    /// <param name="config">Queue Manager configuration</param>
    /// <param name="qm">Active Queue Manager connection</param>
    /// <param name="queueName">Exact queue name to retrieve (no wildcards)</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>QueueInfo if queue exists, null otherwise</returns>
    public async Task<QueueInfo?> GetQueueByNameAsync(
              QueueManager config,
              MQQueueManager qm,
              string queueName,
              CancellationToken ct)
    {
      this._logger.LogDebug("Getting single queue: {QueueName} on {Manager}", queueName, config.Manager);

      // The PCF client calls block, so the whole exchange runs on a pool thread; the token only
      // stops the work before it starts, not a Send already in progress.
      var result = await Task.Run(() =>
      {
        // Compiled again on every call, so filter changes in config take effect on the next
        // lookup; a null filter list means nothing is excluded.
        var excludeRegexes = this.CompileExcludeFilters(config.ExcludeFilters ?? new List<ExcludeFilter>());
        PCFMessageAgent? agent = null;

        try
        {
          // The agent shares the caller's connection and is disconnected in the finally block on
          // every path, including early returns.
          agent = new PCFMessageAgent(qm);

          // Set wait interval from config (defaults to 110 seconds)
          int waitIntervalSeconds = config.PollTimeout > 0 ? config.PollTimeout : 110;
          // Bounds how long each Send waits for the command server to reply; a PollTimeout of zero
          // or less falls back to 110 seconds.
          SetWaitIntervalSeconds(agent, waitIntervalSeconds);

          // Request common queue attributes
          int[] queueInfoParams = new int[]
          {
                        MQC.MQCA_Q_NAME,                  // Queue name
                        MQC.MQIA_Q_TYPE,                  // Queue type
                        MQC.MQCA_Q_DESC,                  // Queue description
                        MQC.MQIA_CURRENT_Q_DEPTH,         // Current message count
                        MQC.MQIA_MAX_Q_DEPTH,             // Maximum message count
                        MQC.MQIA_OPEN_INPUT_COUNT,        // Applications with Q open for input
                        MQC.MQIA_OPEN_OUTPUT_COUNT,       // Applications with Q open for output
                        MQC.MQIA_INHIBIT_GET,             // GET enabled/disabled
                        MQC.MQIA_INHIBIT_PUT,             // PUT enabled/disabled
                        MQC.MQCA_BASE_Q_NAME,             // Base queue of an alias queue
                        MQC.MQIA_BASE_TYPE,               // Base object type
                        MQC.MQCA_CLUSTER_NAME             // Cluster name
          };

          // Create PCF request for single queue (exact name, no wildcards)
          var request = new PCFMessage(MQC.MQCMD_INQUIRE_Q);

          // Set exact queue name (no wildcards = single queue response)
          request.AddParameter(MQC.MQCA_Q_NAME, queueName);
          // Asks only for the listed attributes so the reply stays small; unrequested attributes
          // are not in the response.
          request.AddParameter(MQC.MQIACF_Q_ATTRS, queueInfoParams);

          // Send request and get response
          PCFMessage[] queueResponses = agent.Send(request);

          // Map responses to QueueInfo using shared method
          var queues = new List<QueueInfo>();
          // Exclude filters are still applied, so a queue that exists but matches an exclude rule
          // also yields null.
          MapQueueResponses(queueResponses, config, queues, (HashSet<string>?)null, excludeRegexes);

          // An exact name should match at most one queue; if mapping kept none, the status lookup
          // is skipped and null is returned.
          var queueInfo = queues.FirstOrDefault();

          // Optional: Get queue status (oldest message age)
          if (queueInfo != null)
          {
            try
            {
              // Oldest message age comes from queue status, not from the queue definition, so it
              // needs a second PCF request over the same agent.
              var statusRequest = new PCFMessage(MQC.MQCMD_INQUIRE_Q_STATUS);
              statusRequest.AddParameter(MQC.MQCA_Q_NAME, queueName);
              statusRequest.AddParameter(MQC.MQIACF_Q_STATUS_ATTRS, new int[]
              {
                                MQC.MQIACF_OLDEST_MSG_AGE  // Age of oldest message in seconds (or -1 if unavailable)
              });

              // Each status reply is handled on its own; a later reply overwrites the time set by
              // an earlier one.
              var statusResponses = agent.Send(statusRequest);
              foreach (var statusMsg in statusResponses)
              {
                try
                {
                  // For example, an age of 90 seconds at 12:00:00 UTC sets OldestMessageTime to
                  // 11:58:30 UTC; accuracy depends on the delay between the reply and this line.
                  int oldestMsgAgeSeconds = SafeGetInt(statusMsg, MQC.MQIACF_OLDEST_MSG_AGE);
                  
                  // MQIACF_OLDEST_MSG_AGE: Returns age in seconds, or -1 if unavailable
                  if (oldestMsgAgeSeconds >= 0)
                  {
                    // Convert age in seconds to DateTime (approximate, UTC)
                    queueInfo.OldestMessageTime = DateTime.UtcNow.AddSeconds(-oldestMsgAgeSeconds);
                  }
                  else if (oldestMsgAgeSeconds == -1)
                  {
                    // Monitoring is disabled - log warning with troubleshooting steps
                    this._logger.LogWarning(
                        "╔═══ WARNING: Queue Monitoring Disabled ═══");
                    // A value of -1 logs this block for every reply; any other negative value is
                    // ignored without a log.
                    this._logger.LogWarning(
                        "║ Queue: {QueueName}", queueName);
                    this._logger.LogWarning(
                        "║ Manager: {Manager}", config.Manager);
                    this._logger.LogWarning(
                        "║");
                    this._logger.LogWarning(
                        "║ WHY: MONQ disabled - age = -1");
                    this._logger.LogWarning(
                        "║ FIX: ALTER QMGR MONQ(MEDIUM)");
                    this._logger.LogWarning(
                        "╚══════════════════════════════════════════");
                  }
                }
                catch
                {
                  // If response message doesn't contain attribute, leave as null
                }
              }
            }
            catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
            {
              // Q Status might not be available on all queue managers (gracefully handle)
              this._logger.LogDebug("No queue status available for '{QueueName}'", queueName);
            }
            catch (Exception statusEx)
            {
              // Log status retrieval error but continue - OldestMessageTime will remain null
              this._logger.LogWarning(
                  "╔═══ WARNING: Queue Status Failed ═══");
              // A status failure leaves the queue information valid and only OldestMessageTime
              // stays null; the method still returns the queue.
              this._logger.LogWarning(
                  "║ Queue: {QueueName}", queueName);
              this._logger.LogWarning(
                  "║ Manager: {Manager}", config.Manager);
              this._logger.LogWarning(
                  "║ WHY: {Message}", statusEx.Message);
              this._logger.LogWarning(
                  "║ IMPACT: OldestMessageTime will be NULL");
              this._logger.LogWarning(
                  "╚════════════════════════════════════");
            }
          }

          return queueInfo;
        }
        catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)
        {
          // Queue not found (expected for typos or non-existent queues)
          this._logger.LogDebug("Queue '{QueueName}' not found on {Manager}", queueName, config.Manager);
          // Not finding the queue is an expected outcome for discovery, so it is logged at debug
          // level only and returned as null.
          return null;
        }
        catch (MQException mqEx)
        {
          // Other MQ errors (permissions, connection, etc.)
          this._logger.LogError("╔═══ ERROR: Get Queue Failed ({Reason}) ═══", mqEx.ReasonCode);
          this._logger.LogError("║ Queue: {QueueName}", queueName);
          this._logger.LogError("║ Manager: {Manager}", config.Manager);
          this._logger.LogError("║ MQ Error: {Message}", mqEx.Message);
          this._logger.LogError("║ Reason Code: {Reason}", mqEx.ReasonCode);
          this._logger.LogError("║ Completion Code: {Comp}", mqEx.CompCode);
          this._logger.LogError("║");
          this._logger.LogError("║ WHY: {Details}", GetMqErrorDetails(mqEx.ReasonCode));
          this._logger.LogError("╚═══════════════════════════════════════════");
          this._logger.LogError(mqEx, "Exception details");
          // Every MQ failure, including permission errors, ends as null here, so callers cannot
          // tell a missing queue from a denied one by the return value.
          return null;
        }
        catch (Exception ex)
        {
          // Unexpected errors
          this._logger.LogError("╔═══ ERROR: Get Queue Failed (Unexpected) ═══");
          this._logger.LogError("║ Queue: {QueueName}", queueName);
          this._logger.LogError("║ Manager: {Manager}", config.Manager);
          this._logger.LogError("║ Error: {Message}", ex.Message);
          this._logger.LogError("╚═══════════════════════════════════════════");
          this._logger.LogError(ex, "Exception details");
          return null;
        }
        finally
        {
          // Disconnects only the PCF agent; the MQQueueManager is owned by the connection cache
          // and stays open for reuse.
          agent?.Disconnect();
        }
      }, ct);

      return result;
    }

    /// <summary>
    /// Inquires the names of queues matching a generic pattern for the given queue type
    /// </summary>
    private static string[] InquireQueueNames(PCFMessageAgent agent, string pattern, int queueType)
    {
      var request = new PCFMessage(MQC.MQCMD_INQUIRE_Q_NAMES);
      request.AddParameter(MQC.MQCA_Q_NAME, pattern);
      request.AddParameter(MQC.MQIA_Q_TYPE, queueType);

      // A generic pattern may produce several reply messages, so names from all of them are
      // gathered.
      PCFMessage[] responses = agent.Send(request);
      var names = new List<string>(8192);
      foreach (var response in responses)
      {
        // The names list is read under MQCACF_Q_NAMES first, with MQCA_Q_NAME as a fallback;
        // replies with neither contribute nothing.
        string[]? values = response.GetStringListParameterValue(MQC.MQCACF_Q_NAMES)
            ?? response.GetStringListParameterValue(MQC.MQCA_Q_NAME);
        if (values != null)
        {
          foreach (var name in values)
          {
            // Names come back padded to a fixed width, so they are trimmed, and blank entries are
            // skipped.
            if (!string.IsNullOrWhiteSpace(name))
            {
              names.Add(name.Trim());
            }
          }
        }
      }

      return names.ToArray();
    }
  }
}
