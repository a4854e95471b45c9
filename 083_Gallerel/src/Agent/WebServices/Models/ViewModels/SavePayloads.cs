namespace Gallerel.Agent.WebServices.Models.ViewModels;

/// <summary>
/// The Data of a saveWebServicesCertificate request.
/// </summary>
public class SaveCertificatePayloadVm
{
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
    public bool HttpsForce { get; set; }
    public bool HttpsAllowInvalid { get; set; }
}

/// <summary>
/// The Data of a saveWebServices request (the Edit thresholds form).
/// </summary>
public class SaveWebServicePayloadVm : SaveCertificatePayloadVm
{
    public string? Description { get; set; }
    public int PollingInterval { get; set; }
    public int RequestTimeout { get; set; }
    public bool AllowRetries { get; set; }
    public int NumberOfRetries { get; set; }
    public bool WarningTimeEnabled { get; set; }
    public int WarningSamplesCount { get; set; }
    public int WarningTime { get; set; }
    public bool ErrorTimeEnabled { get; set; }
    public int ErrorSamplesCount { get; set; }
    public int ErrorTime { get; set; }
}
