/*
 * Gives derived alarm models a ToXml method that XML-serializes the runtime object through the
 * shared transformation helper.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Interfaces;
using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    public class AlarmBaseClass : IAlarmBaseClass
    {
        public string ToXml()
        {
            return AlarmStylesheetMessageTransformationHelper.ToXML(this);
        }
    }
}
