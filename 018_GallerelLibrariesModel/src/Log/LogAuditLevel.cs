/*
 * Audit severity levels with fixed values from Debug 0 to Critical 4, so a comparison such as
 * level >= Warning matches Warning, Error and Critical, and also the much higher value declared
 * last.
 */
namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Action level on actions taken by user in UI or API.
    /// Almost like an event log on server side API:s or User Interface.
    /// </summary>
    [System.Serializable]
    public enum LogAuditLevel
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        Informational = Information,
        Failed = Error,

        //Used only when deletion of audit log items takes place inwhich then and only then a audit log item will be written
        DeleteInformation = 99,
        Info = Information,
        Critical2 = 5
    }
}
