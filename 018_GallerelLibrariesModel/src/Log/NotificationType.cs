/*
 * Notification kinds, where Alarm is the only member and the default.
 */
namespace Gallerel.Libraries.Model.Log
{
    public enum NotificationType
    {
        Alarm = 0,
        ThreadQueue = 1
    }
}
