/*
 * A required-field attribute that also carries a show condition string, stored as a serialized
 * data member.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using System.Runtime.Serialization;
using System.Web;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    [DataContract]
    public class AttrShowRequieredOnIndex : AttributeRequired
    {

        public AttrShowRequieredOnIndex(string showOn)
        {
            ngShow = showOn;
            // Sets the inherited Required flag, so every instance is required.
            Required = true;
        }


        [DataMember(Order = 1)] 
        public string ngShow { get; set; }
    }
}
