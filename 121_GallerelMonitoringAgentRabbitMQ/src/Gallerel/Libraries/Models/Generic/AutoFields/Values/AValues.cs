using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Values
{
	/// <summary>
	/// Value lists that the remote configuration schema's selects read from $AutoField.values.
	/// </summary>
	public class AValues
	{
		/// <summary>
		/// The RabbitMQ agent's lists, keyed by the EvaluationType numbers.
		/// </summary>
		public class MQStaticValues : IValues
		{
			public Dictionary<int, string> EvaluationType = new Dictionary<int, string>
			{
				{ 0, "None" },
				{ 1, "Fixed" },
				{ 2, "Percent" },
				{ 3, "Which comes first (both)" }
			};

			/// <summary>
			/// The disk thresholds are fixed margins only.
			/// </summary>
			public Dictionary<int, string> FreeDiskEvaluationType = new Dictionary<int, string>
			{
				{ 0, "None" },
				{ 1, "Fixed" }
			};

			public Dictionary<int, string> FreeMemoryEvaluationType = new Dictionary<int, string>
			{
				{ 0, "None" },
				{ 1, "Fixed" },
				{ 2, "Percent" }
			};

			public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

			public MQStaticValues()
			{
				// Keyed by culture name, such as "en-US", in native-name order.
				foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.NativeName, System.StringComparer.OrdinalIgnoreCase))
				{
					CultureInfoList[culture.Name] = culture.NativeName + " (" + culture.Name + ")";
				}
			}
		}
	}
}
