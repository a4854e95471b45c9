namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the centered command bar above the C4 canvas: <b>Renumber</b>,
/// <b>Diagram Changes</b>, optional <b>Designer</b>, <b>Find</b> and the
/// shared <c>c4-export-dropdown</c>. Hijacks the C4 component's existing
/// methods (<c>ctrl.openFindModal</c>, <c>selectSection(..., 3)</c>,
/// <c>ctrl.renumberAndShowHistory({})</c>) for handler dispatch and
/// <c>activeRightTab</c> for designer visibility so both <c>c4.js</c>
/// and <c>view-c4.js</c> pick up the new UI without source changes.
/// Button visibility/disabled state is delegated to the
/// <c>c4-right-panel-commands</c> directive's <c>updateHtml()</c> pass.
/// </summary>
/// <remarks>
/// <para>
/// Disabled-state contract: each button carries the
/// <c>auth-perm disable disable-prefix="actionsBtnsStateProvider."</c>
/// attributes so an admin can programmatically overrule the callback.
/// The callback is shared by all surfaces: in <c>c4.js ==&gt; init()</c>
/// (set modeller detail) and in
/// <c>view-c4.js ==&gt; getC4EntityCallBack</c> (read-mode viewer). Both
/// call <c>ctrl.setBtnState(RenumberingBtnDisabled, ...)</c> and
/// <c>ctrl.setBtnState(DesignerBtnDisabled, ...)</c>; this part gates
/// the Renumber button on that state.
/// </para>
/// <para>
/// Canvas width sync: the bar exposes
/// <c>data-role="c4-cmdbar-collapse-target"</c> plus
/// <c>data-for-collapsed="pl-0"</c> and
/// <c>data-for-expanded="c4-cmdbar-host"</c> for the
/// <c>c4RightPanelCommands</c> directive. The directive toggles the
/// matched element's <c>pl-3</c> (default Bootstrap padding) class when
/// the right panel is in collapsed icon-only mode, so the bar's
/// horizontal footprint aligns with the canvas's new width.
/// </para>
/// </remarks>
public class C4CanvasToolbarPart
{
    /// <summary>
    /// When <c>true</c>, the Renumber button stays in the DOM with
    /// <c>ng-disabled="!permissions.canModifyDiagram"</c>. Detail mode
    /// (<c>c4.js/index.html</c>) sets this so non-modifiers see the
    /// same button the modifier sees, just disabled, and get a hover
    /// "permission needed" hint. Read-mode (<c>c4-view/index.html</c>)
    /// omits the flag and keeps the button hidden via
    /// <c>ng-hide="!permissions.canModifyDiagram"</c>: the Renumber
    /// action requires an open commit session and is meaningless in
    /// the read-only viewer.
    /// </summary>
    public bool IsDetail { get; set; }

    /// <summary>
    /// When <c>true</c>, render the new Designer button. Set this on
    /// read-only viewer surfaces such as <c>c4-view/index.html</c>, where the
    /// right panel already exposes Find and Designer tabs. The button calls
    /// the existing <c>ctrl.selectSection(..., 3)</c> Designer handler and
    /// delegates visibility to the existing <c>c4-right-panel-commands</c>
    /// pass (hidden when the right-panel commands are hidden or
    /// Designer is unavailable).
    /// </summary>
    public bool ShowDesignerGuide { get; set; }

    /// <summary>
    /// Optional confirmation modal id for the Diagram Changes "Auto Arrange"
    /// action. When present on modellable surfaces, the Renumber dropdown
    /// opens this modal before calling the existing
    /// <c>ctrl.renumberAndShowHistory({})</c> behavior. Read-only viewer
    /// surfaces omit the part and keep the existing direct action.
    /// </summary>
    public string? AutoArrangeConfirmModalId { get; set; }
}
