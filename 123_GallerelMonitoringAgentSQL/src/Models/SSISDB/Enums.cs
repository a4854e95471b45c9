/*
 * Names the SSIS catalog execution statuses and event message types, each with an explicit numeric
 * value.
 */
namespace Gallerel.MonitoringAgent.SQL.Models.SSISDB
{
    /// <summary>
    /// Because the values are explicit, a numeric status can be cast straight to a member; a number
    /// outside 1 to 9 casts to an unnamed value instead of failing.
    /// </summary>
    public enum ExecutionStatusCodes
    {
        created = 1,
        running = 2,
        canceled = 3,
        failed = 4,
        pending = 5,
        endedUnexpectedly = 6,
        succeeded = 7,
        stopping = 8,
        completed = 9,
    }

    public enum SSISMessageTypes
    {
        OnError = 120,
        OnWarning = 110,
        OnInformation = 70,
        OnPreValidate = 10,
        OnPostValidate = 20,
        OnPreExecute = 30,
        OnPostExecute = 40,
        OnProgress = 60,
        OnStatusChange = 50,
        OnQueryCancel = 100,
        OnTaskFailed = 130,
        OnDiagnostic = 90,
        OnCustom = 200,
        OnDiagnosticEx = 140,
        OnNonDiagnostic = 400,
        OnVariableValueChanged = 80,
        /// <summary>
        /// Unknown is -1, a value that none of the listed message codes use.
        /// </summary>
        Unknown = -1,
    }
}
