/*
 * Wraps an artifact name in a type that converts to and from string, mapping null to null, and
 * orders names by their text.
 */
using System;

namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable]
	public sealed class ArtifactName : Base.Abstract.BaseString, IComparable<ArtifactName>
	{
		public ArtifactName()
		{
			_value = null;
		}

		public ArtifactName(string artifactName)
		{
			_value = artifactName;
		}

		public static implicit operator ArtifactName(string artifactName)
		{
			if (artifactName == null)
				return null;
			return new ArtifactName(artifactName);
		}

		public static implicit operator string(ArtifactName artifactName)
		{
			return artifactName?._value;
		}

		public override string ToString()
		{
			return this._value;
		}

		/// <summary>
		/// Uses culture-sensitive String.Compare; a null other sorts first, so a non-null name
		/// compares greater than it.
		/// </summary>
		public int CompareTo(ArtifactName other)
		{
			return String.Compare(_value, other);
		}

	}
}
