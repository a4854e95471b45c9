/*
 * Builds CompletedReason choices: the completed list offers All, Terminated and Resumed; the
 * suspended list offers All, Suppressed and Unsuppressed.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public static class ReasonHelper
{
    /// <summary>
    /// Each property builds a new object on every read, so editing a returned instance never alters
    /// later ones; All uses code -1.
    /// </summary>
    public static CompletedReason All => new("All", -1);
    public static CompletedReason Resumed => new("Resumed", 0);
    public static CompletedReason Terminated => new("Terminated", 1);
    public static CompletedReason Suppressed => new("Suppressed", 10);
    public static CompletedReason Unsuppresed => new("Unsuppressed", 11);

    public static List<CompletedReason> GetCompletedReasons()
    {
        return [All, Terminated, Resumed];
    }

    public static List<CompletedReason> GetSuspendedReasons()
    {
        return [All, Suppressed, Unsuppresed];
    }
}
