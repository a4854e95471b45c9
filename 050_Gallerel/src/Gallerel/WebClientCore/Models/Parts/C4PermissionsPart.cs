/*
 * Holds the C4 permission and license flags that a view renders, and has no logic of its own.
 * Callers set each flag before rendering. A flag that is left alone stays false, or null for the
 * nullable ones, so nothing is granted by default.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// <para>Renders the standard C4 permission flags shared by browse and modeller pages.</para>
/// <para>Each property maps directly to a key shared by the WebAPI's <c>GetScreenPermissionsByType</c>
/// endpoint and the JS-side <c>preselect: 'permissions'</c> convention:</para>
/// <list type="bullet">
///   <item><description><c>canViewSystems</c> / <c>canModifySystems</c></description></item>
///   <item><description><c>canViewServices</c> / <c>canModifyServices</c></description></item>
///   <item><description><c>canViewDomains</c> / <c>canModifyDomains</c></description></item>
///   <item><description><c>useContracts</c> (license flag): gates all C4-Services + C4-Domain content.</description></item>
///   <item><description><c>useBpm</c> (license flag): gates all C4-System content + BPM services.</description></item>
///   <item><description><c>enableC4AiAssistance</c> (license flag): gates C4 AI diagram assistance.</description></item>
///   <item><description><c>canViewDiagram</c> / <c>canViewMonitoring</c> / <c>canExecuteMonitoringActions</c>: fallback permissions for message-count badge pickers and compatible AngularJS surfaces.</description></item>
/// </list>
/// </summary>
public class C4PermissionsPart
{
    /// <summary>
    /// Each view and modify pair is set on its own. The class never makes modify imply view.
    /// </summary>
    public bool CanViewSystems { get; set; }
    public bool CanModifySystems { get; set; }

    public bool CanViewServices { get; set; }
    public bool CanModifyServices { get; set; }

    public bool CanViewDomains { get; set; }
    public bool CanModifyDomains { get; set; }

    /// <summary>
    /// These are license flags, not user rights. Both default to false, so the content they gate
    /// stays off until a page turns it on.
    /// </summary>
    public bool UseContracts { get; set; }
    public bool UseBpm { get; set; }

    /// <summary>
    /// These flags are not in the key list above. They follow the same pattern: plain bools that
    /// are false unless set.
    /// </summary>
    public bool CanViewIntegrations { get; set; }

    public bool CanViewContracts { get; set; }
    public bool CanModifyContracts { get; set; }

    public bool CanViewMessageTypes { get; set; }
    /// <summary>
    /// This modify flag is nullable, unlike its view partner. A page can leave the modify right
    /// unset instead of forcing false.
    /// </summary>
    public bool? CanModifyMessageTypes { get; set; }

    public bool CanViewEndPoints { get; set; }
    public bool CanViewLandscape { get; set; }

    public bool UseMapify { get; set; }
    /// <summary>
    /// Every flag in this block is nullable. Null means the page never set the flag, which can be
    /// told apart from an explicit false when the flags are rendered.
    /// </summary>
    public bool? CanModifyDiagram { get; set; }
    public bool? CanModifyArticles { get; set; }
    public bool? CanModifyIntegrations { get; set; }
    public bool? CanCreateDiagram { get; set; }
    public bool? CanUseDiagramActions { get; set; }
    public bool? EnableC4AiAssistance { get; set; }

    /// <summary>
    /// Monitoring fallbacks are plain bools, so they default to false.
    /// </summary>
    public bool CanViewMonitoring { get; set; }
    public bool CanExecuteMonitoringActions { get; set; }
}
