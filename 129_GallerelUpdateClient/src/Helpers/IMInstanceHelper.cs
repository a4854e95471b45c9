/*
 * Asks an artifact's API connection for its information and parses the reported version string
 * into a Version; malformed text makes Version.Parse throw.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Artifacts;
using System;

namespace Gallerel.UpdateClient.Helpers
{
    public class IMInstanceHelper
    {
        private Version GetVersion(Artifact artifact)
        {
            var api = new ApiConnectionManager(artifact);
            var info = api.Information();
            return Version.Parse(info.Version);
        }
    }
}
