using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Finds an agent-level <see cref="DisplayField"/> for a given filter type and id. Returns null when
/// no DisplayField of that type has that id.
/// </summary>
internal static class DisplayFieldLookup
{
    /// <summary>Finds the DisplayField of the given type whose EventDetail / SearchField / EventComment navigation has Id == <paramref name="id"/>.</summary>
    public static DisplayField Find(IEnumerable<DisplayField> displayFields, FilterType type, int id)
        => type switch
        {
            FilterType.EventDetail   => displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventDetail   && df.EventDetail?.EventDetailId == id),
            FilterType.SearchField   => displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.SearchField   && df.SearchField?.SearchFieldId == id),
            FilterType.EventComment  => displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventComment && df.EventComment?.EventCommentId == id),
            _ => null,
        };
}
