using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Gallerel.Libraries.Common.Gallerel;

/// <summary>
///     Support functions for console applications
/// </summary>
public class ConsoleApp
{
    /// <summary>
    /// Set once a close signal arrives. It is a manual-reset event that is never reset, so every
    /// later wait returns at once.
    /// </summary>
    private static ManualResetEvent _terminationRequestedEvent;
    /// <summary>
    /// Set by PostTermination to let the blocked control handler return.
    /// </summary>
    private static ManualResetEvent _terminationCompletedEvent;
    private static bool _usingTermination;
    /// <summary>
    /// Keeps the delegate reachable, because native code holds only a function pointer. A collected
    /// delegate would fail on the next signal.
    /// </summary>
    private static HandlerRoutine _handlerRoutine;

    /// <summary>
    ///     Helpers for handling console close event <br />
    /// </summary>
    [DllImport("Kernel32")]
    private static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

    #region Helper funcs

    public static void WriteLogo()
    {
        Console.ForegroundColor = ConsoleColor.Cyan;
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

    public static void WriteDebug()
    {
        // Only the background is saved. The leading space of each row is written in the original
        // background, so the yellow box is indented by one cell.
        var oldColor = Console.BackgroundColor;

        Console.ForegroundColor = ConsoleColor.Black;
        Console.Write(" ");
        Console.BackgroundColor = ConsoleColor.Yellow;
        Console.WriteLine("╔═══════╗");
        Console.BackgroundColor = oldColor;
        Console.Write(" ");

        Console.BackgroundColor = ConsoleColor.Yellow;
        Console.WriteLine("║ DEBUG ║");
        Console.BackgroundColor = oldColor;
        Console.Write(" ");

        Console.BackgroundColor = ConsoleColor.Yellow;
        Console.WriteLine("╚═══════╝");
        Console.BackgroundColor = oldColor;

        ResetColor();
    }

    /// <summary>
    ///     Reset color to gray.
    /// </summary>
    private static void ResetColor()
    {
        // Only the foreground is changed, so any background set by a caller stays.
        Console.ForegroundColor = ConsoleColor.Gray;
    }

    /// <summary>
    ///     Writes the specified value to the console.
    /// </summary>
    /// <param name="value">value to write</param>
    /// <param name="color">color to use</param>
    public static void WriteLine(string value, ConsoleColor color)
    {
        Console.ForegroundColor = color;
        Console.WriteLine(value);
        ResetColor();
    }

    public static void WriteTimeLine(string value)
    {
        WriteTime();
        Console.WriteLine(" - " + value);
    }

    private static void WriteTime()
    {
        // Uses 24-hour invariant format in local time with a leading space, e.g. ' 14:05:09'.
        Console.Write(" " + DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    ///     Writes the specified value to the console.
    /// </summary>
    /// <param name="value">value to write</param>
    /// <param name="color">color to use</param>
    public static void WriteTimeLine(string value, ConsoleColor color)
    {
        // The colour covers the timestamp as well as the text.
        Console.ForegroundColor = color;
        WriteTimeLine(value);
        ResetColor();
    }

    public static void WriteTimeKeyValueLine(string key, string value, ConsoleColor valueColor)
    {
        WriteTime();
        // Key and value go on separate lines, and a null value prints an empty line.
        Console.WriteLine(" - " + key + " : ");
        Console.ForegroundColor = valueColor;
        Console.WriteLine(value ?? "");
        ResetColor();
    }

    /// <summary>
    ///     Writes the specified value to the console.
    /// </summary>
    /// <param name="value">value to write</param>
    public static void Write(string value, ConsoleColor color)
    {
        Console.ForegroundColor = color;
        Console.Write(value);
        ResetColor();
    }

    /// <summary>
    ///     Writes " OK" to the console and resets the foreground color.
    /// </summary>
    /// <param name="color">Foreground color to use (Default: green)</param>
    public static void WriteOK(ConsoleColor color = ConsoleColor.Green)
    {
        Console.ForegroundColor = color;
        Console.WriteLine(" OK");
        ResetColor();
    }

    /// <summary>
    ///     Writes " Error" to the console and resets the foreground color.
    /// </summary>
    /// <param name="color">Foreground color to use (Default: red)</param>
    public static void WriteError(ConsoleColor color = ConsoleColor.Red)
    {
        Console.ForegroundColor = color;
        Console.WriteLine(" Error");
        ResetColor();
    }

    /// <summary>
    ///     Write out a failure message and default color to red
    /// </summary>
    /// <param name="message">The message to write</param>
    public static void WriteFailed(string message)
    {
        Console.ForegroundColor = ConsoleColor.Red;
        // The message is a format argument, so braces in it are printed as they are, e.g. '
        // Failed! (timeout)'.
        Console.WriteLine(" Failed! ({0})", message);
        ResetColor();
    }

    /// <summary>
    ///     Writes " Warning" to the console and resets the foreground color.
    /// </summary>
    /// <param name="color">Foreground color to use (Default: yellow)</param>
    public static void WriteWarning(ConsoleColor color = ConsoleColor.Yellow)
    {
        Console.ForegroundColor = color;
        Console.WriteLine(" Warning");
        ResetColor();
    }

    #endregion

    /// <summary>
    /// Must run before WaitOnTermination or PostTermination, which throw otherwise. Calling it
    /// again replaces the events and registers the handler a second time.
    /// </summary>
    public static void UseControlledTermination()
    {
        _terminationRequestedEvent = new ManualResetEvent(false);
        _terminationCompletedEvent = new ManualResetEvent(false);
        _handlerRoutine = ConsoleCtrlCheck;

        // Make sure we catch the Ctrl+C
        SetConsoleCtrlHandler(_handlerRoutine, true);
        _usingTermination = true;
    }

    public static void WaitOnTermination()
    {
        if (!_usingTermination)
            throw new Exception("UseControlledTermination() must be called before you can use wait on termination");
        // Blocks until Ctrl+C, Ctrl+Break, close, logoff or shutdown is signalled. Later calls
        // return at once.
        _terminationRequestedEvent.WaitOne();
    }

    public static void PostTermination()
    {
        if (!_usingTermination)
            throw new Exception("UseControlledTermination() must be called before you can use wait on termination");
        // Releases the control handler, which stays blocked until this is called.
        _terminationCompletedEvent.Set();
    }

    #region CtrlCShitHappenedHere

    // <summary>
    // Handle console
    // </summary>
    // <param name="ctrlType"></param>
    // <returns></returns>
    private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
    {
        // Runs on a thread the system starts for each signal, not on the thread waiting in
        // WaitOnTermination.
        switch (ctrlType)
        {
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

        // Blocks until PostTermination is called. For close, logoff and shutdown the system can
        // still end the process after its own timeout. Returning true marks the signal as handled.
        _terminationCompletedEvent.WaitOne();
        return true;
    }

    private enum CtrlTypes
    {
        /// <summary>
        /// Values must match those Windows passes to the handler. 3 and 4 are unused, so logoff is
        /// pinned to 5 and shutdown follows as 6.
        /// </summary>
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT,
        CTRL_CLOSE_EVENT,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT
    }

    private delegate bool HandlerRoutine(CtrlTypes CtrlType);

    #endregion
}
