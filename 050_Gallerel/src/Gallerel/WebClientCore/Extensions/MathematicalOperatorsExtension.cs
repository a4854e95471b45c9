/*
 * Lazily filters mathematical operators to those whose SearchFieldDataTypeId equals the given
 * type's; nothing runs until the result is enumerated.
 */
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebClientCore.Extensions
{
    public static class MathematicalOperatorsExtension
    {
        public static IEnumerable<MathematicalOperator> FilterByType(this IEnumerable<MathematicalOperator> filter, SearchFieldDataType type)
        {
            return filter.Where(m => m.SearchFieldDataTypeId == type.SearchFieldDataTypeId);
        }
    }
}
