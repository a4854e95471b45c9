/*
 * Wraps a log4net logger and pages through a JSON-lines diagnostic log. The constructor loads
 * log4net configuration from the application config. It picks the logger by the given name or else
 * by the service name. The logger is held in a static field, so the most recently constructed
 * instance decides the logger that every instance writes to. The level helpers all route through
 * Log, which maps LogLevel onto log4net calls and mirrors the message to Trace when debug output
 * is enabled. GetLog reads diagnostic.log.json line by line, parses each line as a LogMessage,
 * filters the entries and returns one page.
 */
using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.Libraries.Service.Loggers
{
    public class Log4NetLogger
    {
        private static ILog _log = null;
        /// <summary>
        /// A relative name, resolved against the process's current directory when GetLog opens it.
        /// </summary>
        private static string _fileName = "diagnostic.log.json";
        private IServiceSettings _settings;
        /// <summary>
        /// Very important to know what WorkItem is used
        /// </summary>
        /// <param name="name"></param>
        public Log4NetLogger(ref IServiceSettings settings, string name = null)
        {
            _settings = settings;

            // Reads the log4net section from the application configuration file, and does so on
            // every construction.
            log4net.Config.XmlConfigurator.Configure();
            if (name != null)
            {
                _log = LogManager.GetLogger(name);
            }
            else
            {

                if (_settings.ServiceName == null)
                {
                    // A null service name is replaced with empty text before use as the logger
                    // name. The change is written back into the shared settings object.
                    _settings.ServiceName = string.Empty;
                }


                _log = LogManager.GetLogger(_settings.ServiceName);
            }
        }

        public void LogInformation(string message, Exception exception = null)
        {
            this.Log(message, LogLevel.Information, exception);
        }
        public void LogError(string message, Exception exception = null)
        {
            this.Log(message, LogLevel.Error, exception);
        }
        public void LogWarning(string message, Exception exception = null)
        {
            this.Log(message, LogLevel.Warning, exception);
        }
        public void LogFatal(string message, Exception exception = null)
        {
            this.Log(message, LogLevel.Fatal, exception);
        }
        public void LogDebug(string message, Exception exception = null)
        {
            this.Log(message, LogLevel.DEBUG, exception);
        }

        public void Log(string message, LogLevel level = LogLevel.Trace, Exception exception = null)
        {
            switch (level)
            {
                // Trace is not sent to log4net, but it can still reach Trace output below.
                case LogLevel.Trace:
                    break;
                case LogLevel.Error:
                    _log.Error((object)message, exception);
                    break;
                case LogLevel.Fatal:
                    _log.Fatal((object)message, exception);
                    break;
                case LogLevel.Warning:
                    _log.Warn((object)message, exception);
                    break;
                // Information, DEBUG and any other unlisted level are all written at log4net Info
                // level.
                default:
                    _log.Info((object)message, exception);
                    break;
            }

            if (_settings.EnableDebugOutput)
            {
                Trace.WriteLine($"{_settings.ServiceName} {message}");
            }
        }

        public string GetLogFileName()
        {
            return _fileName;
        }

        public List<LogMessage> GetLog(int page = 1, int numberOfItems = 25, LogLevel? level = null, DateTime? fromDate = null, DateTime? toDate = null, string filter = "")
        {
            var result = new List<LogMessage>();

            // Converts the 1-based page to a 0-based index. Example: page 3 with 25 items gives
            // firstItem 50 and lastItem 75, so matching entries 51 to 75 are returned.
            page--;
            var firstItem = (numberOfItems * page);
            var lastItem = firstItem + numberOfItems;

            #region Read the log file(s)
            // ReadWrite sharing lets the log be read while it is still open for writing. Disposing
            // the reader also closes this stream, and a missing file throws.
            var stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using (var streamReader = new StreamReader(stream, encoding: Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 1024))
            {

                var counter = 0;
                string line = string.Empty;
                while ((line = streamReader.ReadLine()) != null)
                {
                    // Each line must hold one JSON object; a line that fails to parse throws and
                    // ends the read.
                    var message = JsonConvert.DeserializeObject<LogMessage>(line);

                    if (level != null)
                    {
                        // The level name is compared with the entry's level text ignoring case, so
                        // Error matches "ERROR".
                        var levelText = Enum.GetName(level.GetType(), level);
                        if (String.Compare(message.level, levelText, ignoreCase: true) != 0)
                            continue;
                    }

                    // Date bounds are inclusive: entries dated exactly fromDate or toDate are
                    // kept.
                    if (fromDate.HasValue && (message.date < fromDate.Value))
                        continue;

                    if (toDate.HasValue && (message.date > toDate.Value))
                        continue;

                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        // The filter must equal the whole message, compared culture-sensitively
                        // and case-sensitively; a substring does not match.
                        if (string.Compare(filter, message.message) != 0)
                            continue;
                    }

                    // Only entries that pass every filter are counted, so paging runs over the
                    // filtered results.
                    counter++;
                    // Reading stops once the page is full, so later lines are never parsed.
                    if ((counter > firstItem) && (counter <= lastItem))
                    {
                        result.Add(message);
                    }
                    else if (counter > lastItem)
                        break;
                }
            }
            #endregion

            // Empty when the page lies beyond the last match.
            return result;
        }
    }
}
