/*
 * Holds one published agent connection as it appears in the README files, and turns it into the
 * quick-add JSON string. It can be filled property by property or copied from an
 * ArtifactQuickConnect.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Artifacts;

namespace Gallerel.Libraries.Agents.Models
{
    public class SourceInformationConnection
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public string XApiKey { get; set; }
        public string Description { get; set; }
        public int? PollingInterval { get; set; }

        public string GenerateQuickAdd()
        {
            // Serializes all five public properties with Newtonsoft's default settings, so unset
            // properties appear as null.
            return JsonConvert.SerializeObject(this);
        }

        public SourceInformationConnection()
        {
        }

        public SourceInformationConnection(ArtifactQuickConnect aqc)
        {
            Name = aqc.Name;
            Description = aqc.Description;
            XApiKey = aqc.XApiKey;
            PollingInterval = aqc.PollingInterval;
            Uri = aqc.Uri;
        }
    }
}
