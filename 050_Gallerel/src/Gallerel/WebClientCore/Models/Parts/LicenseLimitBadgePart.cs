/*
 * Holds a license limit and a test id for the limit badge.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class LicenseLimitBadgePart : BasePart
{
    public int Limit { get; set; } = 0;

    public string TestId { get; set; } = "license-limit-badge";
}
