/*
 * Message kinds keyed by fixed numeric codes, listed out of numeric order. Unknown is -1, and the
 * default 0 matches no member, so a zero or unlisted code maps to no name.
 */
namespace Gallerel.Agent.Database.ViewModels;

public enum SSISMessageTypes
{
    Unknown = -1,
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
    OnVariableValueChanged = 80
}
