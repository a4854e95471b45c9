/*
 * Carries out operator actions on IBM MQ queues through an MQHandler: browsing and paging
 * messages, removing selected messages, purging a queue, downloading messages as a compressed
 * file, and putting a new message. Every action first looks up or receives a QueueManager from the
 * settings, opens its own MQHandler in a using block, and connects through ConnectToQueueManager,
 * which adds a Polly retry policy and turns MQ connection errors into descriptive exceptions.
 * Messages are identified by hex strings of their MQ message id, which are converted back to bytes
 * before each Get or download. Download results pass from GetMessagesByteArray through
 * ActionGetFile, which gzips either one raw message or a zip package built by
 * MessagePackageStream.
 */
using Gallerel.Libraries.IBM.MQ;
using IBM.WMQ;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.IBMMQ.Extensions;
using Gallerel.MonitoringAgent.IBMMQ.Models.Actions;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using Gallerel.MonitoringAgent.IBMMQ.Models.ViewModels;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Polly;
using Polly.Retry;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
  public static class MQHelper
  {
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("IBMMQHelper");

    internal static QueueManager GetQueueManager(SettingsModel settingsModel, string applicationName)
    {
      // Matches the queue manager by exact, case-sensitive name and returns null when no entry
      // matches.
      return settingsModel.QueueManagers.FirstOrDefault(l => l.Name == applicationName);
    }

    /// <summary>
    /// Uses double division, so a depth of 25 with a maxDepth of 200 gives 12.5; a maxDepth of 0
    /// gives Infinity, or NaN when depth is also 0, rather than an exception.
    /// </summary>
    internal static double GetUsagePercentage(int depth, int maxDepth)
    {
      return (double) depth / (double) maxDepth * 100.0;
    }

    internal static ListMessagesViewModel ActionListMessages(SettingsModel settingsModel, string resourceName, string categoryName, string applicationName, int numberOfItems, int page)
    {
      MQHelper._log.Debug((object) string.Format("ActionListMessages: ResourceName: '{0}', ApplicationName: '{1}', NumberOfItems: {2}, Page: {3}", (object) resourceName, (object) applicationName, (object) numberOfItems, (object) page));
      // Looks the queue manager up with Strings.Compare and its false argument instead of the ==
      // used by GetQueueManager, and fails at once when no manager is configured for the
      // application.
      QueueManager queueManager1 = settingsModel.QueueManagers.FirstOrDefault<QueueManager>((Func<QueueManager, bool>) (qm => Strings.Compare(qm.Name, applicationName, false)));
      if (queueManager1 == null)
        throw new Exception("Could not find Queue Manager for Application '" + applicationName + "'");
      string resourceName1 = resourceName;
      // Thresholds default to the queue manager's own limits; a matching SpecificQueues entry
      // replaces both those limits and the description shown for the queue.
      Models.Settings.QuotaTimeLimit quotaTimeLimit = (Models.Settings.QuotaTimeLimit) queueManager1;
      SpecificQueue specificQueue = queueManager1.SpecificQueues.FirstOrDefault<SpecificQueue>((Func<SpecificQueue, bool>) (sq => sq.Name == resourceName));
      string empty = string.Empty;
      if (specificQueue != null)
      {
        quotaTimeLimit = (Models.Settings.QuotaTimeLimit) specificQueue;
        empty = specificQueue.Description;
      }
      ListMessagesViewModel messagesViewModel = new ListMessagesViewModel()
      {
        Tab = "Active",
        Description = empty,
        Manager = queueManager1.Manager,
        Server = queueManager1.Server,
        ApplicationName = queueManager1.Name,
        CategoryName = categoryName,
        Name = resourceName1,
        Sort = Models.Order.DESC,
        WarningLimit = quotaTimeLimit.WarningLimit,
        ErrorLimit = quotaTimeLimit.ErrorLimit,
        WarningTimeSpan = TimeSpans.ToReadableString(quotaTimeLimit.WarningTimeSpan, 0, TimeSpans.DisplayFormat.Milliseconds),
        ErrorTimeSpan = TimeSpans.ToReadableString(quotaTimeLimit.ErrorTimeSpan, 0, TimeSpans.DisplayFormat.Milliseconds)
      };
      // Any exception inside this block, including the "Failed to list" exception thrown below, is
      // caught and logged by the outer catch, so the caller still receives a view model holding
      // whatever rows were read before the failure.
      using (MQHandler mqHandler = new MQHandler())
      {
        try
        {
          CancellationToken token = default(CancellationToken);
          // Every action in this class passes a default token, which is never cancelled, and a
          // tryCount of 1, which selects the short retry policy.
          ConnectToQueueManager(queueManager1, mqHandler, ref token, 1);

          try
          {
            // Opens the queue for reading; the Get calls below use browse options, not destructive
            // ones, which is why listing does not consume messages.
            MQQueue queue = mqHandler.AdvancedQueueManager().AccessQueue(resourceName1, 8200);
            MQGetMessageOptions gmo = new MQGetMessageOptions();
            gmo.Options = 16;
            MQMessage queueMessage = new MQMessage();
            // The message object is reused for every Get, and Get writes the identifiers of the
            // message it read back into that object, so MessageId and CorrelationId are cleared
            // first; otherwise the next Get would try to match that same message.
            queueMessage.Expiry = 10000;
            queueMessage.Persistence = 0;
            queueMessage.CorrelationId = MQC.MQMI_NONE;
            queueMessage.MessageId = MQC.MQMI_NONE;
            queue.Get(queueMessage, gmo);
            // A failure while reading properties of the first message is only logged, so the
            // browse still continues with the later messages.
            try
            {
              DateTime time = queueMessage.PutDateTime;
              
              messagesViewModel.Messages.Add(MQHelper.CreateRow(settingsModel, quotaTimeLimit, queueMessage, time));
            }
            catch(Exception ex)
            {
              _log.Error((object) ("There is a problem to read properties for the first message on the queue: '" + resourceName1 + "'"), ex);
            }

            MQGetMessageOptions gmo1 = new MQGetMessageOptions();
            // The later Gets use a different option value from the first one so the cursor moves
            // past the message already read; the loop has no exit condition and ends only when Get
            // throws.
            gmo1.Options = 32;
            while (true)
            {
              queueMessage.Expiry = 10000;
              queueMessage.Persistence = 0;
              queueMessage.CorrelationId = MQC.MQMI_NONE;
              queueMessage.MessageId = MQC.MQMI_NONE;
              queue.Get(queueMessage, gmo1);
              DateTime time = queueMessage.PutDateTime;
              messagesViewModel.Messages.Add(MQHelper.CreateRow(settingsModel, quotaTimeLimit, queueMessage, time));
            }
          }
          catch (MQException ex)
          {
            // Reason 2016 marks the view as get-inhibited, but because it is not 2033 it also
            // leads to the exception below, so the list stays empty.
            if (ex.ReasonCode == 2016)
              messagesViewModel.GetInhibited = true;
            // Reason 2033 is how the loop normally ends once no message is left to browse, so only
            // other reason codes are reported as failures.
            if (ex.ReasonCode != 2033)
            {
              throw new Exception("Failed to list messages on queue '" + resourceName1 + "'");
            }
          }
        }
        catch (Exception ex)
        {
          MQHelper._log.Error((object)("There is a problem to List messages for resource: '" + resourceName + "', Application: '" + applicationName + "'."), ex);
        }
      }
      // Pagination is built from the full count before slicing. For example, 35 messages with page
      // 2 and numberOfItems 10 give a total of 35, and the page shows items 11 to 20 after the
      // rows are sorted oldest first by DateTime.
      messagesViewModel.Pagination = new PaginationViewModel((long) messagesViewModel.Messages.Count, page, numberOfItems);
      messagesViewModel.Messages = messagesViewModel.Messages.OrderBy<ListMessagesRowViewModel, DateTime>((Func<ListMessagesRowViewModel, DateTime>) (f => f.DateTime)).Skip<ListMessagesRowViewModel>(numberOfItems * (page - 1)).Take<ListMessagesRowViewModel>(numberOfItems).ToList<ListMessagesRowViewModel>();
      messagesViewModel.Pagination.GeneratePages();
      return messagesViewModel;
    }

    internal static void RemoveMessageFromQueue(QueueManager queueManager, string resourceName, List<string> identifiers, Func<string, string> UrlEncodedToString)
    {
      string queueName = resourceName;
      using (MQHandler mqHandler = new MQHandler())
      {
        try
        {
          CancellationToken token = default(CancellationToken);
          ConnectToQueueManager(queueManager, mqHandler, ref token, 1);
          // The handle is opened once and reused for every identifier, then closed after the loop.
          MQQueue accessQueueForGet = mqHandler.GetAccessQueueForGet(resourceName);
          for (int index = 0; index < identifiers.Count; ++index)
          {
            try
            {
              // Each identifier is first URL-decoded by the supplied function and then converted
              // from hex into the message id bytes; the final true argument is passed to
              // GetMessage together with that id and the shared handle.
              mqHandler.GetMessage(queueName, (MQGetMessageOptions) null, Strings.HexStringToByteArray(UrlEncodedToString(identifiers[index])), accessQueueForGet, true);
            }
            catch (MQException ex)
            {
              // Reason 2033 is ignored, so a message that is already gone counts as removed; other
              // MQ errors are logged and the loop moves on, while non-MQ exceptions jump to the
              // outer catch and stop the remaining removals.
              if (ex.ReasonCode != 2033)
                MQHelper._log.Error((object) ("Failed to remove message from queue: '" + queueName + "', Message Identifier: " + identifiers[index]), (Exception) ex);
            }
          }
          accessQueueForGet.Close();
        }
        catch (Exception ex)
        {
          MQHelper._log.Error((object) ("Failed to ConnectToQueueManager and remove message(s) from queue: '" + queueName + "'"), ex);
        }
      }
    }

    private static ListMessagesRowViewModel CreateRow(SettingsModel settingsModel, Models.Settings.QuotaTimeLimit timeLimit, MQMessage queueMessage, DateTime timestamp)
    {
      // The put time is converted to local time and formatted in the culture configured in the
      // settings.
      string formattedDateTime = Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(timestamp.ToLocalTime(), settingsModel.CultureInfo);
      TimeZoneInfo local = TimeZoneInfo.Local;
      // The put time is converted to local time and straight back to UTC, so the stored DateTime
      // is the UTC instant used for sorting the rows.
      DateTime dateTimeUtc = TimeZoneInfo.ConvertTimeToUtc(TimeZoneInfo.ConvertTimeFromUtc(timestamp, local), local);
      int hours = local.GetUtcOffset(dateTimeUtc).Hours;
      // Only whole hours of the UTC offset are kept: an offset of -3 gives "-03:00", and an offset
      // of +5:30 gives "+05:00".
      string utcOffSet = string.Format("{0}{1:00}:00", hours >= 0 ? (object) "+" : (object) "-", (object) Math.Abs(hours));
      string applicationName = queueMessage.PutApplicationName;
      // Keeps the part after the last backslash, so "dir\app.exe" becomes "app.exe"; a name with
      // no backslash matches in full and stays as it is.
      Match match = Regex.Match(applicationName, "([^\\\\]+$)");
      if (match.Success)
        applicationName = match.Value;
      string str1;
      return new ListMessagesRowViewModel()
      {
        MessageId = queueMessage.MQMD.MsgId.ToArray<byte>(),
        User = queueMessage.UserId,
        PutApplicationName = applicationName,
        Time = formattedDateTime,
        DateTime = dateTimeUtc,
        UTCOffSet = utcOffSet,
        Overtime = TimeSpans.ToReadableString(TimeSpans.Floor(DateTime.Now.Subtract(timestamp.ToLocalTime()), 1), 1, TimeSpans.DisplayFormat.Milliseconds),
        Persistence = queueMessage.Persistence,
        Size = Doubles.ConvertByteSizeToString((double) queueMessage.DataLength, 1),
        StatusCode = QueueEvaluationHelper.EvaluateMessages(timeLimit, timestamp, new int?(), out str1, "{0} the message arrival on the queue is older than the threshold of {1}", "{0} the queue depth is above the threshold of {1} message(s)"),
        LogText = str1
      };
    }

    internal static void Purge(SettingsModel settingsModel, string resourceName, string applicationName)
    {
      QueueManager queueManager = settingsModel.QueueManagers.FirstOrDefault<QueueManager>((Func<QueueManager, bool>) (qm => Strings.Compare(qm.Name, applicationName, false)));
      if (queueManager == null)
        throw new Exception("Could not find the Queue Manager: '" + applicationName + "'");
      string queueName = resourceName;
      using (MQHandler mqHandler = new MQHandler())
      {
        try
        {
          CancellationToken token = default(CancellationToken);
          ConnectToQueueManager(queueManager, mqHandler, ref token, 1);
          mqHandler.Purge(queueName);
        }
        catch (Exception ex)
        {
          // Any failure to connect or to purge is rethrown with the same "Could not find the Queue
          // Manager" text as a missing configuration; the real cause is kept in the inner
          // exception.
          throw new Exception("Could not find the Queue Manager: '" + applicationName + "'", ex);
        }
      }
    }

    internal static Transfer ActionGetFile(QueueManager queueManager, string resourceName, List<string> identifiers, string encoding)
    {
      Dictionary<string, byte[]> fileList = MQHelper.GetMessagesByteArray(queueManager, resourceName, identifiers, encoding);
      // Returns null rather than an empty file when no message could be downloaded, for example
      // when every identifier failed.
      if (!fileList.Any<KeyValuePair<string, byte[]>>())
        return (Transfer) null;
      Transfer transfer = MQHelper.CreateCanonicalFileTransfer(fileList);
      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (GZipStream destination = new GZipStream((Stream) memoryStream, CompressionMode.Compress))
        {
          // A single message is compressed as its raw bytes, while two or more are first packed
          // into a zip archive whose entries are named after the message ids.
          using (Stream src = fileList.Count == 1 ? (Stream) new MemoryStream(fileList.First<KeyValuePair<string, byte[]>>().Value) : MQHelper.MessagePackageStream(fileList))
            MQHelper.CopyTo(src, (Stream) destination);
        }
        // The memory stream is read only after the GZipStream's using block has disposed it,
        // because the final compressed block is written on dispose and the content would otherwise
        // be cut short.
        byte[] array = memoryStream.ToArray();
        transfer.Content = array;
        transfer.Size = (long) array.Length;
      }
      return transfer;
    }

    private static Transfer CreateCanonicalFileTransfer(Dictionary<string, byte[]> res)
    {
      Transfer canonicalFileTransfer = new Transfer()
      {
        ContentType = "application/octet-stream",
        Format = Gallerel.Libraries.Models.Generic.File.FileFormat.ZIP,
        Name = string.Format("{0}.zip", (object) Guid.NewGuid())
      };
      // Several messages keep the random GUID-based ".zip" name; a single message is named after
      // its hex id instead.
      if (res.Count != 1)
        return canonicalFileTransfer;
      string name = res.First<KeyValuePair<string, byte[]>>().Key;
      // Every character that is invalid in a file name is replaced with '_' before ".out" is
      // appended.
      foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
        name = name.Replace(invalidFileNameChar, '_');
      canonicalFileTransfer.Name = name + ".out";
      return canonicalFileTransfer;
    }

    internal static Dictionary<string, byte[]> GetMessagesByteArray(QueueManager queueManager, string resourceName, List<string> identifiers, string encoding)
    {
      Dictionary<string, byte[]> messagesByteArray = new Dictionary<string, byte[]>();
      string queueName = resourceName;
      using (MQHandler mqHandler = new MQHandler())
      {
        try
        {
          CancellationToken token = default(CancellationToken);
          ConnectToQueueManager(queueManager, mqHandler, ref token, 1);
          // Opens the queue for browsing, so downloading leaves the messages on the queue.
          MQQueue accessQueueForBrowse = mqHandler.GetAccessQueueForBrowse(resourceName);
          for (int index = 0; index < identifiers.Count; ++index)
          {
            try
            {
              byte[] hexStringToByteArray = Strings.HexStringToByteArray(identifiers[index]);
              byte[] data = mqHandler.DownloadMessage(queueName, hexStringToByteArray, accessQueueForBrowse);
              // The raw message bytes are converted to the requested encoding before they are
              // stored.
              data = data.ConvertEncodeTo(encoding);
              // The key is the identifier decoded from hex and encoded again, so every key has the
              // same hex form no matter how the caller formatted the identifier.
              messagesByteArray.AddIfNotNull<string, byte[]>(Strings.ByteArrayToHexString(Strings.HexStringToByteArray(identifiers[index])), data);
            }
            catch (Exception ex)
            {
              // One failed download is logged and skipped, so the result holds only the messages
              // that succeeded.
              MQHelper._log.Error("Encountered error while trying to download message with Identifier: '" + identifiers[index] + "'", ex);
            }
          }
          accessQueueForBrowse.Close();
        }
        catch (Exception ex)
        {
          MQHelper._log.Error((object) ("Failed to download message from queue: " + queueName), ex);
        }
      }
      return messagesByteArray;
    }

    internal static void PostMessage(QueueManager queueManager, PostMessage postMessage)
    {
      using (MQHandler mqHandler = new MQHandler())
      {
        try
        {
          CancellationToken token = default(CancellationToken);
          ConnectToQueueManager(queueManager, mqHandler, ref token, 1);
          // The body arrives as Base64; a null message becomes an empty string, which the check
          // below rejects, and invalid Base64 throws a FormatException.
          string str = Convert.FromBase64String(postMessage.Message ?? string.Empty).EncodeTo(postMessage.Encoding);
          if (string.IsNullOrWhiteSpace(str))
            throw new ArgumentException("Invalid Input. Message body should not be empty");
          mqHandler.PutMessage(postMessage.QueueName, str, postMessage.ForcePersistence, (MQQueue) null);
        }
        catch (Exception ex)
        {
          // Unlike the other actions, a failed put is logged and then rethrown, so the caller sees
          // the original exception.
          MQHelper._log.Error((object) ("Failed to put messages on queue: '" + postMessage.QueueName + "', broker: '" + queueManager.Server + "'"), ex);
          throw;
        }
      }
    }

    private static Stream MessagePackageStream(Dictionary<string, byte[]> fileList)
    {
      MemoryStream memoryStream = new MemoryStream();
      // Each message becomes one entry named after its sanitized hex id with ".out" added, and
      // stamped with the current time.
      ZipOutputStream zipOutputStream = new ZipOutputStream((Stream) memoryStream);
      foreach (KeyValuePair<string, byte[]> file in fileList)
      {
        MemoryStream destination = new MemoryStream();
        string entryName = file.Key;
        foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
          entryName = entryName.Replace(invalidFileNameChar, '_');
        string str = entryName + ".out";
        using (MemoryStream memoryStream1 = new MemoryStream(file.Value))
          MQHelper.CopyTo((Stream) memoryStream1, (Stream) destination);
        // The copy leaves the stream at its end, so it is rewound before StreamUtils.Copy reads it
        // into the zip entry.
        destination.Position = 0L;
        ZipEntry entry = new ZipEntry(str)
        {
          DateTime = DateTime.Now
        };
        zipOutputStream.PutNextEntry(entry);
        StreamUtils.Copy((Stream) destination, (Stream) zipOutputStream, new byte[4096]);
        zipOutputStream.CloseEntry();
      }
      // With IsStreamOwner false, Close writes the zip's final directory but leaves the memory
      // stream open, so it can be rewound and returned to the caller, which then owns and disposes
      // it.
      zipOutputStream.IsStreamOwner = false;
      zipOutputStream.Close();
      memoryStream.Position = 0L;
      return (Stream) memoryStream;
    }

    private static void CopyTo(Stream src, Stream dest)
    {
      // Copies in 4096-byte chunks until Read returns 0, writing only the count read each time so
      // a short last chunk is not padded.
      byte[] buffer = new byte[4096];
      int count;
      while ((count = src.Read(buffer, 0, buffer.Length)) != 0)
        dest.Write(buffer, 0, count);
    }

    internal static void ConnectToQueueManager(QueueManager queueManager, MQHandler mQHandler, ref CancellationToken token, int tryCount)
    {
      // A cancelled token throws before any connection is tried; the default token passed by every
      // caller in this class is never cancelled.
      if (token.IsCancellationRequested)
        token.ThrowIfCancellationRequested();
      // The client channel definition table is used only when the configured server name equals
      // this machine's name.
      bool UseCCDT = queueManager.Server == System.Environment.MachineName;
      RetryPolicy retryPolicy;

      // A tryCount above 1 allows five retries after waits of 1, 3, 6, 10 and 30 seconds, up to
      // six attempts with 50 seconds of waiting; otherwise one retry after 1 second, two attempts
      // in all.
      if (tryCount > 1)
      {
        retryPolicy = Policy.Handle<MQException>().WaitAndRetry(new List<TimeSpan>()
        {
          TimeSpan.FromSeconds(1),
          TimeSpan.FromSeconds(3),
          TimeSpan.FromSeconds(6),
          TimeSpan.FromSeconds(10),
          TimeSpan.FromSeconds(30)
        });
      }
      else
      {
        retryPolicy = Policy.Handle<MQException>().WaitAndRetry(new List<TimeSpan>()
        {
          TimeSpan.FromSeconds(1)
        });
      }

      try
      {
        // Only MQException triggers a retry; other exceptions leave Execute at once. Credentials
        // are passed only when authentication is enabled, otherwise both are null.
        if (queueManager.AuthenticationEnabled)
          retryPolicy.Execute(() => mQHandler.Connect(queueManager.Manager, string.Empty, false, queueManager.UseSSL, UseCCDT, queueManager.Port, queueManager.Channel, queueManager.Server, queueManager.Username, (string) queueManager.Password, queueManager.SSLCipherSpec, queueManager.SSLKeyRepository, queueManager.SSLPeerNameProperty, queueManager.SSLCertificateLabel));
        else
          retryPolicy.Execute(() => mQHandler.Connect(queueManager.Manager, string.Empty, false, queueManager.UseSSL, UseCCDT, queueManager.Port, queueManager.Channel, queueManager.Server, null, null, queueManager.SSLCipherSpec, queueManager.SSLKeyRepository, queueManager.SSLPeerNameProperty, queueManager.SSLCertificateLabel));
      }
      catch (MQException ex)
      {
        // Once the retries are spent, the last MQException is wrapped in an exception whose
        // message lists the connection settings but no password; the user name appears only when
        // authentication is enabled.
        if (ex.ReasonCode == 2538)
        {
          throw new Exception(String.Format("Failed to Connect (MQRC_HOST_NOT_AVAILABLE) Check firewalls, IP/Host, port, listener started : queueManagerName='{0}', channelInfo='{1}', useXAClient='{2}', useSSL='{3}', useCCDT='{4}', port='{5}', channelName='{6}', hostName='{7}', userName='{8}'",
           queueManager.Manager, String.Empty, false, queueManager.UseSSL, UseCCDT, queueManager.Port, queueManager.Channel, queueManager.Server, queueManager.AuthenticationEnabled ? queueManager.Username : String.Empty), ex);
        }
        else if (ex.ReasonCode == 2539)
        {
          throw new Exception(String.Format("Failed to Connect (MQRC_CHANNEL_CONFIG_ERROR) Check if user is allowed access in IBM MQ setup, Queue manager name, channel name : queueManagerName='{0}', channelInfo='string.Empty', useXAClient='{1}', useSSL='{2}', useCCDT='{3}', port='{4}', channelName='{5}', hostName='{6}', userName='{7}'",
           queueManager.Manager, false, queueManager.UseSSL, UseCCDT, queueManager.Port, queueManager.Channel, queueManager.Server, queueManager.AuthenticationEnabled ? queueManager.Username : String.Empty), ex);
        }
        // Every reason code other than the two above falls through to this generic message, still
        // with the MQException kept as the inner exception.
        throw new Exception(String.Format("Failed to Connect: queueManagerName='{0}', channelInfo='string.Empty', useXAClient='{1}', useSSL='{2}', useCCDT='{3}', port='{4}', channelName='{5}', hostName='{6}', userName='{7}'",
          queueManager.Manager, false, queueManager.UseSSL, UseCCDT, queueManager.Port, queueManager.Channel, queueManager.Server, queueManager.AuthenticationEnabled ? queueManager.Username : String.Empty), ex);
      }

    }
  }
}
