using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;


#pragma warning disable

namespace Gallerel.DatabaseInstaller.AzureLogicApps
{
    /// <summary>
    /// Static console helpers; every coloured write sets ForegroundColor and then resets it to
    /// Gray, not to the colour in force before the call.
    /// </summary>
    public class ConsoleApp
    {
        #region Handle Ctrl-C or other console termination

        /// <summary>
        /// Values mirror the Win32 console control codes; 3 and 4 are unused, hence the explicit
        /// jump to 5 for LOGOFF, with SHUTDOWN following as 6.
        /// </summary>
        private enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        /// <summary>
        /// Windows-only native call; on other platforms this will fail when
        /// UseControlledTermination runs.
        /// </summary>
        [DllImport("Kernel32")]
        private static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        private delegate bool HandlerRoutine(CtrlTypes CtrlType);

        private static ManualResetEvent _terminationRequestedEvent;

        private static ManualResetEvent _terminationCompletedEvent;

        private static Boolean _usingTermination = false;

        /// <summary>
        /// The delegate is held in a static field so the garbage collector does not free it while
        /// native code still holds a pointer to it.
        /// </summary>
        private static HandlerRoutine _handlerRoutine;

        #endregion

        /// <summary>
        /// Writes a Logo
        /// </summary>
        public static void WriteLogo()
        {
            ConsoleColor fgColor = ConsoleColor.Cyan;
            Console.ForegroundColor = fgColor;
            Console.WriteLine(@"
      _   _    ___    ____    ___   _   _   ___   _____   _____
  _  | \ | |  / _ \  |  _ \  |___| | \ | | |_ _| |_   _| | ____| _
 / \_|  \| |_| | | |_| | | |_ / \__|  \| |__| |____| |___|  _|__/ \
 \_/ | |\  | | |_| | | |_| |  \_/  | |\  |  | |    | |   | |___ \_/
     |_| \_|  \___/  |____/  |___| |_| \_| |___|   |_|   |_____|
");
            ResetColor();
            Console.WriteLine($" © {DateTime.Now.Year} - GALLEREL{Environment.NewLine}");
        }

        /// <summary>
        /// Writes a debug on the next row
        /// </summary>
        public static void WriteDebug()
        {
            // Only the background colour is saved and restored after each box row, so the blank
            // lead-in space keeps the original background.
            var originalColor = Console.BackgroundColor;
            Console.ForegroundColor = ConsoleColor.Black;
            Console.Write(" ");
            Console.BackgroundColor = ConsoleColor.Yellow;
            Console.WriteLine("╔═══════╗");
            Console.BackgroundColor = originalColor;
            Console.Write(" ");
            Console.BackgroundColor = ConsoleColor.Yellow;
            Console.WriteLine("║ DEBUG ║");
            Console.BackgroundColor = originalColor;
            Console.Write(" ");
            Console.BackgroundColor = ConsoleColor.Yellow;
            Console.WriteLine("╚═══════╝");
            Console.BackgroundColor = originalColor;
            ResetColor();
        }

        private static void ResetColor()
        {
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        /// <summary>
        /// Writes a colored line
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void WriteLine(string value, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(value);
            ResetColor();
        }

        /// <summary>
        /// Writes a line with HH:mm:ss - <text>
        /// </summary>
        /// <param name="value"></param>
        public static void WriteTimeLine(string value)
        {
            WriteTime();
            Console.WriteLine(" - " + value);
        }

        private static void WriteTime()
        {
            // Invariant culture keeps the time as, for example, " 14:05:09" regardless of locale.
            Console.Write(" " + DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a Time Line
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void WriteTimeLine(string value, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            WriteTimeLine(value);
            ResetColor();
        }

        /// <summary>
        /// Writes a Time Line for an multi Value Object
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void WriteTimeKeyValueLine(string key, string value, ConsoleColor valueColor)
        {
            WriteTime();
            Console.WriteLine(" - " + key + " : ");
            Console.ForegroundColor = valueColor;
            // A null value prints as an empty line rather than throwing.
            Console.WriteLine($"{((value ?? ""))}");
            ResetColor();
        }

        /// <summary>
        /// Write a colored value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void Write(string value, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.Write(value);
            ResetColor();
        }

        /// <summary>
        /// Writes a"  OK" message in the defined Color. Useful after WriteTimeLine(message, ConsoleColor.Yellow).
        /// </summary>
        /// <param name="color"></param>
        public static void WriteOK(ConsoleColor color = ConsoleColor.Green)
        {
            // Writes a leading space and newline so it can finish a line begun with Write, giving
            // e.g. "Copying files OK".
            Console.ForegroundColor = color;
            Console.WriteLine(" OK");
            ResetColor();
        }

        /// <summary>
        /// Writes a "  Error" message in the defined Color. Useful after WriteTimeLine(message, ConsoleColor.Yellow).
        /// </summary>
        /// <param name="color"></param>
        public static void WriteError(ConsoleColor color = ConsoleColor.Red)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(" Error");
            ResetColor();
        }

        /// <summary>
        /// Writes a "Failed! with custom message in Red (Error)
        /// </summary>
        /// <param name="color"></param>
        public static void WriteFailed(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($" Failed! ({message})");
            ResetColor();
        }

        /// <summary>
        /// Writes a "  Warning" message in the defined Color. Useful after WriteTimeLine(message, ConsoleColor.Yellow).
        /// </summary>
        /// <param name="color"></param>
        public static void WriteWarning(ConsoleColor color = ConsoleColor.Yellow)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(" Warning");
            ResetColor();
        }


        /// <summary>
        /// To enable checking of Ctrl+C and other termination requests
        /// </summary>
        public static void UseControlledTermination()
        {
            // Both events start unset; the requested event is signalled by the handler, the
            // completed event by PostTermination.
            _terminationRequestedEvent = new ManualResetEvent(false);
            _terminationCompletedEvent = new ManualResetEvent(false);
            _handlerRoutine = new HandlerRoutine(ConsoleCtrlCheck);
            // The handler is registered before _usingTermination is set, so a signal arriving in
            // between is still handled, since the events already exist.
            SetConsoleCtrlHandler(_handlerRoutine, true);
            _usingTermination = true;
        }

        /// <summary>
        /// Invoke this method to wait for termination
        /// </summary>
        public static void WaitOnTermination()
        {
            // Guards against calling WaitOne on a null event when UseControlledTermination was
            // never called.
            if (! _usingTermination)
            {
                throw new Exception("UseControlledTermination() must be called before you can use wait on termination");
            }
            _terminationRequestedEvent.WaitOne();
        }

        /// <summary>
        /// Invoke this method to indicate that shutdown handling/cleanup is now complete (so App can exit)
        /// </summary>
        public static void PostTermination()
        {
            if (!_usingTermination)
            {
                throw new Exception("UseControlledTermination() must be called before you can use wait on termination");
            }
            // Releases the handler thread blocked in ConsoleCtrlCheck so the process may then
            // exit.
            _terminationCompletedEvent.Set();
        }

        /// <summary>
        /// Invoked when a console termination event occurs (if UseControlledTermination() invoked)
        /// </summary>
        /// <param name="ctrlType"></param>
        /// <returns></returns>
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Perform any shutdown tasks
            switch (ctrlType)
            {
                // All handled control types signal the same event; unknown types fall through the
                // switch but still block below.
                case CtrlTypes.CTRL_C_EVENT:
                    _terminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_BREAK_EVENT:
                    _terminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_CLOSE_EVENT:
                    _terminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    _terminationRequestedEvent.Set();
                    break;
            }

            // Wait for main thread to complete shutdown tasks
            _terminationCompletedEvent.WaitOne();
            // Returning true marks the event as handled; for close, logoff and shutdown Windows
            // still ends the process after the handler returns or its time limit runs out, so
            // cleanup must finish quickly.
            return true;
        }
    }
}
