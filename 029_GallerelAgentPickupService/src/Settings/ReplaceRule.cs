namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Defines a rule for replacing values in message content and/or name.
/// </summary>
public class ReplaceRule
{
    /// <summary>
    /// Gets or sets if name must be replaced by this rule.
    /// </summary>
    public bool ReplaceName { get; set; }

    /// <summary>
    /// Gets or sets if URI must be replaced by this rule.
    /// </summary>
    public bool ReplaceUri { get; set; }

    /// <summary>
    /// Gets or sets the name of this rule.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the pattern to be replaced in the message.
    /// </summary>
    public string Pattern { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value to replace within Group 1 in the match operation.
    /// </summary>
    public string Group1Value { get; set; } = string.Empty;
}
