/*
 * Builds an Angular ng-init attribute for a BPM diagram from the part's own settings and four
 * permission flags passed in by the caller. Each boolean becomes the literal true or false, and
 * the diagram key comes from NgModel, BpmId or null.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Base;
namespace Gallerel.WebClientCore.Models.Parts;

public class BPMDiagramPart : BasePart
{
   public string NgManager { get; set; } = "bpmDiagramManager";

   public int? BpmId { get; set; }

   public bool Editable { get; set; } = false;

   public string FixedHeight { get; set; } = string.Empty;
   public bool MonitoringEnabled { get; set; } = false;

   public HtmlString GenerateNgInit(bool permissionViewService_b, bool permissionEditService_b, bool permissionViewBPM_b, bool permissionEditBPM_b)
   {
      var editable = this.Editable ? "true" : "false";
      var bpm_Uuid = string.Empty;

      // NgModel (inherited) wins and is quoted as a string literal; BpmId is emitted bare, e.g. 42
      // gives 42; with neither, the literal null is passed.
      if (!string.IsNullOrEmpty(this.NgModel))
      {
         bpm_Uuid = "'" + this.NgModel + "'";
      }
      else if (BpmId != null)
      {
         bpm_Uuid = BpmId.ToString();
      }
      else
      {
         bpm_Uuid = "null";
      }

      var monitoringEnabled = this.MonitoringEnabled ? "true" : "false";

      var permissionViewService = permissionViewService_b ? "true" : "false";
      var permissionEditService = permissionEditService_b ? "true" : "false";
      var permissionViewBPM = permissionViewBPM_b ? "true" : "false";
      var permissionEditBPM = permissionEditBPM_b ? "true" : "false";

      // init receives these arguments by position, so reordering them here changes what each
      // parameter gets; FixedHeight is quoted without escaping.
      var neminInit = $"ng-init=\"init({this.NgManager},{editable},{bpm_Uuid},'{this.FixedHeight}',{monitoringEnabled},{permissionViewService},{permissionEditService},{permissionViewBPM},{permissionEditBPM})\"";

      return new HtmlString(neminInit);
   }
}
