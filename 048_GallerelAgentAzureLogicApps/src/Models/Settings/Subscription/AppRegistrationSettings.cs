/*
 * Plain settings holder that pairs a client identifier with its secret.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

public class AppRegistrationSettings
{
    /// <summary>
    /// Both properties start as empty strings rather than null until they are assigned.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    [Protect]
    public string ClientSecret { get; set; } = string.Empty;
}
