/*
 * A Newtonsoft.Json contract resolver that drops every property whose JSON name equals the given
 * name, on every type in the object graph. The match is exact and case-sensitive, so "users" does
 * not remove Users.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public class IgnorePropertyResolver : DefaultContractResolver
    {
        private readonly string _propertyName;

        public IgnorePropertyResolver(string propertyName)
        {
            _propertyName = propertyName;
        }

        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                        .Where(p => p.PropertyName != _propertyName)
                        .ToList();
        }
    }
}
