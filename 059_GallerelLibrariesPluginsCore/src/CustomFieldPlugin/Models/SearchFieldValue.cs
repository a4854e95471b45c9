/*
 * One named search field value for an event message, keyed by two Guid ids and a numeric search
 * field id.
 */
using System;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public class SearchFieldValue
    {
        public Guid SearchFieldValueId { get; set; }
        public Guid MessageDetailId { get; set; }
        public int SearchFieldId { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public SearchFieldValue(){}
    }
}
