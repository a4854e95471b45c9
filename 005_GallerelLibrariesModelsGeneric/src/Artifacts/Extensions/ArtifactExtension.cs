using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Models.Generic.Artifacts.Extensions
{
    public static class ArtifactExtension
    {
        /// <summary>
        /// Get Artifact from Json string
        /// </summary>
        /// <param name="jsonValue">Json string containing all Artifacts</param>
        /// <param name="artifactName">Name of Artifact to get</param>
        /// <returns>Artifact if it exists otherwise null</returns>
        public static Artifact GetArtifactFromJsonString(this string jsonValue, string artifactName)
        {
            // A null or "null" JSON value makes the list null and the lookup throws.
            var artifacts = JsonConvert.DeserializeObject<List<Artifact>>(jsonValue);

            // Unlike the replace below, this lookup is case-sensitive.
            var artifact = artifacts.Where(a => a.Name == artifactName).FirstOrDefault();

            return artifact;
        }

        /// <summary>
        /// Set Artifact in Json string
        /// </summary>
        /// <param name="jsonValue">Json string containing all Artifacts</param>
        /// <param name="artifact">Artifact to add or replace</param>
        /// <returns>string containing all Artifacts in Json format</returns>
        public static string SetArtifactToJsonString(this string jsonValue, Artifact artifact)
        {
            // Any name that matches while ignoring case is dropped, so "Api" replaces "API". The
            // new artifact goes last.
            var artifacts = JsonConvert.DeserializeObject<List<Artifact>>(jsonValue).Where(a => (string.Compare(a.Name, artifact.Name, true) != 0)).ToList();
            artifacts.Add(artifact);

            jsonValue = JsonConvert.SerializeObject(artifacts);

            return jsonValue;
        }
    }
}
