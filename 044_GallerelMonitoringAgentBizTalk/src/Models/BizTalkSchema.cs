/*
 * Plain holder for a schema's name, root name, target namespace, schema type, category,
 * description and assembly.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkSchema.
	/// </summary>
	public class BizTalkSchema
	{
		/// <summary>
		/// The attribute only silences analyzer rule CA1308 for Assembly and has no runtime effect.
		/// </summary>
		[SuppressMessage("Globalization", "CA1308:Normalize strings to uppercase", Justification = "<Pending>")]
		public string Assembly { get; set; }
		public string CategoryName { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string RootName { get; set; }
		public string SchemaType { get; set; }
		public string TargetNameSpace { get; set; }
	}
}
