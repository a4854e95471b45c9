/*
 * Adds the error text shown when a value fails the e-mail pattern.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;

namespace Gallerel.Plugin.Alarm.Email.Helpers;

public class MessageEmailValidation : MessageRequired
{
    public string Pattern { get; set; }
}
