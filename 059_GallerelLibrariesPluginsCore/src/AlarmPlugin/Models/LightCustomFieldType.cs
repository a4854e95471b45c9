namespace Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models
{
    /// <summary>
    /// The plugin type of a custom field or value in alarm payloads.
    /// </summary>
    public class LightCustomFieldType
    {
        public int CustomFieldTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
    }
}
