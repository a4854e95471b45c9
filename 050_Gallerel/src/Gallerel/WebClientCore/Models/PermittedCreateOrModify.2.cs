/*
 * Turns two permission flags, create and modify, plus an Angular expression for each, into Angular
 * attribute strings for Razor views. Each attribute property walks the same cascade: both
 * permitted, only create, only modify, or neither. With both granted most attributes render empty,
 * leaving the element unrestricted. With one granted they use that side's expression. With neither
 * they lock the element with a constant. The expressions are spliced in as raw text without
 * encoding, so set them before reading any attribute.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models;

public class PermittedCreateOrModify
{
   private string ngShowCreate = null!;
   private string ngShowModify = null!;
   public bool IsPermittedCreate { get; set; }
   public bool IsPermittedModify { get; set; }

   public bool NotPermitted => !IsPermittedCreate && !IsPermittedModify;
   public bool IsPermitted => IsPermittedCreate && IsPermittedModify;
   public bool IsPermittedCreateOrModify => IsPermittedCreate || IsPermittedModify;

   /// <summary>
   /// Returns the stored expression only while create is permitted; otherwise it returns the
   /// literal false, so an ng-show bound to it evaluates false.
   /// </summary>
   public string NgShowCreate
   {
      get => IsPermittedCreate ? ngShowCreate : "false";
      set => ngShowCreate = value;
   }
   public string NgShowModify
   {
      get => IsPermittedModify ? ngShowModify : "false";
      set => ngShowModify = value;
   }

   public HtmlString NgDisabled => IsPermitted
         ? HtmlString.Empty
         : IsPermittedCreate
         ? new HtmlString($"ng-disabled=\"!{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-disabled=\"!{ngShowModify}\"")
               : new HtmlString("ng-disabled=\"true\"");

   /// <summary>
   /// Unlike NgDisabled, keeps the caller's condition even with full permission; e.g. the parameter
   /// busy with only modify granted gives ng-disabled="busy || !X", where X is the modify
   /// expression.
   /// </summary>
   internal HtmlString NgDisabledParameter(string angularParameter) => IsPermitted
         ? new HtmlString($"ng-disabled=\"{angularParameter}\"")
         : IsPermittedCreate
         ? new HtmlString($"ng-disabled=\"{angularParameter} || !{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-disabled=\"{angularParameter} || !{ngShowModify}\"")
               : new HtmlString("ng-disabled=\"true\"");

   public HtmlString NgDisabledSelect2 => IsPermitted
         ? HtmlString.Empty
         : IsPermittedCreate
         ? new HtmlString($"ng-disabled=\"!{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-disabled=\"!{ngShowModify}\"")
               : new HtmlString("ng-disabled=\"true\"");

   public HtmlString NgHide => IsPermitted
         ? HtmlString.Empty
         : IsPermittedCreate
         ? new HtmlString($"ng-hide=\"!{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-hide=\"!{ngShowModify}\"")
               : new HtmlString("ng-hide=\"true\"");

   public string NgShowExpression => IsPermitted
         ? "true"
         : IsPermittedCreate
         ? ngShowCreate
         : IsPermittedModify
               ? ngShowModify
               : "false";

   /// <summary>
   /// Ignores both flags and ORs the raw expressions; an unset one interpolates as empty text.
   /// </summary>
   public HtmlString NgShowCreatedOrModify => new HtmlString($"ng-show=\"{ngShowCreate} || {ngShowModify}\"");

   public HtmlString NgShow => IsPermitted
         ? HtmlString.Empty
         : IsPermittedCreate
         ? new HtmlString($"ng-show=\"{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-show=\"{ngShowModify}\"")
               : new HtmlString("ng-show=\"false\"");

   public HtmlString NgIf => IsPermitted
         ? HtmlString.Empty
         : IsPermittedCreate
         ? new HtmlString($"ng-if=\"{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-if=\"{ngShowModify}\"")
               : new HtmlString("ng-if=\"false\"");

   internal HtmlString NgDisabledSelect2Parameter(string angularParameter) => IsPermitted
         ? new HtmlString($"ng-disabled=\"{angularParameter}\"")
         : IsPermittedCreate
         ? new HtmlString($"ng-disabled=\"{angularParameter} || !{ngShowCreate}\"")
         : IsPermittedModify
               ? new HtmlString($"ng-disabled=\"{angularParameter} || !{ngShowModify}\"")
               : new HtmlString("ng-disabled=\"true\"");
}
