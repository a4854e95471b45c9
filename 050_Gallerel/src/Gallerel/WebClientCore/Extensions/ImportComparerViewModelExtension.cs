using System;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Extensions;

/// <summary>
/// Builds Angular markup that highlights a field when the compared side holds a non-null value
/// differing from this side.
/// </summary>
public static class ImportComparerViewModelExtension
{
    /// <summary>
    /// Add ng-class="{'diff':  item.{OtherName}.Group.GroupName != null && item.{OtherName}.Group.GroupName !== item.{ThisName}.Group.GroupName}" to a html control.
    /// </summary>
    /// <param name="model"></param>
    /// <param name="propertyName">in CammelCase</param>
    /// <returns></returns>
    public static string AddNgClassDiffString(this ImportComparerViewModel model, string propertyName)
    {
        // Null is rejected because the placeholders need both names.
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // Group.GroupName is only a placeholder path, so propertyName may be a dotted path. For
        // example, Description with OldData/NewData gives item.NewData.Description !==
        // item.OldData.Description.
        return string.Concat("ng-class=\"{'diff': item.{OtherName}.Group.GroupName != null && item.{OtherName}.Group.GroupName !== item.{ThisName}.Group.GroupName}\"".Replace("{OtherName}", model.OtherName).Replace("{ThisName}", model.ThisName).Replace("Group.GroupName", propertyName));
    }
}
