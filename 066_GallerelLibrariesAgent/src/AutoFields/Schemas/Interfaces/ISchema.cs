/*
 * Declares the three string members every schema node exposes: type, property and description. It
 * also defines an abstract base class that forces each subclass to supply all three.
 */
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces
{
	public interface ISchema
	{
		public string type { get; set; }
		public string property { get; set; }
		public string description { get; set; }
	}
}

namespace Gallerel.Libraries.Agent.AutoFields.Schemas
{
	public abstract class Schema : ISchema
	{
		public abstract string description { get; set; }
		public abstract string type { get; set; }
		public abstract string property { get; set; }
	}
}
