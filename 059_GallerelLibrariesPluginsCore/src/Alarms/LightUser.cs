/*
 * A user with contact details that can be attached to a monitor view. As the XML root it is a User
 * element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [XmlRoot(ElementName = "User")]
    public class LightUser : AlarmBaseClass
    {
        public int UserId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string MailAddress { get; set; }
    }
}
