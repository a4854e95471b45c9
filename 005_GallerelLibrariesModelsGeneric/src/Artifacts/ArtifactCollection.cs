using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable] // https://learn.microsoft.com/en-us/dotnet/standard/serialization/binary-serialization
	public class ArtifactCollection
	{
		private List<Artifact> _values;

		public ArtifactCollection()
		{
			_values = new List<Artifact>();
		}

		/// <summary>
		/// The JSON argument is ignored; the collection always starts empty.
		/// </summary>
		public ArtifactCollection(string jsonString)
		{
			_values = new List<Artifact>();
		}

		/// <summary>
		/// Get all Artifacts in a list
		/// </summary>
		/// <returns>List containing Artifact objects</returns>
		public List<Artifact> GetAll()
		{
			return _values;
		}

		/// <summary>
		/// Get Artifact by name
		/// </summary>
		/// <param name="artifactName">Name of Artifact to get</param>
		/// <returns>Artifact if it exists otherwise null</returns>
		public Artifact GetArtifact(string artifactName)
		{
			// Matching is case-sensitive and returns the first match, or null.
			return _values.Where(a => a.Name == artifactName).FirstOrDefault();
		}

		/// <summary>
		/// Removes every entry whose name matches case-sensitively, then appends the new one at the
		/// end.
		/// </summary>
		public void SetArtifact(Artifact artifact)
		{
			var artifacts = _values.Where(a => (string.Compare(a.Name, artifact.Name) != 0)).ToList();
			artifacts.Add(artifact);

			_values = artifacts;
		}

		/// <summary>
		/// Replaces the whole list; JSON "null" leaves it null and later calls will throw.
		/// </summary>
		public void ImportArtifacts(string jsonString) => _values = JsonConvert.DeserializeObject<List<Artifact>>(jsonString);

		public string ExportArtifacts() => JsonConvert.SerializeObject(_values);
	}
}
