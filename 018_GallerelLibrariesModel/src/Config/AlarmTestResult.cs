/*
 * Reports the outcome of a test send to the UI: a headline, a flag for when nothing went out, and
 * free-text lines. Lines starts empty, so callers can append without a null check.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A simple class to hold the result when we are test sending an alarm.
/// </summary>
public class AlarmTestResult
{
    /// <summary>
    /// Gets or sets the headline for the response. This is what is used in the UI for showing the result after testing.
    /// </summary>
    /// <value>
    /// The reply.
    /// </value>
    public string Headline { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [nothing sent]. This could be due to rule not triggered.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [nothing sent]; otherwise, <c>false</c>.
    /// </value>
    public bool NothingSent { get; set; }

    /// <summary>
    /// Gets or sets the lines to be presented in the UI.
    /// This may include extra reason for response, warnings and other useful information for the user.
    /// </summary>
    /// <value>
    /// The result lines.
    /// </value>
    public List<string> Lines { get; set; } = new();

    /// <summary>
    /// Declared const, so the text is copied into every assembly that uses it, and changing it
    /// requires those callers to be rebuilt.
    /// </summary>
    public const string SentHeadline = "Alarm execution was successful";

    public const string NothingSentHeadline = "Alarm test: nothing was sent";
}
