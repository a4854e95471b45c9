/*
 * Holds a repository page's breadcrumb title and permissions, and builds the HTML for the
 * repository types checkbox grid. BuildRepositoryTypesCheckboxes writes one All row, calls
 * RepositoryTypesCheckboxesPart once for each given type and then for two fixed rows, and joins
 * the result into one HtmlString. Each row pairs an enable checkbox with a Mandatory checkbox,
 * bound by Angular to repositoryTypes and repositoryTypesRequired under the type name plus s.
 * Names and icons are inserted into the markup unencoded.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config;
using System.Text;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models;

public class RepositoryItemViewModel : IRepositoryItemViewModel
{
   public string BreadcrumbPageTitle { get; set; } = null!;

   public RepositoryItemViewModel(string breadcrumbPageTitle)
   {
      BreadcrumbPageTitle = breadcrumbPageTitle;
   }

   public PermittedCreateOrModify PermittedCreateOrModify { get; set; } = null!;

   /// <summary>
   /// The raw name feeds the element ids and the Angular property, pluralised by appending s; e.g.
   /// EndPoint gives id RepositoryTypesEndPoint and model repositoryTypes.EndPoints, while the
   /// label reads Endpoints.
   /// </summary>
   public string RepositoryTypesCheckboxesPart(string name, string icon, bool isRepositoryEntity)
   {
      var repositoryEntity = isRepositoryEntity ? " Repository entity" : " entity";

      // Adds the far prefix unless far, fal or fas appears anywhere in the icon string; e.g.
      // fa-lightbulb-on becomes far fa-lightbulb-on, while fal fa-newspaper is kept as is.
      if (icon.IndexOf("far") == -1 && icon.IndexOf("fal") == -1 && icon.IndexOf("fas") == -1)
      {
         icon = "far " + icon;
      }

      var nameOutPut = name;

      // Only these three names get a spaced label; any other name is shown exactly as passed.
      if (name == "MessageType")
      {
         nameOutPut = "Message Type";
      }
      else if (name == "EndPoint")
      {
         nameOutPut = "Endpoint";
      }
      else if (name == "C4Diagram")
      {
         nameOutPut = "C4 Diagram";
      }

      // Angular expression that yields the blocking reason while the custom values list has
      // entries, and empty text otherwise.
      var tooltip = "{{(customMetaData.CustomValues.length > 0) ? \"Modifications are blocked while Values list is not empty.\" : \"\"}}";

      // The enable box is disabled only when the type was originally enabled and values exist, so
      // an enabled type cannot be switched off while values remain, but an unticked one can still
      // be ticked.
      string outPut =
                $@"<div class='row mb-3'>
                    <div class='col-6'>
                        <div class='custom-control custom-checkbox' ng-attr-title='{tooltip}'>
                            <input type='checkbox' class='custom-control-input' id='RepositoryTypes{name}' ng-model='repositoryTypes.{name + "s"}' 
                                   ng-checked='repositoryTypes.{name + "s"}' ng-disabled='repositoryTypesOriginal.{name + "s"} && customMetaData.CustomValues.length > 0'>
                            <label class='custom-control-label' for='RepositoryTypes{name}'><i class='fa-fw {icon}'></i> {nameOutPut + "s"}</label>
                        </div>
                    </div>
                    <div class='col-6'>
                        <div class='custom-control custom-checkbox' 
                            title='If marked as mandatory, users will not be able to save the {nameOutPut} when the Custom Metadata field is empty. Tables and attachments can not be marked as mandatory.'>
                            <input type='checkbox' class='custom-control-input' id='RepositoryTypes{name}Required' 
                                ng-model='repositoryTypesRequired.{name + "s"}' ng-checked='repositoryTypesRequired.{name + "s"}'>
                            <label class='custom-control-label' for='RepositoryTypes{name}Required'>
                                <span ng-show='repositoryTypesRequired.{name + "s"}'><i class='far fa-fw fa-lock'></i></span> 
                                <span ng-hide='repositoryTypesRequired.{name + "s"}'><i class='far fa-fw fa-lock-open'></i></span> 
                                Mandatory
                            </label>
                        </div>
                    </div>
                </div>";

      return outPut;
   }

   public HtmlString BuildRepositoryTypesCheckboxes(List<RepositoryTypes> repositoryTypes)
   {
      StringBuilder stringBuilder = new();

      var allText = $@"<div class='row mb-3'>
                    <div class='col-6'>
                        <div class='custom-control custom-checkbox'>
                            <input type='checkbox' class='custom-control-input' id='RepositoryTypes_All' ng-model='repositoryTypes.All' 
                                   ng-checked='repositoryTypes.All' ng-change='checkboxAllChanged(repositoryTypes, ""#RepositoryTypes_All"")'>
                            <label class='custom-control-label' for='RepositoryTypes_All'>All</label>
                        </div>
                    </div>
                    <div class='col-6'>
                        <div class='custom-control custom-checkbox'>
                            <input type='checkbox' class='custom-control-input' id='RepositoryTypesRequired_All' ng-model='repositoryTypesRequired.All' 
                                   ng-checked='repositoryTypesRequired.All' ng-change='checkboxAllChanged(repositoryTypesRequired, ""#RepositoryTypesRequired_All"")'>
                            <label class='custom-control-label' for='RepositoryTypesRequired_All'>
                                <span ng-show='repositoryTypesRequired.All'><i class='far fa-fw fa-lock'></i></span> 
                                <span ng-hide='repositoryTypesRequired.All'><i class='far fa-fw fa-lock-open'></i></span> 
                                All
                            </label>
                        </div>
                    </div>
                </div>";

      stringBuilder.Append(allText);

      foreach (var repositoryType in repositoryTypes)
      {
         // Each row takes the enum member name and the icon from HtmlExtensions.GetIcon, in list
         // order.
         stringBuilder.Append(RepositoryTypesCheckboxesPart(Enum.GetName(typeof(RepositoryTypes), repositoryType)!, HtmlExtensions.GetIcon(repositoryType), true));
      }

      // Article and Resource do not come from the list; they are always appended last, with fixed
      // icons.
      stringBuilder.Append(RepositoryTypesCheckboxesPart("Article", "fal fa-newspaper", true));
      stringBuilder.Append(RepositoryTypesCheckboxesPart("Resource", "fa-lightbulb-on", false));

      return new HtmlString(stringBuilder.ToString());
   }
}
