/*
 * Four flags choose which trigger events and bodies get logged; by default only the output body
 * is.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings;

public class TriggerSettings
{
    public bool LogTriggerStart { get; set; } = false;
    public bool LogTriggerEnd { get; set; } = false;
    public bool LogTriggerInputBody { get; set; } = false;
    public bool LogTriggerOutputBody { get; set; } = true;
}
