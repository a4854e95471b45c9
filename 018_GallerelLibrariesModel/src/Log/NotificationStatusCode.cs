/*
 * Three-level notification outcome code, where the default value is OK.
 */
namespace Gallerel.Libraries.Model.Log
{
    public enum NotificationStatusCode
    {
        OK = 0,
        WARNING = 1,
        ERROR = 2
    }
}
