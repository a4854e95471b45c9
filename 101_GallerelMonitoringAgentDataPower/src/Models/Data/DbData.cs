/*
 * Turns SNMP variable lists into log notification records and holds the OIDs used to recognise
 * them. It also defines two storage shapes for device data. Each Create method walks the variables
 * once and compares every variable's Id with the element OIDs in DpNotificationElements. It then
 * casts the matching Data to the SharpSnmpLib type expected for that field. The two notification
 * classes share the same element OIDs and differ in which fields they keep and in their own OID
 * value.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    using System;
    using System.Collections.Generic;
    using Lextm.SharpSnmpLib;

    /// <summary>
    /// A log record built by Create. It has no Object or ObjectName fields, so variables carrying
    /// those OIDs are skipped when building it.
    /// </summary>
    public class DpLogInternalNotification
    {
        public Guid DataPowerId { get; set; }
        public DpNotificationType Type { get; set; }
        public DpNotificationSeverity Severity { get; set; }
        public DateTime LogDateTime { get; set; }
        public string Text { get; set; }

        public long TransId { get; set; }
        public string Domain { get; set; }

        public string EventCode { get; set; }


        /// <summary>
        /// Starts from a record that holds only dataPowerId, then sets one field for each
        /// recognised variable. Variables with any other Id are ignored. A field whose variable is
        /// absent keeps its default: null strings, zero TransId, zero-valued enums and
        /// DateTime.MinValue. If the same Id appears twice, the later variable wins because each
        /// match overwrites the field.
        /// </summary>
        internal static DpLogInternalNotification Create(Guid dataPowerId, IList<Variable> variables)
        {
            var dpLogInternalNotification = new DpLogInternalNotification() { DataPowerId = dataPowerId };

            foreach (var variable in variables)
            {
                // The else-if chain lets each variable set at most one field. The Integer32 cast
                // throws InvalidCastException if the variable holds another data type. The integer
                // becomes the enum without a range check, so an unknown code stays as an unnamed
                // enum value.
                if (variable.Id == DpNotificationElements.OID_dpNotificationType)
                {
                    dpLogInternalNotification.Type = (DpNotificationType)((Integer32)variable.Data).ToInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationSeverity)
                {
                    dpLogInternalNotification.Severity = (DpNotificationSeverity)((Integer32)variable.Data).ToInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationTime)
                {
                    // The octet string is decoded with its own Encoding and then parsed by
                    // DateTime.Parse using the current culture. Text that does not parse throws
                    // FormatException and ends the whole Create call.
                    dpLogInternalNotification.LogDateTime = DateTime.Parse(((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding));
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationText)
                {
                    dpLogInternalNotification.Text = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationTransId)
                {
                    // Gauge32 is an unsigned 32-bit value. Widening it to long keeps the full 0 to
                    // 4294967295 range without going negative.
                    dpLogInternalNotification.TransId = ((Gauge32)variable.Data).ToUInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationDomain)
                {
                    dpLogInternalNotification.Domain = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationEventCode)
                {
                    dpLogInternalNotification.EventCode = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
            }

            return dpLogInternalNotification;
        }

        /// <summary>
        /// Identifies this notification kind. It differs from DpLogNotification.OID only in the
        /// last arc, 2 instead of 1.
        /// </summary>
        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.2.0.2");
    }

    /// <summary>
    /// Fuller log record that adds a nullable LogNotificationId and the Object and ObjectName
    /// fields.
    /// </summary>
    public class DpLogNotification
    {
        public Guid DataPowerId { get; set; }
        public Guid? LogNotificationId { get; set; }
        public DpNotificationType Type { get; set; }
        public DpNotificationSeverity Severity { get; set; }
        public string Text { get; set; }
        public DateTime LogDateTime { get; set; }

        public string Object { get; set; }
        public string ObjectName { get; set; }
        public long TransId { get; set; }
        public string Domain { get; set; }

        public string EventCode { get; set; }

        /// <summary>
        /// Repeats the single pass of DpLogInternalNotification.Create with two extra branches. The
        /// shared branches are duplicated, so a decoding change must be made in both methods for
        /// the records to stay consistent.
        /// </summary>
        internal static DpLogNotification Create(Guid dataPowerId, IList<Variable> variables)
        {
            var dpLogNotification = new DpLogNotification() { DataPowerId = dataPowerId };

            foreach (var variable in variables)
            {
                if (variable.Id == DpNotificationElements.OID_dpNotificationType)
                {
                    dpLogNotification.Type = (DpNotificationType)((Integer32)variable.Data).ToInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationSeverity)
                {
                    dpLogNotification.Severity = (DpNotificationSeverity)((Integer32)variable.Data).ToInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationTime)
                {
                    dpLogNotification.LogDateTime = DateTime.Parse(((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding));
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationText)
                {
                    dpLogNotification.Text = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationObject)
                {
                    // The Object value arrives as an ObjectIdentifier, not an OctetString, and is
                    // stored in its dotted text form.
                    dpLogNotification.Object = ((ObjectIdentifier)variable.Data).ToString();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationObjectName)
                {
                    dpLogNotification.ObjectName = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationTransId)
                {
                    dpLogNotification.TransId = ((Gauge32)variable.Data).ToUInt32();
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationDomain)
                {
                    dpLogNotification.Domain = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
                else if (variable.Id == DpNotificationElements.OID_dpNotificationEventCode)
                {
                    dpLogNotification.EventCode = ((OctetString)variable.Data).ToString(((OctetString)variable.Data).Encoding);
                }
            }

            return dpLogNotification;
        }

        public static ObjectIdentifier OID = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.2.0.1");
    }

    /// <summary>
    /// Element OIDs used by both Create methods. Each one is BASE_OID followed by an element index
    /// from 1 to 9 and a trailing .0; for example, index 7 gives the TransId OID. An incoming Id
    /// must match exactly, including the .0, or the variable is ignored.
    /// </summary>
    public class DpNotificationElements
    {
        const string BASE_OID = "1.3.6.1.4.1.14685.3.3.1";

        public static ObjectIdentifier OID_dpNotificationType = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.1.0");
        public static ObjectIdentifier OID_dpNotificationSeverity = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.2.0");
        public static ObjectIdentifier OID_dpNotificationTime = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.3.0");
        public static ObjectIdentifier OID_dpNotificationText = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.4.0");
        public static ObjectIdentifier OID_dpNotificationObject = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.5.0");
        public static ObjectIdentifier OID_dpNotificationObjectName = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.6.0");
        public static ObjectIdentifier OID_dpNotificationTransId = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.7.0");
        public static ObjectIdentifier OID_dpNotificationDomain = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.8.0");
        public static ObjectIdentifier OID_dpNotificationEventCode = new ObjectIdentifier("1.3.6.1.4.1.14685.3.3.1.9.0");
    }

    /// <summary>
    /// The inherited DpStatusFirmwareVersion2 members plus an id, a name and the last connection
    /// time, kept as DateTimeOffset so the offset is preserved.
    /// </summary>
    public class DbDataPower : DpStatusFirmwareVersion2
    {
        public Guid DataPowerId { get; set; }
        public string Name { get; set; }
        public DateTimeOffset LastConnected { get; set; }
    }

    /// <summary>
    /// The internal setters let only this assembly assign Id and Data, while other code can only
    /// read them.
    /// </summary>
    public class DbVariables
    {
        public string Data { get; internal set; }
        public string Id { get; internal set; }
    }
}
