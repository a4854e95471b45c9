/*
 * Settings for a BPM diagram part, plus the ng-init attribute that starts its AngularJS manager
 * with them. GenerateNgInit turns each setting into a JavaScript literal and joins them with five
 * permission flags into one init call. The argument order is fixed and must match the init
 * signature.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class BPMDiagramPart : BasePart
{
    public string NgManager { get; set; } = "bpmDiagramManager";

    public string FixedHeight { get; set; } = string.Empty;

    public string DiagramId { get; set; } = "diagram";

    public int? BpmId { get; set; } = null;

    public bool Editable { get; set; } = false;

    public string StatusModalId { get; set; } = "ResourceStatusModal";

    public bool MonitoringEnabled { get; set; } = false;

    public HtmlString GenerateNgInit(bool permissionViewService_b, 
                                    bool permissionEditService_b, 
                                    bool permissionViewBPM_b, 
                                    bool permissionEditBPM_b,
                                    bool permissionViewArticles_b)
    {
        string editable;

        if (this.Editable)
            editable = "true";
        else
            editable = "false";

        string bpmId;

        // A model name wins over a numeric id. NgModel "bpm", inherited from BasePart, gives the
        // quoted string 'bpm'. Otherwise BpmId 42 gives 42, and with neither set the argument is
        // null.
        if (!string.IsNullOrEmpty(this.NgModel))
        {
            bpmId = "'" + this.NgModel + "'";
        }
        else if (this.BpmId != null)
        {
            bpmId = this.BpmId.ToString();
        }
        else
        {
            bpmId = "null";
        }

        string monitoringEnabled;

        if (this.MonitoringEnabled)
            monitoringEnabled = "true";
        else
            monitoringEnabled = "false";

        // Each permission becomes a bare true or false literal in the same order as the
        // parameters.
        string permissionViewService = permissionViewService_b ? "true" : "false";
        string permissionEditService = permissionEditService_b ? "true" : "false";
        string permissionViewBPM = permissionViewBPM_b ? "true" : "false";
        string permissionEditBPM = permissionEditBPM_b ? "true" : "false";
        string permissionViewArticles = permissionViewArticles_b ? "true" : "false";

        // NgManager goes in unquoted and FixedHeight inside quotes. With defaults, BpmId 42 and
        // all permissions true, this yields
        // init(bpmDiagramManager,false,42,'',false,true,true,true,true,true).
        var retVal = $"ng-init=\"init({this.NgManager},{editable},{bpmId},'{this.FixedHeight}',{monitoringEnabled},{permissionViewService},{permissionEditService},{permissionViewBPM},{permissionEditBPM},{permissionViewArticles})\"";

        return new HtmlString(retVal);
    }
}
