/*
 * Builds the fixed catalogue of monitoring categories for the Windows Server agent, pairing each
 * WindowsServerCategories identifier with a display name and a description. CreateCategories is
 * the single entry point and assembles the list from object initializers without reading any
 * state, so the result depends on nothing but this code. It returns 19 entries in declaration
 * order. Nine of them carry an empty string as description rather than null, so consumers can
 * print a description without a null check.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// Static holder with no fields. Its only member is internal, so code outside this assembly sees
/// the class but cannot call it.
/// </summary>
public static class CategoriesHelper
{
    /// <summary>
    /// Creates a new List and new Category objects on every call, so a caller may add, remove or
    /// edit entries without affecting the next caller. The cost is that every entry is allocated
    /// again on each call.
    /// </summary>
    internal static List<Category> CreateCategories()
    {
        // List order follows the initializers below: services and tasks first, then hardware and
        // system resources, then IIS, certificates and PowerShell, with the diagnostics entry
        // last. Reordering here changes the order callers receive.
        return new List<Category>
        {
            new ()
            {
                // CategoryId is the key that ties each entry to a WindowsServerCategories value.
                // Name is only display text and need not match that key: Diagnostics is shown as
                // Health Check, and VirtualCertificate is shown as X509 Certificate - Store.
                CategoryId = WindowsServerCategories.WindowsService,
                Name = "Windows Service",
                Description = "A Windows Service is a program running as background process on a Windows Server governed by the service control manager",
            },
            new ()
            {
                CategoryId = WindowsServerCategories.WindowsScheduledTask,
                Name = "Windows Scheduled Task",
                Description = "The Task Scheduler enables you to automatically perform routine tasks on a chosen computer. The Task Scheduler does this by monitoring whatever criteria you choose to initiate the tasks (referred to as triggers) and then executing the tasks when the criteria is met."
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Disk,
                Name = "Disk",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Memory,
                Name = "Memory",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Cpu,
                Name = "CPU",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.CpuCore,
                Name = "CPU - Core",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Network,
                Name = "Network",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.WindowsServer,
                Name = "Windows Server",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.EventLog,
                Name = "Event Log",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Ping,
                Name = "Ping",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.IIS,
                Name = "IIS",
                Description = "Internet Information Services (IIS)"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.IISApplicationPool,
                Name = "IIS - Application Pool",
                Description = "Internet Information Service Application Pool"
            },
            new()
            {
                CategoryId = WindowsServerCategories.IISWebSite,
                Name = "IIS - Web Site",
                Description = "Internet Information Service Web Site"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.IISFtpSite,
                Name = "IIS - FTP Site",
                Description = "Internet Information Service FTP Site"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.LocalMachinCertificate,
                Name = "X509 Certificate - Local Machine",
                Description = "Local Machine Certificates"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.CurrentUserCertificate,
                Name = "X509 Certificate - Current User",
                Description = "Current User Certificates"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.VirtualCertificate,
                Name = "X509 Certificate - Store",
                Description = "Details about X509 Certificates"
            },
            new ()
            {
                CategoryId = WindowsServerCategories.PowerShell,
                Name = "PowerShell",
                Description = string.Empty
            },
            new ()
            {
                CategoryId = WindowsServerCategories.Diagnostics,
                Name = "Health Check",
                Description = "Diagnostics produced by the Windows Server Monitoring Agent"
            }
        };
    }
}
