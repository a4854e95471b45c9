/*
 * Contract for objects that can render themselves as an XML string.
 */
namespace Gallerel.Libraries.Plugins.Core.AlarmPlugin.Interfaces
{
    public interface IAlarmBaseClass
    {
        string ToXml();
    }
}
