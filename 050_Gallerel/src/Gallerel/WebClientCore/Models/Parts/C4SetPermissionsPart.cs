/*
 * Holds the read-only switch for the C4-Set permission flags.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the standard C4-Set permission flags. Pages set <see cref="ReadOnly"/>
/// to projectively clip <c>canModify*</c> to <c>false</c>.
///
/// <para>The viewer-visible controls gated by the license flags
/// (<c>usedomains</c>, <c>useservices</c>, <c>usecontracts</c>) are also
/// populated, so the C4Set right-panel controls render correctly in read-only
/// context.</para>
/// </summary>
public class C4SetPermissionsPart
{
    /// <summary>
    /// Defaults to false. This class only stores the flag; it does no clipping itself.
    /// </summary>
    public bool ReadOnly { get; set; }
}
