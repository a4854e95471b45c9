/*
 * Holds settings for one Anypoint MQ source: the shared base settings plus a username and
 * password, environment, organization and region identifiers, queue and dead-letter queue names,
 * and a separate client id and secret pair.
 */
using Newtonsoft.Json;

using Gallerel;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using System;
using System.Collections.Generic;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class AnypointMQConfiguration : BaseConfiguration
    {
        /// <summary>
        /// No range is enforced here, so zero or negative counts pass through unchecked.
        /// </summary>
        public int ActiveConsumers { get; set; }
        public string Username { get; set; }
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString Password { get; set; }
        public string Environment { get; set; }
        public string EnvironmentId { get; set; }
        public string OrganizationId { get; set; }
        public string RegionId { get; set; }
        public string Queue { get; set; }
        public string DeadLetterQueue { get; set; }
        public bool UseConnectedApp { get; set; }
        public bool IsEuPanel { get; set; }
        public string ClientId { get; set; }
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString ClientSecret { get; set; }
    }
}
