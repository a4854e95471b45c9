/*
 * Holds one recipient address, which the option models keep in lists.
 */
namespace Gallerel.Plugin.Alarm.EmailOptions.Models
{
    public class MailTo
    {
        public string Address { get; set; }
    }
}
