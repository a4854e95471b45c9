/*
 * Three proxy choices, None, System and Custom, with fixed values 0 to 2.
 */
namespace Gallerel.Plugin.Alarm.Webhook.Models;

public enum ProxyMode
{
    None = 0,
    System = 1,
    Custom = 2
}
