/*
 * Builds AngularJS ng-class attribute text for an import comparison view; each
 * ImportComparerViewModel decides whether a field is marked as differing by a live comparison of
 * two sides or unconditionally.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Extensions
{
    public static class ImportComparerViewModelExtension
    {
        public static HtmlString AddNgClassDiffString(this ImportComparerViewModel model, string property)
        {
            if (model.Type == "Edit")
            {
                // Only the NewData side also gets a 'modified' class compared against
                // item['NewDataCopy']; the fragment is joined before string.Format runs so its {0}
                // and {2} placeholders are filled too.
                var modified = model.ThisName == "NewData" ? ", 'modified':item['{0}Copy'].{2} != item.{0}.{2}" : "";
                return new HtmlString(string.Format(" ng-class=\"{{'diff':item.{0}.{2} != item.{1}.{2}" + modified + "}}\"", model.ThisName, model.OtherName, property));
            }

            return new HtmlString(" ng-class=\"{'diff':true}\"");
        }

        public static HtmlString AddNgClassDiffMultiSelect2(this ImportComparerViewModel model, string property)
        {
            if (model.Type == "Edit")
            {
                return new HtmlString(string.Format(" ng-class=\"{{'diff':diffmultiselect2(item.{2}{0} , item.{2}{1})}}\"", model.ThisName, model.OtherName, property));
            }

            return new HtmlString(" ng-class=\"{'diff':true}\"");
        }
    }
}
