/*
 * Json.NET contract resolver that drops every property whose serialized name equals the one passed
 * to the constructor, on each type it resolves.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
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

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Compares the JSON name after any renaming, case-sensitively.
            return base.CreateProperties(type, memberSerialization).Where(p => p.PropertyName != _propertyName).ToList();
        }
    }
}
