/*
 * Pairs a reason label with a numeric code and an optional icon string; the two-argument
 * constructor leaves Icon null.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class CompletedReason
{
    public CompletedReason(string reason, int reasonCode)
    {
        ReasonCode = reasonCode;
        Reason = reason;
    }

    public CompletedReason(string reason, int reasonCode, string icon)
    {
        ReasonCode = reasonCode;
        Reason = reason;
        Icon = icon;
    }

    public string Reason { get; set; }
    public int ReasonCode { get; set; }
    public string Icon { get; set; }
}
